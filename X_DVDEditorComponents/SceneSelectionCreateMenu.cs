/*
 * Factory and view for the scene-selection create-menu model. The factory ranks only that model
 * type as a match. The view builds its control lazily on the first access to UIElement and binds
 * it to whatever model is assigned, which the constructor does at once.
 */
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class SceneSelCreateMenuViewFactory : IViewFactory
    {
        #region IViewFactory Members

        public IView Create(IModel model, MvViewHint hint)
        {
            return new SceneSelCreateMenuView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Because this is an as-cast, subclasses of the model also match, while null or any
            // other type ranks as a mismatch.
            if ((model as SceneSelCreateMenuModel) != null)
            {
                return MvRanking.PerfectMatch;
            }
            return MvRanking.MisMatch;
        }

        #endregion
    }

    internal class SceneSelCreateMenuView : View
    {
        #region Variables

        private SceneSelCreateMenuViewControl _viewControl;
        
        private SceneSelCreateMenuModel _sceneModel;

        #endregion

        #region Constructor/Destructor
        public SceneSelCreateMenuView(IModel model)
        {
            this.Model = model;
        }

        #endregion

        #region IView Implementation

        public override string ViewName
        {
            get { return "SceneSelCreateMenuView"; }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                // Created on first request. The constructor assigns Model, and that setter reads
                // UIElement, so the control already exists once construction ends.
                if (_viewControl == null)
                {
                    _viewControl = new SceneSelCreateMenuViewControl();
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
                // A model of another type makes the getter return null, but the control's data
                // context is still set to the value passed in.
                _sceneModel = (value as SceneSelCreateMenuModel);
                this.UIElement.DataContext = value;
            }
        }
        #endregion
    }
}
