using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A list of expandable settings whose items can be reordered by drag and drop: a drag starts
    /// from an item (CanDrag, BeginDrag, with the item's container as RelatedSource), and a drop
    /// lands above or below the item under the mouse (CanDrop, Dropped, with that item's container
    /// as RelatedTarget and AboveChild or BelowChild as DropFlags).
    /// </summary>
    public class SettingsExpandersList : ItemsControl
    {
        private readonly DragManager _dragManager;
        private readonly DropManager _dropManager;

        public event CanDragEventHandler CanDrag;
        public event DraggingEventHandler BeginDrag;
        public event CanDropEventHandler CanDrop;
        public event DroppedEventHandler Dropped;

        public SettingsExpandersList()
        {
            _dragManager = new DragManager(this);
            _dragManager.CanDrag += OnCanDragCore;
            _dragManager.BeginDrag += OnBeginDragCore;
            _dropManager = new DropManager(this);
            _dropManager.AllowDropFlags = DropFlags.AboveChild | DropFlags.BelowChild;
            _dropManager.CanDrop += OnCanDropCore;
            _dropManager.CanDropRepeated += OnCanDropCore;
            _dropManager.Dropped += OnDroppedCore;
        }

        private DependencyObject ContainerOf(object element)
        {
            DependencyObject d = element as DependencyObject;
            return d == null ? null : ContainerFromElement(this, d);
        }

        private void OnCanDragCore(object sender, CanDragEventArgs e)
        {
            e.RelatedSource = ContainerOf(e.MouseButtonEventArgs.OriginalSource);
            if (e.RelatedSource != null && CanDrag != null)
                CanDrag(this, e);
        }

        private void OnBeginDragCore(object sender, DraggingEventArgs e)
        {
            if (BeginDrag != null)
                BeginDrag(this, e);
        }

        /// <summary>
        /// The upper half of an item means above it, the lower half below it.
        /// </summary>
        private bool Locate(DropEventArgs e)
        {
            FrameworkElement container = ContainerOf(e.DragEventArgs.OriginalSource) as FrameworkElement;
            if (container == null)
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
                return false;
            }
            e.RelatedTarget = container;
            e.DropFlags = e.DragEventArgs.GetPosition(container).Y < container.ActualHeight / 2 ? DropFlags.AboveChild : DropFlags.BelowChild;
            e.FeedbackDropFlags = e.DropFlags;
            return true;
        }

        private void OnCanDropCore(object sender, DropEventArgs e)
        {
            if (Locate(e) && CanDrop != null)
                CanDrop(this, e);
        }

        private void OnDroppedCore(object sender, DropEventArgs e)
        {
            if (Locate(e) && Dropped != null)
                Dropped(this, e);
        }
    }

    /// <summary>
    /// An expandable group of settings: its header is the editable name of its item (DisplayName),
    /// its content the item's properties (PropertyBag) in an InspectorFrame. A change of the name
    /// is raised as EditTextChanged.
    /// </summary>
    public class SettingsExpandableControl : Expander
    {
        public SettingsExpandableControl()
        {
            EditTextControl name = new EditTextControl();
            name.SetBinding(EditTextControl.TextProperty, new Binding("DisplayName") { Mode = BindingMode.OneWay });
            Header = name;
            InspectorFrame properties = new InspectorFrame();
            properties.SetBinding(FrameworkElement.DataContextProperty, new Binding("PropertyBag"));
            Content = properties;
            SetBinding(IsExpandedProperty, new Binding("IsExpanded") { Mode = BindingMode.OneWay });
        }

        public event EditTextChangedEventHandler EditTextChanged
        {
            add { AddHandler(EditTextControl.EditTextChangedEvent, value); }
            remove { RemoveHandler(EditTextControl.EditTextChangedEvent, value); }
        }
    }
}
