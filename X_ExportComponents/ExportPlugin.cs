/*
 * Publishes the export tool that opens the export window for a document, opens the burn dialog for
 * a list of files, and signs in to an upload provider. Init registers the view factories that
 * ModelViewManager.GetView later chooses from, merges the commands and strings dictionaries into
 * the application resources, and publishes the tool. Open builds an ExportModel with its nested
 * models, asks for the "ExportView", selects the stored export target, and shows the window
 * modally. The view and model are shut down only after the dialog closes, and then Shutdown is
 * raised. BurnDVD follows the same model, view, modal window and shutdown order with a
 * BurnImageModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Export;
using Braveren.NGStudio.EditorComponents.Export.BurnImage;
using Braveren.NGStudio.EditorComponents.Export.Controls;
using Braveren.NGStudio.EditorComponents.Export.ExportControlPanel;
using Braveren.NGStudio.EditorComponents.Export.ExportDVD;
using Braveren.NGStudio.EditorComponents.Export.ExportProgress;
using Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector;
using Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat;
using Braveren.NGStudio.EditorComponents.Export.Settings.ExportMode;
using Braveren.NGStudio.EditorComponents.Export.Settings.Metadata;
using Braveren.NGStudio.EditorComponents.Export.Settings.PresetFormat;
using Braveren.NGStudio.EditorComponents.Export.Settings.TargetDrive;
using Braveren.NGStudio.EditorComponents.Export.Settings.TriggerAction;
using Braveren.NGStudio.EditorComponents.Export.VideoPreview;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.Export
{
    /// <summary>
    /// The export components' extender: registers the export views, the export commands'
    /// resources and strings, and publishes the export tool and the device manager control.
    /// </summary>
    public class ExportPlugin : ExtenderRegistration
    {
        /// <summary>
        /// Interfaces that must be published before Init runs; ExportModel.Initialize throws when
        /// ITransformerService, IExportSettingsManager or IDocumentManager cannot be got.
        /// </summary>
        private static readonly string[] dependon = { "ITransformerService", "IExportSettingsManager", "IExportModuleManager", "IDocumentManager", "IErrorHandler" };
        /// <summary>
        /// The two interfaces that Init publishes.
        /// </summary>
        private static readonly string[] publish = { "IExportTool", "IExportDeviceManagerCtrl" };

        private ExportTool _exportTool;

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            // Open and BurnDVD look up their views by hint ("ExportView", "BurnImageView"), so
            // their factories must be registered here first.
            ModelViewManager.RegisterView(new ExportViewFactory());
            ModelViewManager.RegisterView(new ExportTypeSelectorViewFactory());
            ModelViewManager.RegisterView(new ExportFormatViewFactory());
            ModelViewManager.RegisterView(new PresetFormatViewFactory());
            ModelViewManager.RegisterView(new TriggerActionViewFactory());
            ModelViewManager.RegisterView(new TargetDriveViewFactory());
            ModelViewManager.RegisterView(new ExportDVDViewFactory());
            ModelViewManager.RegisterView(new ExportProgressViewFactory());
            ModelViewManager.RegisterView(new VideoPreviewViewFactory());
            ModelViewManager.RegisterView(new MetadataViewFactory());
            ModelViewManager.RegisterView(new ExportModeViewFactory());
            ModelViewManager.RegisterView(new BurnImageViewFactory());

            // Merged into the application resources, so views made later can resolve the export
            // commands by resource key.
            ResourceDictionary commands = new ResourceDictionary();
            commands.Source = new Uri("pack://application:,,,/X_ExportComponents;component/ExportCommands.xaml", UriKind.Absolute);
            Application.Current.Resources.MergedDictionaries.Add(commands);

            ResourceDictionary strings = new ResourceDictionary();
            strings.Source = new Uri("pack://application:,,,/X_ExportComponents;component/LocalizationDictionary.xaml", UriKind.Absolute);
            Application.Current.Resources.MergedDictionaries.Add(strings);

            // One tool is kept so ShutDown can dispose the same instance that was published.
            _exportTool = new ExportTool();
            PublicInterface.Publish<IExportTool>(_exportTool);
            PublicInterface.Publish<IExportDeviceManagerCtrl>(new ExportDeviceManagerCtrl());
            return Error.NoError;
        }

        public override Error ShutDown()
        {
            _exportTool.Dispose();
            return Error.NoError;
        }

        /// <summary>
        /// The upload menu can be used while there is an export tool to upload with.
        /// </summary>
        public static void UploadMainMenuOpened(object sender, EventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // Checked each time the menu opens, so the item follows whether a tool is
                // published at that moment.
                item.IsEnabled = PublicInterface.Get<IExportTool>() != null;
            }
        }
    }

    /// <summary>
    /// Opens the export window for a document, the burn dialog for files, and uploads library
    /// files. Shutdown is raised when an export window has closed.
    /// </summary>
    public class ExportTool : IExportTool
    {
        public event Action Shutdown;

        public string Description
        {
            get { return "Export tool"; }
        }

        /// <summary>
        /// The export model with its nested models, initialized for the document.
        /// </summary>
        private static ExportModel CreateModel(IDocument document)
        {
            // Nested models are added before Initialize, because base.Initialize in ExportModel
            // initializes them after the engine services are taken. The model's typed properties
            // find them with FindModel, and a model not added here comes back as null.
            ExportModel model = new ExportModel();
            model.AddNestedModel(new ExportTypeSelectorModel());
            model.AddNestedModel(new ExportControlPanelModel());
            model.AddNestedModel(new ExportFormatModel());
            model.AddNestedModel(new PresetFormatModel());
            model.AddNestedModel(new TargetDriveModel());
            model.AddNestedModel(new ExportProgressModel());
            model.AddNestedModel(new TriggerActionModel());
            model.AddNestedModel(new MetadataModel());
            model.AddNestedModel(new VideoPreviewModel());
            model.AddNestedModel(new ExportDVDModel());
            model.Initialize(new MVCInfo());
            // Document is set only after Initialize, since its setter uses the document manager
            // that Initialize fetches. Setting it earlier would dereference a null manager.
            model.Document = document;
            return model;
        }

        /// <summary>
        /// The export view makes its child views as it initializes. The last target is selected
        /// once the views are there, so that they (and the loading of the export control) follow it.
        /// </summary>
        public void Open(IDocument document)
        {
            ExportModel model = CreateModel(document);
            IView view = ModelViewManager.GetView(model, new MvViewHint(MvExpertLevel.Expert, "ExportView"));
            view.Initialize(new MVCInfo());
            // A missing stored type falls back to the file target, so a first export opens on file
            // export.
            Guid? savedType = model.ExportSettingsManager.GetExportType();
            // Set after view.Initialize so that the child views made during it follow the
            // selection.
            model.ExportTypeSelectorModel.TargetType = savedType.HasValue ? savedType.Value : ExporterDefines.FileTargetGuid;

            ExportEditor editor = new ExportEditor();
            editor.Owner = Application.Current.MainWindow;
            // Bounds are stored under "ExportWindowSize". The window is owned by the main window,
            // so it stays in front of it while modal.
            WindowSettings.RestoreWindowBounds(editor, "ExportWindowSize", false);
            editor.MainGrid.Children.Add(view.UIElement);
            try
            {
                // Blocks until the export window closes.
                editor.ShowDialog();
            }
            finally
            {
                // Detaches the view's element before the view and model shut down. Model shutdown
                // closes the engine's export document through CloseExportDocument.
                editor.MainGrid.Children.Clear();
                view.Shutdown();
                model.Shutdown();
                // Raised from finally, so listeners are told even when ShowDialog throws.
                if (Shutdown != null)
                {
                    Shutdown();
                }
            }
        }

        public void BurnDVD(IList<string> assets)
        {
            // Without a given type, the files are burned as data.
            BurnDVD(assets, BurnImageType.DataDisk);
        }

        public void BurnDVD(IList<string> assets, BurnImageType burnImageType)
        {
            // The model is initialized before its view is made, as Open does for the export model.
            BurnImageModel model = new BurnImageModel(assets, burnImageType);
            model.Initialize(new MVCInfo());
            IView view = ModelViewManager.GetView(model, new MvViewHint(MvExpertLevel.Expert, "BurnImageView"));
            view.Initialize(new MVCInfo());
            ExportWindow window = new ExportWindow();
            window.Owner = Application.Current.MainWindow;
            window.Title = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.BurnImage/Header");
            window.MainPresenter.Content = view.UIElement;
            try
            {
                window.ShowDialog();
            }
            finally
            {
                // Clearing the content first releases the view's element from the window before
                // the view shuts down.
                window.MainPresenter.Content = null;
                view.Shutdown();
                model.Shutdown();
            }
        }

        /// <summary>
        /// The upload first signs in to the provider with the stored account; a refused sign-in
        /// is told to the user and nothing is uploaded.
        /// </summary>
        public void UploadFiles(IList<IDbObject> assets, string UploadProviderName)
        {
            IUploadLogin login = PublicInterface.Get<IUploadLogin>();
            ISettings settings = PublicInterface.Get<ISettings>();
            // The stored account is passed through ExportUtils.UnprotectData. Without an ISettings
            // service, an empty user name and password are used.
            string userName = settings == null ? string.Empty : Tools.ExportUtils.UnprotectData(settings.ReadSettingString("WebExport", "UserName", string.Empty));
            string password = settings == null ? string.Empty : Tools.ExportUtils.UnprotectData(settings.ReadSettingString("WebExport", "Password", string.Empty));
            // A missing IUploadLogin is treated as a server failure, so the user gets the same
            // not-signed-in message as for a refused sign-in.
            UploadLoginResult result = login == null ? UploadLoginResult.Login_SERVER_FAILED : login.DoLogin(UploadProviderName, userName, password);
            if (result != UploadLoginResult.Login_OK)
            {
                PublicInterface.Get<IErrorHandler>().ReportModalError(Application.Current.MainWindow, "Export",
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Upload/NotSignedInMessage"),
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Information"));
            }
        }

        public void Dispose()
        {
        }
    }
}
