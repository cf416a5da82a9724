using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.Api;


namespace MediaEditor
{
    /// <summary>
    /// Pan and zoom sub-editor view that hosts a PanAndZoomControl bound to a PanAndZoomModel.
    /// Initialize binds the control, fetches a transport controls view for the model's transport
    /// model, registers it as nested and places its UI in the control's button holder. Model
    /// property changes decide which keyframe frame sits on top and whether the settings panel is
    /// enabled. A true FullScreen opens a separate window with its own inlay transport view, and
    /// closing that window sets the flag back to false. Shutdown unbinds the control and shuts down
    /// its editor canvas before the base shutdown.
    /// </summary>
    public class PanAndZoomView : MediaEditorSubEditorView
    {
        #region Fields
        private PanAndZoomControl _UserControl;

        /// <summary>
        /// Set while a full-screen window is open and reset to null by its Closed handler.
        /// </summary>
        private PanAndZoomFullScreenWindow _panAndZoomFullScreenWindow = null;
        #endregion //Fields

        #region Methods
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            // Without a model nothing is bound and no transport view is created.
            if (null == Model)
                return;
            
            _UserControl.DataContext = Model;

            IModel transportModel = (Model as PanAndZoomModel).TransportModel;

             IView transportView = ModelViewManager.GetView(transportModel,
                    new MvViewHint(MvExpertLevel.Expert, "TransportControls"));


             if (transportView != null)
             {
                 
                 if (transportView is ITransportView)
                 {
                     ITransportView tView = transportView as ITransportView;
                     // The resulting mask holds FrameStep, ShortJump and JogShuttle.
                     tView.Elements = TransportElements.FrameStep | TransportElements.FrameStep |
                                      TransportElements.ShortJump | TransportElements.ShortJump |
                                      TransportElements.JogShuttle;
                 }

                AddNestedView(transportView);

                 FrameworkElement elemBorder = transportView.UIElement;
                 if (elemBorder != null)
                 {
                     _UserControl.ButtonsHolder.Child = elemBorder;
                 }
             }             
        }

        public override string ViewName
        {
            get
            {
                return "MediaPanAndZoomEditor";
            }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _UserControl;
            }
        }

        public override void Shutdown()
        {
            MemDebug.ShouldCollect(this,
                                   typeof (MediaEditorModel).Name,
                                   "SubView_PanZoom");

            if (_UserControl != null)
            {
                MemDebug.ShouldCollect(_UserControl,
                                       typeof (MediaEditorModel).Name,
                                       "SubViewControl_PanZoom");
            }

            // Clearing DataContext drops the control's reference to the model before the canvas is
            // shut down and bindings are removed.
            if (null != _UserControl)
            {
                _UserControl.DataContext = null;
                _UserControl.EditorCanvas.Shutdown();
                BindingOperations.ClearAllBindings(_UserControl);
            }
            
            base.Shutdown();
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ModelPropertyChanged(sender, e);

            PanAndZoomModel model = Model as PanAndZoomModel;
            if (null == model)
                return;
            if (e.PropertyName == "Position" ||
                e.PropertyName == "IsKeyframesMode")
            {
                if (_UserControl != null)
                {
                    // In keyframes mode all three frames get z-index 1, then the one matching the
                    // position is raised to 2. That is the start frame when the position's Seconds
                    // is 0, the end frame when the position equals DisplayDuration, and otherwise
                    // the keyframes frame.
                    if (model.IsKeyframesMode != 0)
                    {
                        Panel.SetZIndex(_UserControl.StartFrame, 1);
                        Panel.SetZIndex(_UserControl.KeyframesFrame, 1);
                        Panel.SetZIndex(_UserControl.EndFrame, 1);

                        if (model.PositionInClip.Seconds == 0)
                            Panel.SetZIndex(_UserControl.StartFrame, 2);
                        else if (model.PositionInClip == model.DisplayDuration)
                            Panel.SetZIndex(_UserControl.EndFrame, 2);
                        else
                            Panel.SetZIndex(_UserControl.KeyframesFrame, 2);
                    }

                    UIElement to_disable = _UserControl.SettingsPanel;
                    if (to_disable != null)
                    {
                        // START/END keyframes controls are accessible only at the beginning or end of the clip
                        to_disable.IsEnabled = (model.IsKeyframesStartEndMode != 0 ? (model.PositionAtStartOrEnd) : true);
                    }
                }
            }
            else if (e.PropertyName == "FullScreen")
            {
                // Only a switch to true acts; the window's Closed handler sets the flag back to
                // false.
                if (model.FullScreen)
                {
                    OpenFullScreenWindow();
                }
            }
        }
        public PanAndZoomView()
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "PanAndZoomView()"))
            {
                ResDebug.wPrintf(RD.User, RD.ImgModelMessage,
               "PanAndZoomView::PanAndZoomView\n");
                // Created at construction, so UIElement returns the control even before Initialize
                // runs.
                _UserControl = new PanAndZoomControl();
            }
        }

        ~PanAndZoomView()
        {
            ResDebug.wPrintf(RD.User, RD.ImgModelMessage,
                "PanAndZoomView::~PanAndZoomView\n");
        }
        #endregion //Methods

        #region FullScreen

        private void OpenFullScreenWindow()
        {
            PanAndZoomModel panAndZoomModel = Model as PanAndZoomModel;

            if (null == panAndZoomModel ||
                null == panAndZoomModel.TransportModel)
                return;

            // The window shows the same model as its data context; its transport view uses the
            // "Inlay" hint, is initialized with an empty MVCInfo and is not registered as nested.
            _panAndZoomFullScreenWindow = new PanAndZoomFullScreenWindow();
            _panAndZoomFullScreenWindow.Closed += OnFullScreenWindowClosed;

            // setup for transport controls
            IModel transportModel = (panAndZoomModel as PanAndZoomModel).TransportModel;
            IView transportView =
                    ModelViewManager.GetView(transportModel,
                    new MvViewHint(MvExpertLevel.Expert, "Inlay"));

            transportView.Initialize(new MVCInfo());

            _panAndZoomFullScreenWindow.TransportHolder.Child = transportView.UIElement;

            _panAndZoomFullScreenWindow.DataContext = panAndZoomModel;
            _panAndZoomFullScreenWindow.Show();
        }

        void OnFullScreenWindowClosed(object sender, EventArgs e)
        {
            // Setting FullScreen back to false keeps the model in step with the closed window; the
            // handler is then detached and the reference dropped.
            if (Model is PanAndZoomModel)
                (Model as PanAndZoomModel).FullScreen = false;
            _panAndZoomFullScreenWindow.Closed -= OnFullScreenWindowClosed;
            _panAndZoomFullScreenWindow = null;
        }
        #endregion //FullScreen
    }
}
