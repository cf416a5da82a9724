/*
 * A view that hosts a HierarchicalTagEditorViewControl and sets the model as the control's
 * DataContext whenever the model is assigned. It holds a TagEditorViewConfigHint with default
 * texts, which Configure replaces when the hint carries one, and exposes it through Config. The
 * view's name depends on whether the model reports a configured system tag.
 */
using System.Windows;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class HierarchicalTagEditorView : View
    {
        public override string ViewName
        {
            get 
            {
                // Reading ViewName requires a HierarchicalTagEditorModel to have been assigned
                // first.
                var model = this.Model as HierarchicalTagEditorModel;
                return model.IsSystemTagConfigured ? "GlobalSysTagEditor" : "GlobalTagEditor"; 
            }
        }

        public override FrameworkElement UIElement { get { return _viewControl; } }


        public override bool Configure(MvViewHint hint)
        {
            // If the hint's config is not a TagEditorViewConfigHint, the method returns false and
            // keeps the current config, which starts as the defaults.
            var config = hint.config as TagEditorViewConfigHint;
            if (config != null)
            {
                this._config = config;
                return true;
            }
            else
            {
                return false;
            }
        }

        public TagEditorViewConfigHint Config
        {
            get
            {
                return this._config;
            }
        }

        public HierarchicalTagEditorView()
        {
            // Default configuration
            this._config = new TagEditorViewConfigHint(
                "Create tag",
                "Apply tag",
                "Not tagged",
                "Selected tags are applied to {0} items.\nReally delete and remove from all media?",
                "Delete selected tags"
                );

            _viewControl = new HierarchicalTagEditorViewControl();
            // Gives the control a reference back to this view.
            _viewControl.View = this;
        }

        public override IModel Model 
        {
            // This view doesn't share a UserControl reference
            // with the ViewFactory - so we manually do the
            // data binding
            set
            {
                _viewControl.DataContext = value;
                base.Model = value;
            }
        }

        #region private members

        private HierarchicalTagEditorViewControl _viewControl;
        private TagEditorViewConfigHint _config;

        #endregion private members
    }
}
