using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using MV = Braveren.AppFramework.WPF;
using IDB = Braveren.TaltaNia.AssetDb;

using Braveren.NGStudio.Api;
using MovieEditorNS;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia;
using System.IO;

namespace Braveren.NGStudio.Editors.DVDEditorNS
{
    /// <summary>
    /// Registration specific to the DVD editor
    /// </summary>
    public class DVDEditorRegistration : ExtenderRegistration
    {
        #region ExtenderRegistration implementation
        /// <summary>
        /// All extenders this class is dependent on
        /// </summary>
        private static string[] dependon = new string[]{        
										    "IDVDMenuListModel",         // needed for disc menu drag and drop
										    "IDVDChapterListModel",         // needed for disc menu drag and drop
										    "IDVDToolbarModel",         // needed for disc toolbar drag and drop
										    "IEditorModelManager",		// needed for registering ourself
										    "MediaBrowserComponents",	// needed for instantiating
										    "IBasePlayerModel",		    // needed for track integration
										    "ITransportModel",          // needed to copy timeline In/Out to thumbnail IN/OUT
										    "ITimelineModel",		    // needed to look at IsDraggedOver in DVDtrack
											"IStorylineModel",			// needed for track integration
										    "ITrimEditorModel",	        // needed for loading and saving
										    "IAssetTypeRegistry"};      // needed for asset registration
                                			

        /// <summary>
        /// Hands the host the dependency and publish lists so it can order loading before Init
        /// runs.
        /// </summary>
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        /// <summary>
        /// All the interfaces that this class publishes
        /// </summary>
        private static string[] publish = new string[] {"IDVDEditorModel", "IConvertDVDToSequence"};


        internal static CustomFilterDescription DiscMenuFilter { get; private set; }


		/// <summary>
		/// Called by the extender host when all required extenders are loaded. 
		/// Gives this class a chance to publish the interfaces it supports and finish setting itself up.
		/// </summary>
		public override Error Init()
		{
			// Published before the feature check, so creating a disc from a sequence works even
			// when the editor itself is disabled.
			ClassTypeImplementingInterface.Publish<ICreateDVDFromSequence>(typeof(CreateDVDFromSequence));

			// Also published before the feature check, for the same reason.
			PublicInterface.Publish<IConvertDVDToSequence>(new ConvertDVDToSequence());

			// Respect feature state.
			IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
			// A disabled feature still reports success: the editor, asset types, filters and
			// commands are simply not registered.
			if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.ME_DVD))
			{
				return Error.NoError;
			}

			// The internal contructor checks any interfaces it tries to call.
			// If something is missing we should fail to initialize.
			Type T;
			// Each missing implementation aborts Init before anything is published or registered,
			// so no partial setup is left behind.
			if (!ClassTypeImplementingInterface.Find<IRichLibraryModel>(out T))
				return Error.MandatoryPublishNotPresent;
			if (!ClassTypeImplementingInterface.Find<IBasePlayerModel>(out T))
				return Error.MandatoryPublishNotPresent;
			if (!ClassTypeImplementingInterface.Find<ITransportModel>(out T))
				return Error.MandatoryPublishNotPresent;
			if (!ClassTypeImplementingInterface.Find<ITimelineModel>(out T))
				return Error.MandatoryPublishNotPresent;
			if (!ClassTypeImplementingInterface.Find<IStorylineModel>(out T))
				return Error.MandatoryPublishNotPresent;
			if (!ClassTypeImplementingInterface.Find<ITrimEditorModel>(out T))
				return Error.MandatoryPublishNotPresent;
			if (!ClassTypeImplementingInterface.Find<IDVDMenuListModel>(out T))
				return Error.MandatoryPublishNotPresent;
			if (!ClassTypeImplementingInterface.Find<IDVDChapterListModel>(out T))
				return Error.MandatoryPublishNotPresent;
			if (!ClassTypeImplementingInterface.Find<IDVDToolbarModel>(out T))
				return Error.MandatoryPublishNotPresent;

			// Only the DvdEditorModel implements this interface.
			// All other code is looking for this common interface.
			ClassTypeImplementingInterface.Publish<IDVDEditorModel>(typeof(DVDEditorModel));

			// Make these styles available to the entire application.
			ResourceDictionary localizationDictionary = new ResourceDictionary { Source = new Uri("pack://application:,,,/X_DVDEditor;Component/LocalizationDictionary.xaml", UriKind.Absolute) };
			// Merged into the application resources so every window can resolve these strings, not
			// just editor views.
			System.Windows.Application.Current.Resources.MergedDictionaries.Add(localizationDictionary);

			RegisterModelFactory();

			ModelViewManager.RegisterView(new DVDEditorViewFactory());

			IDB.IAssetTypeRegistry Registry = PublicInterface.Get<IDB.IAssetTypeRegistry>();

			uint dvdProjectType = RegisterProjectType(Registry);


			// Bundles are recognised by extension alone, ignoring case.
			uint bundleType = Registry.RegisterAssetType(DVDEditorAssetTypes.DVDProjectBundleAssetName, AssetTypeOption.MEDIALIB_ROOT,
				delegate(string filename)
				{
					return filename.EndsWith(ProjectFileTypes.DVDBundleFileTypeExtended, StringComparison.InvariantCultureIgnoreCase);
				});

