/*
 * Declares the callback signatures shared by the framework's controls, models and views. Most
 * follow the (sender, args) event pattern, while a few take plain values or return a result the
 * caller uses. Several are consumed by the interfaces in this namespace, such as the nested-model
 * and shutdown events of IModel and the event of INotifyContainedCollectionChanged.
 */
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The action argument is an ActiveChangedAction, so a handler can tell whether the context was
    /// Loaded or Unloaded.
    /// </summary>
    public delegate void ActiveContextsChangedHandler(UIElement sender, string Context, ActiveChangedAction action);

    public delegate void ActiveViewCommandListsChangedHandler(object key, ViewCommandList vcl, ActiveChangedAction action);

    public delegate void CanDragEventHandler(object sender, CanDragEventArgs e);

    public delegate void CanDropEventHandler(object sender, DropEventArgs e);

    public delegate void ClipboardEventHandler(object sender, ClipboardEventArgs e);

    public delegate object CloneListBoxDataItemEventHandler(object dataItem);

    public delegate void ContainedCollectionChangedEventHandler(object sender, ContainedCollectionChangedEventArgs e);

    public delegate void DraggingEventHandler(object sender, DraggingEventArgs e);

    public delegate void DroppedEventHandler(object sender, DropEventArgs e);

    public delegate void EditTextChangedEventHandler(object sender, EditTextChangedEventArgs e);

    /// <summary>
    /// A null return gives a third state besides true and false, matching the bool? out value of
    /// IShellBrowseControlHelper.GetDirCheckedStatus.
    /// </summary>
    public delegate bool? GetDirCheckedStatusDelegate(string path);

    public delegate void KeyDownDelegate(object Sender, bool isEnter);

    /// <summary>
    /// This pair has the CanExecute and Execute shape of ICommand, and each takes the command
    /// parameter as object.
    /// </summary>
    public delegate bool ModelCommandCanExecute(object Parameter);

    public delegate void ModelCommandExecute(object Parameter);

    public delegate void ModelShuttingDownEventHandler(object sender, ModelShuttingDownEventArgs e);

    public delegate void MouseClickHelperEventHandler(object sender, MouseClickHelperEventArgs e);

    public delegate void NestedModelAddedEventHandler(IModel model);

    public delegate void NestedModelRemovedEventHandler(IModel model);

    public delegate void ParentControlQueryHandler(object sender, ParentControlQueryArgs e);

    public delegate void SettingsChangedEventHandler(object sender, SettingsChangedEventArgs e);

    public delegate void TextChangedDelegate(object Sender, string NewValue);

    public delegate void ViewShuttingDownEventHandler();
}
