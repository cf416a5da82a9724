/*
 * Code-behind for an upload progress control whose Cancel button cancels an upload that is in
 * progress.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Export.ExportDVD;

namespace Braveren.NGStudio.EditorComponents.Export.FileUpload
{
    /// <summary>
    /// Interaction logic for FileUploadProgressControl.xaml
    /// </summary>
    public partial class FileUploadProgressControl : UserControl
    {
        public FileUploadProgressControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Does nothing unless the data context is an IFileUploadModel; only the Uploading state is
        /// moved to UploadCancelled, and any other state is left as is.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            IFileUploadModel model = DataContext as IFileUploadModel ;
            if (model == null)
            {
                return;
            }
            if (model.State == FileUploadModelState.Uploading)
            {
                model.State = FileUploadModelState.UploadCancelled;
            }
        }


    }
}
