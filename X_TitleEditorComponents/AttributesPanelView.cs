/*
 * Supplies the Title Editor's attributes panel: the factory claims any AttributesPanelModel, and
 * the view wraps an AttributesPanelViewControl whose expanders hold one sub-view per attribute
 * section. The control is created in the constructor, gets the model as its DataContext when Model
 * is set, and Initialize then fills the Font, Menu Button, Look, Background and Stereoscopic
 * expanders for each sub-model that is present. Later nested-model add and remove notifications
 * swap only the Look, Menu Button and Stereoscopic expanders. Shutdown detaches the control and
 * drops it, so no other member may run afterwards.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.TitleEditorComponents;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// Creates the Title Editor view for the AttributesPanelModel.
    /// </summary>
    public class AttributesPanelViewFactory : IViewFactory
    {
        /// <summary>
        /// Create an empty AttrPanelView for AttrPanelModel.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hint"></param>
        /// <returns></returns>
        public IView Create(IModel model, MvViewHint hint)
        {
            // The model and hint are ignored here; GetRanking is what restricts this factory to
            // attributes panel models.
            return new AttributesPanelView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            MvRanking ranking = MvRanking.MisMatch;

            // The 'is' test also matches subclasses of AttributesPanelModel, so they rank as a
            // perfect match too; every other model is a mismatch.
            if(model is AttributesPanelModel)
                ranking = MvRanking.PerfectMatch;

            return ranking;
        }
    }

    public class AttributesPanelView : View, IAttributesPanelView
    {
        /// <summary>
        /// Created in the constructor and set to null only by Shutdown; the Model setter,
        /// Initialize and the nested-model handlers all dereference it without a check.
        /// </summary>
        private AttributesPanelViewControl _UserControl;

        public string Description
        {
            get { return "Attributes Panel View"; }
        }

        public override string ViewName
        {
            get { return "AttributesPanel"; }
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get { return _UserControl; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // Set right after base.Model so the control's bindings see the new model; the
                // value read back comes from the base getter.
                _UserControl.DataContext = Model;
            }
        }

        public override void Shutdown()
        {
            // These calls run before the null check, so they still receive the live control; on a
            // repeated Shutdown the control argument is null.
            MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(AttributesPanelView).Name + " View");
            MemDebug.ShouldCollect(_UserControl, "TitleEditorModel", typeof(AttributesPanelView).Name + " Control");

            if (_UserControl != null)
            {
                // Bindings and DataContext are cleared before the reference is dropped, so the
                // control no longer points at the model.
                System.Windows.Data.BindingOperations.ClearAllBindings(_UserControl);
                _UserControl.DataContext = null;
                _UserControl = null;
            }

            base.Shutdown();
        }

        public AttributesPanelView()
        {
            _UserControl = new AttributesPanelViewControl();
        }


        /// <summary>
        /// The three checks are independent, so a model implementing several of these interfaces
        /// fills several expanders, each with its own view; Font and Background sections are only
        /// set in Initialize and never change here.
        /// </summary>
        public override void OnModelNestedModelAdded(IModel model)
        {
            base.OnModelNestedModelAdded(model);

            // Look Attributes
            if (model is ILookAttributesModel)
            {
                // The Rookie level plus the section name form the hint, and the resulting view's
                // UIElement replaces whatever the expander held before.
                IView view = ModelViewManager.GetView(model, new MvViewHint(MvExpertLevel.Rookie, "LookAttributes"));
                _UserControl.LookExpander.Content = view.UIElement; 
            }

            // Menu Button Attributes
            if (model is IMenuButtonAttributesModel)
            {
                IView view = ModelViewManager.GetView(model, new MvViewHint(MvExpertLevel.Rookie,"MenuButtonAttributes"));
                _UserControl.MenuButtonExpander.Content = view.UIElement;
            }

            // Stereoscopic Attributes
            if (model is IStereoscopicAttributesModel)
            {
                IView view = ModelViewManager.GetView(model, new MvViewHint(MvExpertLevel.Rookie,"StereoscopicAttributes"));
                _UserControl.StereoscopicExpander.Content = view.UIElement;
            }
        }

        public override void OnModelNestedModelRemoved(IModel model)
        {
            base.OnModelNestedModelRemoved(model);

            // Look Attributes
            if (model is ILookAttributesModel)
            {
                // Only the expander content is cleared; the sub-view itself is not shut down here.
                _UserControl.LookExpander.Content = null;
            }

            // Menu Button Attributes
            if (model is IMenuButtonAttributesModel)
            {
                _UserControl.MenuButtonExpander.Content = null;                
            }            
            
            // Stereoscopic Attributes
            if (model is IStereoscopicAttributesModel)
            {
                _UserControl.StereoscopicExpander.Content = null;
            }
        }
        
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            // If the model is not an AttributesPanelModel, Initialize returns with every expander
            // left empty.
            AttributesPanelModel AttributesPanelModel = Model as AttributesPanelModel;
            if (AttributesPanelModel == null)
            {
                return;
            }

            if (AttributesPanelModel.FontModel != null)
            {
                // The returned view is used without a null check, so a view with this name must
                // exist whenever FontModel is set; the same holds for each section below.
                IView FontAttrView = FindView("FontAttributes", true);
                _UserControl.FontExpander.Content = FontAttrView.UIElement;
            }

            if (AttributesPanelModel.MenuButtonModel != null)
            {
                IView menuButtonAttrView = FindView("MenuButtonAttributes", true);
                _UserControl.MenuButtonExpander.Content = menuButtonAttrView.UIElement;
            }

            if (AttributesPanelModel.LookAttributesModel != null)
            {
                IView lookAttrView = FindView("LookAttributes", true);
                _UserControl.LookExpander.Content = lookAttrView.UIElement;
            }

            if (AttributesPanelModel.BackgroundAttributesModel != null)
            {
                IView backgroundAttrView = FindView("BackgroundAttributes", true);
                _UserControl.BackgroundExpander.Content = backgroundAttrView.UIElement;
            }

            if (AttributesPanelModel.StereoscopicAttributesModel != null)
            {
                IView stereoscopicAttrView = FindView("StereoscopicAttributes", true);
                _UserControl.StereoscopicExpander.Content = stereoscopicAttrView.UIElement;
            }
            
        }

    }

}
