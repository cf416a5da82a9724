using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// KeyframeContextMenu
    /// </summary>
    public class KeyframeContextMenuView : BaseContextMenuView
    {
        ///<summary>
        /// Returns the Context menu element to be used as the menu for the model.
        /// </summary>
        public override ContextMenu MenuElement
        {
            // Every instance returns the shared KeyframeContextMenu.Instance, so the menu's
            // DataContext belongs to whichever view prepared it last.
            get { return KeyframeContextMenu.Instance; }
        }


        public override void PrepareOpen()
        {
            MenuElement.DataContext = this;
        }

        /// <summary>
        /// Rebinds the shared menu as soon as a model arrives, not only when the menu opens; a null
        /// model leaves the old binding in place.
        /// </summary>
        protected override void OnModelChanged(IModel oldValue, IModel newValue)
        {
            if (newValue != null)
            {
                PrepareOpen();
            }
        }
    }
}
