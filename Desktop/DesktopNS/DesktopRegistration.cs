/*
 * Registers the desktop extender. GetDependencies returns the interface names it depends on and
 * publishes. Init builds the desktop and its background job control, then publishes them together
 * with the statistics, an archive/restore model and a command error handler. PostInit forwards to
 * the published desktop, and ShutDown stops the job control before the base shutdown.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Desktop;
using Braveren.NGStudio.Desktop;
using Braveren.NGStudio.ElromexTools.ArchiveRestore;
using Braveren.TaltaNia;

using Desktop.Control_Panel;

namespace DesktopNS
{
	public class DesktopRegistration : ExtenderRegistration
	{

		/// <summary>
		/// Interface names reported as this extender's dependencies through GetDependencies.
		/// </summary>
		private static string[] dependon =
		{
			"IDocumentMgr",
			"ISystem",
			"ISkin",
			"ISkinPackageDefault",
			"ISkinPackageElromex",
			"ISettings",
			"IEditorModelManager",
			"IControlPanel",
			"ICommandSequenceManager",
			"IAssetWatcherService",
			"IPixieHandler",
		    "IEffectManager"
		};
		
		private static string[] publish =
		{
			"IDesktop",
			"IBackgroundJobDisplay",
			"IStatistics",
            "ICommandErrorHandler"
		};

		private BackgroundJobControl _bgJobControl = null;

		public override Error GetDependencies(out string[] depending, out string[] publishing)
		{
			depending = dependon;
			publishing = publish;
			return ExtenderRegistration.Error.NoError;
		}
		public override ExtenderRegistration.Error Init()
		{
			// Without ISystem the extender reports the missing publish and publishes nothing.
			ISystem system = PublicInterface.Get<ISystem>();
			if (system == null)
			{
				return ExtenderRegistration.Error.MandatoryPublishNotPresent;
			}
			// The desktop's strings, before the desktop and its pages read them
			System.Windows.Application.Current.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary
			{
				Source = new System.Uri("pack://application:,,,/Desktop;component/DesktopNS/DesktopStrings.xaml", System.UriKind.Absolute)
			});
			Desktop desktop = new Desktop();
		    PublicInterface.Publish<IDesktop>(desktop);
		    PublicInterface.Publish<IStatistics>(desktop.Statistics);
            PublicInterface.Publish<IAchiveRestoreModel>(new ArchiveRestoreModel());
			// One control instance is held by the desktop, published as IBackgroundJobDisplay and
			// kept in this field for ShutDown.
			_bgJobControl = new BackgroundJobControl();
            desktop.BackgroundJobControl = _bgJobControl;
            PublicInterface.Publish<IBackgroundJobDisplay>(_bgJobControl);
            ICommandErrorHandler commandErrorHandler = new MessageCommandErrorHandler();
            PublicInterface.Publish<ICommandErrorHandler>(commandErrorHandler);

            ModelViewManager.RegisterView(new KeyboardControlPanelViewFactory());

			return ExtenderRegistration.Error.NoError;
		}

		public override ExtenderRegistration.Error PostInit()
		{
            // Read back through PublicInterface, so whatever IDesktop is published at this point
            // receives PostInit; if none is published, the step is skipped.
            IDesktop desktop = PublicInterface.Get<IDesktop>();
            if (desktop != null)
            {
                desktop.PostInit();
            }
            return ExtenderRegistration.Error.NoError;
		}

        public override ExtenderRegistration.Error ShutDown()
        {
            // Requires Init to have created the control; Init leaves the field null when it
            // returns early.
            _bgJobControl.Shutdown();
            return base.ShutDown();
        }
	}
}
