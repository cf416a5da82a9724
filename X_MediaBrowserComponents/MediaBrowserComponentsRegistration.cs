/*
 * Registers the media browser component with the application framework. GetDependencies declares
 * the published services it needs and the names it publishes itself. Init then registers view
 * factories and command lists, merges the component's resources into the application, and creates
 * and publishes the rich library model and its missing media sub model. It also registers custom
 * search filters for effects, transitions and sound effects, and on first launch it seeds presets
 * for them. ShutDown removes the named library model registration that Init added.
 */
using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class MediaBrowserComponentsRegistration : ExtenderRegistration
    {
        /// <summary>
        /// Names of published interfaces that must be available before Init runs, since Init
        /// fetches several of them through PublicInterface.Get.
        /// </summary>
        private static string[] dependon = new string[] {"IAssetDb", "IAssetTypeRegistry", "IEditorModelManager",
                                                         "IPreviewMediaPlayerModel", "IMediaImportTracker",
                                                         "IDesktop", "ILinkedToolTip"};

        /// <summary>
        /// Names this component publishes once initialized; IRichLibraryModel is published in Init.
        /// </summary>
        private static string[] publish = new string[] {"MediaBrowserComponents", "IRichLibraryModel"};

        #region ExtenderRegistration
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            // Both outputs hand out the shared static arrays themselves, not copies.
            depending = dependon;
            publishing = publish;

            return Error.NoError;
        }
        #endregion


        public override Error Init()
        {
            #region MediaLibrary: registration of View generator functions

            // Primary view's, never use the default views!
            ModelViewManager.RegisterView(new MediaLibraryViewFactory());
            ModelViewManager.RegisterView(new HorizontalNavigatorViewFactory());
            ModelViewManager.RegisterView(new HierarchicalTagEditorViewFactory());
            ModelViewManager.RegisterView(new ElasticTagEditorViewFactory());
            ModelViewManager.RegisterView(new AssetInspectorViewFactory());
            ModelViewManager.RegisterView(new GroupTreeViewFactory());

            // Sub view's
            var pixie = PublicInterface.Get<IPixieHandler>();
            // The full-size library view is only registered when this feature is enabled; the
            // other sub views are registered in every case.
            if (pixie.IsFeatureEnabled(PixieFeatureenum.VMediaLibrary))
            {
                ModelViewManager.RegisterView(new FullSizeLibraryViewFactory());
            }

            ModelViewManager.RegisterView(new CompactLibraryViewFactory());
            ModelViewManager.RegisterView(new LowerLibraryViewFactory());
            ModelViewManager.RegisterView(new MediaPlayer.MediaPlayerViewFactory());

            // Detail view's
            ModelViewManager.RegisterView(new DeleteItemsViewFactory());
            ModelViewManager.RegisterView(new ColumnEditTextFieldViewFactory());
            ModelViewManager.RegisterView(new ColumnTextFieldViewFactory());
            ModelViewManager.RegisterView(new ColumnRatingFieldViewFactory());

            // Each command list is loaded from a XAML resource dictionary in this assembly through
            // a pack URI, then fetched by key and cast to ViewCommandList. The keys must match the
            // ones defined in those XAML files.
            var tagViewCommandList = new ResourceDictionary();
            tagViewCommandList.Source = new Uri("pack://application:,,,/X_MediaBrowserComponents;component/Tagging/Helpers/TagEditorViewCommands.xaml", UriKind.Absolute);
            CommandRegistry.RegisterCommandList((ViewCommandList) tagViewCommandList["tagTreeEditorViewCommands"]);
            CommandRegistry.RegisterCommandList((ViewCommandList)tagViewCommandList["elasticTagEditorViewCommands"]);

            var libViewCommandList = new ResourceDictionary();
            libViewCommandList.Source = new Uri("pack://application:,,,/X_MediaBrowserComponents;component/RichLibraryCommon/RichLibraryViewCommands.xaml");
            CommandRegistry.RegisterCommandList((ViewCommandList)libViewCommandList["richLibraryViewCommands"]);
            // Unlike the other lists, the static commands are added against the
            // RichLibraryModelFactory type instead of being registered as their own command list.
            CommandRegistry.AddCommands((ViewCommandList)libViewCommandList["staticRichLibraryViewCommands"], typeof(RichLibraryModelFactory));

            var groupTreeCommandList = new ResourceDictionary();
            groupTreeCommandList.Source = new Uri("pack://application:,,,/X_MediaBrowserComponents;component/AssetGroupTree/GroupTreeViewCommands.xaml");
            CommandRegistry.RegisterCommandList((ViewCommandList)groupTreeCommandList["groupTreeViewCommands"]);

            #endregion

            // resources
            var avdidResources = new ResourceDictionary();
            avdidResources.Source = new Uri("pack://application:,,,/X_MediaBrowserComponents;component/Resources.xaml", UriKind.Absolute);
            // Merging into Application.Current.Resources makes these resources resolvable from any
            // view in the application, not only from this component's own views.
            Application.Current.Resources.MergedDictionaries.Add(avdidResources);

            // create and initialize the model
            var libModel = new RichLibraryModel();
            // The model is published before its nested model and factory are set up, and before
            // Initialize runs.
            PublicInterface.Publish<IRichLibraryModel>(libModel);
            PublicInterface.Publish<IMediaLibraryViewConfig>(MediaLibraryViewConfig.Instance);

            // create and initialize the sub model
            var missingMediaModel = new MissingMediaModel();
            PublicInterface.Publish<IMissingMediaModel>(missingMediaModel);
            // The missing media model is published on its own and also nested in the library
            // model, so both the interface lookup and the library reach the same instance.
            libModel.AddNestedModel(missingMediaModel);

            // register missing media views and initialize missing media model
            ModelViewManager.RegisterView(new RelinkMissingMediaViewFactory());

            // register this model so other component can use it
            var desktop = PublicInterface.Get<IDesktop>();
            RegisterModelFactory();

            // These calls map each interface to a concrete type, so that other code can create
            // instances by interface.
            ClassTypeImplementingInterface.Publish<IRichLibraryModel>(typeof(RichLibraryModel));
            ClassTypeImplementingInterface.Publish<IMediaLibraryModel>(typeof(MediaLibraryModel));
            ClassTypeImplementingInterface.Publish<IAssetInspectorModel>(typeof(AssetInspectorModel));

            // The name registered here is the one ShutDown unregisters, so the two strings must
            // stay equal.
            TAUManager.RegisterObject("MainLibraryModel", libModel);
            MVCInfo info = new MVCInfo();
            libModel.Initialize(info);

            #region define custom search filters for Media browser

            // Registers an effect asset type that matches file names by a case-insensitive suffix
            // check, since both sides are lowercased before EndsWith.
            var videoEffectType = PublicInterface.Get<IAssetTypeRegistry>().RegisterAssetType("EffectComposition", AssetTypeOption.FxAsset, filename =>
                (filename.ToLower().EndsWith(".EffectComposition.AXP".ToLower())));

            // Assets of the effect type get this application resource as their thumbnail
            // placeholder.
            MediaLibraryViewConfig.Instance.SetThumbnailPlaceholderFromAppResources(new AssetTypeSet(videoEffectType), "Skin02_LibThumbEffects_Image");

            // tooltip for effects search filter
            string titleToolTipEffect = StringTranslator.GetString("customFilterLabelEffectsToolTipCaptionString");
            string contentToolTipEffect = StringTranslator.GetString("customFilterLabelEffectsToolTipContentString");
            var infoButton = ClassTypeImplementingInterface.CreateInstance<ILinkedToolTip>();
            infoButton.LinkedTooltipCaption = titleToolTipEffect;
            infoButton.LinkedTooltipContent = contentToolTipEffect;
            infoButton.LinkedTooltipMediaCaption = StringTranslator.GetString("HelpTool.LinkedInfotips.Link1_Caption");
            infoButton.LinkedTooltipMediaLink = StringTranslator.GetString("HelpTool.LinkedInfotips.Lesson_12_4.Link");

            // The effects filter covers two asset types together: the type id looked up as
            // "Filter" and the effect type registered above.
            var custFilterEffects = new CustomFilterDescription(new AssetTypeSet(AssetDbHelper.GetTypeId("Filter"), videoEffectType),
                new CustomFilterUiHints(StringTranslator.GetString("customFilterLabelEffectsString"),
                                        "Skin_CreativeElementsEffects_Geometry", titleToolTipEffect, contentToolTipEffect,
                                        CustomFilterUiHints.MainGroup.CreativeElements, infoButton));
            libModel.LibraryModel.RegisterCustomFilter(custFilterEffects);

            // tooltip for transitions search filter
            titleToolTipEffect = StringTranslator.GetString("customFilterLabelTransitionsToolTipCaptionString");
            contentToolTipEffect = StringTranslator.GetString("customFilterLabelTransitionsToolTipContentString");
            infoButton = ClassTypeImplementingInterface.CreateInstance<ILinkedToolTip>();
            infoButton.LinkedTooltipCaption = titleToolTipEffect;
            infoButton.LinkedTooltipContent = contentToolTipEffect;
            infoButton.LinkedTooltipMediaCaption = StringTranslator.GetString("HelpTool.LinkedInfotips.Link1_Caption");
            infoButton.LinkedTooltipMediaLink = StringTranslator.GetString("HelpTool.LinkedInfotips.Lesson_11_7.Link");
            // The transitions tooltip has a second, "more info" link that the effects tooltip
            // lacks.
            infoButton.LinkedTooltipMoreInfoCaption = StringTranslator.GetString("HelpTool.LinkedInfotips.Link2_Caption");
            infoButton.LinkedTooltipMoreInfoLink = StringTranslator.GetString("HelpTool.LinkedInfotips.Lesson_11_8.Link");

            var custFilterTransitions = new CustomFilterDescription(new AssetTypeSet(AssetDbHelper.GetTypeId("Transition")),
                new CustomFilterUiHints(StringTranslator.GetString("customFilterLabelTransitionsString"),
                                        "Skin_CreativeElementsTransitions_Geometry", titleToolTipEffect, contentToolTipEffect,
                                        CustomFilterUiHints.MainGroup.CreativeElements, infoButton));
            libModel.LibraryModel.RegisterCustomFilter(custFilterTransitions);

            // The sound effects filter narrows audio assets by the FromSoundLibrary status flag,
            // and it has no linked tooltip button.
            var custFilterSoundEffects = new CustomFilterDescription(new AssetTypeSet("SoundEffects", AssetDbHelper.GetTypeId("Audio")),
                DbRecordStatusFlags.FromSoundLibrary,
                new CustomFilterUiHints(StringTranslator.GetString("customFilterLabelSoundEffectsString"),
                                        "Skin02_TLMusic_Geometry",
                                        StringTranslator.GetString("customFilterLabelSoundEffectsToolTipCaptionString"),
                                        StringTranslator.GetString("customFilterLabelSoundEffectsToolTipContentString")));

            libModel.LibraryModel.RegisterCustomFilter(custFilterSoundEffects);
            #endregion

            // Init ActivePreset+Custom items from Settings
            // Note: Can't init from the Settings within the model, since the settings
            // do not exist at this point
            if (desktop.IsFirstLaunch)
            {
                // On first launch the active preset name is read after loading settings, so it can
                // be restored once the three new presets have each been activated with their
                // filter.
                libModel.InitFromSettings("MediaLibrary2");
                var activePresetName = libModel.ActivePresetName;

                var effInd = libModel.AddNewPreset();
                libModel.ActivatePreset(effInd, custFilterEffects);
                var tranInd = libModel.AddNewPreset();
                libModel.ActivatePreset(tranInd, custFilterTransitions);
                var soundInd = libModel.AddNewPreset();
                libModel.ActivatePreset(soundInd, custFilterSoundEffects);

                // activate initial/default filter
                libModel.ActivatePreset(activePresetName);
            }

            return Error.NoError;
        }

        /// <summary>
        /// Registers the library's model factory (RichLibraryModelFactory) with the editor model
        /// manager, when one is published.
        /// </summary>
        public static void RegisterModelFactory()
        {
            var editorManager = PublicInterface.Get<IEditorModelManager>();
            if (editorManager != null)
                editorManager.RegisterEditorModel(new RichLibraryModelFactory());
        }

        public override Error ShutDown()
        {
            TAUManager.UnregisterObject("MainLibraryModel");

            return base.ShutDown();
        }
    }
}
