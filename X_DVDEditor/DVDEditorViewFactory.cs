/*
 * Offers DVDEditorView only for models whose runtime type is exactly DVDEditorModel.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.Editors.DVDEditorNS
{
	public class DVDEditorViewFactory : IViewFactory
    {
		#region IViewFactory Members

		public IView Create(IModel model, MvViewHint hint)
		{
			return new DVDEditorView();
		}

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // An exact type comparison, so a subclass of DVDEditorModel gets MisMatch.
            if (typeof(DVDEditorModel) == model.GetType())
            {
                return MvRanking.GoodMatch;
            }
            return MvRanking.MisMatch;
        }
        
        #endregion
	}
}
