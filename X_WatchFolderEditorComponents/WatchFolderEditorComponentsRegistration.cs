using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetWatcherService;
using System;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    /// <summary>
    /// The WatchFolderComponets extender.
    /// </summary>
    public class WatchFolderEditorComponentsRegistration : ExtenderRegistration
    {
        /// <summary>
        /// GetDependencies returns these as the interfaces this extender needs, and publish as the
        /// name it provides.
        /// </summary>
        private static string[] dependon = new string[]
        {
            "IControlPanel",
            "IAssetWatcherService",
            "ILinkedToolTip"
        };

        private static string[] publish = new string[]
        {
            "WatchFolderEditorComponents"
        };

        private WatchFolderEditorModel _model;

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        /// <summary>
        /// This function is called right after Framework has loaded our extender.
        /// This is the time that the extender should obtain references to other
        /// interfaces and register to receive events from other components.
        /// Typical UI code is as follows:
        ///     IMediaProvider
        ///     mp = PublicInterface.Get<IMediaProvider>();
        ///     mp.AddProvider(0,"Media1",”displayed to user”,TheMedia1Provider);
        ///     mp.AddProvider(0,"Media2",”displayed to user”,TheMedia2Provider):
        /// </summary>
        /// <returns></returns>
        public override Error Init()
        {
            // Register resources to the application
            var dict = new ResourceDictionary();
            // Points to LocalizationResources.xaml inside this assembly. It is merged into the
            // application resources so its entries are available application-wide.
            dict.Source = new Uri("pack://application:,,,/X_WatchFolderEditorComponents;Component/LocalizationResources.xaml", UriKind.Absolute);
            Application.Current.Resources.MergedDictionaries.Add(dict);

            // Register the WatchFolderEditorView for the WatchFolderEditorModel
            ModelViewManager.RegisterView(new WatchFolderEditorViewFactory());
            // Both factories are registered before the model is created, so views can be found for
            // the editor and conflict models.
            ModelViewManager.RegisterView(new SyncConflictViewFactory());

            // Register the workspace
            var c = PublicInterface.Get<IControlPanel>();

            // Create the WatchFolderEditorModel
            _model = new WatchFolderEditorModel();

            // Create the Linked ToolTip
            var linkedToolTip = ClassTypeImplementingInterface.CreateInstance<ILinkedToolTip>();
            linkedToolTip.LinkedTooltipCaption = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.WatchFolderEditorComponentsRegistration.WatchFolders");
            linkedToolTip.LinkedTooltipContent = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.Watchfolders.Description");
            linkedToolTip.LinkedTooltipMediaCaption = StringTranslator.GetString("HelpTool.LinkedInfotips.Link1_Caption");
            linkedToolTip.LinkedTooltipMediaLink = StringTranslator.GetString("HelpTool.LinkedInfotips.Lesson_06_1.Link");

            string title = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.WatchFolderEditorComponentsRegistration.WatchFolders");
            // Registers the model with the control panel under the translated title, label and
            // linked tooltip.
            c.Register(
                0,
                title,
                title,
                0,
                _model,
                StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.Watchfolders"),
                linkedToolTip);

            var watchFolderService = PublicInterface.Get<IAssetWatcherService>();
            // Without the watcher service no conflict callback is installed, and Init still
            // reports success.
            if (watchFolderService != null)
            {
                watchFolderService.ConflictCallback = SyncConflictDialog.ResolveSyncConflict;
                // SyncConflictDialog is given the application's UI dispatcher together with the
                // callback.
                SyncConflictDialog.UiDispatcher = Application.Current.Dispatcher;
            }

            return Error.NoError;
        }

        /// <summary>
        /// After every extender's Init the asset watchers exist (AssetWatchersRegistration makes the
        /// "watchfolders" watcher once the desktop publishes IStatistics): the page reads its folders.
        /// </summary>
        public override Error PostInit()
        {
            // The model is initialized only after it has been registered with the control panel.
            _model.Initialize();
            return Error.NoError;
        }

        /// <summary>
        /// Called by the Kernel when the framework shuts down your extender
        /// </summary>
        /// <returns></returns>
        public override Error ShutDown()
        {
            // The model is shut down before the base class shuts down the extender.
            _model.Shutdown();
            return base.ShutDown();
        }
    }
}
