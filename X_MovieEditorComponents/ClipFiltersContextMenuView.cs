/*
 * A context menu view for clip filters. It uses one shared ClipFiltersContextMenu instance and
 * sets itself as that menu's data context before opening and whenever the model's ClipModel
 * changes.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ClipFiltersContextMenuView : BaseContextMenuView
    {
        public override string ViewName { get { return typeof(ClipFiltersContextMenuView).Name; } }
        public override ContextMenu MenuElement { get { return ClipFiltersContextMenu.Instance; } }

        public override void PrepareOpen()
        {
            MenuElement.DataContext = this;
        }

        protected IFiltersContextMenuModel FiltersMenuModel
        {
            // Null when Model is not an IFiltersContextMenuModel, because the as cast does not
            // throw.
            get { return Model as IFiltersContextMenuModel; }
        }

        public override void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only ClipModel changes rebind the menu; other property names are ignored.
            switch (e.PropertyName)
            {
                case "ClipModel":
                    this.PrepareOpen();
                    break;
            }
        }
    }
}
