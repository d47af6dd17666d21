using System.Windows;

using GlobalTriggers;

/// <summary>
/// Lists the manager's triggers, with the selected trigger's configuration panel beside them.
/// </summary>
public partial class TriggerSettingsWindow : Window
{
	public TriggerSettingsWindow(TriggerManager oTriggerManager)
	{
		InitializeComponent();
		DataContext = oTriggerManager;
	}
}
