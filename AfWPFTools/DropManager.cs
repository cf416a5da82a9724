using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Handlers of CanDrop, CanDropRepeated and Dropped read the drag from DragEventArgs, set its
    /// Effects, and say where the drop lands (DropFlags) and what feedback to show
    /// (FeedbackDropFlags, RelatedTarget).
    /// </summary>
    public class DropEventArgs : EventArgs
    {
        public DropEventArgs(DragEventArgs dragEventArgs, DropFlags allowDropFlags)
        {
            DragEventArgs = dragEventArgs;
            AllowDropFlags = allowDropFlags;
        }

        public DragEventArgs DragEventArgs { get; private set; }
        public DropFlags AllowDropFlags { get; private set; }
        public DropFlags DropFlags { get; set; }
        public DropFlags FeedbackDropFlags { get; set; }
        public object RelatedTarget { get; set; }
        public bool IsSelfDrop { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Makes its target a drop target: entering raises CanDrop, moving over it CanDropRepeated and
    /// dropping Dropped. While the drop is allowed, a DropFeedbackControl marks where it lands.
    /// </summary>
    public class DropManager
    {
        private readonly UIElement _Target;
        private DropFeedbackControl _Feedback;
        // Where the last CanDrop or CanDropRepeated said the drag lands; Dropped gets the same.
        private DropEventArgs _Landing;

        public event CanDropEventHandler CanDrop;
        public event CanDropEventHandler CanDropRepeated;
        public event DroppedEventHandler Dropped;

        /// <summary>
        /// Raised on every move over the target, after CanDropRepeated, e.g. to draw an insertion
        /// cursor.
        /// </summary>
        public event CanDropEventHandler DragOver;

        /// <summary>
        /// Raised when the drag leaves the target.
        /// </summary>
        public event CanDropEventHandler DragLeave;

        public DropManager(UIElement target)
        {
            _Target = target;
            IsShowingDropFeedback = true;
            _Target.AllowDrop = true;
            _Target.DragEnter += OnDragEnter;
            _Target.DragOver += OnDragOver;
            _Target.DragLeave += OnDragLeave;
            _Target.Drop += OnDrop;
        }

        public DropFlags AllowDropFlags { get; set; }

        public ControlDropFlags ControlDropFlags { get; set; }

        public bool IsShowingDropFeedback { get; set; }

        public Style DropFeedBackStyle { get; set; }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            Raise(CanDrop, e);
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            Raise(CanDropRepeated, e);
            RaiseDrag(DragOver, e);
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            HideFeedback();
            _Landing = null;
            RaiseDrag(DragLeave, e);
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            HideFeedback();
            DropEventArgs args = new DropEventArgs(e, AllowDropFlags);
            if (_Landing != null)
            {
                args.DropFlags = _Landing.DropFlags;
                args.FeedbackDropFlags = _Landing.FeedbackDropFlags;
                args.RelatedTarget = _Landing.RelatedTarget;
                args.IsSelfDrop = _Landing.IsSelfDrop;
                _Landing = null;
            }
            if (Dropped != null)
            {
                Dropped(_Target, args);
            }
            e.Handled = true;
        }

        private void Raise(CanDropEventHandler handler, DragEventArgs e)
        {
            DropEventArgs args = new DropEventArgs(e, AllowDropFlags);
            if (handler != null)
            {
                handler(_Target, args);
            }
            _Landing = args;
            e.Handled = true;

            if (IsShowingDropFeedback && e.Effects != DragDropEffects.None && args.FeedbackDropFlags != DropFlags.None)
            {
                ShowFeedback(args);
            }
            else
            {
                HideFeedback();
            }
        }

        private void RaiseDrag(CanDropEventHandler handler, DragEventArgs e)
        {
            if (handler != null)
            {
                handler(_Target, new DropEventArgs(e, AllowDropFlags));
            }
        }

        private void ShowFeedback(DropEventArgs args)
        {
            UIElement adorned = args.RelatedTarget as UIElement ?? _Target;
            if (_Feedback == null)
            {
                _Feedback = new DropFeedbackControl(_Target, ControlDropFlags);
                if (DropFeedBackStyle != null)
                {
                    _Feedback.Style = DropFeedBackStyle;
                }
            }
            _Feedback.AdornedUIElement = adorned;
            _Feedback.DropFlags = args.FeedbackDropFlags;
        }

        private void HideFeedback()
        {
            if (_Feedback != null)
            {
                _Feedback.AdornedUIElement = null;
            }
        }
    }
}
