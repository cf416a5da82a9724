/*
 * Hosts MontageEditorControl and links it to a MontageEditorModel. Timeline edits become
 * section-index updates on the model. The Model setter subscribes to property changes that show or
 * hide a disabled overlay on the inlay grid. Initialize reads _model, so Model must be set first.
 * Initialize fits transport controls and pan-zoom margins, restores the browser column width and
 * watches the preview player for fullscreen. CreateChildViews builds the nested library,
 * bottom-bar and inlay views. Shutdown undoes the subscriptions, detaches child elements and saves
 * the browser width.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace MontageEditor
{
	internal class MontageEditorView : EditorView
	{
		/// <summary>
		/// Fetched in Initialize and cleared in Shutdown.
		/// </summary>
		private IProjectSettingsInspectorControlPanelModel _projectsettings = null;
		private MontageEditorControl _uiElement;
		private MontageEditorModel	 _model;
		/// <summary>
		/// Kept from CreateChildViews so Shutdown can unsubscribe ItemPlayStarting and detach the
		/// element.
		/// </summary>
		private IRichLibraryView	 _mediaLibraryView;

		public override string EstoreLink
		{
			get {
				return "Montages";
            }
        }

		public IProjectSettingsInspectorControlPanelModel ProjectSettings
        {
			get {
				return _projectsettings;
			}
		}

		/// <summary>
		/// Constructor. Need to create a ManagedElement_DisplayView
		/// </summary>
		public MontageEditorView()
		{
			using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "MontageEditorView::MontageEditorView ()")) 
			{
				_uiElement = new MontageEditorControl();
				_uiElement.TimelinePanel.StartChangedEvent				+= TimelinePanelStartChanged;
				_uiElement.TimelinePanel.DurationChangedEvent			+= TimelinePanelDurationChanged;
				_uiElement.TimelinePanel.StartAndDurationChangedEvent   += TimelinePanelOnStartAndDurationChanged;
			}
		}

		~MontageEditorView()
		{
		}

		/// <summary>
		/// The position of Element among the panel's children, compared by reference, is the
		/// section index passed to the model. Panel order must therefore match the model's section
		/// order; for example, the third child maps to section 2. Each child must be a
		/// TimelineItem, because foreach casts every one, and -1 means Element was not found.
		/// </summary>
		private int GetTimeLineItemIndex (TimelineItem Element)
        {
			int i = 0;

			foreach (TimelineItem item in _uiElement.TimelinePanel.Children)
			{
                if (item == Element)
                {
					return i;
                }

				++i;
            }

			return -1; // should never happen but we are called from an event handler registered with the TimelinePanel so...
        }

		/// <summary>
		/// NewStart is cast to MTime and SimulateOn is passed through unchanged. Events arriving
		/// before a MontageEditorModel is set, or for an item not found, are ignored.
		/// </summary>
		private void TimelinePanelStartChanged (TimelineItem Element, double NewStart, double DeltaTime, bool SimulateOn)
		{
			MontageEditorModel montageModel = Model as MontageEditorModel;

			if (montageModel == null)
            {
				return;
            }

			int TimeLineItemIndex = GetTimeLineItemIndex (Element);

			if (TimeLineItemIndex == -1)
            {
                return;
            }

			montageModel.UpdateSectionStart (TimeLineItemIndex, (MTime)NewStart, SimulateOn);
        }

        /// <summary>
        /// Only NewDuration is used; TimeChange is ignored.
        /// </summary>
        private void TimelinePanelDurationChanged (TimelineItem Element, double TimeChange, double NewDuration, bool SimulateOn)
		{
			MontageEditorModel	montageModel = Model as MontageEditorModel;

			if (montageModel == null)
			{
				return;
			}

			int TimeLineItemIndex = GetTimeLineItemIndex (Element);

			if (TimeLineItemIndex == -1)
			{
				return;
			}

			montageModel.UpdateSectionDuration (TimeLineItemIndex, (MTime)NewDuration, SimulateOn);
		}

		private void TimelinePanelOnStartAndDurationChanged (TimelineItem Element, double TimeChange, double NewStart, double NewDuration, bool SimulateOn)
		{
			MontageEditorModel montageModel = Model as MontageEditorModel;

			if (montageModel == null)
			{
				return;
			}

			int TimeLineItemIndex = GetTimeLineItemIndex (Element);

			if (TimeLineItemIndex == -1)
			{
				return;
			}

			montageModel.UpdateSectionStartAndDuration (TimeLineItemIndex, (MTime)NewStart, (MTime)NewDuration, SimulateOn);
		}

		#region EditorView
		public override FrameworkElement UIElement	{ get { return _uiElement;	} }
		public override string ViewName			    { get { return "Montage Editor"; } }

		/// <summary>
		/// The old model's handler is removed before the new one is added, so a replaced model
		/// stops driving this view's overlay. _model is null when the value is not a
		/// MontageEditorModel. DataContext gives the control's bindings the new model.
		/// </summary>
		public override IModel Model
		{
			set
			{
				using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "MontageEditorView::Model::set ()")) 
				{
					base.Model = value;

					if (_model != null) 
					{
                        _model.PropertyChanged -= OnMyModelPropertyChanged;
                    }

					_model = Model as MontageEditorModel;

					if (_model != null) 
					{
						_model.PropertyChanged += OnMyModelPropertyChanged;
					}

					_uiElement.DataContext = Model;
				}
			}
		}

        /// <summary>
        /// Only ParentTrackDisabled is handled; it shows or hides the overlay on the inlay grid.
        /// </summary>
        private void OnMyModelPropertyChanged (object sender, PropertyChangedEventArgs e)
        {
			if (sender != _model) 
			{
				return;
			}

			if (e.PropertyName == "ParentTrackDisabled") 
			{
				if (_model.ParentTrackDisabled) 
				{
					AddDisabledOverlay();
				}
				else 
				{
					RemoveDisabledOverlay();
				}
			}
		}

        public override void Initialize (MVCInfo info)
		{
			using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "MontageEditorView::Initialize")) 
			{
				base.Initialize (info);

				// Init player view
				if ((Model as MontageEditorModel).PreviewModel != null) 
				{	
					IModel model = (Model as MontageEditorModel).PreviewModel.M_Transport;
					IView transportControls = ModelViewManager.GetView (model, new MvViewHint (MvExpertLevel.Expert, "TransportControls"));

					if (transportControls != null) 
					{
						transportControls.Initialize (MVCInfo);				
						AddNestedView (transportControls);  

						if (transportControls is ITransportView) 
						{
							ITransportView transportView = transportControls as ITransportView;
							// The transport view shows only these four element groups.
							transportView.Elements = TransportElements.PlayPause | TransportElements.Stop | TransportElements.FrameStep | TransportElements.JogShuttle;
						}

						FrameworkElement transportControlsElement = transportControls.UIElement;

						if (transportControlsElement != null) 
						{
							_uiElement.ButtonsHolder.Child = transportControlsElement;
						}
					}
				}

				// Thickness is left, top, right, bottom. With no settings the right margin is 10;
				// otherwise the settings column's minimum width is added, so a MinWidth of 200
				// gives 210.
				if (_model.SettingsBag != null && _model.PanZoomModel != null) {
					if (_model.SettingsBag.Count == 0) {
						_model.PanZoomModel.PnZCal.FitMargin = new Thickness (10, 10, 10, 120);
					}
					else {
						_model.PanZoomModel.PnZCal.FitMargin = new Thickness (10, 10, 10 + _uiElement.SettingsColumn.MinWidth, 120);
					}
				}

				ISettings settings = PublicInterface.Get<ISettings>();

				if (settings != null) 
				{
					// A stored value of 0, which is also the default, leaves the XAML widths.
					// Otherwise the browser and inlay columns split one star between them; for
					// example 0.3 gives 0.3* and 0.7*. Shutdown writes the browser column's Value
					// back under the same section and key, so both strings must stay identical.
					double brw = settings.ReadSettingDouble ("MonatageEditorView", "BrowserWidth", 0);

					if (brw != 0) 
					{
						_uiElement.BrowserColumn.Width = new GridLength (brw, GridUnitType.Star);
						_uiElement.InlayColumn.Width = new GridLength (1 - brw, GridUnitType.Star);
					}
				}

				IPreviewMediaPlayerModel player = (Model as MontageEditorModel).PreviewModel;

				// Watched for IsFullScreen changes; the handler is removed again in Shutdown.
				if (player != null)
					player.PropertyChanged += this.OnBasePlayerPropertyChanged;

				_projectsettings =PublicInterface.Get<IProjectSettingsInspectorControlPanelModel> ();

				_uiElement.View	= this;
			}
		}

		/// <summary>
		/// Detaches subscriptions and child elements and saves the browser column width before
		/// base.Shutdown runs last.
		/// </summary>
		public override void Shutdown()
		{
			MemDebug.ShouldCollect (this, typeof(MontageEditorModel).Name, "MontageEditorView");
			MemDebug.ShouldCollect (_uiElement, typeof(MontageEditorModel).Name, "MontageEditorControl");

			_projectsettings = null;

			_uiElement.View	= null;

			IPreviewMediaPlayerModel basePlayerModel = (Model as	MontageEditorModel).PreviewModel;
			if (basePlayerModel != null)
				basePlayerModel.PropertyChanged -= this.OnBasePlayerPropertyChanged;

			if (_mediaLibraryView != null) 
			{
				_mediaLibraryView.ItemPlayStarting -= OnItemPlayStarting;
				_uiElement.BrowserBorder.Child = null;
			}

			_mediaLibraryView = null;

			_uiElement.EditorBottomBar.Child = null;
			_uiElement.EditorCanvas.Shutdown();

			ISettings settings = PublicInterface.Get<ISettings>();

			if (settings != null) {
				// For a star column, Value is the star factor that Initialize reads back.
				double width = _uiElement.BrowserColumn.Width.Value;                                                                             
				settings.WriteSettingDouble ("MonatageEditorView", "BrowserWidth", width);
			}

			_uiElement.ButtonsHolder.Child = null;

			base.Shutdown();
		}


		/// <summary>
		/// Builds one nested view for each recognised nested model and places its element in the
		/// matching host area of the control. Nothing is built when Model is not a
		/// MontageEditorModel.
		/// </summary>
		public override void CreateChildViews()
		{
			using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "MontageEditorView::CreateChildViews")) 
			{
				MontageEditorModel model = Model as MontageEditorModel;
			
				if (model == null) 
				{
					return;
				}

				foreach (Model m in Model.NestedModels) 
				{		
					// Create MediaLibraryView
					if (m != null) 
					{ 
						if (m is IRichLibraryModel) 
						{
							IView mediaLibraryViewBase = ModelViewManager.GetView (m, new MvViewHint (MvExpertLevel.Rookie, "compact"));
							mediaLibraryViewBase.Initialize (MVCInfo);
							_mediaLibraryView = mediaLibraryViewBase as IRichLibraryView;

							if (_mediaLibraryView != null) 
							{
								_mediaLibraryView.ItemPlayStarting += OnItemPlayStarting;
							}

							AddNestedView (mediaLibraryViewBase);
							FrameworkElement element = mediaLibraryViewBase.UIElement;
							_uiElement.BrowserBorder.Child = element;
						}
						else
						{
							if (m is IEditorBottomBarModel) 
							{
								// The bottom bar is given the editor's PanZoomModel before its
								// view is created, so both work on the same pan-zoom state.
								_model.EditorBottomBarModel.PanZoomModel	= _model.PanZoomModel;
								IView ebb									= ModelViewManager.GetView (m, default(MvViewHint));
								AddNestedView (ebb);
								_uiElement.EditorBottomBar.Child			= ebb.UIElement;
							}

							if (m is PreviewMediaPlayerModel) 
							{
								IView InlayControls = ModelViewManager.GetView (m, new MvViewHint (MvExpertLevel.Rookie, "Inlay"));
								InlayControls.Initialize (MVCInfo);
								AddNestedView (InlayControls);
								_uiElement.InlayGrid.Children.Add (InlayControls.UIElement);
								//Add disabled overlay downstream
								if (_model.ParentTrackDisabled) 
								{
									AddDisabledOverlay();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The overlay is located by name, so a second call while it is shown adds nothing. The
		/// name is assigned after adding so that FindChild and RemoveDisabledOverlay can find it.
		/// </summary>
		private void AddDisabledOverlay()
		{
			if (_uiElement == null) {
				return;
			}

			if (VisualTree.FindChild (_uiElement.InlayGrid, "InlayGrid_DisabledOverlay") != null) {
				return;
			}

			int index = _uiElement.InlayGrid.Children.Add (_uiElement.InlayGrid_DisabledOverlay);
			Grid overlayGrid = _uiElement.InlayGrid.Children[index] as Grid;
			if (overlayGrid != null) {
				overlayGrid.Name = "InlayGrid_DisabledOverlay";
			}
		}

		private void RemoveDisabledOverlay()
		{
			if (_uiElement == null) {
				return;
			}

			Grid overlayGrid = VisualTree.FindChild (_uiElement.InlayGrid, "InlayGrid_DisabledOverlay") as Grid;
			if (overlayGrid == null) {
				return;
			}

			_uiElement.InlayGrid.Children.Remove (overlayGrid);
		}

		void OnItemPlayStarting (object sender, BrowserItemPlayEventArgs e)
		{}

		/// <summary>
		/// On entering fullscreen with a transport model, a new "Inlay" transport view is created
		/// and set as the BasePlayer view's overlay. Any other IsFullScreen change clears the
		/// overlay.
		/// </summary>
		private void OnBasePlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			IPreviewMediaPlayerModel player = sender as IPreviewMediaPlayerModel;

			// Is the player going in or out of fullscreen?
			if (e.PropertyName == "IsFullScreen") 
			{
				bool isFullScreen = player.M_Player.IsFullScreen;

				IBasePlayerView playerView = FindView ("BasePlayer", true) as IBasePlayerView;

				if (isFullScreen && player.M_Transport != null) 
				{
					IView transportControls = ModelViewManager.GetView (player.M_Transport, new MvViewHint (MvExpertLevel.Expert, "Inlay"));
					transportControls.Initialize (MVCInfo);

					playerView.OverlayControlView = transportControls;
				}
				else 
				{
					playerView.OverlayControlView = null;
				}
			}
		}
		#endregion
	}
}
