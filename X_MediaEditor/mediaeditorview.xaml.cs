/*
 * Builds the media editor's WPF view layer. MediaEditorViewFactory creates a MediaEditorView for
 * any MediaEditorModel. The view owns a MediaEditorViewControl, uses the model as its DataContext,
 * and places the nested views it creates into the control: bottom bar, sub-editor content and
 * effect stack. Sub-editor view-mode changes make the view shut down and rebuild that sub-editor's
 * views. The control shows a zoom readout whenever the sub-editor's pan-and-zoom calculator
 * reports a change and hides it after a timer. Two value converters and a combo box subclass
 * supply localized routing labels, numbered command icons and the video/audio switch used by the
 * XAML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.EditorComponents.MediaBrowser;
using Braveren.TaltaNia;

using System.Diagnostics;
using System.Windows.Data;
using System.Windows.Input;


namespace MediaEditor
{
    /// <summary>
    /// Turns a collection of Routings into one localized label per routing, each prefixed by a
    /// translated header chosen through the converter parameter.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class RoutingLocalConverter : IValueConverter
    {
        #region IValueConverter Member

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // A value that is not an ICollection<Routings>, including null, leaves collection
            // null, so the binding receives an empty list rather than null.
            ICollection<Routings> collection = value as ICollection<Routings>;
            List<string> localized = new List<string>();
            string header = parameter as string;
            if (collection != null)
            {
                string stringWithSuffix;
                foreach (Routings r in collection)
                {
                    // Both parts are looked up by key. With parameter "Output" and a routing whose
                    // ToString is "X", the label is the text for "MediaEditor_Output", a space,
                    // then the text for "MediaEditor.Routings.X".
                    stringWithSuffix = StringTranslator.GetString("MediaEditor_" + header) + " " +
                                       StringTranslator.GetString("MediaEditor.Routings." + r.ToString());
                    localized.Add(stringWithSuffix);
                }
            }
            return localized;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Hands the value back only when it is already an ICollection<Routings>; any other
            // value becomes null.
            return value as ICollection<Routings>;
        }

        #endregion
    }

    /// <summary>
    /// Picks a numbered geometry from the application resources for a command, based on the key of
    /// the command's gesture in the default context.
    /// </summary>
    [ValueConversion(
        typeof(RemoteModelCommand),
        typeof(System.Windows.Media.Geometry))]
    public class MediaEditorCommandToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            RemoteModelCommand applicationModelCommand = (RemoteModelCommand)value;
            if (applicationModelCommand == null)
                return Binding.DoNothing;
            // The gesture is looked up by the command's remote name in
            // CommandRegistry.DefaultContext, so a command with no gesture there gets no icon.
            ContextGesture gesture = CommandRegistry.GetContextGesture(applicationModelCommand.RemoteCommandName,
                                                                       CommandRegistry.DefaultContext);
            if (gesture == null)
                return Binding.DoNothing;
            // Only digit keys D1 to D9 map to icons. A gesture on Key.D3 yields the
            // "SkinToolNumber3Geometry" resource, and any other key leaves the target unchanged
            // through Binding.DoNothing.
            switch (gesture.Key)
            {
                case Key.D1:
                    return Application.Current.Resources["SkinToolNumber1Geometry"];

                case Key.D2:
                    return Application.Current.Resources["SkinToolNumber2Geometry"];

                case Key.D3:
                    return Application.Current.Resources["SkinToolNumber3Geometry"];

                case Key.D4:
                    return Application.Current.Resources["SkinToolNumber4Geometry"];

                case Key.D5:
                    return Application.Current.Resources["SkinToolNumber5Geometry"];

                case Key.D6:
                    return Application.Current.Resources["SkinToolNumber6Geometry"];

                case Key.D7:
                    return Application.Current.Resources["SkinToolNumber7Geometry"];

                case Key.D8:
                    return Application.Current.Resources["SkinToolNumber8Geometry"];

                case Key.D9:
                    return Application.Current.Resources["SkinToolNumber9Geometry"];

                default:
                    return Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The mapping is one-way: writing back never changes the command.
            return Binding.DoNothing;
        }
    }

    //11.4 MultistreamComboBox
    public class MultistreamComboBox : BraverenComboBoxEnum
    {
        /// <summary>
        /// Caption defaults to an empty string, bVideoChecked to true and CheckCommand to null.
        /// Each property is registered under the same name as its CLR wrapper so that XAML bindings
        /// resolve.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register("Caption", typeof(string), typeof(MultistreamComboBox), new UIPropertyMetadata(string.Empty));

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        /// <summary>
        /// The field name differs from its registered name, but the registered name "bVideoChecked"
        /// is the one bindings use.
        /// </summary>
        public static readonly DependencyProperty VideoChackedProperty =
        DependencyProperty.Register("bVideoChecked", typeof(bool), typeof(MultistreamComboBox), new UIPropertyMetadata(true));

        public bool bVideoChecked
        {
            get { return (bool)GetValue(VideoChackedProperty); }
            set { SetValue(VideoChackedProperty, value); }
        }

        /// <summary>
        /// MediaEditorViewControl assigns this command in its constructor on both the video and
        /// audio combo boxes.
        /// </summary>
        public static readonly DependencyProperty ChenkCommandProperty =
        DependencyProperty.Register("CheckCommand", typeof(System.Windows.Input.ICommand), typeof(MultistreamComboBox), new UIPropertyMetadata(null));

        public System.Windows.Input.ICommand CheckCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ChenkCommandProperty); }
            set { SetValue(ChenkCommandProperty, value); }
        }
    }

    /// <summary>
    /// Interaction logic for MediaEditorViewControl.xaml
    /// </summary>
    public partial class MediaEditorViewControl : UserControl
    {
        #region Pan and Zoom

        /// <summary>
        /// Holds the sub-editor's pan-and-zoom calculator while its PropertyChanged is subscribed.
        /// It is null when no subscription is held, and UnloadPnZ checks this before it
        /// unsubscribes.
        /// </summary>
        private PanAndZoomCalculator _PnZ = null;
        /// <summary>
        /// Hides the zoom readout once pan and zoom have been idle for the interval set in the
        /// constructor.
        /// </summary>
        private DispatcherTimer      _PnZRemoverTimer = null;

        #endregion
        #region Media Editor

        /// <summary>
        /// Up and Down presses that originate on a button are marked handled here, so they stop
        /// before reaching the button or the sub-editor.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            Button button = e.OriginalSource as Button;
            if ((e.Key == Key.Down || e.Key == Key.Up)
            && (button != null))
            {
                e.Handled = true;
            }
            else base.OnPreviewKeyUp(e);
        }

        /// <summary>
        /// The zoom readout starts out of the grid and is only added back when the calculator
        /// reports a change.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // to reset the zoom display
            MediaContentGrid.Children.Remove(ZoomFactorDisplay);

            // to make sure the event handler is in one and one named only 
            UnloadPnZ();
            // LoadPnZ reads DataContext as a MediaEditorModel without checking it, so it is called
            // only when that cast succeeds.
            MediaEditorModel editorModel = DataContext as MediaEditorModel;
            if (editorModel != null)
            {
                LoadPnZ();
            }
            
        }

        /// <summary>
        /// Unsubscribing on unload keeps the calculator from holding this control through its
        /// PropertyChanged event.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnloadPnZ();
        }

        #region Pan n Zoom

        /// <summary>
        /// Hooks the timer tick and, if not already hooked, the calculator reached through the
        /// current sub-editor's M_PanZoomModel. Nothing is hooked when the sub-editor model does
        /// not implement IMediaEditorSubEditorModel.
        /// </summary>
        public void LoadPnZ()
        {
            IMediaEditorSubEditorModel subEditor = ((DataContext as MediaEditorModel).SubEditorModel as IMediaEditorSubEditorModel);
            if (subEditor != null)
            {
                // Every call adds one more Tick subscription, and each UnloadPnZ removes one, so
                // the two are meant to be called in pairs.
                this._PnZRemoverTimer.Tick += new EventHandler(OnPnZRemoverTimerTick);
                if (null == _PnZ)
                {
                    // The calculator is taken only when _PnZ is null, so a second load keeps the
                    // first calculator and does not subscribe twice.
                    _PnZ = subEditor.M_PanZoomModel.PnZCal as PanAndZoomCalculator;
                    _PnZ.PropertyChanged += new PropertyChangedEventHandler(OnPnZChanged);
                }
            }
        }

        public void UnloadPnZ()
        {
            // Removing a delegate built from the same method removes one matching subscription,
            // even though it is a new delegate instance.
            _PnZRemoverTimer.Tick -= new EventHandler(OnPnZRemoverTimerTick);

            if (null != _PnZ)
            {
                _PnZ.PropertyChanged -= new PropertyChangedEventHandler(OnPnZChanged);
            }
            _PnZ = null;
        }

        /// <summary>
        /// Any property change on the calculator shows the readout and restarts the countdown. With
        /// the 2.5 s interval, changes at 0 s and 1 s hide the readout at 3.5 s.
        /// </summary>
        private void OnPnZChanged(object sender, PropertyChangedEventArgs e)
        {
                if (!MediaContentGrid.Children.Contains(ZoomFactorDisplay))
                {
                    MediaContentGrid.Children.Add(ZoomFactorDisplay);
                }
                // Stop followed by Start resets a running DispatcherTimer, so the full interval is
                // counted from the latest change.
                _PnZRemoverTimer.Stop();
                _PnZRemoverTimer.Start();
        }

        /// <summary>
        /// The timer stops itself so it fires only once per burst of changes.
        /// </summary>
        private void OnPnZRemoverTimerTick(object sender, EventArgs e)
        {
            _PnZRemoverTimer.Stop();
            if (MediaContentGrid.Children.Contains(ZoomFactorDisplay))
            {
                MediaContentGrid.Children.Remove(ZoomFactorDisplay);
            }
        }

        #endregion //Pan n Zoom

        #region Button CallBacks

        /// <summary>
        /// Each category button only switches the model's Mode. The model decides what the new mode
        /// shows.
        /// </summary>
        private void btCorrections_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MediaEditorModel)
            {
                MediaEditorModel m = DataContext as MediaEditorModel;
                if (m != null) m.Mode = MediaEditorModel.EditMode.Correction;
            }
        }

        private void btTransitionsOut_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MediaEditorModel)
            {
                MediaEditorModel m = DataContext as MediaEditorModel;
                if (m != null) m.Mode = MediaEditorModel.EditMode.TransitionsOut;
            }
        }

        private void btTransitionsIn_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MediaEditorModel)
            {
                MediaEditorModel m = DataContext as MediaEditorModel;
                if (m != null) m.Mode = MediaEditorModel.EditMode.TransitionsIn;
            }
        }

        private void btEffects_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MediaEditorModel)
            {
                MediaEditorModel m = DataContext as MediaEditorModel;
                if (m != null) m.Mode = MediaEditorModel.EditMode.Effects;
            }
        }

        private void btPanAndZoom_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MediaEditorModel)
            {
                MediaEditorModel m = DataContext as MediaEditorModel;
                if (m != null) m.Mode = MediaEditorModel.EditMode.PanAndZoom;
            }
        }

        // Close Media Editor and save changes
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // SaveAndClose is called with false, and the model decides how to close.
            if (DataContext is IEditorModel)
            {
                IEditorModel m = DataContext as IEditorModel;
                m.SaveAndClose(false);
            }
        }

        // Close Media Editor and not apply changes
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is IEditorModel)
            {
                IEditorModel m = DataContext as IEditorModel;
                m.CancelAndClose();
            }
        }

        /// <summary>
        /// Switches the clip editor into video mode only if it is not already there. Sub-editors
        /// that are not ClipEditorAVModel ignore the command.
        /// </summary>
        private void ToVideoCommand(object parameter)
        {
            if (DataContext is MediaEditorModel)
            {
                MediaEditorModel model = DataContext as MediaEditorModel;
                if (model != null)
                {
                    if (model.SubEditorModel as ClipEditorAVModel != null)
                    {
                        if (!(model.SubEditorModel as ClipEditorAVModel).bVideoMode)
                        {
                            (model.SubEditorModel as ClipEditorAVModel).SwitchMode(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors ToVideoCommand: it switches to audio mode only when the clip editor is currently
        /// in video mode.
        /// </summary>
        private void ToAudioCommand(object parameter)
        {
            if (DataContext is MediaEditorModel)
            {
                MediaEditorModel model = DataContext as MediaEditorModel;
                if (model != null)
                {
                    if (model.SubEditorModel as ClipEditorAVModel != null)
                    {
                        if ((model.SubEditorModel as ClipEditorAVModel).bVideoMode == true)
                        {
                            (model.SubEditorModel as ClipEditorAVModel).SwitchMode(false);
                        }
                    }
                }
            }
        }

        #endregion //Button CallBacks

        public MediaEditorViewControl()
        {
            // The timer is created and hooked before InitializeComponent, because XAML-attached
            // Loaded handling calls UnloadPnZ and LoadPnZ, which use _PnZRemoverTimer.
            this._PnZRemoverTimer = new DispatcherTimer();
            this._PnZRemoverTimer.IsEnabled = false;
            // Sets how long the zoom readout stays visible after the last pan or zoom change.
            this._PnZRemoverTimer.Interval = TimeSpan.FromSeconds(2.5);
            this._PnZRemoverTimer.Tick += new EventHandler(OnPnZRemoverTimerTick);
            this.InitializeComponent();

            // The video and audio combo boxes are named elements from the XAML, so they are
            // available only after InitializeComponent.
            video.CheckCommand = new ModelCommand(ToVideoCommand);
            audio.CheckCommand = new ModelCommand(ToAudioCommand);
        }


        /// <summary>
        /// Clicking the media content moves keyboard focus to the first focusable element in the
        /// control, in tab order.
        /// </summary>
        private void OnMediaContentMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        #endregion // Media Editor
    }

    /// <summary>
    /// Connects a MediaEditorModel to its MediaEditorViewControl. It creates nested views for the
    /// model's nested models and forwards key presses to the active sub-editor view.
    /// </summary>
    public class MediaEditorView : EditorView, INotifyPropertyChanged
    {
        /// <summary>
        /// A typed copy of Model, refreshed by the Model setter. It is null when the model is not a
        /// MediaEditorModel.
        /// </summary>
        public MediaEditorModel _model;
        private IMediaEditorSubEditorView _SubEditorView = null;

        //user control
        private MediaEditorViewControl _userControl;

        #region EaseIn storage variables

        /// <summary>
        /// Stores the last EaseIn arguments.
        /// </summary>
        private int _EI_AnimationIndex;
        private int _EI_Delay;
        private bool _EI_bInitOnly;
        private Rect? _EI_MediaRect = null;

        /// <summary>
        /// Ensures that the ease-in is handed to a sub-editor at most once per EaseIn call.
        /// </summary>
        private bool _EI_bSubViewEaseInDone = false;

        #endregion

        /// <summary>
        /// Identifies this view as "MediaEditor" to the framework.
        /// </summary>
        public override string ViewName
        {
            get { return "MediaEditor"; }
        }

        #region EStore Support

        /// <summary>
        /// The help link follows the editor's effect mode and falls back to the overview when there
        /// is no model.
        /// </summary>
        public override string EstoreLink
        {
            get
            {
                // Get link type from the editor and send the context on for HelpProvider overrides to use
                if (null != _model && _model.IsEffectEditorMode)
                {
                    return "Effects"; // a constant defined in the HelpProvider
                }
                return "Overview"; // default value
            }
        }

        /// <summary>
        /// Because EstoreLink is computed, a change notification for it is raised whenever the
        /// model reports IsEffectEditorMode changing.
        /// </summary>
        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
            if (e.PropertyName == "IsEffectEditorMode")
            {
                base.OnPropertyChanged("EstoreLink");
            }
        }

        #endregion
        /// <summary>
        /// The setter stores the model in the base, caches the typed copy and makes it the
        /// control's DataContext. _userControl must therefore exist before Model is first set.
        /// </summary>
        public override IModel Model{set {base.Model = value; _model = this.Model as MediaEditorModel; _userControl.DataContext = this.Model;} }
        public IMediaEditorSubEditorView SubEditorView { get { return _SubEditorView; } }
        public override System.Windows.FrameworkElement UIElement { get { return _userControl; } }

        /// <summary>
        /// Create child views ( mainly subeditor ) and attach a bottom bar (navigator)
        /// </summary>
        public override void CreateChildViews()
        {
            // The context navigation model is left out, and any other non-bottom-bar nested model
            // gets a child view that is created but not yet initialized.
            IEditorModel editorModel = Model as IEditorModel;
            IView v;

            //attach detail panel to view
            foreach (IModel m in Model.NestedModels)
            {
                if (m is IEditorBottomBarModel)
                {
                    // get the detail panel view
                    v = ModelViewManager.GetView(m, MvViewHint.FirstAvailable);

                    // save a new reference
                    this.AddNestedView(v);

                    // attach task bar to tool dock
                    _userControl.EditorBottomBar.Child = v.UIElement;
                }
                else if (m != editorModel.ContextNavigationModel)
                {
                    // The bottom bar gets a FirstAvailable view mounted in EditorBottomBar, while
                    // other models use this view's own hint through CreateChildView.
                    CreateChildView( m, false);
                }
            }
        }

        /// <summary>
        /// Gets a view for a nested model and registers it. For a sub-editor model, it also
        /// subscribes to the model's events and puts the view into the media area with a fresh
        /// effect stack. bInit is true when the view is added after this view has been initialized,
        /// so the child must be initialized here.
        /// </summary>
        public void CreateChildView(IModel m,bool bInit)
        {
            // A null view means no factory serves the model, and the model is then skipped
            // silently.
            IView v = ModelViewManager.GetView(m, this.MvViewHint);
            if (v == null) return;
            this.AddNestedView(v);

            // attach media page to media content board
            if (m is IMediaEditorSubEditorModel)
            {
                MediaEditorViewControl control = this._userControl as MediaEditorViewControl;
                IMediaEditorSubEditorModel subEditToMonitor = m as IMediaEditorSubEditorModel;
                // Unsubscribing before subscribing keeps one subscription per handler when the
                // same model's view is rebuilt.
                subEditToMonitor.ViewModeChanged -= new Action<Object>(subEditor_ViewModeChanged);
                subEditToMonitor.ViewModeChanged += new Action<Object>(subEditor_ViewModeChanged);
                subEditToMonitor.ShuttingDown -= new ModelShuttingDownEventHandler(subEditor_ShuttingDown);
                subEditToMonitor.ShuttingDown += new ModelShuttingDownEventHandler(subEditor_ShuttingDown);
                // The newest sub-editor view becomes the target of keyboard forwarding and
                // ease-in, replacing any earlier one.
                _SubEditorView = v as IMediaEditorSubEditorView;
                v.UIElement.DataContext = m;
                control.MediaContent.Child = v.UIElement;
                // The sub-editor's effect stack (its corrections and effects, each edited one
                // with its settings) fills the category details panel.
                control.CategoryDetailsPanel.Children.Clear();
                control.CategoryDetailsPanel.Children.Add(new MediaEditorFxStack { DataContext = m });

                // Help topic and caption come from the current sub-editor view, so they change
                // whenever it is replaced.
                Braveren.AppFramework.WPF.Help.SetTopic(this._userControl, _SubEditorView.HelpTopic);
                Braveren.AppFramework.WPF.Help.SetHelpCaption(this._userControl, _SubEditorView.HelpCaption);
            }

            // MVCInfo comes from this view's own initialization and is passed down to the child.
            if (bInit)
            {
                v.Initialize(this.MVCInfo);
            }
        }

        /// <summary>
        /// When a sub-editor model shuts down, the zoom hookup is released and both handlers are
        /// removed from that model.
        /// </summary>
        private void subEditor_ShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            if (null != this._userControl)
            {
                this._userControl.UnloadPnZ();
            }

            // The sender is used without a null check, so this handler is meant only for
            // IMediaEditorSubEditorModel senders.
            IMediaEditorSubEditorModel m = sender as IMediaEditorSubEditorModel;
            m.ViewModeChanged -= new Action<Object>(subEditor_ViewModeChanged);
            m.ShuttingDown    -= new ModelShuttingDownEventHandler(subEditor_ShuttingDown);
            if (m == _SubEditorView)
            {
                _SubEditorView = null;
            }
        }

        /// <summary>
        /// Rebuilds the sub-editor's views after it changes view mode. The UI is detached, every
        /// nested view of that model is shut down and a new initialized view is created.
        /// </summary>
        private void subEditor_ViewModeChanged(Object sender)
        {
            IModel model = sender as IModel;
            this.DetachUI();
            bool bDone = true;
            // After each shutdown the scan starts again, since the enumeration is abandoned with
            // break. The loop ends only once no nested view has this model, so each Shutdown has
            // to remove its view from NestedViews.
            while (bDone)
            {
                bDone = false;
                foreach (IView v in this.NestedViews)
                {
                    if (v.Model == model)
                    {
                        v.Shutdown();
                        bDone = true;
                        break;
                    }
                }
            }
            // The key handlers that DetachUI removed are attached again once the new child view is
            // in place.
            this.CreateChildView(model, true);
            _userControl.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(KeyActivity);
            _userControl.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(KeyActivity);
        }

        /// <summary>
        /// MediaEditorView.OnModelNestedModelAdded
        /// Notification that a nested model has been added
        /// </summary>
        /// <param name="m"></param>
        public override void OnModelNestedModelAdded(IModel m)
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MediaEditorView.OnModelNestedModelAdded ()"))
            {
                // Only models still listed in NestedModels get a view, so a notification for a
                // model that has already gone is ignored.
                if (this.Model.NestedModels.Contains(m))
                {
                    // we do not want to add a child view when a sub editor is shown in fullsize.
                    if (m is IEditorModel && (m as IEditorModel).IsFullsized) return;

                    // bInit is true because this view has already been initialized when models are
                    // added later.
                    CreateChildView(m,true);
                    if (null != _userControl)
                    {
                        // Loading pan-and-zoom here picks up the new sub-editor's calculator,
                        // unless one is already held.
                        _userControl.LoadPnZ();
                    }

                    EmbedNavigationPane();//It may just be that the nav is in the model
                }
            }
        }

        /// <summary>
        /// MediaEditorView.Initialize
        /// </summary>
        /// <param name="info"></param>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
        }

        /// <summary>
        /// DetachUI
        /// </summary>
        private void DetachUI()
        {
            // Empties the media area and effect stack and removes this view's key forwarding.
            // CreateChildView and the ViewModeChanged handler put them back.
            _userControl.MediaContent.Child = null;
            _userControl.CategoryDetailsPanel.Children.Clear();
            _userControl.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(KeyActivity);
            _userControl.PreviewKeyUp -= new System.Windows.Input.KeyEventHandler(KeyActivity);
        }

        /// <summary>
        /// MediaEditorView.Shutdown
        /// </summary>
        public override void Shutdown()
        {
            // Registers this view and its control with MemDebug before the references are dropped.
            MemDebug.ShouldCollect( this,          typeof(MediaEditorModel).Name , "View");
            if (_userControl != null)
            {
                MemDebug.ShouldCollect(_userControl,typeof(MediaEditorModel).Name , "Control");
            }

            // shut down
            if (_userControl != null)
            {
                // Teardown order: the content and handlers are detached, the bottom bar is
                // removed, bindings and DataContext are cleared, and the reference is dropped.
                // base.Shutdown runs last.
                this.DetachUI();
                _userControl.EditorBottomBar.Child = null;
                BindingOperations.ClearAllBindings(_userControl);
                _userControl.DataContext = null;
                _userControl = null;
            }

            base.Shutdown();
        }

        /// <summary>
        /// MediaEditorView
        /// </summary>
        /// <param name="model"></param>
        public MediaEditorView(IModel model)
        {
            // The control is created first because the Model setter writes its DataContext.
            _userControl = new MediaEditorViewControl();
            _userControl.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(KeyActivity);
            _userControl.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(KeyActivity);
            this.Model = model;
        }

        #region Keyboard Activity dispatch

        /// <summary>
        /// Forwards both key-down and key-up previews to the current sub-editor view, if there is
        /// one.
        /// </summary>
        private void KeyActivity(object sender, KeyEventArgs e)
        {
            // Dispatch to the child view.
            // Need to replace this architecture with command based keyboard dispatching
            if (SubEditorView != null)
            {   
                SubEditorView.KeyActivity(sender, e);
            }
        }

        #endregion //Keyboard Activity dispatch

        #region EaseIn and others

        /// <summary>
        /// MediaEditor.EaseIn
        /// /// </summary>
        /// <param name="AnimationIndex"></param>
        /// <param name="Delay"></param>
        /// <param name="bInitOnly"></param>
        public override bool EaseIn(int AnimationIndex, int Delay, bool bInitOnly, Rect? MediaRect)
        {
            // store Imput params;
            _EI_AnimationIndex = AnimationIndex;
            // The parameters are stored in fields, and SubViewEaseIn is then called with those
            // stored values.
            _EI_Delay = Delay;
            _EI_bInitOnly = bInitOnly;
            _EI_MediaRect = MediaRect;

            // Clearing the flag lets this call hand the ease-in to a sub-editor again.
            _EI_bSubViewEaseInDone = false;

            SubViewEaseIn(_EI_AnimationIndex, _EI_Delay, _EI_bInitOnly, _EI_MediaRect);

            // Returns true even when no sub-editor accepted the ease-in.
            return true;
        }

        /// <summary>
        /// Hands the ease-in to the first matching target. A ClipEditorVControl mounted in
        /// MediaContent is checked first, then a view found under the name "ImageEditor". It
        /// returns false when neither is present.
        /// </summary>
        private bool SubViewEaseIn(int AnimationIndex, int Delay, bool bInitOnly, Rect? MediaRect)
        {
            // Once a target has taken the ease-in, further calls do nothing until EaseIn clears
            // the flag.
            if (_EI_bSubViewEaseInDone) return true;
            
            // is current root view  !! ass MediaPage Control
            ClipEditorVControl vEditor = _userControl.MediaContent.Child as ClipEditorVControl;
            // The video control takes the rectangle, init-only flag and delay directly, without
            // the animation index.
            if (vEditor != null)
            {
                vEditor.EaseIn(MediaRect, bInitOnly, Delay);
                _EI_bSubViewEaseInDone = true;
                return true;
            }

            // The image editor is looked up by view name, not by what is mounted in MediaContent.
            ClipEditorImgView imgView = FindView("ImageEditor") as ClipEditorImgView;
            if(imgView != null)
            {
                imgView.InitEaseIn(AnimationIndex, Delay, bInitOnly, MediaRect);
                _EI_bSubViewEaseInDone = true;
                return true;
            }
            return false;
        }
        #endregion //EaseIn a nd others 

        /// <summary>
        /// Lookup by name always returns null here.
        /// </summary>
        public override FrameworkElement GetElementByName(string name)
        {
            return null;
        }

        public void EmbedNavigationPane()
        {
        }

        #region INotify implementation

        /// <summary> Flag for NavigatorToggleButton </summary>
        private bool _bHasTimelineNavigator = false;
        /// <summary>
        /// Setting either navigator flag also raises HasNavigator, since that value is derived from
        /// both flags.
        /// </summary>
        public bool HasTimelineNavigator
        {
            get
            {
                return _bHasTimelineNavigator;
            }
            set
            {
                if (value != _bHasTimelineNavigator)
                {
                    _bHasTimelineNavigator = value;
                    base.OnPropertyChanged("HasTimelineNavigator");
                    base.OnPropertyChanged("HasNavigator"); // 10.1 API
                }
            }
        }

        /// <summary> Flag for NavigatorToggleButton </summary>
        private bool _bHasLibraryNavigator = false;
        public bool HasLibraryNavigator
        {
            get
            {
                return _bHasLibraryNavigator;
            }
            set
            {
                if (value != _bHasLibraryNavigator)
                {
                    _bHasLibraryNavigator = value;
                    base.OnPropertyChanged("HasLibraryNavigator");
                    base.OnPropertyChanged("HasNavigator"); // 10.1 API
                }
            }
        }

        public bool HasNavigator
        {
            // 10.1 API
            get
            {
                // HasNavigator is true when at least one navigator flag is set.
                return this.HasTimelineNavigator | this.HasLibraryNavigator;
            }
        }

        // Don't allow the toggle button to toggle anymore
        /// <summary> The connected value toggled by NavigatorToggleButton </summary>
        private bool _bShowNavigator = false;
        /// <summary>
        /// The setter ignores its value, so ShowNavigator stays false and TriangleRowClick does not
        /// change it.
        /// </summary>
        public bool ShowNavigator
        {
            get
            {
                return this._bShowNavigator;
            }
            set
            {
            }
        }

        /// <summary>
        /// The toggle is attempted only when a navigator exists, but it ends in the empty
        /// ShowNavigator setter.
        /// </summary>
        private void TriangleRowClick(object sender, MouseButtonEventArgs e)
        {
            if (this.HasNavigator)
            {
                this.ShowNavigator = !this.ShowNavigator;
            }
        }

        #endregion //INotify
    }

    /// <summary>
    /// Factory for editor views
    /// </summary>
    public class MediaEditorViewFactory : IViewFactory
    {
        #region IViewFactory Members

        /// <summary>
        /// Creates the view matching the given model.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hint"></param>
        /// <returns></returns>
        public IView Create(IModel model, MvViewHint hint)
        {
            // Every call returns a new MediaEditorView, whatever the hint.
            return new MediaEditorView(model);
        }

        /// <summary>
        /// Returns the view registrations for the given type and type of view requested
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hint"></param>
        /// <returns></returns>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Are we creating for this type this model
            if (!typeof(MediaEditorModel).IsAssignableFrom(model.GetType()))
            {
                // Models that are not MediaEditorModel or a subclass are rejected, and all others
                // rank GoodMatch regardless of the hint.
                return MvRanking.MisMatch;
            }
            return MvRanking.GoodMatch;
        }

        #endregion
    }
}
