using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    /// <summary>
    /// Lets the model-view manager build a SyncConflictView for a SyncConflictModel.
    /// </summary>
    public class SyncConflictViewFactory : IViewFactory
    {
        /// <summary>
        /// Create a SyncConflcitView View object for given SyncConflictModel and ViewHint object.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hint"></param>
        /// <returns>The View object</returns>
        public IView Create(IModel model, MvViewHint hint)
        {
            // The model becomes the control's DataContext. The hint is not used.
            return new SyncConflictView(model);
        }

        /// <summary>
        /// Get the ranking for given model object, the SyncConflictModel.
        /// For the SyncConflictModel object, the ranking is returned as MedRanking, otherwise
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
            // Only SyncConflictModel ranks above none, so other models are never matched to this
            // view.
            if (model is SyncConflictModel)
                return MvRanking.GoodMatch;

            return MvRanking.MisMatch;
        }
    }
}
