/*
 * Declares the transport bar's routed commands, a button that also fires a command when released,
 * and the view that ties those commands to a TransportModel. The view's constructor adds one
 * CommandBinding per routed command to its user control. Each binding looks up the model's command
 * at the moment it runs, through whatever Model is current, so the bindings never need rebuilding
 * when the model changes. Setting Model also sets the control's DataContext. Setting Elements to a
 * new value shows or collapses named parts of the control by flag. The factory builds the disc
 * subclass for the "DVDInlay" hint and the plain bar for any other hint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The commands of the transport bar's buttons; TransportView_Controls joins them to its
    /// TransportModel.
    /// </summary>
    public static class ClipEditorCommands
    {
        /// <summary>
        /// None of these commands has a handler of its own. They do something only when they reach
        /// the CommandBindings that TransportView_Controls adds to its user control, which means
        /// the source that raises them must lie inside that control.
        /// </summary>
        public static readonly RoutedCommand Play = new RoutedCommand("Play", typeof(ClipEditorCommands));
        public static readonly RoutedCommand Stop = new RoutedCommand("Stop", typeof(ClipEditorCommands));
        public static readonly RoutedCommand ToggleLoop = new RoutedCommand("ToggleLoop", typeof(ClipEditorCommands));
        public static readonly RoutedCommand MarkIn = new RoutedCommand("MarkIn", typeof(ClipEditorCommands));
        public static readonly RoutedCommand MarkOut = new RoutedCommand("MarkOut", typeof(ClipEditorCommands));
        public static readonly RoutedCommand ClearMarkInMarkOut = new RoutedCommand("ClearMarkInMarkOut", typeof(ClipEditorCommands));
        public static readonly RoutedCommand GotoPreviousChapter = new RoutedCommand("GotoPreviousChapter", typeof(ClipEditorCommands));
        public static readonly RoutedCommand GotoNextChapter = new RoutedCommand("GotoNextChapter", typeof(ClipEditorCommands));
        public static readonly RoutedCommand MoveBack_1 = new RoutedCommand("MoveBack_1", typeof(ClipEditorCommands));
        public static readonly RoutedCommand MoveBack_10 = new RoutedCommand("MoveBack_10", typeof(ClipEditorCommands));
        public static readonly RoutedCommand MoveBack_Short = new RoutedCommand("MoveBack_Short", typeof(ClipEditorCommands));
        public static readonly RoutedCommand MoveBack_Long = new RoutedCommand("MoveBack_Long", typeof(ClipEditorCommands));
        /// <summary>
        /// Both cancel commands are joined to the model's stop command, not to a jump or a step.
        /// </summary>
        public static readonly RoutedCommand MoveBackCancel = new RoutedCommand("MoveBackCancel", typeof(ClipEditorCommands));
        public static readonly RoutedCommand MoveForward_1 = new RoutedCommand("MoveForward_1", typeof(ClipEditorCommands));
        public static readonly RoutedCommand MoveForward_10 = new RoutedCommand("MoveForward_10", typeof(ClipEditorCommands));
        public static readonly RoutedCommand MoveForward_Short = new RoutedCommand("MoveForward_Short", typeof(ClipEditorCommands));
        public static readonly RoutedCommand MoveForward_Long = new RoutedCommand("MoveForward_Long", typeof(ClipEditorCommands));
        public static readonly RoutedCommand MoveForwardCancel = new RoutedCommand("MoveForwardCancel", typeof(ClipEditorCommands));
    }

    /// <summary>
    /// A transport button that runs its Command when pressed and Command_Release when let go.
    /// </summary>
    public class FrameStateButton : StateButton
    {
        /// <summary>
        /// The default is null, so releasing the button does nothing unless a command is set.
        /// </summary>
        public static readonly DependencyProperty Command_ReleaseProperty =
            DependencyProperty.Register("Command_Release", typeof(ICommand), typeof(FrameStateButton), new FrameworkPropertyMetadata(null));

        public FrameStateButton()
        {
            // Press mode runs Command on the mouse press, which lets Command and Command_Release
            // act as a start and end pair.
            ClickMode = ClickMode.Press;
        }

        public ICommand Command_Release
        {
            get { return (ICommand)GetValue(Command_ReleaseProperty); }
            set { SetValue(Command_ReleaseProperty, value); }
        }

        /// <summary>
        /// This runs after the base handling. A RoutedCommand is executed with the button as its
        /// target, so it routes up from the button to the user control's bindings. Any other
        /// ICommand is called directly, without a target.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            RoutedCommand routed = Command_Release as RoutedCommand;
            if (routed != null)
            {
                // When CanExecute is false, the release does nothing and reports nothing.
                if (routed.CanExecute(CommandParameter, this))
                    routed.Execute(CommandParameter, this);
            }
            else if (Command_Release != null && Command_Release.CanExecute(CommandParameter))
            {
                Command_Release.Execute(CommandParameter);
            }
        }
    }

    /// <summary>
    /// The transport bar of a TransportModel (hint "TransportControls"): its buttons run the
    /// model's commands, and setting Elements chooses the buttons shown (until then the control
    /// shows its own default set).
    /// </summary>
    public class TransportView_Controls : View, ITransportView
    {
        private readonly TransportView_Controls_UserControl _userControl;
        /// <summary>
        /// The field starts as All, and the Elements setter acts only on a change. Assigning All
        /// therefore never calls ApplyElements, and the control keeps its own default visibility.
        /// </summary>
        private TransportElements _elements = TransportElements.All;

        public TransportView_Controls()
        {
            // The user control gets a reference back to its view.
            _userControl = new TransportView_Controls_UserControl { View = this };
            // A null parameter is passed for the model commands that take none.
            Join(ClipEditorCommands.Play, m => m.PlayCommand, null);
            Join(ClipEditorCommands.Stop, m => m.StopPlayCommand, null);
            Join(ClipEditorCommands.ToggleLoop, m => m.LoopCommand, null);
            Join(ClipEditorCommands.MarkIn, m => m.SetMarkInCommand, null);
            Join(ClipEditorCommands.MarkOut, m => m.SetMarkOutCommand, null);
            Join(ClipEditorCommands.ClearMarkInMarkOut, m => m.ResetMarkInOutCommand, null);
            // The chapter steps share DVDChaptersCommand; the sign of the parameter picks previous
            // (-1) or next (1).
            Join(ClipEditorCommands.GotoPreviousChapter, m => m.DVDChaptersCommand, -1);
            Join(ClipEditorCommands.GotoNextChapter, m => m.DVDChaptersCommand, 1);
            // All four step commands share StepCommand. The sign gives the direction and the size
            // gives the count passed, for example MoveBack_10 passes -10.
            Join(ClipEditorCommands.MoveBack_1, m => m.StepCommand, -1);
            Join(ClipEditorCommands.MoveBack_10, m => m.StepCommand, -10);
            Join(ClipEditorCommands.MoveForward_1, m => m.StepCommand, 1);
            Join(ClipEditorCommands.MoveForward_10, m => m.StepCommand, 10);
            // Short and long jumps share JumpCommand with ±1 and ±4.
            Join(ClipEditorCommands.MoveBack_Short, m => m.JumpCommand, -1);
            Join(ClipEditorCommands.MoveForward_Short, m => m.JumpCommand, 1);
            Join(ClipEditorCommands.MoveBack_Long, m => m.JumpCommand, -4);
            Join(ClipEditorCommands.MoveForward_Long, m => m.JumpCommand, 4);
            Join(ClipEditorCommands.MoveBackCancel, m => m.StopPlayCommand, null);
            Join(ClipEditorCommands.MoveForwardCancel, m => m.StopPlayCommand, null);
        }

        /// <summary>
        /// The handler is called again on every CanExecute and Execute against the current
        /// TransportModel. CanExecute is false while Model is not a TransportModel. For example,
        /// GotoNextChapter ends in TransportModel.DVDChaptersCommand.Execute(1).
        /// </summary>
        private void Join(RoutedCommand command, Func<TransportModel, ICommand> handler, object parameter)
        {
            _userControl.CommandBindings.Add(new CommandBinding(command,
                (s, e) => handler(TransportModel).Execute(parameter),
                (s, e) => e.CanExecute = TransportModel != null && handler(TransportModel).CanExecute(parameter)));
        }

        public override string ViewName
        {
            get { return "Transport Controls"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override IModel Model
        {
            get { return base.Model; }
            set
            {
                // The base setter runs first, so TransportModel already returns the new model by
                // the time DataContext changes.
                base.Model = value;
                // The control's own code reads its player from the model it is bound to.
                _userControl.DataContext = value;
            }
        }

        private TransportModel TransportModel
        {
            // This is null when no model is set or the model is not a TransportModel.
            get { return Model as TransportModel; }
        }

        public TransportElements Elements
        {
            get { return _elements; }
            set
            {
                // Setting the same value again skips both the visibility pass and the change
                // notice.
                if (_elements != value)
                {
                    _elements = value;
                    ApplyElements();
                    OnPropertyChanged("Elements");
                }
            }
        }

        /// <summary>
        /// Each named part is visible when any of its flags is set in _elements, and collapsed
        /// otherwise.
        /// </summary>
        private void ApplyElements()
        {
            Show(TransportElements.LongJump, "LongJumpBackButton", "LongJumpForwardButton");
            Show(TransportElements.ShortJump, "ShortJumpBackButton", "ShortJumpForwardButton");
            Show(TransportElements.Frame10Step, "Frame10BackButton", "Frame10ForwardButton");
            Show(TransportElements.FrameStep, "FrameBackButton", "FrameForwardButton");
            Show(TransportElements.Trim10Step, "Trim10BackButton", "Trim10ForwardButton");
            Show(TransportElements.TrimStep, "TrimBackButton", "TrimForwardButton");
            Show(TransportElements.PlayPause, "PlayButton");
            Show(TransportElements.TrimPlayPause, "TrimPlayButton");
            Show(TransportElements.Stop, "StopButton");
            Show(TransportElements.Loop, "LoopButton");
            Show(TransportElements.JogShuttle, "JogShuttle");
            Show(TransportElements.MarkInOut, "markInOut");
            Show(TransportElements.DVD, "PrevChapterButton", "NextChapterButton");
            Show(TransportElements.DVDMenu, "DVDMenuButton");
            Show(TransportElements.ModeSwitcher, "ModeSwitcherControl");
        }

        /// <summary>
        /// FindName searches the user control's name scope. A name it cannot find is skipped
        /// without error. For example, with _elements = DVD | PlayPause, PlayButton and both
        /// chapter buttons become visible while StopButton collapses.
        /// </summary>
        private void Show(TransportElements element, params string[] names)
        {
            foreach (string name in names)
            {
                UIElement control = _userControl.FindName(name) as UIElement;
                if (control != null)
                    control.Visibility = (_elements & element) != 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// The disc buttons of a TransportModel (hint "DVDInlay"): play, stop and the chapter steps,
    /// shown while a disc plays (the export preview's scrubber area, the info player's disc
    /// panel). Its name differs from the transport bar's, so that FindView tells them apart.
    /// </summary>
    public class DVDTransportView_Controls : TransportView_Controls
    {
        public DVDTransportView_Controls()
        {
            // DVDInfoPlayer differs from the starting value All, so the setter applies it at once.
            Elements = TransportElements.DVDInfoPlayer;
        }

        public override string ViewName
        {
            get { return "DVD Transport Controls"; }
        }
    }

    /// <summary>
    /// Creates the transport bar for a TransportModel asked for with the hint "TransportControls",
    /// or "Inlay" for the overlay of a full-screen player, and its disc buttons for "DVDInlay".
    /// </summary>
    public class TransportView_ControlsFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            // The config is compared as an object. A null config and the "TransportControls" and
            // "Inlay" hints all get the plain bar.
            return "DVDInlay".Equals(hint.config) ? new DVDTransportView_Controls() : new TransportView_Controls();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // A config that is not a string becomes null here and ranks as a mismatch.
            string config = hint.config as string;
            if (model is TransportModel && (config == "TransportControls" || config == "Inlay" || config == "DVDInlay"))
                return MvRanking.PerfectMatch;
            return MvRanking.MisMatch;
        }
    }
}
