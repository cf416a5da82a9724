/*
 * Supplies a shape mode that adds no behaviour of its own: its mouse handlers and Exit only
 * forward to BaseMode, and key presses are dropped.
 */
using System.Windows.Input;
using System.Windows;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public class ShapeMode : BaseMode, IShapeMode
    {
        public ShapeMode(IModeManger ModeManager, Point MousePoint, int ID, MouseFeedbackTypes MouseFeedBackType)
            : base(ModeManager, MousePoint, ID, MouseFeedBackType)
        {
        }

        override public void OnMouseDown(Point MousePoint, int ClickCount)
        {
            base.OnMouseDown(MousePoint, ClickCount);
        }

        override public void OnMouseMove(Point MousePoint)
        {
            base.OnMouseMove(MousePoint);
        }

        override public void OnMouseUp(Point MousePoint)
        {
            base.OnMouseUp(MousePoint);
        }

        /// <summary>
        /// Keys are not passed on to the base handler, so no key has any effect in this mode.
        /// </summary>
        override public void OnKeyDown(Key Key, Key SystemKey, ModifierKeys Modifiers)
        {
        }

        override public void Exit()
        {
            base.Exit();
        }
    }

}
