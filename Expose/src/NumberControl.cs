/*
 * Shows text inside two nested one-pixel borders, the inner one white, scaled to fit by a Viewbox;
 * Text reads and writes the TextBlock directly.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

class NumberControl : Border
{
	private Border m_oInnerBorder;
	private Viewbox m_oViewbox;
	private TextBlock m_oTextBlock;

	public NumberControl()
	{
		m_oInnerBorder = new Border();
		// The Viewbox stretches the TextBlock to fill whatever space the inner border gives it.
		m_oViewbox = new Viewbox();
		m_oTextBlock = new TextBlock();
		BorderThickness = new Thickness(1);
		m_oInnerBorder.BorderThickness = new Thickness(1);
		m_oInnerBorder.BorderBrush = Brushes.White;
		Child = m_oInnerBorder;
		m_oInnerBorder.Child = m_oViewbox;
		m_oViewbox.Child = m_oTextBlock;
	}

    public string Text
    {
        get
        {
            return m_oTextBlock.Text;
        }
        set
        {
            m_oTextBlock.Text = value;
        }
    }
}
