/*
 * Creates views for movie smart models. GetRanking accepts only models assignable to
 * MovieSmartModel. Create returns a media edit view for one exact hint config string, and a
 * MovieSmartView for any other hint.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Smart
{
	public class MovieSmartViewFactory : IViewFactory
	{
    public IView Create( IModel model, MvViewHint hint )
    {
      if ( hint.config is string )
      {
        if ( ( hint.config as string ).Equals( "NavigatorView NoMoveView" ) )
        {
          return new SmartMediaEditView();
        }
      }
      return new MovieSmartView();
		}
		public MvRanking GetRanking( IModel model, MvViewHint hint )
		{
			// is our model class?
			if ( !typeof( MovieSmartModel ).IsAssignableFrom( model.GetType() ) )
				return MvRanking.MisMatch;

			// use our view as standard
			return MvRanking.GoodMatch;
		}
	}
}
