/*
 * A view that shows one column's text for a browser item: UpdateContent asks the column model
 * bound to this view for the field content of the item's record and sets the result as the
 * control's content.
 */
using Braveren.AppFramework.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for ColumnTextFieldView.xaml
    /// </summary>
    public partial class ColumnTextFieldView : UserControlView, IBrowserColumnFieldView
    {
        public ColumnTextFieldView()
        {
            InitializeComponent();
        }

        #region IBrowserColumnFieldView Members

        public void UpdateContent(IBrowserItemModel itemModel)
        {
            // Assumes the view's Model has already been set to an IBrowserColumnModel before
            // UpdateContent is called.
            IBrowserColumnModel model = Model as IBrowserColumnModel;
            Content = model.GetFieldContent(itemModel.Record);
        }

        #endregion
    }
}
