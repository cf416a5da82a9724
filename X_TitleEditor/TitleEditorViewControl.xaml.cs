/*
 * Code-behind for the title editor view, with the editor model as its data context. Its
 * IsCommandExecuting property is bound one-way to the model's property of the same name. While it
 * is true, preview mouse moves, clicks and key presses are marked handled so they stop here, and a
 * 250 ms timer switches to a wait cursor if the state lasts that long. Clicks and key presses also
 * pause playback, and dragging the splitter thumb resizes the browser, inlay, canvas and timeline
 * areas as proportional star sizes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Resources;
using System.Windows.Shapes;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media;
namespace TitleEditorNS
{
    /// <summary>
    /// Interaction logic for TitleEditorViewControl.xaml
    /// </summary>
    public partial class TitleEditorViewControl : UserControl
    {
        /// <summary>
        /// One-shot timer: started when a command begins, stopped when it ends or after it fires
        /// once.
        /// </summary>
        DispatcherTimer _executionTimer;

        /// <summary>
        /// Defaults to true, so until the binding supplies the model's value the control treats
        /// itself as busy and swallows input.
        /// </summary>
        public bool IsCommandExecuting 
        {
            get { return (bool)GetValue(IsCommandExecutingProperty); }
            set { SetValue(IsCommandExecutingProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsCommandExecuting.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsCommandExecutingProperty = DependencyProperty.Register("IsCommandExecuting", typeof(bool), typeof(TitleEditorViewControl), new FrameworkPropertyMetadata(true, OnIsCommandExecutingChanged));

        private static void OnIsCommandExecutingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) 
        {
            ((TitleEditorViewControl)d).OnIsCommandExecutingChanged(e);
        }

        /// <summary>
        /// Going false stops the timer before it can fire and restores the arrow cursor, whether or
        /// not the wait cursor was shown.
        /// </summary>
        protected virtual void OnIsCommandExecutingChanged(DependencyPropertyChangedEventArgs e) 
        {
            if (this.IsCommandExecuting) 
            {
                if (_executionTimer != null)
                    _executionTimer.Start();
            }
            else 
            {
                if(_executionTimer != null)
                    _executionTimer.Stop();

                this.Cursor = Cursors.Arrow;
            }
        }
        public TitleEditorViewControl(IModel model)
        {
            // Set before InitializeComponent so bindings declared in the XAML find the model as
            // soon as they are created.
            this.DataContext = model;

            InitializeComponent();

            TitleEditorModel teModel = model as TitleEditorModel;

            string helpTopic = "F1Help_TitleEditor";
            string helpTitle = StringTranslator.GetString("Titler.TitleEditor");
            // Models in Menu mode get the menu editor help topic and caption; any other model,
            // including one that is not a TitleEditorModel, keeps the title editor ones.
            if ((teModel != null) && (teModel.TitleEditorMode == TitleEditorModes.Menu))
            {
                helpTopic = "F1Help_MenuEditor";
                helpTitle = StringTranslator.GetString("Titler.MenuEditor");
            }

            Help.SetTopic(this, helpTopic);
            Help.SetHelpCaption(this, helpTitle);

            // With no source set, the binding reads IsCommandExecuting from the data context, the
            // model; OneWay means the view never writes it back.
            Binding binding = new Binding();
            binding.Path = new PropertyPath("IsCommandExecuting");
            binding.Mode = BindingMode.OneWay;
            SetBinding(IsCommandExecutingProperty, binding);

            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnPreviewMouseButtonDown);
            this.PreviewMouseRightButtonDown += new MouseButtonEventHandler(OnPreviewMouseButtonDown);
            this.PreviewKeyDown += new KeyEventHandler(TitleEditorViewControl_PreviewKeyDown);
            this.PreviewMouseMove += new MouseEventHandler(TitleEditorViewControl_PreviewMouseMove);


            // This DispatcherTimer constructor starts the timer at once, so Stop is needed to keep
            // it idle until a command begins.
            _executionTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(250), DispatcherPriority.Send, OnExecutionTimerElapsed, Dispatcher);
            _executionTimer.Stop();
        }

        /// <summary>
        /// Fires once per command: a command lasting 100 ms ends before 250 ms and never shows the
        /// wait cursor, while one lasting 400 ms shows it from 250 ms until it ends.
        /// </summary>
        private void OnExecutionTimerElapsed(object sender, EventArgs e) 
        {
            _executionTimer.Stop();
            Cursor = Cursors.Wait;
        }
        

        private void TitleEditorViewControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {

            if (this.IsCommandExecuting)
            {
                e.Handled = true;
            }
        }


        private void TitleEditorViewControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.IsCommandExecuting)
            {
                e.Handled = true;
            }
            // Playback is paused even when the key press itself was swallowed.
            PauseIfPlaying(sender, e);
        }

        private void OnPreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsCommandExecuting)
            {
                e.Handled = true;
            }
            PauseIfPlaying(sender, e);
        }

        /// <summary>
        /// Pauses only when the model has a titler and reports that it is playing.
        /// </summary>
        private void PauseIfPlaying(object sender, RoutedEventArgs e)
        {
            TitleEditorModel model = (this.DataContext as TitleEditorModel);
            if (model != null && model.Titler != null && model.IsPlaying)
            {
                model.Pause();
            }
        }
        

        /// <summary>
        /// Walks up the visual tree from CurrentElement through each parent and returns true if the
        /// element itself or any ancestor equals ElementToFind.
        /// </summary>
        private bool IsElementMyAncestor(DependencyObject CurrentElement, object ElementToFind)
        {
            if (CurrentElement == null)
                return false;

            if (CurrentElement == ElementToFind)
                return true;

            return IsElementMyAncestor(VisualTreeHelper.GetParent(CurrentElement), ElementToFind);
        }


        /// <summary>
        /// Acts only when the model has a titler, is not playing and does not already render at its
        /// natural position.
        /// </summary>
        private void SetNaturalPosition(object sender, RoutedEventArgs e)
        {
            TitleEditorModel model = (this.DataContext as TitleEditorModel);
            if (model != null && model.Titler != null &&
                !(model.IsPlaying || model.Titler.GetRenderNaturalPosition()))
            {
                model.Titler.SetRenderNaturalPosition(true, true);
            }
        }



        /// <summary>
        /// Each grid is looked up by key in this control's resources; the result is null if the key
        /// is absent or the resource is not a Grid.
        /// </summary>
        public Grid InlayGrid
        {
            get { return this.Resources["InlayGrid"] as Grid; }
        }

        public Grid BrowserGrid
        {
            get { return this.Resources["BrowserGrid"] as Grid; }
        }

        public Grid SettingsGrid
        {
            get { return this.Resources["SettingsGrid"] as Grid; }
        }

        public Grid ColorPickerGrid
        {
            get { return this.Resources["ColorPickerGrid"] as Grid; }
        }


        private void OnShowInfoPanelButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Keeps the pan and zoom calculator's canvas size equal to the new canvas size; other
        /// calculator types are left alone.
        /// </summary>
        private void MediaCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if ((this.DataContext is TitleEditorModel))
            {
                TitleEditorModel model = (this.DataContext as TitleEditorModel);
                if (model.PanZoomModel != null && model.PanZoomModel.PnZCal != null && model.PanZoomModel.PnZCal is PanAndZoomCalculator)
                {
                    (model.PanZoomModel.PnZCal as PanAndZoomCalculator).CanvasSize = e.NewSize;
                }
            }
        }

        /// <summary>
        /// Moves each split only while both sides stay above their minimums, then stores the sizes
        /// as star fractions of their total. Example: browser 300 and inlay 500 dragged by +50
        /// become 350/800 = 0.4375* and 450/800 = 0.5625*; a drag of -60 would leave the browser at
        /// 240, so nothing changes.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {

            double browser = this.BrowserColumn.ActualWidth;
            double inlay = this.InlayColumn.ActualWidth;
            double total = browser + inlay;

            if ((browser + e.HorizontalChange > 245) && ((inlay - e.HorizontalChange) > 200))  
            {   //Min Browser Width: 245 Min Inlay Width 200
                browser += e.HorizontalChange;
                inlay -= e.HorizontalChange;
                

                this.BrowserColumn.Width = new GridLength((browser / total), GridUnitType.Star);
                this.InlayColumn.Width = new GridLength((inlay / total), GridUnitType.Star);
            }

            double mainCanvas = this.MainCanvasRow.ActualHeight;
            double timeline = this.TimelineRow.ActualHeight;
            double totalheight = mainCanvas + timeline;

            if ((mainCanvas + e.VerticalChange > 100) && ((timeline - e.VerticalChange) > 100))  
            {   //Min mainCanvas Width: 100 Min Timeline Height: 100
                mainCanvas += e.VerticalChange;
                timeline -= e.VerticalChange;

                //Avoid putting actual pixel values here because the size can change and we want this to scale.
                this.MainCanvasRow.Height= new GridLength((mainCanvas / totalheight), GridUnitType.Star);
                this.TimelineRow.Height = new GridLength((timeline / totalheight), GridUnitType.Star);
            }
        }
    }
}
