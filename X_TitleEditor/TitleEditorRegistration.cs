/*
 * Plugs the title editor into the host application's extender framework. GetDependencies reports
 * the services it needs and the one it publishes. Init first checks that four required model
 * interfaces have implementations, returning MandatoryPublishNotPresent before registering
 * anything if one lacks it. It then publishes TitleEditorModel, registers the model and view
 * factories, loads localization and command resources, and registers the title project and menu
 * project asset types. A library filter and thumbnail placeholders are set up only when the
 * library services are present.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia.AssetDb;
using System.Windows;
using System;
using System.Text;

namespace TitleEditorNS
{
    public class TitleEditorRegistration : ExtenderRegistration
    {
        public TitleEditorRegistration()
        {
        }

        public override ExtenderRegistration.Error GetDependencies(out string[] depending, out string[] publishing)
        {

            // Both out parameters receive the static arrays themselves, not copies, so every
            // caller sees the same array instances.
            depending = TitleEditorRegistration.dependon;
            publishing = TitleEditorRegistration.publish;

            return Error.NoError;
        }


        private static string[] dependon = new string[] {
			"MediaBrowserComponents",
			"ITitlePlayerModel",
			"ILayerListModel",
			"IAttributesPanelModel",
			"IEditorModelManager",
			"ITransportModel",
			"ILinkedToolTip"
		};

        private static string[] publish = new string[] {
			"ITitleEditorModel"
			};

        public override ExtenderRegistration.Error Init()
        {

            /* The ExtenderRegistration abstract class defines some 
			 * virtual function that can be overridden in derived classes. 
			 * If you have functions that must happen things like 
			 * connecting to another services or obtaining configuration 
			 * should be done here.
			 * */
            Type implClass;
            // These four checks run before any registration, so a failing Init leaves nothing
            // registered; IEditorModelManager and ILinkedToolTip from the dependency list are not
            // checked here.
            if (!ClassTypeImplementingInterface.Find<ITitlePlayerModel>(out implClass))
            {
                return ExtenderRegistration.Error.MandatoryPublishNotPresent;
            }
            if (!ClassTypeImplementingInterface.Find<IAttributesPanelModel>(out implClass))
            {
                return ExtenderRegistration.Error.MandatoryPublishNotPresent;
            }
            if (!ClassTypeImplementingInterface.Find<ILayerListModel>(out implClass))
            {
                return ExtenderRegistration.Error.MandatoryPublishNotPresent;
            }
            if (!ClassTypeImplementingInterface.Find<ITransportModel>(out implClass))
            {
                return ExtenderRegistration.Error.MandatoryPublishNotPresent;
            }
            ClassTypeImplementingInterface.Publish<ITitleEditorModel>(typeof(TitleEditorModel));


            RegisterModelFactory();

            ModelViewManager.RegisterView(new TitleEditorViewFactory());

            // Merged into the application-wide resources, so its keys are reachable from any
            // element in the application.
            ResourceDictionary rd3 = new ResourceDictionary();
            rd3.Source = new Uri("pack://application:,,,/X_TitleEditor;Component/LocalizationDictionary.xaml", UriKind.Absolute);
            Application.Current.Resources.MergedDictionaries.Add(rd3);



            ResourceDictionary commandResources = new ResourceDictionary();
            commandResources.Source = new Uri("pack://application:,,,/X_TitleEditor;component/TitleEditorCommands.xaml", UriKind.Absolute);
            // The view command list is registered as is; the static list is also attached to the
            // TitleEditorModelFactory type, which exposes the static NewTitleCommand.
            CommandRegistry.RegisterCommandList((ViewCommandList)commandResources["TitleEditorViewCommands"]);
            CommandRegistry.AddCommands((ViewCommandList)commandResources["TitleEditorStaticCommands"], typeof(TitleEditorModelFactory));
            // Registered with the whole application, the keyboard page lists it.
            CommandRegistry.RegisterCommandList((ViewCommandList)commandResources["TitleEditorStaticCommands"]);


            IAssetTypeRegistry assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
            // MenuProject holds the id returned for the title project type; it is reused below for
            // the library filter and the project thumbnail, while the id returned for the menu
            // project type is not kept.
            uint MenuProject = RegisterProjectType(assetTypeRegistry);


            // Files count as menu projects when their name ends with the menu file type, compared
            // in lower case so letter case is ignored.
            assetTypeRegistry.RegisterAssetType(TitleEditorAssetTypes.MenuProject, AssetTypeOption.AssetType_ShowCreationMenu | AssetTypeOption.AssetType_StoreObject | AssetTypeOption.MustInstantiateBeforeUsed,
            filename => filename.ToLower().EndsWith(TitleEditorAssetTypes.MenuFileType.ToLower()));

            // Optional service: without a rich library model no title filter is added, and Init
            // still succeeds.
            IRichLibraryModel richLibraryModel = PublicInterface.Get<IRichLibraryModel>();
            if (richLibraryModel != null)
            {
                //set up an infotip
                string infoTipCaption = StringTranslator.GetString("Titler.Titles.Filter.ToolTip.Caption");
                string infoTipText = StringTranslator.GetString("Titler.Titles.Filter.ToolTip.Content");
                ILinkedToolTip infoTip = ClassTypeImplementingInterface.CreateInstance<ILinkedToolTip>();
                infoTip.LinkedTooltipCaption = infoTipCaption;
                infoTip.LinkedTooltipContent = infoTipText;
                infoTip.LinkedTooltipMediaCaption = StringTranslator.GetString("HelpTool.LinkedInfotips.Link1_Caption");
                infoTip.LinkedTooltipMediaLink = StringTranslator.GetString("HelpTool.LinkedInfotips.Lesson_10_1.Link");
                // The filter groups title assets and title projects under the creative elements
                // group, using the info tip caption and text both as plain hints and in the linked
                // tooltip.
                richLibraryModel.LibraryModel.RegisterCustomFilter
                (   new CustomFilterDescription
                    (   new AssetTypeSet(AssetDbHelper.GetTypeId(TitleEditorAssetTypes.Title), MenuProject),
                        new CustomFilterUiHints
                        (   StringTranslator.GetString("Titler.Titles"),
                            "Skin_CreativeElementsTitles_Geometry",
                            infoTipCaption,
                            infoTipText,
                            CustomFilterUiHints.MainGroup.CreativeElements,
                            infoTip
                        )
                    )
                );
            }

            // Also optional; assigns placeholder thumbnails from application resources, one for
            // titles and one for title projects.
            IMediaLibraryViewConfig mediaLibraryViewConfig = PublicInterface.Get<IMediaLibraryViewConfig>();
            if (mediaLibraryViewConfig != null)
            {
                //set up inslate for titles
                mediaLibraryViewConfig.SetThumbnailPlaceholderFromAppResources(
                    new AssetTypeSet(AssetDbHelper.GetTypeId("Title")),
                    "Skin02_LibThumbTitles_Image");

                //set up inslate for title projects
                mediaLibraryViewConfig.SetThumbnailPlaceholderFromAppResources(
                    new AssetTypeSet(MenuProject),
                    "Skin02_LibThumbProjects_Image");
            }

            return ExtenderRegistration.Error.NoError;
        }

        /// <summary>
        /// Registers the title editor's model factory with the editor model manager, when one is
        /// published.
        /// </summary>
        public static void RegisterModelFactory()
        {
            IEditorModelManager ModelManager = PublicInterface.Get<IEditorModelManager>();
            if (ModelManager != null)
            {
                ModelManager.RegisterEditorModel(new TitleEditorModelFactory());
            }
        }

        /// <summary>
        /// Registers the title project asset type (files with the title file extension) and
        /// returns its id.
        /// </summary>
        public static uint RegisterProjectType(IAssetTypeRegistry assetTypeRegistry)
        {
            // The file test lowercases both the file name and the title file type, so a name
            // ending in the extension in any letter case matches.
            return assetTypeRegistry.RegisterAssetType(TitleEditorAssetTypes.TitleProject, AssetTypeOption.AssetType_ShowCreationMenu | AssetTypeOption.AssetType_StoreObject | AssetTypeOption.MustInstantiateBeforeUsed,
            filename => filename.ToLower().EndsWith(TitleEditorAssetTypes.TitleFileType.ToLower()));
        }
    }
}
