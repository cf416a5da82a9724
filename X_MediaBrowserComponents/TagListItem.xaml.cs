/*
 * Code-behind for one tag row that edits the Tag in its DataContext. Once the template is applied,
 * it wires the named parts. The rename button toggles edit mode. The delete button deletes the
 * tag, after a confirmation if the tag is in use. A finished text edit validates the name and
 * renames the tag. Mouse enter and leave set the tag's hover flag, a left-button up is swallowed
 * while the tag is editing, and a left-button down raises a request to begin a drag.
 * CollectionView lets RefreshView refresh the containing list.
 */
using Braveren.AppFramework.WPF;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public partial class TagListItem
    {
        #region [Dependency Properties]

        /// <summary>
        /// CollectionView used to refresh the view.
        /// </summary>
        public ICollectionView CollectionView
        {
            get { return (ICollectionView)GetValue(CollectionViewProperty); }
            set { SetValue(CollectionViewProperty, value); }
        }
        /// <summary>
        /// Defaults to null, in which case RefreshView does nothing.
        /// </summary>
        public static readonly DependencyProperty CollectionViewProperty =
            DependencyProperty.Register("CollectionView", typeof(ICollectionView), typeof(TagListItem), new UIPropertyMetadata(null));

        #endregion [Dependency Properties]

        public TagListItem()
        {
            InitializeComponent();
        }

        protected void RefreshView()
        {
            if (CollectionView != null)
            {
                CollectionView.Refresh();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Find named children on template here ...
            this.textEdit = this.Template.FindName("PART_textEdit", this) as EditTextControl;
            // Each part is looked up by name and cast. A missing or differently typed part leaves
            // its field null, and that part's handlers are not attached.
            this.renameTagButton = this.Template.FindName("PART_renameTagButton", this) as ButtonBase;
            this.delTagButton = this.Template.FindName("PART_delTagButton", this) as ButtonBase;


            // Add event handler to named children here...
            if (this.textEdit != null && this.renameTagButton != null)
            {
                // Rename is wired only when the text editor part also exists.
                this.renameTagButton.Click += OnRenameClicked;
                // The preview handler runs before Click. It resyncs _isInEditMode from the tag,
                // because a finished rename sets tag.IsEditing to false without touching the
                // field. For example, after a rename the field is still true; the resync sets it
                // to false, and the click then toggles it to true instead of false.
                this.renameTagButton.PreviewMouseLeftButtonDown += renameTagButton_PreviewMouseLeftButtonDown;
            }

            if (this.delTagButton != null)
            {
                this.delTagButton.Click += OnDeleteClicked;
            }
            
            if (this.textEdit != null)
            {
                this.textEdit.KeyDown += OnTextBoxKeyDown;
                this.textEdit.EditTextChanged += textEdit_EditTextChanged;
            }

            this.MouseEnter += OnMouseEnter;
            this.MouseLeave += OnMouseLeave;
            this.MouseLeftButtonUp += OnMouseLeftButtonUp;
           
        }

        private void renameTagButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var Tag = this.DataContext as Tag;
            if (Tag != null)
            {
                this._isInEditMode = Tag.IsEditing;
            }
        }

        #region private members

        EditTextControl textEdit;
        ButtonBase renameTagButton;
        ButtonBase delTagButton;

        bool _isInEditMode = false;

        /// <summary>
        /// The setter writes through to the tag's IsEditing, but the getter returns only the cached
        /// field, which can lag behind the tag.
        /// </summary>
        public bool IsInEditMode
        {
            set
            {
                this._isInEditMode = value;
                var Tag = this.DataContext as Tag;
                if (Tag != null)
                {
                    Tag.IsEditing = this._isInEditMode;
                }
            }

            get
            {
                return this._isInEditMode;
            }
        }

        private void OnRenameClicked(object sender, RoutedEventArgs e)
        {
            this.IsInEditMode = this.IsInEditMode ? false : true;
        }

        private void OnDeleteClicked(object sender, RoutedEventArgs e)
        {
            var Tag = this.DataContext as Tag;
            if (Tag != null)
            {
                int iTaggedItemsCount = Tag.TaggedItemsCount;
                // Only a tag applied to at least one item asks for confirmation; its count fills
                // the message's placeholder.
                if (iTaggedItemsCount > 0)
                {
                    var result = BraverenMessageBox.Show(
                        Window.GetWindow(this), 
                        string.Format(StringTranslator.GetString("reallyDeleteTagString"), iTaggedItemsCount), 
                        StringTranslator.GetString("reallyDeleteTagCaptionString"), 
                        MessageBoxButton.OKCancel, 
                        MessageBoxImage.Question, 
                        MessageBoxResult.Cancel);
                    // Cancel, or closing the dialog, whose default is Cancel, keeps the tag.
                    if (result != MessageBoxResult.OK)
                        return;
                }

                Tag.Delete();
            }

        }

        private void textEdit_EditTextChanged(object sender, EditTextChangedEventArgs e)
        {
            var tag = this.DataContext as Tag;
            if (tag != null)
            {
                var enteredTagName = e.NewText;
                // The name is passed by ref, so the rename uses the name as it stands after
                // validation, which may differ from e.NewText.
                TagValidationResult result = Braveren.NGStudio.EditorComponents.MediaBrowser.Tag.ValidateTagName(ref enteredTagName);
                if (result == TagValidationResult.Ok)
                {
                    // The first attempt uses CheckExisting. If it returns false, the user is
                    // asked, and on OK the rename is retried with TagRenameOptions.None.
                    var isRenamed = tag.Rename(enteredTagName, TagRenameOptions.CheckExisting);
                    if (!isRenamed)
                    {
                        var answer = BraverenMessageBox.Show(
                            Window.GetWindow(this),
                           string.Format(StringTranslator.GetString("tagEditorRenameTagDialogString"), enteredTagName, tag.Count, tag.Label),
                           StringTranslator.GetString("tagEditorRenameTagDialogCaptionString"),
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.Question, MessageBoxResult.OK);

                        if (answer == MessageBoxResult.OK)
                            tag.Rename(enteredTagName, TagRenameOptions.None);
                    }
                    // Edit mode ends after any valid name, whether or not a rename took place.
                    tag.IsEditing = false;
                }
                else if (result == TagValidationResult.TooLongName)
                {
                    // For a name that is too long, the user is warned with Tag.MaxLength, edit
                    // mode stays on and focus returns to the text box. Any other invalid result
                    // does nothing and also stays in edit mode.
                    var answer =
                        BraverenMessageBox.Show(
                            Window.GetWindow(this),  
                        string.Format(StringTranslator.GetString("tagEditorRenameTagDialogTooLongString"), Braveren.NGStudio.EditorComponents.MediaBrowser.Tag.MaxLength),
                           StringTranslator.GetString("tagEditorRenameTagDialogCaptionString"),
                            MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);

                    if (answer == MessageBoxResult.OK)
                    {
                        e.Handled = true;
                        this.textEdit.FocusTextBox();
                    }
                }
            }
        }
        
        private void OnTextBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Tab is marked handled so it does not move focus out of the editor.
            if (e.Key == System.Windows.Input.Key.Tab)
                e.Handled = true;
        }

        private void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var Tag = this.DataContext as Tag;
            if (Tag != null)
            {
                // The hover state is stored on the Tag, not on this control.
                Tag.IsHoverItem = true;
            }
        }

        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var Tag = this.DataContext as Tag;
            if (Tag != null)
            {
                Tag.IsHoverItem = false;
            }
        }

        private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var Tag = this.DataContext as Tag;
            // While the tag is editing, the button-up is marked handled so it goes no further
            // along its route.
            if (Tag != null && Tag.IsEditing)
            {
                // eat this event if in edit mode
                e.Handled = true;
            }
        }
        #endregion private members

        #region Drag and Drop methods

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // The drag request carries the original mouse-down args and is raised after the base
            // handling.
            DragManager.RequestBeginDragEventArgs ea = new DragManager.RequestBeginDragEventArgs(DragManager.RequestBeginDragEvent);
            ea.MouseDownEventArgs = e;
            this.RaiseEvent(ea);
        }

        #endregion Drag and Drop methods
    }
}
