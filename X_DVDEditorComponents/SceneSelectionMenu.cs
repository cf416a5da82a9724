/*
 * Factory and view for the scene-selection modify-menu model, shaped like the create-menu pair.
 * Only that model type ranks as a match. The view makes its control on first use and sets it as
 * the data context for the model assigned in the constructor.
 */
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class SceneSelModifyMenuViewFactory : IViewFactory
    {
        #region IViewFactory Members

        public IView Create(IModel model, MvViewHint hint)
        {
            return new SceneSelModifyMenuView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Null and unrelated model types fail the as-cast and rank as a mismatch; subclasses
            // of the model still match.
            if ((model as SceneSelModifyMenuModel) != null)
            {
                return MvRanking.PerfectMatch;
            }
            return MvRanking.MisMatch;
        }

        #endregion
    }

    internal class SceneSelModifyMenuView : View
    {
        #region Variables

        private SceneSelModifyMenuViewControl _viewControl;
        
        private SceneSelModifyMenuModel _sceneModel;

        #endregion

        #region Constructor/Destructor
        public SceneSelModifyMenuView(IModel model)
        {
            this.Model = model;
        }

        #endregion

        #region IView Implementation

        public override string ViewName
        {
            get { return "SceneSelModifyMenuView"; }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                // The Model setter in the constructor reaches here first, so the control is built
                // during construction, not on first display.
                if (_viewControl == null)
                {
                    _viewControl = new SceneSelModifyMenuViewControl();
                }
                return _viewControl;
            }
        }

        public override IModel Model
        {
            get 
            { 
                return _sceneModel; 
            }
            set 
            {
                // The field keeps only a correctly typed model, so the getter returns null for
                // anything else. The data context still receives the raw value.
                _sceneModel = (value as SceneSelModifyMenuModel);
                this.UIElement.DataContext = value;
            }
        }
        #endregion
    }
}
