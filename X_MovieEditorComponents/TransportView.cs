/*
 * Views that wrap a transport control view for different editors. CommonTransportView holds the
 * hosted control, exposes the assigned model as a preview model and publishes a nested
 * TransportView with change notification; TimelineTransportView and SourceTransportView build on
 * it, while TrimEditorTransportView is a separate view. In CreateChildViews each asks
 * ModelViewManager for a "TransportControls" view of its transport model, chooses its Elements
 * flags from feature switches, nests it and exposes it. The timeline view also records its
 * starting buttons, swaps them for trim buttons while the transport model is in trim mode, and
 * restores them and sets the loop state to off when trim mode ends.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public abstract class CommonTransportView : Braveren.AppFramework.WPF.View
    {
        /// <summary>
        /// Each subclass constructor creates this; the Model setter dereferences it, so it must
        /// exist before Model is assigned.
        /// </summary>
        protected FrameworkElement _userControl = null;

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;
                // The control binds to the view itself rather than the model, so bindings reach
                // the model through view properties such as TransportView.
                _userControl.DataContext = this;
            }
        }


        public abstract string TransportType { get; }
        protected IGenericPreviewModel GenericPreviewModel
        {
            // Null when the assigned model is not a preview model; the subclass CreateChildViews
            // methods read M_Transport from it directly.
            get { return Model as IGenericPreviewModel; }
        }


        /// <summary>
        /// False by default; SourceTransportView overrides it to return true.
        /// </summary>
        public virtual bool IsAVSwitchAllowed
        {
            get { return false; }
        }

        private IView _transportView;
        public virtual IView TransportView 
        {
            get { return _transportView; }
            set 
            { 
                _transportView = value;
                // Raises a change notification so the bound control picks up the nested view once
                // CreateChildViews sets it.
                OnPropertyChanged("TransportView");
            }
        }
    }

    /// <summary>
    /// Represents the Transport View on the Main Screen.
    /// </summary>
    public class TimelineTransportView : CommonTransportView
    {
        /// <summary>
        /// Snapshot of the Elements flags taken right after CreateChildViews configures the view;
        /// ReinitTransportButtons restores it when trim mode ends.
        /// </summary>
        private TransportElements _initialTimelineTransportButtons;
        /// <summary>
        /// Set at the end of CreateChildViews; until then a Model assignment only reaches the base,
        /// because no nested view exists yet.
        /// </summary>
        bool _initialized = false;

        public TimelineTransportView()
        {
            _userControl = new SourceTLTransportControl { DataContext = this };
        }

        #region IView Implementations

        public override string ViewName
        {
            get { return "TimelineTransportView"; }
        }

        public override string TransportType
        {
            get { return "Timeline"; }
        }

        public override void CreateChildViews()
        {
            ITransportModel transportModel = GenericPreviewModel.M_Transport;
            IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();

            // The cast yields null when no view comes back or the view is not an ITransportView;
            // then nothing is nested, TransportView stays null, yet _initialized is still set
            // below.
            ITransportView transportView = ModelViewManager.GetView(transportModel, new MvViewHint(MvExpertLevel.Rookie, "TransportControls")) as ITransportView;
            if (transportView != null)
            {
                // With the capture tool feature the asset timecode element is added; otherwise the
                // set is Timeline, MarkInOut and Loop.
                if(pixieHandler.IsFeatureEnabled(PixieFeatureenum.MECaptureTool))
                {
                    transportView.Elements = TransportElements.Timeline | TransportElements.MarkInOut | TransportElements.ASSET_TC | TransportElements.Loop;
                }
                else
                {
                    transportView.Elements = TransportElements.Timeline | TransportElements.MarkInOut | TransportElements.Loop;
                }

                AddNestedView(transportView);
                TransportView = transportView;

                _initialTimelineTransportButtons = transportView.Elements;
            }

            _initialized = true;
        }

        public override Braveren.AppFramework.WPF.IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;
                // TransportView exists >= NoviceLevel, might be NOT exisiting on ExpertLevel!
                if (_initialized && value != null)
                {
                    // TransportView may be missing if CreateChildViews found no transport view.
                    if (TransportView != null)
                    {
                        // Hands the new preview model's transport model to the nested view, then
                        // reapplies the trim or normal button set for the current trim state.
                        TransportView.Model = GenericPreviewModel.M_Transport;
                    }
                    ReinitTransportButtons();
                }
            }
        }

        public override void OnModelPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            base.OnModelPropertyChanged( sender, e );

            // Only IsTrimMode changes rebuild the buttons; every other property is left to the
            // base handler.
            switch ( e.PropertyName )
            {
                case "IsTrimMode":
                    {
                        ReinitTransportButtons();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// The loop button is replaced by other buttons to quickly enter a trim mode.
        /// </summary>
        private void ReinitTransportButtons()
        {

            // Together with the transport model check below, this makes the method do nothing
            // before a nested transport view exists or while no transport model is set.
            ITransportView transportView = TransportView as ITransportView;
            if (transportView == null)
            {
                return;
            }
            ITransportModel transportModel = GenericPreviewModel.M_Transport;
            if (transportModel == null)
            {
                return;
            }

            if (transportModel.IsTrimMode)
            {
                // Trim mode replaces the whole set, so the asset timecode and loop elements
                // recorded at creation are dropped until trim mode ends.
                transportView.Elements = TransportElements.TimelineTrim | TransportElements.Timeline | TransportElements.MarkInOut;
                // Loop button is irregular on access, so we don't check if it was present before. Just remove it when present.
                if ((transportView.Elements & TransportElements.Loop) != 0)
                {
                    transportView.Elements &= ~TransportElements.Loop;
                }
            }
            else
            {
                // Undo ReInitTransportButtons
                transportView.Elements = _initialTimelineTransportButtons;
                // Reset Loop Button too
                transportModel.LoopState = (int)EMediaPlayerLoopStates.OFF;
            }
        }

        #endregion;
    }

    public class SourceTransportView : CommonTransportView, ISourceTransportView
    {
        public SourceTransportView()
        {
            // Uses the same control class as TimelineTransportView; the two differ in
            // TransportType and IsAVSwitchAllowed.
            _userControl = new SourceTLTransportControl { DataContext = this };
        }

        public override void Shutdown()
        {
            base.Shutdown();
            // Clearing the command goes through the setter, so a change notification is raised
            // after the base shutdown.
            InsertToTimelineCommand = null;
        }

        #region IView Implementations

        public override string ViewName
        {
            get { return "Source Transport View"; }
        }

        public override bool IsAVSwitchAllowed
        {
            get { return true; }
        }

        public override string TransportType
        {
            get { return "Source"; }
        }

        public bool IsPreviewButtonsVisible
        {
            get
            {
                bool result = false;
                // A missing pixie handler makes the buttons hidden instead of failing.
                IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
                if(pixieHandler != null)
                {
                    result = pixieHandler.IsFeatureEnabled(PixieFeatureenum.PreviewButtonsBehavior);
                }
                return result;
            }
        }

        public override void CreateChildViews()
        {
            ITransportModel transportModel = GenericPreviewModel.M_Transport;
            IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();

            // Unlike the timeline view, no transport view is requested when the preview model has
            // no transport model.
            if (transportModel != null)
            {
                ITransportView transportView = ModelViewManager.GetView( transportModel, new MvViewHint( MvExpertLevel.Rookie, "TransportControls" ) ) as ITransportView;
            
                if (transportView != null)
                {
                    if (pixieHandler.IsFeatureEnabled(PixieFeatureenum.MECaptureTool))
                    {
                        transportView.Elements = (TransportElements.Timeline
                                                    | TransportElements.MarkInOut
                                                    | TransportElements.ASSET_TC
                                                    | TransportElements.Loop
                                                    | TransportElements.ModeSwitcher);
                    }
                    else
                    {
                        transportView.Elements = (TransportElements.Timeline
                                                    | TransportElements.MarkInOut
                                                    | TransportElements.Loop
                                                    | TransportElements.ModeSwitcher);
                    }

                    // The mode switcher survives only with the split preview feature; for example,
                    // with the capture tool enabled and split view disabled the set ends as
                    // Timeline, MarkInOut, ASSET_TC and Loop.
                    if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.PreviewSplitView))
                    {
                        transportView.Elements &= ~TransportElements.ModeSwitcher;
                    }

                    AddNestedView(transportView);
                    TransportView = transportView;
                }
            }
        }

        #endregion

        #region Commands

        private ICommand _insertToTimelineCommand;
        /// <summary>
        /// Assigned from outside the view; the setter raises a change notification so bound
        /// controls pick up the new command.
        /// </summary>
        public ICommand InsertToTimelineCommand
        {
            get
            {
                return _insertToTimelineCommand;
            }
            set
            {
                _insertToTimelineCommand = value;
                OnPropertyChanged( "InsertToTimelineCommand" );
            }
        }

        #endregion
    }

    internal class TrimEditorTransportView : Braveren.AppFramework.WPF.View
    {
        /// <summary>
        /// Typed to the trim editor control, which binds to this view as its data context.
        /// </summary>
        TrimEditorTransportControl _userControl;
        IView _trimTransportView;
        public TrimEditorTransportView()
        {
            _userControl = new TrimEditorTransportControl { DataContext = this };
        }

        #region IView Implementations

        public override string ViewName
        {
            get { return "TrimEditorTransportView"; }
        }

        protected ITrimEditorModel TrimEditorModel
        {
            // Null when the model is not a trim editor model; CreateChildViews reads M_Transport
            // from it directly.
            get { return Model as ITrimEditorModel; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }
        
        public IView TrimTransportView
        {
            get
            {
                return _trimTransportView;
            }
            private set
            {
                // Raises the change notification only when a different view is assigned.
                if(_trimTransportView != value)
                {
                    _trimTransportView = value;
                    OnPropertyChanged("TrimTransportView");
                }
            }
        }
        
        public override void CreateChildViews()
        {
            // The base child views are created before the transport view is requested and nested.
            base.CreateChildViews();

            ITransportModel transportModel = TrimEditorModel.M_Transport;

            ITransportView transportView = ModelViewManager.GetView( transportModel, new MvViewHint( MvExpertLevel.Rookie, "TransportControls" ) ) as ITransportView;

            if (transportView != null)
            {
                // A fixed set with no feature switches, unlike the timeline and source views.
                transportView.Elements = TransportElements.TimelineTrim
                    | TransportElements.Timeline
                    | TransportElements.MarkInOut; // Trim Mode: no playhead access, not loop

                // Loop button is irregular on access, so we don't check if it was present before. Just remove it when present.
                if ((transportView.Elements & TransportElements.Loop) != 0)
                {
                    transportView.Elements &= ~TransportElements.Loop;
                }

                AddNestedView( transportView );

                // Published only after nesting, so bindings see a view that is already attached.
                TrimTransportView = transportView;
            }
        }

        #endregion
    }
}
