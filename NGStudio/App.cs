using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;

namespace NGStudio
{
	/// <summary>
	/// The program's start: publishes the settings (BraverenApplication), starts the extenders of
	/// Extenders.TypeNames in dependency order, then the published desktop, and shuts the extenders
	/// down in reverse order on exit.
	/// </summary>
	public class App : BraverenApplication
	{
		private readonly ExtenderHost _host = new ExtenderHost();

		[STAThread]
		public static void Main()
		{
			new App().Run();
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			_host.Start(Extenders.TypeNames);
			IDesktop desktop = PublicInterface.Get<IDesktop>();
			if (desktop != null)
				desktop.Start(CommandLine.InitMode);
			// Nothing to show: the program ends, shutting the extenders down.
			if (Windows.Count == 0)
				Shutdown();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			_host.ShutDown();
			base.OnExit(e);
		}
	}
}
