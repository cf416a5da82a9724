/*
 * Registers and unregisters models in a control panel, placed by priority, category, subcategory
 * and priority within the subcategory; both calls return a bool.
 */
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    public interface IControlPanel : IPublicInterface
    {
        /// <summary>
        /// The linked tooltip holder is optional and defaults to null; Unregister takes the same
        /// keys without header or tooltip.
        /// </summary>
        bool Register(int priority, string category, string subCategory, int prioWithinSubcategory, Braveren.AppFramework.WPF.IModel model, string header, ILinkedToolTip linkedTooltipholder = null);
        bool Unregister(int priority, string category, string subCategory, int prioWithinSubcategory, Braveren.AppFramework.WPF.IModel model);
    }
}
