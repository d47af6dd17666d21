/*
 * Declares the screen corners triggers can watch and the expose states they check.
 */
using System.Windows.Controls;
using System.Windows.Forms;


namespace GlobalTriggers
{
    public enum ScreenCorner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    public enum ExposeState
    {
        Idle, Exposing, Numbers
    }
}
