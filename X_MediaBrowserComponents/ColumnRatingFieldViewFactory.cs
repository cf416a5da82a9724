using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// The view of the rating column: outranks ColumnTextFieldViewFactory for RatingColumnModel.
    /// </summary>
    public class ColumnRatingFieldViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ColumnRatingFieldView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is RatingColumnModel ? MvRanking.GoodMatch : MvRanking.MisMatch;
        }
    }

    /// <summary>
    /// Shows an item's rating as a row of stars.
    /// </summary>
    public class ColumnRatingFieldView : UserControlView, IBrowserColumnFieldView
    {
        public void UpdateContent(IBrowserItemModel itemModel)
        {
            IBrowserColumnModel model = Model as IBrowserColumnModel;
            object rating = model == null || itemModel.Record == null ? null : model.GetFieldContent(itemModel.Record);
            Content = rating is int ? new string('\u2605', (int)rating) : string.Empty;
        }
    }
}
