/*
 * Plugs the movie editor into the application at start-up and cleans up at shutdown.
 * GetDependencies reports eight required names and the one published interface. Init merges the
 * editor's resources, then stops with MandatoryPublishNotPresent at the first of five required
 * model types it cannot find. Only when all five are found does it publish MovieEditorModel,
 * register the model and view factories, load the commands, register two asset types, and set up
 * the library filter and thumbnails. ShutDown deletes leftover project files from the temp
 * documents folder, then runs the base shutdown.
 */
using MovieEditorNS;
using System;
using System.Windows;
using SWS = System.Windows.Shapes;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace MovieEditorNS
{
    /// <summary>
    /// Extender registration class of the movie editor.
    /// </summary>
    public class MovieEditorRegistration : ExtenderRegistration
    {
        /// <summary>
        /// Names that other components must provide. Init itself checks only the five model
        /// interfaces among them.
        /// </summary>
        static string[] dependon = {
            "MediaBrowserComponents",
            "IBasePlayerModel",
            "ITransportModel",
            "ITimelineModel",
            "IStorylineModel",
            "ITrimEditorModel",
            "IEditorModelManager",
            "IAssetTypeRegistry"
        };

        static string[] publish = { "IMovieEditorModel" };

        /// <summary>
        /// Gets the dependencies and the published interfaces.
        /// </summary>
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        /// <summary>
        /// Init, checks that all mandatory models are present, publishes the model and registers views, commands and asset types.
        /// </summary>
        /// <returns></returns>
        public override Error Init()
        {
            // Add our resoures
            var resource = new System.Windows.ResourceDictionary();
            // Resources are merged before the mandatory checks, so they stay merged even if Init
            // then fails.
            resource.Source = new System.Uri("pack://application:,,,/X_MovieEditor;Component/Resources.xaml", System.UriKind.Absolute);
            Application.Current.Resources.MergedDictionaries.Add(resource);

            /// Look for mandatory views
            Type dummy;
            // Each Find must succeed; the first missing model stops Init before anything is
            // published or registered.
            if (!ClassTypeImplementingInterface.Find<IBasePlayerModel>(out dummy))
            {
                return Error.MandatoryPublishNotPresent;
            }
            if (!ClassTypeImplementingInterface.Find<ITransportModel>(out dummy))
            {
                return Error.MandatoryPublishNotPresent;
            }
            if (!ClassTypeImplementingInterface.Find<ITimelineModel>(out dummy))
            {
                return Error.MandatoryPublishNotPresent;
            }
            if (!ClassTypeImplementingInterface.Find<IStorylineModel>(out dummy))
            {
                return Error.MandatoryPublishNotPresent;
            }
            if (!ClassTypeImplementingInterface.Find<ITrimEditorModel>(out dummy))
            {
                return Error.MandatoryPublishNotPresent;
            }
            /// Publish my model
            ClassTypeImplementingInterface.Publish<IMovieEditorModel>(typeof(MovieEditorModel));
            // Building the factory here is what fills its static command properties, as long as an
            // editor model manager exists.
            RegisterModelFactory();
            var EMVF = new MovieEditorViewFactory();
            ModelViewManager.RegisterView(EMVF);

            ResourceDictionary dictCommands = new ResourceDictionary();
            dictCommands.Source = new System.Uri("pack://application:,,,/X_MovieEditor;component/MovieEditorCommands.xaml", System.UriKind.Absolute);
            CommandRegistry.RegisterCommandList((ViewCommandList)dictCommands["MovieEditorViewCommands"]);
            // The static command list is attached to the factory type, whose static command
            // properties were filled by the factory constructor run above.
            CommandRegistry.AddCommands((ViewCommandList)dictCommands["MovieEditorStaticCommands"], typeof(MovieEditorModelFactory));
            // Registered with the whole application, the keyboard page lists them.
            CommandRegistry.RegisterCommandList((ViewCommandList)dictCommands["MovieEditorStaticCommands"]);

            var typeReg = PublicInterface.Get<IAssetTypeRegistry>();

            // The project type id is kept for the library filter and the thumbnail placeholder
            // below.
            uint am_assetType = RegisterProjectType(typeReg);

            // Bundles are a second file asset type that includes nested files. A name matches when
            // it ends with either the bundle extension or the mobile-app project extension,
            // ignoring case.
            uint am_bundleAssetType = typeReg.RegisterAssetType(ProjectFileTypes.ProjectBundleAssetName, 
                                                                                AssetTypeOption.FileAsset
                                                                                | AssetTypeOption.IncludesNestedFiles,
                                                                                delegate(String fn)
                                                                                {
                                                                                    return fn.EndsWith(ProjectFileTypes.ProjectBundleTypeExtended, StringComparison.InvariantCultureIgnoreCase)
                                                                                        || fn.EndsWith(ProjectFileTypes.MobileAppProjectExt, StringComparison.InvariantCultureIgnoreCase);
                                                                                });


            IRichLibraryModel coreLibModel = PublicInterface.Get<IRichLibraryModel>();
            // The library filter puts both asset types under the Projects group with a translated
            // label. It is skipped when no rich library model is published.
            if (coreLibModel != null)
            {
                coreLibModel.LibraryModel.RegisterCustomFilter(new
                    CustomFilterDescription(new AssetTypeSet(am_assetType, am_bundleAssetType),
                                            new CustomFilterUiHints(StringTranslator.GetString("MNS.MovieProjects"),
                                                "Skin02_BraverenProject_Geometry", null, null,
                                                CustomFilterUiHints.MainGroup.Projects, null)));
            }

            IMediaLibraryViewConfig mmvc = PublicInterface.Get<Braveren.NGStudio.Api.IMediaLibraryViewConfig>();

            // Each asset type gets its own placeholder thumbnail resource. This is skipped when no
            // view config is published.
            if (mmvc != null)
            {
                mmvc.SetThumbnailPlaceholderFromAppResources(new AssetTypeSet(am_assetType), "Skin02_LibThumbProjects_Image");

                mmvc.SetThumbnailPlaceholderFromAppResources(new AssetTypeSet(am_bundleAssetType), "Skin02_LibThumbProjectBundles_Image");
            }

            return Error.NoError;
        }

        /// <summary>
        /// Registers the movie editor's model factory with the editor model manager, when one is
        /// published.
        /// </summary>
        public static void RegisterModelFactory()
        {
            var emm = PublicInterface.Get<IEditorModelManager>();
            if (emm != null)
            {
                // Each call builds a new factory, which replaces the factory's static commands.
                emm.RegisterEditorModel(new MovieEditorModelFactory());
            }
        }

        /// <summary>
        /// Registers the movie project asset type (files with the project extension that the
        /// document manager reads as sequence projects) and returns its id.
        /// </summary>
        public static uint RegisterProjectType(IAssetTypeRegistry typeReg)
        {
            // The cheap extension test on the lowercased name runs first; only after it passes is
            // the document manager asked, and only the sequence project class counts. Without a
            // document manager the file is not treated as a project, and a file with the right
            // extension but another class is rejected.
            return typeReg.RegisterAssetType("MovieProject", AssetTypeOption.FileAsset
                                                            | AssetTypeOption.ProjectAsset
                                                            | AssetTypeOption.DocumentAsset
                                                            | AssetTypeOption.Previewable, (s) =>
                    {
                        if (!s.ToLower().EndsWith(ProjectFileTypes.ProjectExt))
                            return false;
                        var dm = PublicInterface.Get<IDocumentManager>();
                        if (dm == null)
                            return false;

                        String docClass;
                        dm.QueryDocumentClass(s, out docClass);
                        return (docClass == ProjectFileTypes.SequenceProjectFileType);
                    });
        }

        /// <summary>
        /// On shutdown, the temporary project files left in the temp documents folder are deleted.
        /// </summary>
        public override Error ShutDown()
        {
            var fsip = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
            if (fsip != null)
            {
                string tempDir = fsip.TempDocumentsFolder;
                if (tempDir != null && System.IO.Directory.Exists(tempDir))
                {
                    // Only files in the top level of the temp folder whose names end in the
                    // lowercased extended project extension are removed. A null or missing folder
                    // skips deletion.
                    string[] projs = System.IO.Directory.GetFiles(tempDir, "*" + ProjectFileTypes.ProjectFileTypeExtended.ToLower());
                    foreach (string proj in projs)
                    {
                        System.IO.File.Delete(proj);
                    }
                }
            }
            // The base shutdown runs whether or not any files were found.
            return base.ShutDown();
        }

    }
}
