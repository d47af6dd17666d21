using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

using GlobalTriggers;

static class Program
{
	private const string TRIGGERS_FILE = "triggers.xml";

	[STAThread]
	static void Main()
	{
		// Held for the whole run, so a second start finds the mutex taken and leaves at once.
		using (CLimitSingleInstance oSingleInstance = new CLimitSingleInstance("Expose.SingleInstance"))
		{
			if (oSingleInstance.IsAnotherInstanceRunning())
			{
				return;
			}

			// Plug-in trigger types resolve from ./plugins through TriggerManager's AssemblyResolve.
			XmlSerializer oSerializer = new XmlSerializer(typeof(TriggerManager));
			TriggerManager oTriggerManager;
			if (File.Exists(TRIGGERS_FILE))
			{
				using (FileStream oStream = File.OpenRead(TRIGGERS_FILE))
				{
					oTriggerManager = (TriggerManager)oSerializer.Deserialize(oStream);
				}
			}
			else
			{
				oTriggerManager = new TriggerManager();
				oTriggerManager.Triggers.Add(new KeyUpTrigger());
				oTriggerManager.Triggers.Add(new MouseInCornerTrigger());
			}

			// The hidden ExposeWindow stays open, so the settings view's closing ends the run.
			Application oApplication = new Application();
			oApplication.ShutdownMode = ShutdownMode.OnMainWindowClose;

			ExposeWindow oExposeWindow = new ExposeWindow();
			oExposeWindow.TriggerManager = oTriggerManager;
			// The hooks run on this thread, through the WPF message loop.
			oTriggerManager.Start();

			oApplication.Run(new TriggerSettingsWindow(oTriggerManager));

			using (FileStream oStream = File.Create(TRIGGERS_FILE))
			{
				oSerializer.Serialize(oStream, oTriggerManager);
			}
			oExposeWindow.Dispose();
		}
	}
}
