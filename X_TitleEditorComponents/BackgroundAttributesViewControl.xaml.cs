using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools ;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Interaction logic for BackgroundAttributesViewControl.xaml
	/// </summary>
	public partial class BackgroundAttributesViewControl : UserControl
	{
		/// <summary>
		/// Both drop managers are created on the first Loaded, not in the constructor, and their
		/// handlers are removed again on Unloaded.
		/// </summary>
		DropManager			m_DropManager ;
		DropManager			m_DropManagerAudio;

		BackgroundAttributesModel	m_Model			= null ;

		// Asset DB type IDs
		uint				m_PictureTypeId			= 0 ;
		uint				m_VideoTypeId			= 0 ;
		uint				m_AudioTypeId			= 0 ;
		uint				m_SoundStageTypeId		= 0 ;

		bool				m_Loaded				= false ;

		// models
		IPreviewMediaPlayerModel	m_PreviewModel		= null ;
		IView						m_PreviewView		= null ;

		// views
		IView						m_AudioTrackView	= null ;

		/// <summary>
		/// DataContext is set before InitializeComponent so the markup bindings resolve against the
		/// model when the control is first built.
		/// </summary>
		public BackgroundAttributesViewControl( IModel aModel )
		{
			DataContext = aModel ;

			InitializeComponent() ;

			DropZone.SizeChanged += new SizeChangedEventHandler( DropZone_SizeChanged ) ;
			
			Loaded += new RoutedEventHandler( OnLoaded ) ;
			Unloaded += new RoutedEventHandler( OnUnloaded ) ;

			// Asset type IDs are looked up once for each control instance.
			m_PictureTypeId		= AssetDbHelper.GetTypeId( "Picture" ) ;
			m_VideoTypeId		= AssetDbHelper.GetTypeId( "Video" ) ;
			m_AudioTypeId		= AssetDbHelper.GetTypeId( "Audio" ) ;
			m_SoundStageTypeId	= AssetDbHelper.GetTypeId( "SoundStage" ) ;

			DataContextChanged += new DependencyPropertyChangedEventHandler( OnDataContextChanged ) ;

			InitUI();
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			InitUI();
		}

		/// <summary>
		/// Runs on construction and on every DataContext change. The old model is unsubscribed
		/// first so a replaced model stops reaching this control. A DataContext that is not a
		/// BackgroundAttributesModel leaves m_Model null, and the update methods then return early.
		/// </summary>
		private void InitUI()
		{
			if (m_Model != null)
			{
				m_Model.PropertyChanged -= new PropertyChangedEventHandler(OnModelPropertyChanged);
			}

			// Cast to model class
			m_Model = DataContext as BackgroundAttributesModel;
			if (m_Model != null)
			{
				m_Model.PropertyChanged += new PropertyChangedEventHandler(OnModelPropertyChanged);
				UpdateBackgroundFill();
				UpdateBackgroundMedia();
			}
		}

		/// <summary>
		/// A resize that changes both dimensions from a nonzero previous size is ignored, so the
		/// height set by UpdateAspectRatio does not start another recalculation. The first layout,
		/// with a zero previous size, always recalculates.
		/// </summary>
		private void DropZone_SizeChanged( Object sender, SizeChangedEventArgs e )
		{
			// Only update aspect ratio when actually changed width, not height
			if ( ( e.WidthChanged == true ) && ( e.HeightChanged == true ) )
			{
				if ( ( e.PreviousSize.Height != 0 ) && ( e.PreviousSize.Width != 0 ) )
				{
					return ;
				}
			}

			UpdateAspectRatio( e.NewSize.Width ) ;
		}


		/// <summary>
		/// m_Loaded stops a repeated Loaded from creating a second pair of drop managers.
		/// OnUnloaded clears it, so a reload rebuilds them and refreshes the content.
		/// </summary>
		private void OnLoaded( object sender, RoutedEventArgs e )
		{
			// setup drop managers
			if (m_Loaded == false)
			{
				m_Loaded = true ;
				m_DropManager = new DropManager( DropZone ) ;
				m_DropManager.AllowDropFlags = DropFlags.OntoRoot ;
				m_DropManager.CanDrop += new CanDropEventHandler( OnCanDrop ) ;
				m_DropManager.Dropped += new DroppedEventHandler( OnDropped ) ;

				m_DropManagerAudio = new DropManager(AudioDropZone);
				m_DropManagerAudio.AllowDropFlags = DropFlags.OntoRoot;
				m_DropManagerAudio.CanDrop += new CanDropEventHandler(OnCanDropAudio);
				m_DropManagerAudio.Dropped += new DroppedEventHandler(OnDroppedAudio);

				UpdateBackgroundFill();
				UpdateBackgroundMedia();
			}
		}

		/// <summary>
		/// Unloading shuts down the player views and model. OnLoaded recreates them through
		/// UpdateBackgroundFill and UpdateBackgroundMedia.
		/// </summary>
		private void OnUnloaded( object sender, RoutedEventArgs e )
		{
			// unwire event handlers
			if ( m_DropManager != null )
			{
				m_DropManager.CanDrop -= new CanDropEventHandler( OnCanDrop ) ;
				m_DropManager.Dropped -= new DroppedEventHandler( OnDropped ) ;
			}

			if (m_DropManagerAudio != null)
			{
				m_DropManagerAudio.CanDrop -= new CanDropEventHandler(OnCanDropAudio);
				m_DropManagerAudio.Dropped -= new DroppedEventHandler(OnDroppedAudio);
			}

			// unhook views
			DropZone.Child = null ;
			ScrubberBorder.Child = null ;

			ClosePreviewModel() ;

			m_Loaded = false ;
		}

		/// <summary>
		/// Property names not listed here are ignored.
		/// </summary>
		void OnModelPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			switch ( e.PropertyName )
			{
				case "SceneAspectRatio" :
				{
					UpdateAspectRatio( DropZone.ActualWidth ) ;
					break ;
				}
				case "BackgroundFill" :
				{
					UpdateBackgroundFill() ;
					break ;
				}
				case "ClipID" :
				{
					UpdateBackgroundMedia() ;
					break ;
				}
				case "MarkIn":
				{
					UpdateBackgroundMediaMarkIn();
					break;
				}
				case "HasBackgroundAudio":
				{
					UpdateBackgroundAudio() ;
					break ;
				}
			}
		}

		/// <summary>
		/// Update the UI with background media audio information
		/// </summary>
		private void UpdateBackgroundAudio()
		{
			if (m_Model == null)
			{
				return;
			}

			// assign the matching brush to the audio drop zone border

			if (m_Model.HasBackgroundAudio == true)
			{
				Brush hasbuttonbrush = this.Resources["AudioDropZoneBrush"] as Brush;
				AudioDropZone.Background = hasbuttonbrush;
			}
			else
			{
				Brush brush = Application.Current.Resources["Skin02_TitlerCheckerboard_Brush"] as Brush;
				AudioDropZone.Background = brush;
			}
		}

		/// <summary>
		/// Update the UI with media marker mark in information.
		/// This will be the position in the timeline of the chosen background media and the red playhead in the media player window.
		/// </summary>
		private void UpdateBackgroundMediaMarkIn()
		{
			// The mark-in is pushed to the player only for picture or video backgrounds that have
			// a clip and an existing player model.
			if (m_Model == null)
			{
				return;
			}

			// check that the media file is either video or still image
			BackgroundType type = m_Model.BackgroundFill;
			if ((type != BackgroundType.Image)  && (type != BackgroundType.Video))
			{
				return;
			}
			if ((m_PreviewModel != null) && (m_Model.ClipID != null))
			{
				m_PreviewModel.Position = m_Model.MarkIn;
			}
		}

		/// <summary>
		/// Color, gradient and invalid fills shut the player down and replace the preview. Image
		/// and video are left to UpdateBackgroundMedia.
		/// </summary>
		private void UpdateBackgroundFill()
		{
			// If m_Model is null, leave the DropZone as is.  This can happen if the UI hasn't
			// been inited yet, but the model already has a value.
			if ( m_Model == null )
			{
				return ;
			}

			// Use a switch statement to get the given fill type and assign the appropriate content to the background window.
			BackgroundType type = m_Model.BackgroundFill ;

			switch ( type )
			{
				case BackgroundType.SolidColor :
				{
					ClosePreviewModel() ;

					UIElement solidColorRect = Resources[ "SolidColorRect" ] as UIElement ;
					if ( solidColorRect != null )
					{
						DropZone.Child = solidColorRect ;
						ScrubberBorder.Child = null ;
					}
					break ;
				}
				case BackgroundType.LinearGradient :
				{
					ClosePreviewModel() ;

					UIElement linearGradientRect = Resources[ "LinearGradientRect" ] as UIElement ;
					if ( linearGradientRect != null )
					{
						DropZone.Child = linearGradientRect ;
						ScrubberBorder.Child = null ;
					}
					break ;
				}
				case BackgroundType.Image :
				case BackgroundType.Video :
				{
					// Do nothing.  Media passed in below will be displayed if and appropriate.

					break ;
				}
				case BackgroundType.None :
				default :
				{
					ClosePreviewModel() ;

					UIElement dropText = Resources[ "BackgroundDropZoneText" ] as UIElement;
					DropZone.Child = dropText ;
					ScrubberBorder.Child = null ;

					break ;
				}
			}
		}


		/// <summary>
		/// Views are shut down before the model they show. The handler is detached before the model
		/// shuts down, so its last property changes do not write a mark-in back.
		/// </summary>
		private void ClosePreviewModel()
		{
			if ( m_PreviewView != null )
			{
				m_PreviewView.Shutdown();
				m_PreviewView = null;
			}

			if ( m_AudioTrackView != null )
			{ 
				m_AudioTrackView.Shutdown() ;
				m_AudioTrackView = null ;
			}

			if ( m_PreviewModel != null )
			{
				m_PreviewModel.PropertyChanged -= new PropertyChangedEventHandler( OnPreviewModel_PropertyChanged );
				m_PreviewModel.Shutdown() ;

				m_PreviewModel = null ;
			}
		}


		/// <summary>
		/// Returns without changing anything when the document or clip is missing or the clip ID is
		/// invalid.
		/// </summary>
		private void UpdateBackgroundMedia()
		{
			// If m_Model is null, leave the DropZone as is.  This can happen if the UI hasn't
			// been inited yet, but the model already has a value.
			if ( m_Model == null )
			{
				return ;
			}

			// Use a switch statement to get the given fill type and assign the appropriate content
			// to the background window.  We are using switch / case statement instead of if/else if statement
			// for future use if additional background types are added.

			BackgroundType type = m_Model.BackgroundFill ;
			switch ( type )
			{
				case BackgroundType.Image :
				case BackgroundType.Video :
				{
					if ( ( m_Model.Document == null ) ||
						( m_Model.ClipID == null ) ||
						( m_Model.ClipID.IsInvalid() == true ) )
					{
						return ;
					}

					// create player model
					if ( m_PreviewModel == null)
					{
						// The player model is created once and reused when the clip changes. If
						// creation fails, the preview stays as it was.
						m_PreviewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
						if ( m_PreviewModel == null )
						{
							return ;
						}

						m_PreviewModel.Initialize( new MVCInfo() ) ;
						if ( m_PreviewModel.M_Player != null )
						{
							m_PreviewModel.M_Player.PlaybackDisplayMode = PlaybackDisplayMode.PS_Default ;
						}
					}

					// test for infinity marker, it means that the assets time info is not correct

					bool isInfinity = false;

					// set our clip to the preview player model
					IObjectSnapshot objectSnapshot = m_Model.Document.GetObject( m_Model.ClipID ) ;
					// When the snapshot is not an IBaseClip, no clip is set and isInfinity stays
					// false.
					if (objectSnapshot.Is<IBaseClip>() == true)
					{
						// since we cast a base clip the asset url will be set and discovered. that is why we have the duration info we need
						// of the source clip.
						IBaseClip clip = objectSnapshot.As<IBaseClip>() ;

						// An infinite duration means the length is unknown. Playback then starts
						// at 0, no scrubber is shown and no mark-in events are listened to.
						isInfinity = clip.ClipDuration.IsInfinity;

						// if the asset duration is unknown, set the clip but do not pay attention to the scrubber.
						m_PreviewModel.SetClip(clip, isInfinity == true ? 0 : m_Model.MarkIn);
						if ( m_PreviewModel.M_Player != null )
						{
							m_PreviewModel.M_Player.EnableDoubleClick = false ;
						}
						m_PreviewModel.StartPos = 0 ;

						// check before listening to events
						if (isInfinity == false)
						{
							// wire for events on model
							m_PreviewModel.PropertyChanged -= new PropertyChangedEventHandler(OnPreviewModel_PropertyChanged);
							m_PreviewModel.PropertyChanged += new PropertyChangedEventHandler(OnPreviewModel_PropertyChanged);
						}
					}

					// cache off the model and view when null
					if (( m_PreviewView == null) && (m_PreviewModel != null))
					{
						m_PreviewView = ModelViewManager.GetView( m_PreviewModel, new MvViewHint( MvExpertLevel.None, "Inlay" ) ) ;
						if ( m_PreviewView != null )
						{
							m_PreviewView.Initialize(new MVCInfo()) ;
							// The preview opacity follows OpacityProperty.Value from the element's
							// data context.
							Binding binding = new Binding( "OpacityProperty.Value" ) ;
							m_PreviewView.UIElement.SetBinding( OpacityProperty, binding ) ;
						}
					}

					// link to the players view
					if (m_PreviewView != null)
					{
						DropZone.Child = m_PreviewView.UIElement;
					}

					// cache off the scrubber when the duration is known
					if ((isInfinity == false) && (m_AudioTrackView == null))
					{
						m_AudioTrackView = ModelViewManager.GetView( m_PreviewModel, new MvViewHint( MvExpertLevel.Expert, "Transport" ) ) ;
						if ( m_AudioTrackView != null )
						{
							m_AudioTrackView.Initialize(new MVCInfo()) ;
						}
					}

					// link to the audio track view
					if ((isInfinity == false) && (m_AudioTrackView != null))
					{
						ScrubberBorder.Child = m_AudioTrackView.UIElement;
					}

					if ( isInfinity == true )
					{
						ScrubberBorder.Child = null ;
					}
					break ;
				}
				default :
				{
					break ;
				}
			}
		}

		/// <summary>
		/// A Position change writes the mark-in only while scrubbing. Every IsScrubbing change
		/// writes it, so ending a scrub commits the final position.
		/// </summary>
		void OnPreviewModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			IPreviewMediaPlayerModel previewModel = sender as IPreviewMediaPlayerModel ;

			if ( ( m_Model == null ) ||
				( previewModel == null ) )
			{
				return ;
			}

			switch ( e.PropertyName )
			{
				case "Position" :
				{
					if ( previewModel.IsScrubbing == true )
					{
						m_Model.SetBackgroundVideoMarkInCommand( previewModel.Position, previewModel.IsScrubbing );
					}

					break ;
				}
				case "IsScrubbing" :
				{
					m_Model.SetBackgroundVideoMarkInCommand( previewModel.Position, previewModel.IsScrubbing );

					break ;
				}
			}
		}

		private void UpdateAspectRatio( double NewWidth )
		{
			if ( ( double.IsNaN( NewWidth ) == false ) &&
				( m_Model != null ) )
			{
				// Example: a width of 320 with an aspect ratio of 16/9 (about 1.778) gives a
				// height of 180.
				DropZone.Height = NewWidth / m_Model.SceneAspectRatio ;
			}
		}

		private void OnCanDrop( object sender, DropEventArgs e )
		{
			// Only the first dropped object is checked and used.
			IList<IDbObject> objectList = DataObjectHelper.GetData( e.DragEventArgs.Data, DragDropFormats.DbObjectList ) as IList<IDbObject> ;

			if ( ( objectList != null ) &&
				( objectList.Count > 0 ) )
			{
				if ((m_Model != null) && (m_Model.SetBackgroundMediaCommand.CanExecute (objectList [0]) == true))
				{
                    // Update drag and drop effect
                    e.DragEventArgs.Effects = DragDropEffects.Copy ;
				}
				else
				{
                    // Update drag and drop effect
                    e.DragEventArgs.Effects = DragDropEffects.None ;
				}
			}
			else
			{
				e.DragEventArgs.Effects = DragDropEffects.None ;
			}
		}

		private void OnDropped( object sender, DropEventArgs e )
		{
			IList<IDbObject> objectList = DataObjectHelper.GetData( e.DragEventArgs.Data, DragDropFormats.DbObjectList ) as IList<IDbObject> ;

			if ( ( objectList != null ) &&
				( objectList.Count > 0 ) &&
				( m_Model != null ) &&
				( m_Model.SetBackgroundMediaCommand.CanExecute( objectList[ 0 ] ) == true ) )
			{
				m_Model.SetBackgroundMediaCommand.Execute( objectList[ 0 ] ) ;
			}
		}

		private void OnCanDropAudio(object sender, DropEventArgs e)
		{
			IList<IDbObject> objectList = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as IList<IDbObject>;

			if ((objectList != null) && (objectList.Count > 0 ) && (m_Model != null) && m_Model.SetBackgroundAudioCommand.CanExecute( objectList[0]))
			{
                // Update drag and drop effect
                e.DragEventArgs.Effects = DragDropEffects.Copy ;
            }
			else
			{
                // Update drag and drop effect
                e.DragEventArgs.Effects = DragDropEffects.None ;
            }
		}

		private void OnDroppedAudio(object sender, DropEventArgs e)
		{
			IList<IDbObject> objectList = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as IList<IDbObject>;

			if ((objectList != null) && (objectList.Count > 0) && (m_Model != null) && m_Model.SetBackgroundAudioCommand.CanExecute(objectList[0]))
			{
				m_Model.SetBackgroundAudioCommand.Execute(objectList[0]);
			}
		}

		private void OnDropZoneMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			OpenColorPicker();
		}

		private void OnColorPickerOpen(object sender, RoutedEventArgs e)
		{
			OpenColorPicker();
		}

		private void OpenColorPicker()
		{
			if (m_Model == null)
			{
				return;
			}

			// The picker title comes from this control's resources and is null if the key is
			// absent.
			String title = this.Resources["Titler.BackgroundAttributesControl.BackgroundColor"] as String;
			m_Model.OpenColorPicker(title);
		}

		private void OnAudioDropZoneMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			OpenAudioEditor();
		}

		private void OpenAudioEditor()
		{
			if (m_Model == null)
			{
				return;
			}
			m_Model.OpenAudioEditor();
		}
	}
}
