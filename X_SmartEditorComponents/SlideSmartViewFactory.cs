/*
 * Chooses the view for slide models: a media edit view for one specific config hint, otherwise a
 * SlideSmartView; only SlideSmartModel models rank as a match.
 */
using System;
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.Smart
{
    public class SlideSmartViewFactory : IViewFactory
    {
        #region IViewFactory Members

        public IView Create( IModel model, MvViewHint hint )
        {
            // Exact, case-sensitive string match; any other config, or none, yields
            // SlideSmartView.
            if ( ( hint.config is string ) && ( hint.config as string ).Equals( "NavigatorView NoMoveView" ) )
            {
                return new SmartMediaEditView();
            }

            return new SlideSmartView();
        }

        public MvRanking GetRanking( IModel model, MvViewHint hint )
        {
            if ( !typeof( SlideSmartModel ).IsAssignableFrom( model.GetType() ) )
            {
                return MvRanking.MisMatch;
            }

            return MvRanking.GoodMatch;
        }

        #endregion
    }
}
