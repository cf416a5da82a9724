using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Braveren.NGStudio.EditorComponents.MediaBrowser.ThumbnailView;
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for ColumnEditTextFieldView.xaml
    /// </summary>
    public partial class ColumnEditTextFieldView : UserControlView, IBrowserColumnFieldView
    {
        #region Data members

        private DbRecord _record;
        private WeakReference _libraryModelWeakRef;

        #endregion

        #region Construction & Destruction

        public ColumnEditTextFieldView()
        {
            InitializeComponent();
        }

        #endregion

        #region Interface IBrowserColumnFieldView

        /// <summary>
        /// Updates column content.
        /// </summary>
        /// <param name="itemModel">Item model.</param>
        public void UpdateContent(IBrowserItemModel itemModel)
        {
            IBrowserColumnModel model = (IBrowserColumnModel)Model;
            // To exit from edit mode and rise EditTextChanged.
            if (!itemModel.IsSelected)
                ExitEditMode();

            _libraryModelWeakRef = null;
            // Replaced on every update because the same view can be reused for items from a
            // different library model.
            _libraryModelWeakRef = new WeakReference(itemModel.LibraryModel);
            _record = itemModel.Record;
            label.Text = (model.GetFieldContent(itemModel.Record)).ToString();
            label.IsReadOnly = itemModel.IsReadOnlyCaption;
        }

        /// <summary>
        /// To set focus on edit text control and set it to edit mode.
        /// </summary>
        /// <remarks>
        /// This situation occures, when user selected item on model.
        /// </remarks>
        public void GoToEditMode() 
        {
            label.IsInEditMode = true;
        }

        /// <summary>
        /// Exit from edit mode.
        /// Notice that this method ends edit the same for KeyDown event and for exiting from edit mode.
        /// </summary>
        public void ExitEditMode()
        {
            label.EndEdit();
        }

        #endregion

        void OnEditTextChanged(object sender, EditTextChangedEventArgs e)
        {
            if (_libraryModelWeakRef != null && _libraryModelWeakRef.IsAlive)
            {
                // The weak reference means this view does not keep the library model alive; once
                // it has been collected, a rename is silently dropped.
                IMediaLibraryModel libraryModel = (IMediaLibraryModel)_libraryModelWeakRef.Target;
                
                // A rename is saved only when the text really changed and is not empty, so
                // clearing the label keeps the old name.
                if (_record != null && _record.DisplayName != e.NewText && !string.IsNullOrEmpty(e.NewText))
                {
                    _record.DisplayName = e.NewText;
                    libraryModel.CommitRecord(_record.Id);
                }
            }
        }
    }
}
