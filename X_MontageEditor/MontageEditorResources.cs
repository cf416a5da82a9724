/*
 * Registers the montage editor with the host framework and decides which objects it can edit. Init
 * merges the editor's XAML resources into the application and publishes MontageEditorModel as the
 * IMontageEditorModel implementation. It then registers both factories and adds a media-browser
 * filter for montage assets, with a tooltip and a thumbnail placeholder.
 * MontageEditorModelFactory.GetRanking uses IsMontage to check whether an object's video operator
 * is in the montage category. MontageEditorViewFactory then pairs a MontageEditorView with any
 * MontageEditorModel.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.ElromexTools;
using System.Linq;
using System.Windows;
using System;

namespace MontageEditor
{
	public class MontageEditorModelFactory : IEditorModelFactory
	{
		/// <summary>
		/// The command sequence is created under ParentCommandSequence, so the editor's commands
		/// nest in the caller's sequence; objData is stored as passed.
		/// </summary>
		public IEditorModel Create (object objData, string Hint, ICommandSequence ParentCommandSequence)
		{
			MontageEditorModel model	= new MontageEditorModel();
			model.CreateCommandSequence("MontageEditor Sequence", ParentCommandSequence);
			model.objData = objData;
			return model;
		}

		public string EditorName { get { return "Montage editor"; } }

		/// <summary>
		/// A hint containing "montage" in any letter case wins without looking at the data; for
		/// example "OpenMontage" lowers to "openmontage" and returns PerfectMatch. An
		/// IObjectsInDocument is resolved to its object: a non-montage is MisMatch, a montage
		/// without an effect is PerfectMatch unless the hint contains "Effects", and other montages
		/// are GoodMatch. Any other data is MisMatch.
		/// </summary>
		public EditorModelRanking GetRanking(object ObjData, string Hint)
		{
			if (Hint != null && Hint.ToLower().Contains("montage"))
			{
				return EditorModelRanking.PerfectMatch;
			}
			if (ObjData is IObjectsInDocument)
			{
				IObjectsInDocument	viewingParams		= ObjData as IObjectsInDocument;
				IObjectSnapshot		listItem			= viewingParams.Document.GetObject (viewingParams.ObjectID);
				IQueryInterface		viewedObjectQIAccess= listItem.As<IQueryInterface>();

				if (!IsMontage (viewedObjectQIAccess))
				{
					return EditorModelRanking.MisMatch;
				}
				if (!viewingParams.ContainsEffect)
				{
					// Unlike the "montage" test above, this match is case-sensitive.
					if (Hint == null || !Hint.Contains("Effects"))
					{
						return EditorModelRanking.PerfectMatch;
					}
				}
				return EditorModelRanking.GoodMatch;
			}
			return EditorModelRanking.MisMatch;
		}

		public bool CanOpenWhenAdded(object objData, string Hint)
		{
			return false;
		}

		/// <summary>
		/// objData is cast directly rather than resolved through a document as in GetRanking, so
		/// data that is not itself an IQueryInterface gives false.
		/// </summary>
		public bool CanOpenFromContextMenu (object objData, string Hint)
		{
			return IsMontage(objData as IQueryInterface);
		}

		public string DataName
		{
			get 
			{ 
				return StringTranslator.GetString("MontageEditor.Montage"); 
			} 
		}

		/// <summary>
		/// Reads the clip's video operator property and asks the operator manager for its type
		/// description, first by operator ID. Each missing interface, property, manager or
		/// description ends in false.
		/// </summary>
		private bool IsMontage (IQueryInterface clip)
		{
			if (clip == null)
			{
				return false;
			}
			
			IAccessProperty properties = clip.As<IAccessProperty>();

			if (properties == null)
			{
				return false;
			}

			IOperatorProperty operatorProperty = properties.GetProperty(SourceCategories.Video);

			if (operatorProperty == null)
			{
				return false;
			}

			IOperatorManager	operatorManager		= PublicInterface.Get<IOperatorManager>();
			
			if (operatorManager == null)
			{
				return false;
			}

			IOperatorTypeDescription operatorDescription	= operatorManager.GetOperatorTypeDescription (operatorProperty.ID);

			if (operatorDescription != null)
			{
				return operatorDescription.Category == OperatorCategory.Montage;
			}
			else
			{
				// When the ID is unknown to the manager, the description is built from the
				// property's full XML instead.
				System.Xml.XmlDocument doc = properties.GetFullPropertyXML(SourceCategories.Video);

				if (doc != null)
				{
					operatorDescription = operatorManager.GetOperatorTypeDescription (doc);

					if (operatorDescription != null)
					{
						return operatorDescription.Category == OperatorCategory.Montage;
					}
				}
			}

			return false;
		}
	}

	public class MontageEditorViewFactory : IViewFactory
	{
		public IView Create (IModel model, MvViewHint hint)
		{
			return new MontageEditorView();
		}

		/// <summary>
		/// IsAssignableFrom also accepts subclasses of MontageEditorModel; model must not be null,
		/// since GetType is called on it.
		/// </summary>
		public MvRanking GetRanking (IModel model, MvViewHint hint)
		{
			if (typeof(MontageEditorModel).IsAssignableFrom (model.GetType()))
				return MvRanking.PerfectMatch;
			else
				return MvRanking.MisMatch;
		}
	}
	
	
	/// <summary>
	/// provides data needed from bsl to make the module work
	/// </summary>
	public class MontageEditorRegistration : ExtenderRegistration	
	{
		/// <summary>
		/// Returned by GetDependencies as the names this extender depends on.
		/// </summary>
		private static string[] dependon =
		{
			"MediaBrowserComponents",
			"IEditorModelManager",
			"IPreviewMediaPlayerModel",
			"MediaBrowserComponents",
			"ILinkedToolTip"
		};

		private static string[] publish =
		{
			"IMontageEditor"
		};

		public override Error GetDependencies (out string[] depending, out string[] publishing)
		{
			depending	= dependon;
			publishing	= publish;

			return Error.NoError;
		}

		/// <summary>
		/// Merging Resources.xaml into Application.Current.Resources makes its keys resolvable from
		/// any element in the application.
		/// </summary>
		public override Error Init()
		{
            ResourceDictionary dic2 = new ResourceDictionary();
            dic2.Source = new Uri("pack://application:,,,/X_MontageEditor;Component/Resources.xaml", UriKind.Absolute);
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(dic2);

			ClassTypeImplementingInterface.Publish<IMontageEditorModel>	(typeof(MontageEditorModel));
			RegisterModelFactory();

			ModelViewManager.RegisterView (new MontageEditorViewFactory());

			/* Define asset type filter for the media browser */
			AssetTypeSet montageFilterTypes = new AssetTypeSet (AssetDbHelper.GetTypeId ("Montage"));

			string name							= StringTranslator.GetString ("MNS.Montages");
			string linkedToolTipTitle			= StringTranslator.GetString ("MNS.MontageTemplates");
			string linkedToolTipContent			= StringTranslator.GetString ("MNS.EasyCreate");
			ILinkedToolTip linkedToolTip		= ClassTypeImplementingInterface.CreateInstance<ILinkedToolTip>();
			linkedToolTip.LinkedTooltipCaption	= linkedToolTipTitle;
			linkedToolTip.LinkedTooltipContent	= linkedToolTipContent;
			linkedToolTip.LinkedTooltipMediaCaption	= StringTranslator.GetString ("HelpTool.LinkedInfotips.Link1_Caption");
			linkedToolTip.LinkedTooltipMediaLink	= StringTranslator.GetString ("HelpTool.LinkedInfotips.Lesson_09_1.Link");

			CustomFilterUiHints uiHint          = new CustomFilterUiHints (name, "Skin_CreativeElementsMontage_Geometry", linkedToolTipTitle, linkedToolTipContent, CustomFilterUiHints.MainGroup.AllMedia, linkedToolTip);
			CustomFilterDescription desc        = new CustomFilterDescription (montageFilterTypes, uiHint);
			IRichLibraryModel richLibraryModel  = PublicInterface.Get<IRichLibraryModel>();
            
			// Both library services are optional; when one is not published, its step is skipped
			// and Init still returns NoError.
			if (richLibraryModel != null) 
			{
				richLibraryModel.LibraryModel.RegisterCustomFilter (desc);
			}

			IMediaLibraryViewConfig viewConfig = PublicInterface.Get<IMediaLibraryViewConfig>();

			if (viewConfig != null) 
			{
				viewConfig.SetThumbnailPlaceholderFromAppResources (montageFilterTypes, "Skin02_LibThumbMontage_Image");
			}
          
			return Error.NoError;
		}

		/// <summary>
		/// Registers the montage editor's model factory with the editor model manager, when one is
		/// published.
		/// </summary>
		public static void RegisterModelFactory()
		{
			IEditorModelManager		modelManager						= PublicInterface.Get<IEditorModelManager>();
			
			if (modelManager != null) 
			{
				modelManager.RegisterEditorModel (new MontageEditorModelFactory());
			}
		}
	}
}
