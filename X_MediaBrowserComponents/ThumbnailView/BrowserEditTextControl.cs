/*
 * Thumbnail text editing: a single left click on a writable control switches to edit mode, and a
 * double click inside the templated text box selects all its text. The click handler is attached
 * on Loaded and detached on Unloaded, so it is active only while the control is in the tree.
 * OnMouseLeftButtonDown records whether a press qualifies, and the helper's click event reads that
 * flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser.ThumbnailView
{
    class BrowserEditTextControl : EditTextControl
    {
        /// <summary>
        /// The template's PART_TextBox, kept so its double-click handler can be removed before a
        /// new template replaces it.
        /// </summary>
        TextBox tb;

        public BrowserEditTextControl()
            : base()
        {
            Loaded += TextboxSliderCombo_Loaded;
            Unloaded += TextboxSliderCombo_Unloaded;
        }

        void TextboxSliderCombo_Loaded(object sender, RoutedEventArgs e)
        {
            MouseEventsHelper.AddMouseClickHandler(this, OnMouseClickHelperEvent);
        }

        void TextboxSliderCombo_Unloaded(object sender, RoutedEventArgs e)
        {
            MouseEventsHelper.RemoveMouseClickHandler(this, OnMouseClickHelperEvent);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // detach OnTextBoxPreviewMouseDoubleClick from TB instances
            if (tb != null)
            {
                tb.PreviewMouseDoubleClick -= new MouseButtonEventHandler(OnTextBoxPreviewMouseDoubleClick);
            }

            tb = GetTemplateChild("PART_TextBox") as TextBox;
            if (tb != null)
            {
                tb.PreviewMouseDoubleClick += new MouseButtonEventHandler(OnTextBoxPreviewMouseDoubleClick);

                // set maximum length (some assets may already have longer display names)
                tb.MaxLength = FileUtil.MaxFileNameLength;
            }
        }

        /// <summary>
        /// Set on every left button press, and true only for a first click on a control that isn't
        /// read-only.
        /// </summary>
        private bool _canEdit;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // determine whether to go to edit box
            _canEdit = (!IsReadOnly && e.ClickCount == 1);
        }

        void OnMouseClickHelperEvent(object sender, MouseClickHelperEventArgs e)
        {
            if (_canEdit && e.MouseEvent != null && e.MouseEvent.ChangedButton == MouseButton.Left)
            {
                base.IsInEditMode = true;
            }
        }

        void OnTextBoxPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).SelectAll();
            e.Handled = true; // do not propagate (otherwise, it doesn't select all text)
        }
    }
}