			// Make a custom filter for the dvd project types. Only this editor would use the dvd project types.

            IRichLibraryModel model = PublicInterface.Get<IRichLibraryModel>();
            if (null != model)
            {
                // The project filter covers both projects and bundles, so one library filter lists
                // both.
                model.LibraryModel.RegisterCustomFilter(new CustomFilterDescription(
                    new AssetTypeSet(new uint[] { dvdProjectType, bundleType }),
					new CustomFilterUiHints(StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.ProjectTypeLabel"), "Skin02_BraverenDiscProject_Geometry", null, null, default(CustomFilterUiHints.MainGroup), null)));
            }

			//Create Filter for disc menu projects
			uint[] discMenuAssets = new uint[] { 
				AssetDbHelper.GetTypeId(DVDEditorAssetTypes.DVDMenu), 
				AssetDbHelper.GetTypeId(TitleEditorAssetTypes.MenuProject) };
			AssetTypeSet discMenuFilterSet = new AssetTypeSet(discMenuAssets);
			
            if (null != model)
            {
				// Kept in a static property so other code in the editor can reuse the same menu
				// filter.
				DiscMenuFilter = new CustomFilterDescription(
						discMenuFilterSet,
						new CustomFilterUiHints(StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.Menus"), "Skin_CreativeElementsMenu_Geometry",
							StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.MenusFilterToolTipCaption"),
							StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.MenusFilterToolTipContent")));
				model.LibraryModel.RegisterCustomFilter(DiscMenuFilter);
			}

            IMediaLibraryViewConfig viewConfig = PublicInterface.Get<IMediaLibraryViewConfig>();
            if (viewConfig != null)
            {
				viewConfig.SetThumbnailPlaceholderFromAppResources(discMenuFilterSet, "Skin02_LibThumbMenus_Image");

                viewConfig.SetThumbnailPlaceholderFromAppResources(new AssetTypeSet(new uint[] { dvdProjectType }), "Skin02_LibThumbProjects_Image");
                viewConfig.SetThumbnailPlaceholderFromAppResources(new AssetTypeSet(new uint[] { bundleType }), "Skin02_LibThumbProjectBundles_Image");
            }

            // this resource dictionary is modified by the SkinEditor and 
            // has to be kept in sync with the implementation!
            var viewCommands = new ResourceDictionary { Source = new Uri("pack://application:,,,/X_DvdEditor;component/DVDEditorCommands.xaml", UriKind.Absolute) };
            // Keys must match the entries in the command dictionary; a missing key fails the cast
            // and aborts Init.
            CommandRegistry.RegisterCommandList((ViewCommandList)viewCommands["DVDEditorViewCommands"]);
            CommandRegistry.AddCommands((ViewCommandList)viewCommands["DVDEditorStaticCommands"], typeof(DVDEditorModelFactory));
            // Registered with the whole application, the keyboard page lists them.
            CommandRegistry.RegisterCommandList((ViewCommandList)viewCommands["DVDEditorStaticCommands"]);

			return Error.NoError;
		}

		/// <summary>
		/// Registers the disc editor's model factory with the editor model manager, when one is
		/// published.
		/// </summary>
		public static void RegisterModelFactory()
		{
			IEditorModelManager manager = PublicInterface.Get<IEditorModelManager>();
			if (manager != null)
			{				
				manager.RegisterEditorModel(new DVDEditorModelFactory());
			}
		}

		/// <summary>
		/// Registers the disc project asset type (files with the project extension that the
		/// document manager reads as disc projects) with its label, and returns its id.
		/// </summary>
		public static uint RegisterProjectType(IDB.IAssetTypeRegistry Registry)
		{
            // The filter decides by name first and only asks the document manager for files with
            // the project extension, so other files never pay for the query.
            uint dvdProjectType = Registry.RegisterAssetType(DVDEditorAssetTypes.DVDProject, 
																 AssetTypeOption.REQUIRED_CHILD | AssetTypeOption.TIMELINE_CLIP, delegate(string filename)
				{
					// Must have a project extension.
					if (!filename.ToLower().EndsWith(ProjectFileTypes.ProjectExt))
						return false;

					// Must be the right project type.
					Braveren.TaltaNia.IDocumentManager dm = PublicInterface.Get<Braveren.TaltaNia.IDocumentManager>();

		            // Without a document manager the file's class cannot be checked, so the file
		            // is rejected rather than assumed.
		            if (dm == null)
			            return false;

		            string fileType;
		            dm.QueryDocumentClass(filename, out fileType);
					return fileType == ProjectFileTypes.DVDProjectFileType;
				});
			Registry.SetTypeLabel(dvdProjectType, StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.ProjectTypeLabel"));
			return dvdProjectType;
		}

		public override Error ShutDown() 
		{
			IFolderSettingsInspectorControlPanelModel settings = Braveren.AppFramework.PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
			if (settings != null)
			{
				string dir = settings.TempDocumentsFolder;
				if (dir != null && Directory.Exists(dir))
	            {
					// Removes leftover disc files from the temporary documents folder; a delete
					// failure throws out of ShutDown before the base call runs.
					string[] files = Directory.GetFiles(dir, "*" + ProjectFileTypes.DVDFileTypeExtended);
					foreach (string file in files)
						File.Delete(file);
	            }
			}
            return base.ShutDown();			
		}
		#endregion 
		}
}
