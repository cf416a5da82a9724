using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    /// <summary>
    /// This class is used to create View object for the MVC framework.
    /// </summary>
    public class WatchFolderEditorViewFactory : IViewFactory
    {
        /// <summary>
        /// Create a WatchFolderEditorView View object for given WatchFolderEditorModel and ViewHint object.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hint"></param>
        /// <returns>The View object</returns>
        public IView Create(IModel model, MvViewHint hint)
        {
            // The model argument is not passed on. The view receives its model through its Model
            // setter.
            return new WatchFolderEditorView();
        }

        /// <summary>
        /// Get the ranking for given model object, the WatchFolderEditorModel.
        /// For the WatchFolderEditorModel object, the ranking is returned as MedRanking, otherwise
        /// NoneRanking is returned.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hint"></param>
        /// <returns>
        /// The MvRanking enum value, to specify the given item can be if the model
        /// type is expected.
        /// </returns>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Only WatchFolderEditorModel ranks above none, so this factory is chosen just for
            // that model type.
            if (model is WatchFolderEditorModel)
                return MvRanking.GoodMatch;

            return MvRanking.MisMatch;
        }
    }
}
