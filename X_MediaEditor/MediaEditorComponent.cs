/*
 * Registers the media editor as an extension. It declares the interfaces it depends on and
 * publishes, then Init does the setup in order. Init merges the editor's resources into the
 * application and loads command lists from XAML dictionaries. It drops audio and video commands
 * whose feature is disabled in IPixieHandler and renumbers their gesture keys before registering
 * them. Then it publishes model implementation types, registers the view factories and finally
 * registers the editor model factory.
 */
using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.ElromexTools;

namespace MediaEditor
{
	public class MediaEditorComponent : ExtenderRegistration
	{
		public MediaEditorComponent()
		{
		}
		
		/// <summary>
		/// Both out arrays are the static fields below, so every caller receives the same array
		/// instances.
		/// </summary>
		public override Error GetDependencies(out string[] depending, out string[] publishing)
		{
			depending = dependon;
			publishing = publish;
			return Error.NoError;
		}
		
		/// <summary>
		/// Keeps an audio command unless IPixieHandler reports its feature as disabled; with no
		/// IPixieHandler published, every command is kept.
		/// </summary>
		private ViewCommandList PixieCheckAudioViewCommands(ViewCommandList audio)
		{
			IPixieHandler Pixie = PublicInterface.Get<IPixieHandler>();
			ViewCommandList vcl = new ViewCommandList();
			//HACK Richtige Keys auf das Audiotab legen
			int idx = 0;
			
			foreach (ViewCommand vc in audio)
			{
				if (vc.Name == "AudioEditor.DeEsser" && Pixie != null && !Pixie.IsFeatureEnabled(PixieFeatureenum.PixieFeature_DeEsser))
					continue;
				if (vc.Name == "AudioEditor.Expander" && Pixie != null && !Pixie.IsFeatureEnabled(PixieFeatureenum.PixieFeature_AudioTrkLevel))
					continue;
				if (vc.Name == "AudioEditor.WaveformCommand" && Pixie != null && !Pixie.IsFeatureEnabled(PixieFeatureenum.PixieFeature_OscilloscopeDisplay))
					continue;
				if (vc.Name == "AudioEditor.FrequencyCommand" && Pixie != null && !Pixie.IsFeatureEnabled(PixieFeatureenum.PixieFeature_OscilloscopeDisplay))
					continue;
				if (vc.Name == "AudioEditor.DeNoise" && Pixie != null && !Pixie.IsFeatureEnabled(PixieFeatureenum.PixieFeature_DeNoise))
					continue;
				if (vc.Name == "ClipEditor.SaveEffectCompositionCommand" && Pixie != null && !Pixie.IsFeatureEnabled(PixieFeatureenum.PixieFeature_AudioSuitesEnhancements))
					continue;
				if (vc.Name == "ClipEditor.Solo" && Pixie != null && !Pixie.IsFeatureEnabled(PixieFeatureenum.PixieFeature_SetSolo))
					continue;
				if (vc.Name == "ClipEditor.ToggleMarker" && Pixie != null && !Pixie.IsFeatureEnabled(PixieFeatureenum.PixieFeature_AddMarkerSetMarkPoints))
					continue;
					
				// Key values 35 to 43 are D1 to D9 in the WPF Key enumeration. Kept commands in
				// that range are renumbered from D1 in list order, so skipped commands leave no
				// gaps. For example, if the first command was D1 and is dropped, the second,
				// formerly D2, becomes D1. The gesture object is changed in place.
				if (vc.ContextGestures.Count > 0)
				{
					var gesture = vc.ContextGestures[0];
					
					if (gesture != null && 35 <= (int)gesture.Key && (int)gesture.Key<= 43)
					{
						gesture.Key = (System.Windows.Input.Key)(35 + idx);
						idx++;
					}
				}
				vcl.Add(vc);
			}
			return vcl;
		}
		
