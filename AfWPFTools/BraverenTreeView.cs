/*
 * Extends the WPF TreeView with drag and drop governed by flag sets, using a DragManager and
 * DropManager created in the constructor whose events are routed to the handlers here. When a drag
 * starts, DragFlags decide the feedback visual, whether the selected item and its parent list are
 * packed into the data object, and which effects are allowed. Drop handling first works out where
 * on a node the pointer is, producing DropFlags, then raises CanDrop and, on drop, Dropped. When
 * RepositionSelf or CopySelf is set, each drag is stamped with a new Guid; a drop carrying that
 * Guid is recognized as this tree's own drag and, if AutoInsertSelfDrop is set, carried out by
 * moving or copying the data item between the IList item sources of the nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace Braveren.AppFramework.WPF
{
    public partial class BraverenTreeView : System.Windows.Controls.TreeView
    {
        /// <summary>
        /// Style for the drop feedback; changes are copied into the DropManager by
        /// OnDropFeedBackStyleChanged.
        /// </summary>
        public static readonly DependencyProperty DropFeedBackStyleProperty =
            DependencyProperty.Register("DropFeedBackStyle", typeof(Style), typeof(BraverenTreeView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDropFeedBackStyleChanged));

        /// <summary>
        /// Payload stored under DragDataFormat when PresetData is set; NodeItemsSource is the
        /// parent node's ItemsSource when it is an IList, else null, and a self drop needs both
        /// fields non-null to change anything.
        /// </summary>
        public struct BraverenTreeViewDragData
        {
            public object Item;
            public IList NodeItemsSource;
        }

        /// <summary>
        /// The self-drop path reads the payload with the current DragDataFormat, so the format must
        /// be the same at drag start and at drop.
        /// </summary>
        private string _DragDataFormat = "BraverenTreeViewSelection";

        public string DragDataFormat
        {
            get
            {
                return this._DragDataFormat;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("DragDataFormat must be a valid non empty string.");
                }

                this._DragDataFormat = value;
            }
        }

        private bool _handleKeys = true;

        /// <summary>
        /// When false, OnKeyDown skips the TreeView base handling, so its keyboard navigation does
        /// not run.
        /// </summary>
        public bool HandleKeys
        {
            get
            {
                return _handleKeys;
            }
            set
            {
                _handleKeys = value;
            }
        }

        DragFlags _AllowDragFlags;

        /// <summary>
        /// Without the Enable flag, OnCanDragCore marks every drag request handled without
        /// permitting it.
        /// </summary>
        public DragFlags AllowDragFlags
        {
            get
            {
                return _AllowDragFlags;
            }
            set
            {
                _AllowDragFlags = value;
            }
        }

        DragManager _DragManager;
        DropManager _DropManager;
        private DropFlags _AllowDropFlags;
        private ControlDropFlags _ControlDropFlags;
        private double _BesideChildMargin = 3.0;

        /// <summary>
        /// The managers are wired before any input arrives; their events reach the public CanDrag,
        /// BeginDrag, EndDrag, CanDrop and Dropped events only through the virtual On methods
        /// below.
        /// </summary>
        public BraverenTreeView()
            : base()
        {
            _DragManager = new DragManager(this);
            _DragManager.CanDrag += OnCanDragCore;
            _DragManager.BeginDrag += OnBeginDrag;
            _DragManager.EndDrag += OnEndDrag;
            _DragManager.NoDrag += OnNoDrag;

            _DropManager = new DropManager(this);
            _DropManager.CanDrop += OnCanDropCore;
            _DropManager.CanDropRepeated += OnCanDropRepeatedCore;
            _DropManager.Dropped += OnDroppedCore;
        }

        /// <summary>
        /// Containers are BraverenPassiveTreeViewItem, which leave a left button press unhandled
        /// after the base handling so it keeps bubbling, and which produce the same type for nested
        /// levels.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new BraverenPassiveTreeViewItem();
        }

        public event CanDragEventHandler CanDrag;
        public event DraggingEventHandler BeginDrag;
        public event DraggingEventHandler EndDrag;
        public event CanDropEventHandler CanDrop;
        /// <summary>
        /// Called when self is dropped on so this can act as a drag source
        /// </summary>
        public event DroppedEventHandler Dropped;

        /// <summary>
        /// Also forwarded to the DropManager; a value of 0 makes every drop query end with
        /// DragDropEffects.None.
        /// </summary>
        public DropFlags AllowDropFlags
        {
            get
            {
                return _AllowDropFlags;
            }
            set
            {
                _AllowDropFlags = value;
                _DropManager.AllowDropFlags = _AllowDropFlags;
            }
        }

        public ControlDropFlags ControlDropFlags
        {
            get
            {
                return _ControlDropFlags;
            }
            set
            {
                _ControlDropFlags = value;
                _DropManager.ControlDropFlags = _ControlDropFlags;
            }
        }
        
        /// <summary>
        /// Automatically inserts self drops as the result of reposition self or copy self
        /// </summary>
        private bool _autoInsertSelfDrop = true;
        /// <summary>
        /// When false, Dropped is still raised for self drops, but the item lists are left
        /// unchanged.
        /// </summary>
        public bool AutoInsertSelfDrop
        {
            get
            {
                return _autoInsertSelfDrop;
            }
            set
            {
                _autoInsertSelfDrop = value;
            }
        }

        /// <summary>
        /// Width of the edge band, in device-independent pixels, that
        /// GetDropFlagsForTreeViewItemDrop treats as beside rather than onto a node.
        /// </summary>
        public double BesideChildMargin
        {
            get
            {
                return _BesideChildMargin;
            }
            set
            {
                _BesideChildMargin = value;
            }
        }

        public Style DropFeedBackStyle
        {
            get { return (Style)GetValue(DropFeedBackStyleProperty); }
            set { SetValue(DropFeedBackStyleProperty, value); }
        }

        private static void OnDropFeedBackStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BraverenTreeView treeView = (BraverenTreeView)d;
            treeView._DropManager.DropFeedBackStyle = e.NewValue as Style;
        }

        /// <summary>
        /// Reads and writes the DropManager's state directly; nothing is stored here.
        /// </summary>
        public bool IsShowingDropFeedback
        {
            get
            {
                return _DropManager.IsShowingDropFeedback;
            }
            set
            {
                _DropManager.IsShowingDropFeedback = value;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_handleKeys)
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Finds the TreeViewItem under the mouse and records it in RelatedSource, which
        /// OnBeginDrag later uses for the feedback and for finding the parent list. When the press
        /// is not inside an item the request is left undecided.
        /// </summary>
        void OnCanDragCore(object sender, CanDragEventArgs e)
        {
            if ((_AllowDragFlags & DragFlags.Enable) == 0)
            {
                e.Handled = true;
                return;
            }

            TreeViewItem tvItem = VisualTree.FindAssignableParent<TreeViewItem>(e.MouseButtonEventArgs.OriginalSource as DependencyObject, true);
            if (tvItem == null)
            {
                return;
            }

            e.RelatedSource = tvItem;
            OnCanDrag(this, e);
        }

        /// <summary>
        /// With no CanDrag subscriber, every drag that passed the checks in OnCanDragCore is
        /// allowed.
        /// </summary>
        protected virtual void OnCanDrag(object sender, CanDragEventArgs e)
        {
            if (CanDrag != null)
            {
                CanDrag(sender, e);
            }
            else
            {
                e.CanDrag = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The dragged data item is SelectedItem; the container from RelatedSource supplies only
        /// the feedback visual and the parent list. Nothing is set up when there is no selection.
        /// </summary>
        protected virtual void OnBeginDrag(object sender, DraggingEventArgs e)
        {
            object item = SelectedItem;
            if (item == null || e == null)
                return;

            bool isDragFeedbackEnabled = ((_AllowDragFlags & DragFlags.PresetFeedbackRoot) != 0) ||
                                         ((_AllowDragFlags & DragFlags.PresetFeedbackChild) != 0);

            if (isDragFeedbackEnabled)
            {
                // By using e.RelatedSource, we are relying on the fact that the drag occurs via mouse and is told by DragManager to use the related source
                // for the feedback element.
                TreeViewItem container = e.RelatedSource as TreeViewItem;
                if (container != null)
                {
                    // PresetFeedbackRoot wins when both feedback flags are set. Root feedback
                    // copies the whole container and is placed on it, shifted down by
                    // DragItemOffsetY when that is non-zero.
                    if ((_AllowDragFlags & DragFlags.PresetFeedbackRoot) != 0)
                    {
                        DragFeedbackControl dragFeedback = new DragFeedbackControl(container);
                        e.DragFeedback = dragFeedback;
                        e.DragFeedbackPlacementTarget = container;
                        if (DragItemOffsetY != 0)
                            e.DragFeedbackOffset = new Point(0, DragItemOffsetY);
                    }
                    else if ((_AllowDragFlags & DragFlags.PresetFeedbackChild) != 0)
                    {
                        // Child feedback uses the first visual child of the container's
                        // ContentPresenter, offset by the mouse position inside it so the grab
                        // point is kept; e.g. a press at (12, 5) with DragItemOffsetY 0 gives an
                        // offset of (12, 5).
                        ContentPresenter cp = VisualTree.FindAssignableChild<ContentPresenter>(container);
                        if ((cp != null) && (VisualTreeHelper.GetChildrenCount(cp) > 0))
                        {
                            UIElement childUI = VisualTreeHelper.GetChild(cp, 0) as UIElement;
                            if (childUI != null)
                            {
                                DragFeedbackControl dragFeedback = new DragFeedbackControl(childUI);
                                e.DragFeedback = dragFeedback;

                                Point pointMouse = e.MouseEventArgs.GetPosition(childUI);
                                e.DragFeedbackOffset = new Point(pointMouse.X, pointMouse.Y + DragItemOffsetY);
                            }
                        }
                    }
                }
            }

            bool isDragDataPreset = ((_AllowDragFlags & DragFlags.PresetData) == DragFlags.PresetData);
            if (isDragDataPreset)
            {
                BraverenTreeViewDragData dragData = new BraverenTreeViewDragData();
                dragData.Item = item;
                // The parent node is found from the container, so NodeItemsSource is the list that
                // holds the dragged item when the drop is handled.
                ItemsControl node = GetParentNode(e.RelatedSource as DependencyObject);
                dragData.NodeItemsSource = node != null ? (node.ItemsSource as IList) : null;
                e.DataObject = new DataObject(_DragDataFormat, dragData);
            }

            // Moving requires RepositionSelf; copying requires CopySelf and a
            // CloneTreeViewDataItem handler. Both effects are added to whatever AllowedEffects
            // already holds.
            if ((_AllowDragFlags & DragFlags.RepositionSelf) == DragFlags.RepositionSelf)
            {
                e.AllowedEffects |= DragDropEffects.Move;
            }

            if ((_AllowDragFlags & DragFlags.CopySelf) == DragFlags.CopySelf && CloneTreeViewDataItem != null)
            {
                e.AllowedEffects |= DragDropEffects.Copy;
            }

            // A BeginDrag subscriber gets the final say over effects and data; without one, a
            // preset-data drag that is not a self drag is limited to Copy, replacing the effects
            // set just above.
            if (BeginDrag != null)
            {
                BeginDrag(sender, e);
            }
            else if (isDragDataPreset && (!IsDragHandleSelf))
            {
                // Unless its self drag, set in default effect to copy (only valid option regardless of what client specifies)
                e.AllowedEffects = DragDropEffects.Copy;
            }
            
            // The stamp needs a data object, which exists when PresetData is set or a BeginDrag
            // handler supplied one. A new Guid per drag means a drop is matched only to this
            // tree's latest drag.
            if (IsDragHandleSelf && (e.DataObject != null))
            {
                _DragHandleSelfID = Guid.NewGuid();
                e.DataObject.SetData(_DragHandleSelfFormatString, _DragHandleSelfID);
            }
        }

        protected virtual void OnEndDrag(object sender, DraggingEventArgs e)
        {
            if (EndDrag != null)
            {
                EndDrag(sender, e);
            }
        }

        void OnNoDrag(object sender, DraggingEventArgs e)
        {
        }

        /// <summary>
        /// Order matters: drops are refused outright when AllowDropFlags is 0, self drops get their
        /// flags and IsSelfDrop computed before RefuseExternalDrop decides, and only then is
        /// CanDrop raised.
        /// </summary>
        void OnCanDropCore(object sender, DropEventArgs e)
        {
            if ((_AllowDropFlags) == 0)
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
                e.DragEventArgs.Handled = true;
                return;
            }

            if (IsDragHandleSelf)
            {
                SetupDropEventsArgs(e);
                e.IsSelfDrop = DragHandleSelfCanDrop(e);
            }

            if (RefuseExternalDrop(e))
                return;

            OnCanDrop(this, e);
        }

        /// <summary>
        /// Same steps as OnCanDropCore for the repeated query, which additionally marks the
        /// DropEventArgs itself handled on refusal.
        /// </summary>
        void OnCanDropRepeatedCore(object sender, DropEventArgs e)
        {
            if ((_AllowDropFlags) == 0)
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
                e.DragEventArgs.Handled = true;
                e.Handled = true;
                return;
            }

            if (IsDragHandleSelf)
            {
                SetupDropEventsArgs(e);
                e.IsSelfDrop = DragHandleSelfCanDrop(e);
            }

            if (RefuseExternalDrop(e))
                return;

            OnCanDrop(this, e);
        }

        /// <summary>
        /// The self drop is applied before Dropped is raised, so subscribers already see the
        /// changed item lists.
        /// </summary>
        void OnDroppedCore(object sender, DropEventArgs e)
        {
            if (IsDragHandleSelf && AutoInsertSelfDrop) 
                DragHandleSelfDropped(e);

            OnDropped(this, e);
        }

        protected virtual void OnCanDrop(object sender, DropEventArgs e)
        {
            if (CanDrop != null)
            {
                CanDrop(sender, e);
            }
        }

        protected virtual void OnDropped(object sender, DropEventArgs e)
        {
            if (Dropped != null)
            {
                Dropped(sender, e);
            }
        }

        /// <summary>
        /// Classifies the element under the pointer: the tree itself accepts only OntoRoot, an item
        /// gets flags from the pointer's place on it, and anything else gets None. The feedback
        /// uses the same flags.
        /// </summary>
        protected virtual void SetupDropEventsArgs(DropEventArgs e)
        {
            e.RelatedTarget = GetRelatedTarget(e.DragEventArgs.OriginalSource);
            if (e.RelatedTarget is BraverenTreeView)
            {
                // Roots can only be dropees, ie right on top of the root, never to the side
                e.DropFlags = DropFlags.OntoRoot;
                e.FeedbackDropFlags = DropFlags.OntoRoot;
            }
            else if (e.RelatedTarget is TreeViewItem)
            {
                e.DropFlags = GetDropFlagsForTreeViewItemDrop(e);
                e.FeedbackDropFlags = e.DropFlags;
            }
            else
            {
                e.DropFlags = DropFlags.None;
                e.FeedbackDropFlags = DropFlags.None;
            }
        }

        /// <summary>
        /// Walks visual parents starting from the source itself and returns the nearest
        /// BraverenTreeView or TreeViewItem, or null when the walk runs out or the source is not a
        /// DependencyObject.
        /// </summary>
        protected virtual object GetRelatedTarget(object source)
        {
            DependencyObject parent = source as DependencyObject;
            while (parent != null)
            {
                if (parent is BraverenTreeView || parent is TreeViewItem)
                {
                    return parent;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }

        /// <summary>
        /// Chooses one drop position from the pointer location. Without onto or beside the result
        /// is None, and onto alone always gives OntoChild. Otherwise the item's area is shrunk by
        /// BesideChildMargin on each allowed side; the pointer inside it means onto, and outside it
        /// means the first matching side in the order left, right, above, below.
        /// </summary>
        public virtual DropFlags GetDropFlagsForTreeViewItemDrop(DropEventArgs e)
        {
            DropFlags allowedFlags = e.AllowDropFlags;

            bool onto = ((allowedFlags & DropFlags.OntoChild) != 0);
            bool beside = ((allowedFlags & DropFlags.BesideChild) != 0);

            if ((!onto) && (!beside))
            {
                return DropFlags.None;
            }
            if ((onto) && (!beside))
            {
                return DropFlags.OntoChild;
            }
            TreeViewItem related = e.RelatedTarget as TreeViewItem;
            if (related == null)
            {
                return DropFlags.None;
            }

            bool left = ((allowedFlags & DropFlags.LeftHandChild) != 0);
            bool right = ((allowedFlags & DropFlags.RightHandChild) != 0);
            bool above = ((allowedFlags & DropFlags.AboveChild) != 0);
            bool below = ((allowedFlags & DropFlags.BelowChild) != 0);

            Size relatedTargetSize = related.RenderSize;
            // The target rect for checking the onto drop flags assumes a margin at each edge as far as the beside distance.
            // Thus if you're not on the actual target to onto, you assume a beside drop.
            Rect ontoTargetRect = new Rect(relatedTargetSize);
            // E.g. a 200 x 20 item with a margin of 3 and all four sides allowed gives an onto
            // rectangle at (3, 3) of size 194 x 14.
            if (left)
            {
                ontoTargetRect.X += _BesideChildMargin;
                ontoTargetRect.Width = Math.Max(0, ontoTargetRect.Width - _BesideChildMargin);
            }
            if (right)
            {
                ontoTargetRect.Width = Math.Max(0, ontoTargetRect.Width - _BesideChildMargin);
            }
            if (above)
            {
                ontoTargetRect.Y += _BesideChildMargin;
                ontoTargetRect.Height = Math.Max(0, ontoTargetRect.Height - _BesideChildMargin);
            }
            if (below)
            {
                ontoTargetRect.Height = Math.Max(0, ontoTargetRect.Height - _BesideChildMargin);
            }

            // Continuing that example, a point at (100, 10) is onto, (100, 1) is above, and (1, 1)
            // is left because left is tested before above.
            Point point = e.DragEventArgs.GetPosition(related);
            if (onto && ontoTargetRect.Contains(point))
            {
                return DropFlags.OntoChild;
            }
            else if (left && (point.X < ontoTargetRect.Left))
            {
                return DropFlags.LeftHandChild;
            }
            else if (right && (point.X > ontoTargetRect.Right))
            {
                return DropFlags.RightHandChild;
            }
            else if (above && (point.Y < ontoTargetRect.Top))
            {
                return DropFlags.AboveChild;
            }
            else if (below && (point.Y > ontoTargetRect.Bottom))
            {
                return DropFlags.BelowChild;
            }

            // Reached when onto is not allowed and the pointer is inside the shrunk area, or when
            // the pointer is outside it only on sides that are not allowed.
            return DropFlags.None;
        }

        #region Drag Self

        /// <summary>
        /// Self dragging is on when either RepositionSelf or CopySelf is set.
        /// </summary>
        bool IsDragHandleSelf { get { return (_AllowDragFlags & (DragFlags.RepositionSelf | DragFlags.CopySelf)) != 0; } }

        /// <summary>
        /// Identifier of this tree's most recent drag, written in OnBeginDrag and compared on drop.
        /// </summary>
        private Guid _DragHandleSelfID;

        private const string _DragHandleSelfFormatString = "DragHandleSelfBraverenTreeView";

        /// <summary>
        /// True only when the data object carries this tree's current drag identifier, so drags
        /// started from another control or another tree are not treated as self drops.
        /// </summary>
        private bool DragHandleSelfCanDrop(DropEventArgs e)
        {
            // Only drop self over self, otherwise you could get the situation where
            // you move self over another drag source and it gets confused.
            IDataObject data = e.DragEventArgs.Data;
            if (data.GetDataPresent(_DragHandleSelfFormatString) && (((Guid)data.GetData(_DragHandleSelfFormatString)) == _DragHandleSelfID))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Skips the element itself by starting at its visual parent, then returns the nearest
        /// enclosing TreeViewItem, this tree when a BraverenTreeView is reached first, or null.
        /// </summary>
        public ItemsControl GetParentNode(DependencyObject visual)
        {
            if (visual == null)
            {
                return null;
            }
            DependencyObject parent = VisualTreeHelper.GetParent(visual);
            if (parent == null)
            {
                return null;
            }
                
            // Find next parent that is node (passing through non nodes like leaf items)
            parent = GetRelatedTarget(parent) as DependencyObject;
            if (parent == null)
            {
                return null;
            }

            // Roots can only be dropees, ie right on top of the root, never to the side
            if (parent is BraverenTreeView)
            {
                return this;
            }
            else if (parent is TreeViewItem)
            {
                return parent as TreeViewItem;
            }

            return null;
        }

        /// <summary>
        /// Returns false only when the drag was not started by this tree; every other case returns
        /// true, including DropFlags None, a target without an IList ItemsSource and a drop onto
        /// the item's own place.
        /// </summary>
        private bool DragHandleSelfDropped(DropEventArgs e)
        {
            if (e.DropFlags == DropFlags.None)
            {
                return true;
            }

            // Only drop self over self, otherwise you could get the situation where
            // you move self over another drag source and it gets confused.
            IDataObject data = e.DragEventArgs.Data;
            if (data.GetDataPresent(_DragHandleSelfFormatString) && (((Guid)data.GetData(_DragHandleSelfFormatString)) == _DragHandleSelfID))
            {
                BraverenTreeViewDragData dragData = (BraverenTreeViewDragData)data.GetData(DragDataFormat);
                if (dragData.Item != null && dragData.NodeItemsSource != null)
                {
                    bool dropOntoChild = (e.DropFlags == DropFlags.OntoChild);

                    // For an onto drop the target node is the item itself and the dragged item is
                    // appended to its children; for beside drops it is the parent node and the
                    // item is inserted at the related container's index.
                    ItemsControl targetNode = e.RelatedTarget as ItemsControl;
                    // Relative target may be item beside child so need to go to parent directly
                    if (!dropOntoChild)
                    {
                        targetNode = GetParentNode(e.RelatedTarget as DependencyObject);
                    }
                    if (targetNode == null)
                    {
                        // Can drop on self but no need to move or copy.
                        return true;
                    }
                    IList targetItemsSources = targetNode.ItemsSource as IList;
                    if (targetItemsSources == null)
                    {
                        // Can drop on self but no need to move or copy.
                        return true;
                    }

                    int indexInParent = -1;
                    if (!dropOntoChild)
                    {
                        DependencyObject related = e.RelatedTarget as DependencyObject;
                        indexInParent = targetNode.ItemContainerGenerator.IndexFromContainer(related);
                    }

                    // Effects other than Move or Copy change nothing.
                    if ((e.DragEventArgs.Effects == DragDropEffects.Move) || (e.DragEventArgs.Effects == DragDropEffects.Copy))
                    {
                        if (e.DragEventArgs.Effects == DragDropEffects.Move)
                        {
                            // A move onto the dragged item itself, or beside it at its own index
                            // in the same list, leaves the lists unchanged.
                            int currentIndexInParent = dragData.NodeItemsSource.IndexOf(dragData.Item);
                            if (dropOntoChild)
                            {
                                ItemsControl ownerNode = ItemsControl.ItemsControlFromItemContainer(targetNode);
                                if ((ownerNode != null) && (ownerNode.ItemContainerGenerator.ItemFromContainer(targetNode) == dragData.Item))
                                {
                                    // Can drop on self but no need to move or copy.
                                    return true;
                                }
                            }
                            else if ((targetItemsSources == dragData.NodeItemsSource) && (indexInParent == currentIndexInParent))
                            {
                                // Can drop on self but no need to move or copy.
                                return true;
                            }

                            // Not a copy and at different place so move it and exit
                            if (currentIndexInParent >= 0)
                            {
                                dragData.NodeItemsSource.Remove(dragData.Item);
                                // Removing first shifts later items in the same list up by one, so
                                // the target index drops by one; e.g. moving B in [A, B, C, D, E]
                                // beside E at index 4 removes B, E moves to 3, and inserting at 3
                                // gives [A, C, D, B, E].
                                if (!dropOntoChild && (targetItemsSources == dragData.NodeItemsSource) && (currentIndexInParent < indexInParent))
                                {
                                    indexInParent--;
                                }
                            }
                        }

                        object insertedItem = dragData.Item;
                        // A copy inserts the clone returned by CloneTreeViewDataItem; without a
                        // handler the original object is inserted.
                        if ((e.DragEventArgs.Effects == DragDropEffects.Copy) && (CloneTreeViewDataItem != null))
                        {
                            insertedItem = CloneTreeViewDataItem(dragData.Item);
                        }

                        if (dropOntoChild)
                        {
                            targetItemsSources.Add(insertedItem);
                        }
                        else
                        {
                            targetItemsSources.Insert(indexInParent, insertedItem);
                        }
                    }
                }
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Are available as an argument for drag data for when tree is acting as drag source.
        /// </summary>
        public event CloneTreeViewDataItemEventHandler CloneTreeViewDataItem;
        /// <summary>
        /// Receives the dragged data item and returns the object to insert for a copy; a handler
        /// must be attached for OnBeginDrag to allow DragDropEffects.Copy.
        /// </summary>
        public delegate object CloneTreeViewDataItemEventHandler(object dataItem);
    }
}
