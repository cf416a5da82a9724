/*
 * Turns mouse and arrow-key input in the title editor into selection and move commands for the
 * titler. A press starts a rubber-band rectangle through the adapter's Titler, each move stretches
 * it from the stored start point, and release removes it, normalizes its corners and then either
 * issues a region-select command or clears the current selection. A press with a click count of
 * two or more instead runs a remote command that adds a text layer. Arrow keys issue a move
 * command in that direction, but only while something is selected. The drag-start point and the
 * mouse-down flag are shared between the handlers, so moves and releases act only after a press
 * that reached the drag code.
 */
using System;
using System.Windows.Input;
using System.Windows;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public class SelectionMode : BaseMode, ISelectionMode
    {
        private Point _rectSelectionStart;
        private Vector _origMousePoint;
        private bool _isMouseDown;

        public SelectionMode(IModeManger ModeManager, Point MousePoint, int ID, MouseFeedbackTypes MouseFeedBackType)
            : base(ModeManager, MousePoint, ID, MouseFeedBackType)
        {
        }

        override public void OnMouseDown(Point MousePoint, int ClickCount)
        {
            base.OnMouseDown(MousePoint, ClickCount);

            // A click count of 2 or more never starts a drag: it runs the add-text-layer command
            // at the pointer and returns before _isMouseDown is set, so the matching mouse-up does
            // nothing.
            if (ClickCount >= 2)
            {
                RemoteModelCommand cmd = new RemoteModelCommand();
                cmd.RemoteCommandName = "TitlePlayer.AddTextLayer";
                    
                cmd.Execute(MousePoint);
                return;
            }

            _isMouseDown = true;
            _origMousePoint = new Vector(MousePoint.X, MousePoint.Y);

            // _isMouseDown is already set at this point, so even with no adapter the next
            // OnMouseUp still clears the flag; only the rectangle calls are skipped.
            if (ModeManager == null || ModeManager.Adapter == null) return;

            // The rectangle starts as a zero-size box at the press point and OnMouseMove stretches
            // it.
            ModeManager.Adapter.Titler.CreateSelectionRectangle(MousePoint.X, MousePoint.Y, MousePoint.X, MousePoint.Y);
            _rectSelectionStart = MousePoint;
        }

        override public void OnMouseMove(Point MousePoint)
        {
            base.OnMouseMove(MousePoint);

            if (!_isMouseDown) return;
            if (ModeManager == null || ModeManager.Adapter == null) return;

            ModeManager.Adapter.Titler.AdjustSelectionRectangle(_rectSelectionStart.X, _rectSelectionStart.Y, MousePoint.X, MousePoint.Y);
        }

        override public void OnMouseUp(Point MousePoint)
        {
            base.OnMouseUp(MousePoint);

            if (!_isMouseDown) return;
            _isMouseDown = false;
            if (ModeManager == null || ModeManager.Adapter == null) return;

            ModeManager.Adapter.Titler.DestroySelectionRectangle();

            // Width and height are absolute and left/top take the smaller coordinate, so a drag in
            // any direction gives the same rectangle; for example, a start of (100,80) released at
            // (40,120) gives left 40, top 80, width 60, height 40.
            double width = Math.Abs(MousePoint.X - _rectSelectionStart.X);
            double height = Math.Abs(MousePoint.Y - _rectSelectionStart.Y);

            double left = _rectSelectionStart.X < MousePoint.X ? _rectSelectionStart.X : MousePoint.X;
            double top = _rectSelectionStart.Y < MousePoint.Y ? _rectSelectionStart.Y : MousePoint.Y;

            // Modifiers are compared for equality, so only Ctrl alone or Shift alone counts;
            // Ctrl+Shift pressed together counts as neither.
            bool wasShiftOrControl = (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift);

            // The feedback type for the rectangle's area picks the branch, and any value other
            // than None takes the select path.
            MouseFeedbackTypes feedType = ModeManager.Adapter.Titler.GetMouseFeedbackType(left, top, width, height);

            if (feedType != MouseFeedbackTypes.None) // selection rect area intersected an object somewhere => a select rectangle is drawn
            {
                // create select command
                ISelectRegionTitleCommand cmd = ModeManager.CreateTitleCommand<ISelectRegionTitleCommand>();

                if (cmd == null) return;

                cmd.Left = left;
                cmd.Top = top;
                cmd.Width = width;
                cmd.Height = height;

                cmd.Toggle = false;// this is reset later

                // Toggle ends up true only when a lone Ctrl or Shift was held during the release.
                if (wasShiftOrControl)
                {
                    cmd.Toggle = true;
                }
                ModeManager.CommandSequence.Execute(cmd);
            }
            else // no rectangle is drawn
            {
                // deselect the previously selected objects
                if (!wasShiftOrControl && ModeManager.Adapter.Titler.GetSelectedObjectCount() > 0)
                {
                    // deselect command
                    IClearObjectSelectionTitleCommand cmdDeSel = ModeManager.CreateTitleCommand<IClearObjectSelectionTitleCommand>();

                    if (cmdDeSel == null) return;

                    ModeManager.CommandSequence.Execute(cmdDeSel);
                }
            }
        }

        override public void OnKeyDown(Key Key, Key SystemKey, ModifierKeys Modifiers)
        {
            if (ModeManager == null || ModeManager.Adapter == null) return;
            // Arrow keys do nothing while the titler reports no selected objects.
            if ((uint)ModeManager.Adapter.Titler.GetSelectedObjectCount() == 0) return;

            MoveDirection? dir = null;

            if (Key == Key.Up)
            {
                dir = MoveDirection.Up;
            }
            else if (Key == Key.Down)
            {
                dir = MoveDirection.Down;
            }
            else if (Key == Key.Left)
            {
                dir = MoveDirection.Left;
            }
            else if (Key == Key.Right)
            {
                dir = MoveDirection.Right;
            }

            // Any key other than the four arrows leaves dir null and is ignored.
            if (dir != null)
            {
                IMoveObjectTitleCommand cmd = ModeManager.CreateTitleCommand<IMoveObjectTitleCommand>();
                if (cmd == null) return;
                cmd.Direction = (MoveDirection)(dir);
                ModeManager.CommandSequence.Execute(cmd);
            }
        }

        override public void Exit()
        {
            base.Exit();
        }
    }

}