		/// <summary>
		/// Applies the same filtering and D1 to D9 renumbering to video commands, but checks only
		/// the Solo and ToggleMarker features.
		/// </summary>
		private ViewCommandList PixieCheckVideoViewCommands(ViewCommandList video)
		{
			IPixieHandler Pixie = PublicInterface.Get<IPixieHandler>();
			ViewCommandList vcl = new ViewCommandList();
			//HACK Richtige Keys auf das Videotab legen
			int idx = 0;
			
			foreach (ViewCommand vc in video)
			{
				if (vc.Name == "ClipEditor.Solo" && Pixie != null && !Pixie.IsFeatureEnabled(PixieFeatureenum.PixieFeature_SetSolo))
					continue;
				if (vc.Name == "ClipEditor.ToggleMarker" && Pixie != null && !Pixie.IsFeatureEnabled(PixieFeatureenum.PixieFeature_AddMarkerSetMarkPoints))
					continue;
				
				if (vc.ContextGestures.Count > 0)
				{
					var gesture = vc.ContextGestures[0];
					
					// The counter starts at zero for each list, so audio and video commands are
					// numbered independently.
					if (gesture != null && 35 <= (int)gesture.Key && (int)gesture.Key <= 43)
					{
						gesture.Key = (System.Windows.Input.Key)(35 + idx);
						idx++;
					}
				}
				vcl.Add(vc);
			}
			return vcl;
		}

		
		public override Error Init()
		{
			// Add resource dictionaries to Application
			System.Windows.ResourceDictionary resources = new System.Windows.ResourceDictionary();
			// Merging into the application's dictionaries makes these resources reachable from any
			// later resource lookup in the application.
			resources.Source = new System.Uri("pack://application:,,,/X_MediaEditor;Component/Resources.xaml", System.UriKind.Absolute);
			System.Windows.Application.Current.Resources.MergedDictionaries.Add(resources);

			// Audio/Video Editor Commands
			System.Windows.ResourceDictionary ClipEditorAVViewCommandResources = new System.Windows.ResourceDictionary();
			ClipEditorAVViewCommandResources.Source = new System.Uri("pack://application:,,,/X_MediaEditor;component/SubEditors/AV/ClipEditorAVCommands.xaml", System.UriKind.Absolute);
			// Only the audio and video lists are filtered; the image, pan-and-zoom and main editor
			// lists below are registered as loaded.
			CommandRegistry.RegisterCommandList(PixieCheckVideoViewCommands((ViewCommandList)ClipEditorAVViewCommandResources["ClipEditorVCommands"]));
			CommandRegistry.RegisterCommandList(PixieCheckAudioViewCommands((ViewCommandList)ClipEditorAVViewCommandResources["ClipEditorACommands"]));
			
			// Image Editor Commands
            System.Windows.ResourceDictionary ClipEditorImgViewCommandResources = new System.Windows.ResourceDictionary();
            ClipEditorImgViewCommandResources.Source = new System.Uri("pack://application:,,,/X_MediaEditor;component/SubEditors/Image/ClipEditorImgCommands.xaml", System.UriKind.Absolute);
            CommandRegistry.RegisterCommandList((ViewCommandList)ClipEditorImgViewCommandResources["ClipEditorImgCommands"]);
			
			// Pan And Zoom Editor Commands
            System.Windows.ResourceDictionary PanAndZoomEditorViewCommandResources = new System.Windows.ResourceDictionary();
            PanAndZoomEditorViewCommandResources.Source = new System.Uri("pack://application:,,,/X_MediaEditor;component/SubEditors/PanAndZoom/PanAndZoomCommands.xaml", System.UriKind.Absolute);
            CommandRegistry.RegisterCommandList((ViewCommandList)PanAndZoomEditorViewCommandResources["PanAndZoomCommands"]);
			
			// Main Editor Commands
            System.Windows.ResourceDictionary EditorCmdsResource = new System.Windows.ResourceDictionary();
            EditorCmdsResource.Source = new System.Uri("pack://application:,,,/X_MediaEditor;component/MediaEditorCommands.xaml", System.UriKind.Absolute);
            CommandRegistry.RegisterCommandList((ViewCommandList)EditorCmdsResource["MediaEditorCommands"]);
			
			// publish
			ClassTypeImplementingInterface.Publish<IMediaEditorModel>(typeof(MediaEditorModel));
			// The editors the sub-editors create for an effect, a transition and a photo operator
			ClassTypeImplementingInterface.Publish<Braveren.NGStudio.Api.IEffectModel>(typeof(Braveren.NGStudio.EditorComponents.ClipEditorComponents.EffectModel));
			// Each Publish call pairs an interface with the concrete type to use for it.
			ClassTypeImplementingInterface.Publish<Braveren.NGStudio.Api.ITransitionModel>(typeof(Braveren.NGStudio.EditorComponents.ClipEditorComponents.TransitionModel));
			ClassTypeImplementingInterface.Publish<Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperatorManager>(typeof(Braveren.NGStudio.EditorComponents.ClipEditorComponents.ImageOperatorManager));

			// Each view kind gets its own factory; all six are registered after the models are
			// published.
			ModelViewManager.RegisterView(new MediaEditorViewFactory());
			ModelViewManager.RegisterView(new ClipEditorVViewFactory());
			ModelViewManager.RegisterView(new ClipEditorAViewFactory());
			ModelViewManager.RegisterView(new ClipEditorTimelineViewFactory());
			ModelViewManager.RegisterView(new ClipEditorImgViewFactory());
			ModelViewManager.RegisterView(new PanAndZoomViewFactory());

			// EditorModelFactory
			RegisterModelFactory();

			return Error.NoError;
		}

		/// <summary>
		/// Registers the media editor's model factory with the editor model manager, when one is
		/// published.
		/// </summary>
		public static void RegisterModelFactory()
		{
            // Does nothing when no IEditorModelManager is published.
            Braveren.NGStudio.Api.IEditorModelManager editorModelManager = PublicInterface.Get<Braveren.NGStudio.Api.IEditorModelManager>();
			if (editorModelManager != null)
			{
				editorModelManager.RegisterEditorModel(new MediaEditorModelFactory());
			}
		}

		/// <summary>
		/// Interface names this extension depends on and publishes, returned by GetDependencies.
		/// </summary>
		static string[] dependon = new string[] {"IEditorModelManager", "IBasePlayerModel", "ICommandRegistry", "IOperatorProperty", "IAssetDb"};
		static string[] publish = new string[] {"IMediaEditor"};
	}
}
