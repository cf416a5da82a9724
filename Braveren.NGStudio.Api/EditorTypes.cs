namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Called when an inlay has been loaded.
    /// </summary>
    public delegate void InlayLoadedHandler();

    /// <summary>
    /// Called when a menu list has been activated.
    /// </summary>
    public delegate void MenuListActivatedDelegate(object sender);

    /// <summary>
    /// Called to request the menu view.
    /// </summary>
    public delegate void RequestMenuViewDelegate(object sender);

    /// <summary>
    /// Called when a nested editor has been closed.
    /// </summary>
    public delegate void NestedEditorClosedDelegate(object sender, ObjectsInDocument ObjectToEdit);

    /// <summary>
    /// Called when a property has been created.
    /// </summary>
    public delegate void PropertyCreatedHandler(object sender, PropertyCreatedArgs e);

    /// <summary>
    /// Called when a property has been queried.
    /// </summary>
    public delegate void PropertyQueriedHander(object sender, PropertyQueriedArgs e);

    /// <summary>
    /// Called when a property has been set.
    /// </summary>
    public delegate void PropertySettedHandler(object sender, PropertySettedArgs e);

    /// <summary>
    /// Parameter for opening a nested editor.
    /// </summary>
    public struct OpenNestedEditorParameter
    {
        /// <summary>
        /// Object the nested editor opens.
        /// </summary>
        public ObjectsInDocument ObjectToEdit;
        /// <summary>
        /// Called when the nested editor closes, with the edited object.
        /// </summary>
        public NestedEditorClosedDelegate NestedEditorClosedCallback;
    }
}
