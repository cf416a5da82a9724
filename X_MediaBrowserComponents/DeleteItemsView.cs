/*
 * Provides the confirmation view for removing library items and runs the delete through it. The
 * factory pairs it only with delete-items models. The view binds its control to the model and, on
 * apply, asks the user to confirm before letting the model remove entries or files, reporting any
 * failure through the shared error handler.
 */
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class DeleteItemsViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new DeleteItemsView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            var rank = MvRanking.MisMatch;
            if (model is DeleteItemsModel)
                rank = MvRanking.PerfectMatch;

            return rank;
        }    
    }
    
    class DeleteItemsView : View, IApplyCancel
    {
        DeleteItemsViewControl _viewControl;
        DeleteItemsModel _deleteModel;

        public override string ViewName
        {
            get { return "DeleteItemsView"; }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                // Created on first access; the constructor's Model assignment touches this
                // property, so the control exists before ApplyChanges reads resources from it.
                if (_viewControl == null)
                    _viewControl = new DeleteItemsViewControl();
                return _viewControl;
            }
        }

        public bool ApplyChanges()
        {
            var result = false;            
            // A non-null Folders collection selects the folder wording in both the confirmation
            // and the error text.
            var _isFolderDelete = _deleteModel.Folders != null;
            // Removing only the database entries of watched files needs an OK first; Cancel, the
            // default, rolls the model back and stops before anything is applied.
            if (_deleteModel.AreSelectedFilesWatched == true && _deleteModel.DeleteFiles == false)
            {
                var removeDialogCaption = _viewControl.FindResource("RemoveDialogCaptionString") as string;
                var removelDialogString = _viewControl.FindResource("DeleteWatchedFileDbEntriesString") as string;
                var cancelResult = BraverenMessageBox.Show(Window.GetWindow(_viewControl),removelDialogString,removeDialogCaption , MessageBoxButton.OKCancel, MessageBoxResult.Cancel);
                if (cancelResult == MessageBoxResult.Cancel)
                {
                    _deleteModel.CancelChanges();
                    return false;
                }
            }

            // Without disk deletion the model applies at once; with it, a Yes/No prompt that
            // defaults to No must be answered Yes.
            if (_deleteModel.DeleteFiles == false)
            {                
                result = _deleteModel.ApplyChanges();
             }
            else
            {              
                var deleteDialogCaption = _viewControl.FindResource("DeleteDialogCaptionString") as string;
                var deleteDialogString = (_isFolderDelete == true) ? _viewControl.FindResource("DeleteFoldersFromDiskString") as string :
                    _viewControl.FindResource("DeleteFilesFromDiskString") as string;
                var msgResult = BraverenMessageBox.Show(Window.GetWindow(_viewControl), deleteDialogString, deleteDialogCaption, MessageBoxButton.YesNo, MessageBoxResult.No);
                if (msgResult == MessageBoxResult.Yes)
                {
                    result = _deleteModel.ApplyChanges();
                }
                else
                {
                    _deleteModel.CancelChanges();
                    return false;
                }
            }
           
           
            // The error string is a format filled with the model's failed-file count, e.g. three
            // failures put 3 into it; nothing is shown if no error handler is registered.
            if (result == false)
            {
                var outPutResult = _viewControl.FindResource((_isFolderDelete == true) ? "DeleteFoldersErrorString" : "DeleteFilesErrorString") as string;
                var deleteFilesErrorCation = _viewControl.FindResource("DeleteFilesErrorCaptionString") as string;
                var _errorHandler = AppFramework.PublicInterface.Get<AppFramework.IErrorHandler>();
                if (_errorHandler != null)
                    _errorHandler.ReportModalError(Window.GetWindow(_viewControl)
               , "library"
               ,string.Format(outPutResult,_deleteModel.NumberOfErrprFiles )
               ,deleteFilesErrorCation);
                                                  
            } 

            // Returns true once the user has confirmed, even when the model reported failure;
            // false comes only from a declined prompt.
            return true;  
        }

        public bool CancelChanges()
        {
            return true;
        }

        public override IModel Model
        {
            get
            {                
                return _deleteModel;
            }
            set
            {
                // A model of another type leaves _deleteModel null, yet the control's DataContext
                // is still set to it.
                _deleteModel = value as DeleteItemsModel;
                this.UIElement.DataContext = value;
            }
        }

        public DeleteItemsView(IModel model)
        {
            this.Model = model;
        }
    }

}
