/*
 * Hosts a user control that shows the model's current library item either as an inspector ("Info"
 * pane) or in a preview player ("Player" pane), and switches between the two. The constructor
 * builds the inspector view and, unless the mode is InfoOnly, a DbObjectPreview whose starting
 * pane comes from the mode or from saved settings. Model PropertyChanged events, subscribed in
 * Initialize, queue LoadPlayerContent on the dispatcher at background priority. LoadPlayerContent
 * calls InitPreview, scales the preview, decides whether to start playback and ends in SwitchPane,
 * which sets pane, control panel and slider visibility and records _selectedPane for Shutdown to
 * persist. Control-panel column widths are recomputed whenever the relevant sizes change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Threading;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.Util
{
   /// <summary>
   /// Interaction logic for InfoPlayerView.xaml
   /// </summary>
   internal partial class InfoPlayerView : UserControlView
   {
      /// <summary>
      /// Fetched only in the constructor's fallback branch (a player mode not matched by the
      /// explicit cases), so it is non-null only then; Shutdown writes the selected pane back
      /// through it in InfoAndPlayer mode.
      /// </summary>
      private ISettings _settings = null;
      /// <summary>
      /// Space around playerPane, measured in OnLoaded as control size minus pane size;
      /// SetPreviewSize subtracts it from MinWidth/MinHeight so the player never makes the control
      /// smaller than its minimum.
      /// </summary>
      private double _horizontalPlayerMargin = 0;
      private double _verticalPlayerMargin = 0;
      /// <summary>
      /// Created by InitTransportControls from the preview's transport model; SetInfoPaneVisible
      /// rewrites its Elements flags each time the info pane is shown or hidden.
      /// </summary>
      IView _TransportButtonsView;
      private double _currentAspectRatio;
      InfoPlayerModel _model = null;
      /// <summary>
      /// Request to start playback once the next item finishes loading; LoadPlayerContent consumes
      /// it and resets it to false, and clears it without playing when the item is unplayable or
      /// locked.
      /// </summary>
      bool _playOnLoad = false;
      /// <summary>
      /// Base slider visibility chosen by InitTransportControls (Visible for a playable item
      /// outside DVD mode, otherwise Hidden); SwitchPane shows the slider only when this is Visible
      /// and the Player pane is selected.
      /// </summary>
      private Visibility _sliderVisibility;
      /// <summary>
      /// Created only when the mode is not InfoOnly, so it stays null in InfoOnly mode.
      /// </summary>
      private DbObjectPreview _preview = null;

      public InfoPlayerModel PlayerModel { get { return _model; } }

      /// <summary>
      /// Defaults to an empty string; OnLoaded replaces it with a translated DVD-authoring help
      /// header when the transport model is in DVD mode.
      /// </summary>
      public static readonly DependencyProperty CustomHelpCaptionProperty =
         DependencyProperty.Register("CustomHelpCaption", typeof(string), typeof(InfoPlayerView),
                                     new FrameworkPropertyMetadata(string.Empty));
      public string CustomHelpCaption
      {
         get
         {
            return (string)GetValue(CustomHelpCaptionProperty);
         }
         set
         {
            SetValue(CustomHelpCaptionProperty, value);
         }
      }


      /// <summary>
      /// ShowTC will tell the view if it should show a Countdown or not..
      /// </summary>
      public bool ShowTC
      {
         // False until the preview, its transport model and the model all exist; then true only
         // for a playable item outside DVD mode. InitPreview and the IsCurrentItemPlayable handler
         // raise PropertyChanged for it so bindings re-read it.
         get
         {

            if (_preview == null ||
                _preview.TransportModel == null ||
                _model == null)
            {
               return false;
            }
            return !_preview.TransportModel.DVDMode && _model.IsCurrentItemPlayable;
         }
      }
      
      /// <summary>
      /// Detaches from the transport model being shut down and clears OnExecuteJump, so that model
      /// no longer calls back into this view's ExecuteJump.
      /// </summary>
      private void TransportModel_ShuttingDown(object sender, ModelShuttingDownEventArgs e)
      {
         IModel m = sender as IModel;
         m.ShuttingDown -= TransportModel_ShuttingDown;

         // clear our own jump handling method
         _preview.TransportModel.OnExecuteJump = null;
      }

      private bool IsItemViewable
      {
         // Always false in InfoOnly mode, because no preview exists there.
         get
         {
            if (_preview == null)
               return false;

            return _preview.PreviewedItem != null;
         }
      }

      /// <summary>
      /// Installed as the transport model's OnExecuteJump by InitTransportControls. A non-playable
      /// current item passes every jump straight to the model. Otherwise it returns false while
      /// playing; when stopped it forwards -2 and 2 always, -1 only at the start position and 1
      /// only at the end position. Example: Jump 1 with the player mid-clip returns false; Jump 1
      /// with the player at its end returns _model.ExecuteJump(1).
      /// </summary>
      public bool ExecuteJump(int Jump)
      {
         System.Object item = _preview.PreviewedItem;

         // If the item is a SuperRecord..
         if (item != null && !_model.IsCurrentItemPlayable)
         {
            // ..send the result from the SuperRecordVisitor
            return _model.ExecuteJump(Jump);
         }

         if (_preview.IsPlaying
             || (Jump != -2 && (Jump != -1 || !_preview.TransportModel.IsPlayerAtStartPos)
             && Jump != 2 && (Jump != 1 || !_preview.TransportModel.IsPlayerAtEndPos)))
            return false;

         return _model.ExecuteJump(Jump);
      }

      /// <summary>
      /// Last real pane shown; SwitchPane never stores Nothing here, so toggling, reloading and
      /// Shutdown return to the previous Info or Player choice.
      /// </summary>
      InfoPlayerPane _selectedPane = InfoPlayerPane.Nothing;

      /// <summary>
      /// Sets DataContext to the view itself so the XAML binds to its properties such as ShowTC and
      /// CustomHelpCaption. InfoOnly hides the control panel and player and shows Info. Otherwise
      /// it builds the preview, and the four named player modes pick Info or Player; any other mode
      /// restores the pane saved in settings.
      /// </summary>
      public InfoPlayerView(InfoPlayerModel model)
      {
         InitializeComponent();

         _model = model;
         Model = model;
         DataContext = this;

         // The inspector is requested at Expert level; if no view comes back the info pane stays
         // empty.
         IView infoView = ModelViewManager.GetView(model.InspectorModel, new MvViewHint(MvExpertLevel.Expert, null));
         if (infoView != null)
         {
            infoContentPane.Child = infoView.UIElement;
         }

         if (model.Mode == InfoPlayerMode.InfoOnly)
         {
            controlPanel.Visibility = Visibility.Collapsed;
            playerPane.Visibility = Visibility.Collapsed;
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SwitchPane to Info"))
            {
               SwitchPane(InfoPlayerPane.Info, false);
            }
         }
         else
         {
            _preview = new DbObjectPreview();
            _preview.IsShowingAudioPreview = true;
            _preview.ShowRuler = true;
            // Options and this handler are in place before InitPreview so they exist when the
            // preview's Init first runs. The handler switches to Player when playback starts and
            // restores inlay hiding when full screen ends.
            _preview.PropertyChanged += OnPreviewPropertyChanged;

            InitPreview();
            // Registered under "LibraryPlayer"; Shutdown unregisters the same name.
            if (_preview.PlayerModel != null)
               TAUManager.RegisterObject("LibraryPlayer", _preview.PlayerModel);

            _preview.SetState(DbObjectPreview.State.ReadyReset);

            if (model.Mode == InfoPlayerMode.InfoAndPlayerAsInfo)
            {
               using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SwitchPane to InfoAndPlayerAsInfo"))
               {
                  SwitchPane(InfoPlayerPane.Info, false);
               }
            }
            else if (model.Mode == InfoPlayerMode.InfoAndPlayerAsPlayer)
            {
               using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SwitchPane to InfoAndPlayerAsPlayer"))
               {
                  SwitchPane(InfoPlayerPane.Player, false);
               }
            }
            else if (model.Mode == InfoPlayerMode.InfoAndPlayerAsPlayerStopped)
            {
               using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SwitchPane to InfoAndPlayerAsPlayer"))
               {
                  SwitchPane(InfoPlayerPane.Player, false);
               }
            }
            else if (model.Mode == InfoPlayerMode.InfoAndPlayerAsFullScreenPlayer)
            {
               using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SwitchPane to InfoAndPlayerAsPlayer"))
               {
                  SwitchPane(InfoPlayerPane.Player, false);
               }
            }
            else
            {
               _settings = PublicInterface.Get<ISettings>();
               using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SwitchPane from settings to InfoAndPlayer"))
               {
                  // The stored int is cast back to the pane enum, with Info as the default when
                  // nothing has been saved.
                  SwitchPane((InfoPlayerPane)_settings.ReadSettingInt("InfoPlayerWindow", "selectedPane", (int)InfoPlayerPane.Info), false);
               }
            }
         }
      }

      /// <summary>
      /// Plays at once only when the preview already holds the model's current item and that item
      /// is playable and unlocked; otherwise it defers through _playOnLoad to the next
      /// LoadPlayerContent.
      /// </summary>
      public void StartPlaying()
      {
         if (_model.CurrentItem != null && _model.CurrentItem == _preview.PreviewedItem && _model.IsCurrentItemPlayable && !_model.IsCurrentItemLocked)
         {
            _preview.SetState(DbObjectPreview.State.Playing);
         }
         else
         {
            PlayOnNextContentChange();
         }
      }

      public void PlayOnNextContentChange()
      {
         _playOnLoad = true;
      }

      /// <summary>
      /// Does nothing when there is no current item and, for the item already previewed, nothing at
      /// all, so LoadPlayerContent may call it repeatedly. The first item runs Init with the player
      /// pane and slider border as hosts and always rebuilds transport controls; a different later
      /// item replaces PreviewedItem and rebuilds them only when playability changed.
      /// </summary>
      private void InitPreview()
      {
         object item = null;
         // CurrentItem is read only when CurrentItemIndex is set; a null index means nothing is
         // selected.
         if (_model.CurrentItemIndex != null)
         {
            item = _model.CurrentItem;
         }

         if (item == null)
         {
            return;
         }

         bool NeedToInitTransportControls = false;
         if (_preview.PreviewedItem == null)
         {
            _preview.Init(item, playerPane, transportSliderBorder, null);
            IDbObject previewedIDbObject = _preview.PreviewedItem as IDbObject;

            bool PreviewingFX = false;
            // An FX record, or a sub-record whose super record is an FX record, forces the default
            // playback display mode.
            if (previewedIDbObject != null && previewedIDbObject.Record != null)
            {
               if (previewedIDbObject.Record is DbSubRecord)
               {
                  DbSubRecord subRecord = (previewedIDbObject.Record as DbSubRecord);
                  if (subRecord != null && subRecord.SuperRecord != null && subRecord.SuperRecord is DbFxRecord)
                  {
                     PreviewingFX = true;
                  }
               }
               else if (previewedIDbObject.Record is DbFxRecord)
               {
                  PreviewingFX = true;
               }
            }

            if (PreviewingFX && _preview.PlayerModel != null)
            {
               _preview.PlayerModel.PlaybackDisplayMode = PlaybackDisplayMode.PS_Default;
            }

            NeedToInitTransportControls = true;
         }
         else if (_preview.PreviewedItem != item)
         {
            if (_preview.TransportModel.Player != null)
            {
               _preview.PlayerModel.PlaybackDisplayMode = PlaybackDisplayMode.PS_Default;
            }

            IDbObject old = _preview.PreviewedItem as IDbObject;
            // Example: moving from a playable clip to a non-playable record changes which
            // transport buttons apply, so InitTransportControls runs again.
            if (old != null && _model.LibraryModel.IsItemPlayable(old) != _model.IsCurrentItemPlayable )
            {
               // we need to update our transport controls..
               NeedToInitTransportControls = true;
            }

            _preview.PreviewedItem = item;
         }

         if (NeedToInitTransportControls)
         {
            InitTransportControls();
            // Playability or DVD mode may now differ, so bindings on ShowTC are refreshed.
            OnPropertyChanged("ShowTC");
         }
      }

      /// <summary>
      /// The first block adjusts the Elements of any transport view already present. It then sets
      /// and caches slider visibility, fetches a fresh transport view with the full element set,
      /// subscribes to the model's ShuttingDown, replaces the model's jump handling with
      /// ExecuteJump, places the view in TransportButtonsBorderHolder, and also installs an
      /// initialized DVD inlay view.
      /// </summary>
      private void InitTransportControls()
      {
         if (_TransportButtonsView is ITransportView)
         {
            ITransportView trv = _TransportButtonsView as ITransportView;
            if (_model.IsCurrentItemPlayable)
            {
               trv.Elements = TransportElements.PlayPause |
                  TransportElements.Stop |
                  TransportElements.ASSET_TC |
                  TransportElements.VISIBLE;
            }
            else
            {
               trv.Elements = TransportElements.ASSET_TC |
                  TransportElements.VISIBLE;
            }
         }

         if (_model.IsCurrentItemPlayable && !_preview.TransportModel.DVDMode)
         {
            transportSliderBorder.Visibility = Visibility.Visible;
         }
         else
         {
            transportSliderBorder.Visibility = Visibility.Hidden;
         }
         // Cached because SwitchPane later collapses or shows the slider per pane and needs this
         // base value to decide.
         _sliderVisibility = transportSliderBorder.Visibility;

         using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "Create TransportButtonsView"))
         {
            _TransportButtonsView = ModelViewManager.GetView(_preview.TransportModel, new MvViewHint(MvExpertLevel.Normal, "TransportControls"));
         }
         if (_TransportButtonsView is ITransportView)
         {
            ITransportView trv = _TransportButtonsView as ITransportView;
            trv.Elements = TransportElements.PlayPause |
               TransportElements.Stop |
               TransportElements.ASSET_TC |
               TransportElements.VISIBLE;
            // TransportModel_ShuttingDown removes this subscription again.
            _preview.TransportModel.ShuttingDown += TransportModel_ShuttingDown;

            // Override the internal "jump" mechnism in TransportModel..
            _preview.TransportModel.OnExecuteJump = ExecuteJump;
         }
         
         TransportButtonsBorderHolder.Child = _TransportButtonsView.UIElement;


         // Init the DVD panel if we're in DVD mode..
         IView newView = ModelViewManager.GetView(_preview.TransportModel, new MvViewHint(MvExpertLevel.Normal, "DVDInlay"));
         using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "DVDView Init"))
         {
            newView.Initialize(new MVCInfo());
         }
         // Installed in every mode; SwitchPane makes this holder visible only in DVD mode and
         // collapses it otherwise.
         DVDSimulationButtonsBorderHolder.Child = newView.UIElement;
      }

      protected override void OnInitialized(EventArgs e)
      {
         base.OnInitialized(e);
      }

      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         // Measured here because ActualWidth and ActualHeight hold real values only after layout
         // has run.
         _horizontalPlayerMargin = this.ActualWidth - playerPane.ActualWidth;
         _verticalPlayerMargin = this.ActualHeight - playerPane.ActualHeight;

         // Overwrites any earlier request from PlayOnNextContentChange; only AsPlayer and
         // AsFullScreenPlayer autoplay, so AsPlayerStopped opens the player without starting it.
         _playOnLoad = (_model.Mode == InfoPlayerMode.InfoAndPlayerAsPlayer
            || _model.Mode == InfoPlayerMode.InfoAndPlayerAsFullScreenPlayer);

         if (_model.Mode != InfoPlayerMode.InfoOnly)
         {
            StartLoadingPlayerContent();
         }

         // Puts keyboard focus on the first focusable element inside the control.
         MoveFocus(new TraversalRequest(FocusNavigationDirection.First));

         if (_preview != null && _preview.TransportModel != null && _preview.TransportModel.DVDMode)
         {
            CustomHelpCaption = StringTranslator.GetString("F1Help_DVDAuthoring_InfoHeader");

            if (DVDSimulationButtonsBorderHolder.Child == null)
            {
               return;
            }

            FrameworkElement fe = (DVDSimulationButtonsBorderHolder.Child as FrameworkElement);
            if (fe != null)
            {
               // The control's minimum width grows to the DVD view's minimum only when that view
               // declares a positive one.
               if (fe.MinWidth > 0)
               {
                  this.MinWidth = fe.MinWidth;
               }
            }
            
         }
      }

      public override void Initialize(MVCInfo info)
      {
         // Selection is refreshed from the model before the PropertyChanged subscription is made;
         // Shutdown removes that subscription.
         base.Initialize(info);

         _model.UpdateSelection();
         _model.PropertyChanged += OnModelPropertyChanged;
      }

      public override void Shutdown()
      {
         TAUManager.UnregisterObject("LibraryPlayer");

         base.Shutdown();

         // Preview must be gone before any WPF components are disposed
         if (_preview != null)
         {
            _preview.SetState(DbObjectPreview.State.Inactive);
         }

         // Only InfoAndPlayer mode persists the pane, which is also the only case where the
         // constructor read it.
         if (_settings != null && _model.Mode == InfoPlayerMode.InfoAndPlayer)
         {
            _settings.WriteSettingInt("InfoPlayerWindow", "selectedPane", (int)_selectedPane);
         }

         _model.PropertyChanged -= OnModelPropertyChanged;
      }

      private void OnPreviewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         // Starting playback from anywhere brings the Player pane forward; leaving full screen
         // goes through OnFullScreenQuit to re-hide the inlay when Info is selected.
         if (e.PropertyName == "IsPlaying")
         {
            if (_preview.IsPlaying)
            {
               SwitchPane(InfoPlayerPane.Player, false);
            }
         }
         else if (e.PropertyName == "IsFullScreen")
         {
            if (!_preview.IsFullScreen)
            {
               OnFullScreenQuit(this, new RoutedEventArgs());
            }
         }
      }

      private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         // LoadPlayerContent sets PreviewScaling to 0 and then to the computed value; the 0 step
         // is ignored here, and nothing is resized unless FirstRun is true.
         if (e.PropertyName == "PreviewScaling")
         {
            if (FirstRun && _model.PreviewScaling != 0)
            {
               SetPreviewSize(_model.PreviewScaling);
            }
         }
         else if (e.PropertyName == "CurrentItemIndex")
         {
            if (_model.Mode != InfoPlayerMode.InfoOnly)
            {
               if (_preview != null)
               {
                  // A cleared selection blanks the clip name now but empties the preview only
                  // after the delay in DelayedSwitchToEmptyPane.
                  if (_model.CurrentItemIndex == null)
                  {
                     DelayedSwitchToEmptyPane();
                     _model.CurrentClipName = "";
                     return;
                  }
               }

               // While the preview is in safe mode or still initializing, the reload is skipped
               // and left to InitPreview later.
               if (_preview != null && _preview.InSafeMode)
               {
                  // Wait for InitPreview to be called on model Events.Initializing
                  return;
               }
               else if (_preview != null && _preview.IsInitializing)
               {
                  return;
               }
               StartLoadingPlayerContent();
            }
            else
            {
               // InfoOnly has no player to load; re-applying the pane lets SwitchPane turn it into
               // Nothing when the selection is empty.
               SwitchPane(_selectedPane, false);
            }
         }
         else if (e.PropertyName == "IsCurrentItemPlayable")
         {
            OnPropertyChanged("ShowTC");
         }
         else if (e.PropertyName == "IsCurrentItemPreviewable")
         {
            // An item that cannot be previewed forces the Info pane, unless the selection is
            // empty.
            if (!_model.IsCurrentItemPreviewable && _selectedPane != InfoPlayerPane.Info)
            {
               if (_model.CurrentItemIndex != null) // Zero is OK..
               {
                  SwitchPane(InfoPlayerPane.Info, false);
               }
            }
         }
      }

      private void DelayedSwitchToEmptyPane()
      {
         // One-shot background timer that starts on creation and stops itself on its first tick
         // after 500 ms. It re-checks the index when it fires, so a selection arriving within that
         // half second leaves the preview untouched.
         new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(500), System.Windows.Threading.DispatcherPriority.Background,
            delegate(object s, EventArgs e)
            {
               ((System.Windows.Threading.DispatcherTimer)s).Stop();
               if (_model.CurrentItemIndex == null)
               {
                  _preview.SetState(DbObjectPreview.State.Inactive);
                  _preview.PreviewedItem = null;
                  SwitchPane(InfoPlayerPane.Nothing, false);
               }
            }, Dispatcher);
      }

      private void StartLoadingPlayerContent()
      {
         // Queued at Background priority, so loading runs after OnLoaded or the property-change
         // handler has returned.
         this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate()
         {
            LoadPlayerContent();
         }));
      }

      /// <summary>
      /// Order matters: InitPreview must settle the item before the preview state, clip name, size
      /// and pane are derived from it.
      /// </summary>
      private void LoadPlayerContent()
      {
         // Only reset preview when we really have a new item
         InitPreview();
         _preview.SetState(DbObjectPreview.State.ReadyShowPreview);

         _model.CurrentClipName = _preview.PreviewModel.Name;

         if (IsItemViewable)
         {
            // Halves the scale until the larger side fits. Example: InitPreviewMaxSize 500 and an
            // original size of 1920x1080 give 1920 → 960 → 480, so scaling is 0.25. A zero-sized
            // original keeps scaling at 1.
            if (_model.InitPreviewMaxSize != 0)
            {
               _model.PreviewScaling = 0;
               double scaling = 1;

               double previewMax = Math.Max(_preview.OriginalSize.Width, _preview.OriginalSize.Height);
               while (previewMax * scaling > _model.InitPreviewMaxSize)
               {
                  scaling = scaling * 0.5;
               }
               _model.PreviewScaling = scaling;
            }

            infoPlayerToggle.Visibility = Visibility.Visible;
            fullScreenButton.Visibility = Visibility.Visible;

            // Full-screen start is consumed once: the mode drops back to AsPlayer so later reloads
            // do not re-enter full screen.
            if (_model.Mode == InfoPlayerMode.InfoAndPlayerAsFullScreenPlayer)
            {
               EnterFullScreenMode();
               _model.Mode = InfoPlayerMode.InfoAndPlayerAsPlayer;
            }
         }
         else
         {
            infoPlayerToggle.Visibility = Visibility.Collapsed;
            fullScreenButton.Visibility = Visibility.Collapsed;
         }

         _currentAspectRatio = _preview.AspectRatio;

         // Locked or unplayable items never autoplay, and the request is dropped rather than
         // carried to the next item.
         if (!_model.IsCurrentItemPlayable ||
            _model.IsCurrentItemLocked)
         {
            _playOnLoad = false;
         }

         if (_playOnLoad)
         {
            _preview.SetState(DbObjectPreview.State.Playing);
            _playOnLoad = false;
         }
         else if (_preview != null && _preview.PlayerModel != null && 
                  _preview.PlayerModel.Player != null && !_preview.PlayerModel.IsPlayable)
         {
            
            // Baselight will crash upon init if we do not do a seek.
            _preview.PlayerModel.Player.Seek(MTime.Zero, false);


         }

         // The player pane collapses when nothing is viewable or in InfoOnly mode.
         playerPane.Visibility = !IsItemViewable || _model.Mode == InfoPlayerMode.InfoOnly ? Visibility.Collapsed : Visibility.Visible;


         // Show "Scenes" button if the clip is really highlighted..
         IDbObject itemIDbObject = _model.CurrentItem as IDbObject;
         // The Scenes button is updated only for IDbObject items; other items leave it in its
         // previous state.
         if (itemIDbObject != null)
         {
            var canShowScenes = _model.LibraryModel.CanShowScenesFromSelection;
            if (canShowScenes)
            {
               scenesViewButton.Visibility = Visibility.Visible;
            }
            else
            {
               scenesViewButton.Visibility = Visibility.Collapsed;
            }
         }

         // Button visibilities just changed, so the control panel is laid out again on the buttons
         // panel's next size change.
         InvalidateButtonsPanelLayout();

         SwitchPane(_selectedPane, false);
      }

      /// <summary>
      /// Example: original 1920x1080, scaling 0.25, MinWidth 400 and horizontal margin 40 give a
      /// width of max(360, 480) = 480. With a zero original size only the info pane copies the
      /// player's current size; the info pane always matches the player so both panes occupy the
      /// same area.
      /// </summary>
      private void SetPreviewSize(double scaling)
      {
         Size size = _preview.OriginalSize;
         if (size.Width > 0 && size.Height > 0)
         {
            playerPane.Width = Math.Max(this.MinWidth - _horizontalPlayerMargin, size.Width * scaling);
            playerPane.Height = Math.Max(this.MinHeight - _verticalPlayerMargin, size.Height * scaling);
         }
         infoPane.Width = playerPane.Width;
         infoPane.Height = playerPane.Height;
      }

      /// <summary>
      /// Never set to true within this class; while true, PreviewScaling changes resize the panes,
      /// and ResetPlayerDimensions clears it.
      /// </summary>
      public bool FirstRun;

      internal void SwitchPane(InfoPlayerPane pane, bool animate)
      {
         // Without a selected item every request becomes the Nothing pane.
         if (_model.CurrentItemIndex == null)
         {
            pane = InfoPlayerPane.Nothing;
         }

         // Pin the player position in sync with the info panel
         if (pane != InfoPlayerPane.Player &&
            _preview != null && _preview.IsPlaying)
         {
            // Leaving the Player pane during playback moves the preview to Scrubbing.
            _preview.SetState(DbObjectPreview.State.Scrubbing);
         }

         if (pane != InfoPlayerPane.Nothing)
         {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "IsItemViewable"))
            {
               if (IsItemViewable)
               {
                  SetInfoPaneVisible(pane == InfoPlayerPane.Info, animate);
               }
               else
               {
                  SetInfoPaneVisible(true, false);
               }
            }
         }

         // DVD mode returns early, so neither HideInlayHWnd nor _selectedPane is updated in that
         // mode.
         if (_preview != null && _preview.TransportModel.DVDMode)
         {
            transportSliderBorder.Visibility = Visibility.Collapsed;
            part_ControlPanelRow.Height = GridLength.Auto;
            this.DVDSimulationButtonsBorderHolder.Visibility = Visibility.Visible;
            return;
         }
         else
         {
            // Fixed control-panel row outside DVD mode; DVD mode uses Auto so the DVD view sizes
            // the row.
            part_ControlPanelRow.Height = new GridLength(28);
            nothingPane.Visibility = pane == InfoPlayerPane.Nothing ? Visibility.Visible : Visibility.Hidden;
            controlPanel.Visibility = pane == InfoPlayerPane.Nothing || _model.Mode == InfoPlayerMode.InfoOnly ? Visibility.Hidden : Visibility.Visible;
            TransportButtonsBorderHolder.Visibility = pane == InfoPlayerPane.Nothing ? Visibility.Hidden : Visibility.Visible;
            this.DVDSimulationButtonsBorderHolder.Visibility = Visibility.Collapsed;
            // Example: Player pane with a playable non-DVD item shows the slider; the Info pane or
            // a Hidden base visibility collapses it.
            bool visible = pane != InfoPlayerPane.Nothing && _sliderVisibility == System.Windows.Visibility.Visible && (pane == InfoPlayerPane.Player);
            transportSliderBorder.Visibility = visible ? Visibility.Visible :  Visibility.Collapsed;
         }

         if (_preview != null)
         {
            // Hides the player's inlay window while Info is selected and shows it for any other
            // pane.
            _preview.PlayerModel.HideInlayHWnd = pane.Equals(InfoPlayerPane.Info);
         }

         if (pane != InfoPlayerPane.Nothing)
         {
            _selectedPane = pane;
         }
      }

      /// <summary>
      /// Showing the info pane is immediate, with an optional fade-in on top; hiding with animation
      /// waits for the fade-out to finish. Transport elements are rewritten either way: a playable
      /// item in DVD mode with the info pane hidden shows the asset description in place of play
      /// and stop.
      /// </summary>
      private void SetInfoPaneVisible(bool isVisible, bool animate)
      {
         if (isVisible)
         {
            infoPane.Visibility = Visibility.Visible;
            infoPlayerToggle.State = 1;
            if (_preview != null && _TransportButtonsView is ITransportView)
            {
               ITransportView trv = _TransportButtonsView as ITransportView;
               if (_model.IsCurrentItemPlayable)
               {
                  trv.Elements = TransportElements.PlayPause |
                     TransportElements.Stop |
                     TransportElements.ASSET_TC |
                     TransportElements.VISIBLE;
               }
               else
               {
                  trv.Elements = TransportElements.ASSET_TC |
                     TransportElements.VISIBLE;
               }
               InvalidateTransportLayout();
            }

            if (animate)
            {
               Storyboard infoFadeInAnimation = (Storyboard)FindResource("infoFadeInAnimation");
               infoFadeInAnimation.Begin();
            }
         }
         else
         {
            infoPlayerToggle.State = 0;
            if (_preview != null && _TransportButtonsView is ITransportView)
            {
               ITransportView trv = _TransportButtonsView as ITransportView;
               if (_model.IsCurrentItemPlayable)
               {
                  if (_preview.TransportModel.DVDMode)
                  {
                     trv.Elements = TransportElements.ASSET_TC |
                        TransportElements.ASSET_DESCRIPTION |
                        TransportElements.VISIBLE;
                  }
                  else
                  {
                     trv.Elements = TransportElements.PlayPause |
                        TransportElements.Stop |
                        TransportElements.ASSET_TC |
                        TransportElements.VISIBLE;
                  }
                  
               } 
               else
               {
                  trv.Elements = TransportElements.ASSET_TC |
                     TransportElements.VISIBLE;
               }
               InvalidateTransportLayout();
            }

            if (animate)
            {
               Storyboard infoFadeOutAnimation = (Storyboard)FindResource("infoFadeOutAnimation");
               // Removing before adding keeps exactly one handler attached however many times the
               // fade runs.
               infoFadeOutAnimation.Completed -= OnInfoFadeOutCompleted;
               infoFadeOutAnimation.Completed += OnInfoFadeOutCompleted;
               infoFadeOutAnimation.Begin();
            }
            else
            {
               infoPane.Visibility = Visibility.Collapsed;
            }
         }
      }

      private void OnInfoFadeOutCompleted(object sender, EventArgs e)
      {
         // If the user switched back to Info during the fade-out, the pane stays visible.
         if (_selectedPane != InfoPlayerPane.Info)
         {
            infoPane.Visibility = Visibility.Collapsed;
         }
      }

      private void OnInfoPlayerToggled(object sender, RoutedEventArgs e)
      {
         // Flips between Info and Player, with animation.
         SwitchPane(_selectedPane == InfoPlayerPane.Info ? InfoPlayerPane.Player : InfoPlayerPane.Info, true);
      }

      private void OnEditClicked(object sender, RoutedEventArgs e)
      {
         if (_model.LibraryModel == null)
            return;

         // The preview is deactivated before the first selected record is handed to the browser's
         // execute action.
         Braveren.TaltaNia.MTime pos = _preview.TransportModel.Position;
         _preview.SetState(DbObjectPreview.State.Inactive);
         _model.LibraryModel.TriggerBrowserItemExecute(_model.LibraryModel.SelectedDbObjects[0].Record.Id);
      }

      private void OnSplitClicked(object sender, RoutedEventArgs e)
      {
         // Splitting works only while the scenes view is active; the first selected record is
         // split at the preview's current position.
         if (_model.LibraryModel == null || !_model.LibraryModel.IsScenesViewActive)
         {
            return;
         }

         DbRecord rec = _model.LibraryModel.SelectedDbObjects[0].Record;
         IAssetDbSplitSubClipCmd cmd = _model.LibraryModel.CreateCommand<IAssetDbSplitSubClipCmd>();
         cmd.Record = _model.LibraryModel.SelectedDbObjects[0].Record;
         cmd.SplitTime = _preview.PreviewModel.Position;
         _model.LibraryModel.CommandSequence.Execute(cmd);

         // The new record is selected only when the command produced one.
         if (cmd.NewRecord != null)
         {
            _model.LibraryModel.SingleSelect(cmd.NewRecord.Id);
         }
      }

      private void OnFullScreenClicked(object sender, RoutedEventArgs e)
      {
         // The inlay is made visible before entering full screen, even from the Info pane.
         _preview.PlayerModel.HideInlayHWnd = false;
         EnterFullScreenMode();
      }

      public void OnFullScreenQuit(object sender, RoutedEventArgs e)
      {
         // Called when the preview leaves full screen; re-hides the inlay only if Info is still
         // the selected pane.
         if (_selectedPane.Equals(InfoPlayerPane.Info))
            _preview.PlayerModel.HideInlayHWnd = true;
      }

      private void EnterFullScreenMode()
      {
         if (_preview != null)
         {
            _preview.IsFullScreen = true;
         }
      }

      /// <summary>
      /// NaN restores automatic sizing in WPF, scaling 0 is ignored by the model handler, and
      /// clearing FirstRun stops later scaling changes from resizing the panes.
      /// </summary>
      public void ResetPlayerDimensions()
      {
         _model.PreviewScaling = 0.0;
         playerPane.Width = Double.NaN;
         playerPane.Height = Double.NaN;
         infoPane.Width = Double.NaN;
         infoPane.Height = Double.NaN;
         FirstRun = false;
      }

      public DbObjectPreview Preview
      {
         get
         {
            return _preview;
         }
      }

      #region CustomWindow Event Handlers
      private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         // These handlers forward to the hosting CustomWindowBase's header handlers and do nothing
         // when the window is of another type.
         CustomWindowBase parentWindow = Window.GetWindow(this) as CustomWindowBase;

         if (parentWindow != null)
         {
            parentWindow.Header_MouseLeftButtonDown(sender, e);
         }
      }

      private void Border_MouseMove(object sender, MouseEventArgs e)
      {
         CustomWindowBase parentWindow = Window.GetWindow(this) as CustomWindowBase;

         if (parentWindow != null)
         {
            parentWindow.Header_MouseMove(sender, e);
         }
      }

      private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         CustomWindowBase parentWindow = Window.GetWindow(this) as CustomWindowBase;

         if (parentWindow != null)
         {
            parentWindow.Header_MouseLeftButtonUp(sender, e);
         }
      }

      private void WindowMaximize_Click(object sender, RoutedEventArgs e)
      {
         CustomWindowBase parentWindow = Window.GetWindow(this) as CustomWindowBase;

         if (parentWindow != null)
         {
            parentWindow.Maximize_Click(sender, e);
         }
      }

      private void WindowClose_Click(object sender, RoutedEventArgs e)
      {
         // Only a CustomWindowBase that is the direct parent is closed, unlike the handlers above,
         // which find the window with Window.GetWindow.
         if (this.Parent is CustomWindowBase)
         {
            (this.Parent as CustomWindowBase).Close();
         }
      }
      #endregion

      private void OnHelpBtnClick(object sender, RoutedEventArgs e)
      {
         Help.ShowF1Help(this);
      }

      private void InvalidateTransportLayout()
      {
         // Clearing the explicit width lets the column size to its content; the layout is
         // recomputed once the holder's size next changes.
         transportButtonsColumn.ClearValue(ColumnDefinition.WidthProperty);
         TransportButtonsBorderHolder.SizeChanged -= OnTransportSizeChanged;
         TransportButtonsBorderHolder.SizeChanged += OnTransportSizeChanged;
      }

      private void OnTransportSizeChanged(object sender, SizeChangedEventArgs e)
      {
         // One-shot: the handler removes itself after a single layout pass.
         LayoutControlPanelsForWidth(ActualWidth);
         TransportButtonsBorderHolder.SizeChanged -= OnTransportSizeChanged;
      }

      private void InvalidateButtonsPanelLayout()
      {
         this.buttonsPanel.SizeChanged -= OnButtonsPanelSizeChanged;
         this.buttonsPanel.SizeChanged += OnButtonsPanelSizeChanged;
      }

      private void OnButtonsPanelSizeChanged(object sender, SizeChangedEventArgs e)
      {
         // One-shot as well, paired with InvalidateButtonsPanelLayout.
         LayoutControlPanelsForWidth(ActualWidth);
         this.buttonsPanel.SizeChanged -= OnButtonsPanelSizeChanged;
      }

      #region Control panel layout

      private void panel_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         LayoutControlPanelsForWidth(e.NewSize.Width);
      }

      /// <summary>
      /// Example with a buttons column of 150 and transport of 300: at 800 available (above 600)
      /// the buttons column minimum becomes 250 and transport stays 300; at 500 transport becomes
      /// min(300, 350) = 300; at 400 it shrinks to 250. Returns early while either measurement is
      /// zero or transport is infinite.
      /// </summary>
      private void LayoutControlPanelsForWidth(double availableWidth)
      {
         double buttonPanelColumnWidth = controlPanelBorder.DesiredSize.Width;
         double transportPanelWidth = TransportButtonsBorderHolder.DesiredChildSize.Width;

         if (buttonPanelColumnWidth == 0 || 
             transportPanelWidth == 0 ||
             double.IsInfinity(transportPanelWidth))
            return;

         if (availableWidth > transportPanelWidth + 2 * buttonPanelColumnWidth)
            buttonPanelColumnWidth = 0.5 * (availableWidth - transportPanelWidth);
         else
            transportPanelWidth = Math.Min(transportPanelWidth, Math.Max(0, availableWidth - buttonPanelColumnWidth));

         transportButtonsColumn.Width = new GridLength(transportPanelWidth);
         buttonsPanelColumn.MinWidth= buttonPanelColumnWidth;
      }

      #endregion
   }
}
