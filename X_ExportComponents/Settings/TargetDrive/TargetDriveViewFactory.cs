using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.TargetDrive
{
    /// <summary>
    /// Creates the TargetDrive view objects to use
    /// </summary>
    public class TargetDriveViewFactory : IViewFactory
    {
        /// <summary>
        /// Provides the minimal implementation for TargetDrive
        /// </summary>
        public IView Create(IModel model, MvViewHint hint)
        {
            return new TargetDriveView();
        }

        /// <summary>
        /// Returns the ranking of view factory for the given model
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Any subtype of TargetDriveModel is matched as well.
            if (typeof(TargetDriveModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.GoodMatch;
            }
            else
            {
                return MvRanking.MisMatch;
            }
        }
    }
}
