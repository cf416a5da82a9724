using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.ControlPanelComponents
{
    public abstract partial class InspectorControlPanelModel
    {
        /// <summary>
        /// The bag's property with the id, or null when there is no bag or no such property of
        /// that type.
        /// </summary>
        protected T GetBagProperty<T>(string id) where T : ValuePropertyBase
        {
            return PropertyBag == null ? null : PropertyBag.GetProperty<T>(id);
        }
    }
}
