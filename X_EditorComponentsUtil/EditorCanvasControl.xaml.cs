/*
 * Hosts editor items on a floating canvas and moves them between that canvas and a left and a
 * right dock panel. On load, items placed within dDockProximity of the left or right edge are
 * moved into the matching dock panel; DockItem and UnDockItem later move items either way,
 * changing OverrideMaxHeight as they go. It also keeps a most-recent-first list of activated
 * closable nested items so that CloseTopNestedItem can close the latest one. Shutdown unsubscribes
 * from the nested items and shuts down the items in all three containers.
 * FloatingItemsCanvasControl places children by their Canvas offsets, clamped inside its own
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// Interaction logic for EditorCanvasControl.xaml
    /// </summary>
    [ContentProperty("CanvasItems")]
    public partial class EditorCanvasControl : ContentControl
    {
        /// <summary>
        /// The constructor sets this to FloatingItemsCanvas.Children, so XAML content given through
        /// the ContentProperty lands directly on the floating canvas.
        /// </summary>
        public static readonly DependencyProperty CanvasItemsProperty =
                DependencyProperty.Register("CanvasItems", typeof(UIElementCollection), typeof(EditorCanvasControl));

        /// <summary>
        /// The default of All lets DockItem dock to either side.
        /// </summary>
        public static readonly DependencyProperty AvalibleDockingPanelsProperty =
            DependencyProperty.Register("AvailableDockingPanels", typeof(AvalibleDockPanels), typeof(EditorCanvasControl), new PropertyMetadata(AvalibleDockPanels.All));

        public static readonly DependencyProperty MainCanvasProperty = DependencyProperty.Register("MainCanvas", typeof(UIElement), typeof(EditorCanvasControl),
                new UIPropertyMetadata(new PropertyChangedCallback(OnMainCanvasContentChanged)));

        /// <summary>
        /// Index 0 is the most recently activated item. Only items with CanClose are entered.
        /// </summary>
        private readonly List<INestedWindowItem> _activeNestedItemsStack = new List<INestedWindowItem>();

        public UIElementCollection CanvasItems
        {
            get { return (UIElementCollection)GetValue(CanvasItemsProperty); }
            set { SetValue(CanvasItemsProperty, value); }
        }

        public AvalibleDockPanels AvailableDockingPanels
        {
            get { return (AvalibleDockPanels)GetValue(AvalibleDockingPanelsProperty); }
            set { SetValue(AvalibleDockingPanelsProperty, value); }
        }
        public UIElement MainCanvas
        {
            get { return (UIElement)GetValue(MainCanvasProperty); }
            set { SetValue(MainCanvasProperty, value); }
        }

        /// <summary>
        /// Puts the new MainCanvas element in as the single child of the mainCanvas element.
        /// </summary>
        private static void OnMainCanvasContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditorCanvasControl).mainCanvas.Child = e.NewValue as UIElement;
        }

        public EditorCanvasControl()
        {
            this.InitializeComponent();
            // Both names now refer to one collection, so removing an item from the floating canvas
            // also removes it from CanvasItems.
            CanvasItems = this.FloatingItemsCanvas.Children;
            Loaded += OnEditorCanvasControlLoad;
        }

        /// <summary>
        /// An item whose edge offset at load is below this is docked. For example, Canvas.Left 3
        /// docks left, while 5 stays floating.
        /// </summary>
        public static double dDockProximity = 5.0;
        private void OnEditorCanvasControlLoad(object sender, RoutedEventArgs e)
        {
            var leftPanelChilds = new List<UIElement>();
            var rightPanelChilds = new List<UIElement>();
            foreach (UIElement child in FloatingItemsCanvas.Children)
            {
                // Elements that are not EditorCanvasItem are always considered; an
                // EditorCanvasItem is considered only when CanDock is set.
                if (!(child is EditorCanvasItem) || ((EditorCanvasItem)child).CanDock)
                {
                    double left = (double)child.GetValue(Canvas.LeftProperty);
                    bool docked = false;
                    // Right is read only when Left is unset (NaN), so an item with both offsets is
                    // judged by Left.
                    if (double.IsNaN(left))
                    {
                        double right = (double)child.GetValue(Canvas.RightProperty);
                        if (!double.IsNaN(right) && right < dDockProximity)
                        {
                            rightPanelChilds.Add(child);
                            docked = true;
                        }
                    }
                    else if (left < dDockProximity)
                    {
                        leftPanelChilds.Add(child);
                        docked = true;
                    }

                    // Clearing the offsets lets the dock panel lay the item out, and an infinite
                    // OverrideMaxHeight lifts the height cap used while floating.
                    if (docked)
                    {
                        child.ClearValue(Canvas.LeftProperty);
                        child.ClearValue(Canvas.RightProperty);
                        child.ClearValue(Canvas.TopProperty);
                        child.ClearValue(Canvas.BottomProperty);
                        if (child is EditorCanvasItem) ((EditorCanvasItem)child).OverrideMaxHeight = double.PositiveInfinity;
                    }
                }
            }

            // Items are gathered first and moved here, so the canvas collection is not changed
            // while it is being enumerated.
            foreach (FrameworkElement child in leftPanelChilds)
            {
                FloatingItemsCanvas.Children.Remove(child);
                child.HorizontalAlignment = HorizontalAlignment.Left;
                leftDockPanel.Children.Add(child);
            }

            foreach (FrameworkElement child in rightPanelChilds)
            {
                FloatingItemsCanvas.Children.Remove(child);
                child.HorizontalAlignment = HorizontalAlignment.Right;
                rightDockPanel.Children.Add(child);
            }

            // Docked items have already left this collection, so only items still floating get
            // these handlers.
            foreach(var child in CanvasItems)
            {
                var itemAsNesItem = child as INestedWindowItem;
                if(itemAsNesItem != null)
                {
                    itemAsNesItem.OnActivated += nestedItem_OnActivated;
                    itemAsNesItem.OnClosed += nestedItem_OnClosed;

                    // Items already active seed the list in canvas order. If A and then B are
                    // found, the list is [A, B] and A counts as the top.
                    if(itemAsNesItem.IsActivated && itemAsNesItem.CanClose)
                    {
                        _activeNestedItemsStack.Add(itemAsNesItem);
                    }
                }
            }
        }

        /// <summary>
        /// Only the item's own OnClosed event takes it off the list.
        /// </summary>
        void nestedItem_OnClosed(INestedWindowItem item)
        {
            if(_activeNestedItemsStack.Contains(item))
            {
                _activeNestedItemsStack.Remove(item);
            }
        }

        /// <summary>
        /// Moves the item to the front: with [A, B], activating B gives [B, A]. An item that cannot
        /// close is removed and not added back.
        /// </summary>
        void nestedItem_OnActivated(INestedWindowItem item)
        {
            if (_activeNestedItemsStack.Contains(item))
            {
                _activeNestedItemsStack.Remove(item);
            }
            
            if(item.CanClose) 
            {
                _activeNestedItemsStack.Insert(0, item);
            }
        }

        /// <summary>
        /// Asks the top item to close but does not remove it; nestedItem_OnClosed does that when
        /// the item raises OnClosed.
        /// </summary>
        public bool CloseTopNestedItem()
        {
            if(_activeNestedItemsStack.Count > 0)
            {
                _activeNestedItemsStack[0].Close();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Invalidates the measure of only the panel that holds the item. An item in neither panel
        /// is ignored.
        /// </summary>
        public void RefreshDockedItem(EditorCanvasItem item)
        {
            if (leftDockPanel.Children.Contains(item)) 
            {
                leftDockPanel.InvalidateMeasure();
            }
            else 
            {
                if( rightDockPanel.Children.Contains(item)) 
                {
                    rightDockPanel.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Items that are not docked are returned unchanged.
        /// </summary>
        public void UnDockItem(EditorCanvasItem item)
        {
            if (!item.IsDocked)
            {
                return;
            }


            item.ClearValue(MaxHeightProperty);

            EditorCanvasItem theItem = item;
            // Restores a floating cap of 80% of the canvas height; a canvas ActualHeight of 500
            // gives an OverrideMaxHeight of 400. A NaN Height makes UseAllAvailableHeight items
            // auto-size within that cap.
            if (theItem.OverrideMaxHeight != FloatingItemsCanvas.ActualHeight * 0.8)
            {
                theItem.OverrideMaxHeight = (double)(FloatingItemsCanvas.ActualHeight * 0.8);
                if (theItem.UseAllAvailableHeight)
                {
                    theItem.Height = double.NaN;
                }
            }

            if (leftDockPanel.Children.Contains(item))
            {
                leftDockPanel.Children.Remove(item);
            }
            else if (rightDockPanel.Children.Contains(item))
            {
                rightDockPanel.Children.Remove(item);
            }

            // The item is added to the canvas only once it has no parent, since an element can sit
            // in just one panel.
            if (item.Parent == null)
            {
                FloatingItemsCanvas.Children.Add(item);
            }
        }

        /// <summary>
        /// Unsubscribes only the items in CanvasItems, which is the floating canvas, and then calls
        /// Shutdown on every child of all three containers.
        /// </summary>
        public void Shutdown()
        {
            foreach(var child in CanvasItems)
            {
                var itemAsNesItem = child as INestedWindowItem;
                if(itemAsNesItem != null)
                {
                    itemAsNesItem.OnActivated -= nestedItem_OnActivated;
                    itemAsNesItem.OnClosed -= nestedItem_OnClosed;
                }
            }

            foreach (EditorCanvasItem child in leftDockPanel.Children)
            {
               child.Shutdown();
            }

            foreach (EditorCanvasItem child in rightDockPanel.Children)
            {
                child.Shutdown();
            }

            foreach (EditorCanvasItem item in FloatingItemsCanvas.Children)
            {
                item.Shutdown();
            }
        }

        public void DockItem(EditorCanvasItem item, bool bDock, bool bLeft)
        {

           // OnlyLeft allows docking only when bLeft is true, OnlyRight only when it is false, and
           // All allows both.
           bool bCanDock = ((AvailableDockingPanels ==
                             AvalibleDockPanels.OnlyLeft && bLeft == true) ||
                            ((AvailableDockingPanels == AvalibleDockPanels.OnlyRight) && bLeft == false) ||
                              AvailableDockingPanels == AvalibleDockPanels.All);
            // Docking needs the item to be floating. Undocking goes through UnDockItem only when
            // the item is not floating. Other requests do nothing.
            if (bDock && FloatingItemsCanvas.Children.Contains(item) && bCanDock == true)
            {
                item.ClearValue(MaxHeightProperty);
                EditorCanvasItem theItem = item;
                if(theItem.OverrideMaxHeight != double.PositiveInfinity)
                    theItem.OverrideMaxHeight = double.PositiveInfinity;
                FloatingItemsCanvas.Children.Remove(item);
                if(bLeft)
                {
                    item.HorizontalAlignment = HorizontalAlignment.Left;
                    leftDockPanel.Children.Add(item);
                }
                else
                {
                    if (AvailableDockingPanels == AvalibleDockPanels.All || AvailableDockingPanels == AvalibleDockPanels.OnlyRight )
                    {
                        item.HorizontalAlignment = HorizontalAlignment.Right;
                        rightDockPanel.Children.Add(item);
                    }
                }
            }
            else if (!bDock && !FloatingItemsCanvas.Children.Contains(item))
            {
                UnDockItem(item);
            }
        }
    }

    /// <summary>
    /// Unlike the stock Canvas, clamps each child so that it stays inside the arranged area.
    /// </summary>
    public class FloatingItemsCanvasControl : Canvas
    {
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement element in this.InternalChildren)
            {
                if (element != null)
                {
                    double x = 0;
                    double y = 0;
                    double elementLeft = Canvas.GetLeft(element);
                    if (!double.IsNaN(elementLeft))
                    {
                        x = elementLeft;
                    }
                    else
                    {
                        double elementRight = Canvas.GetRight(element);
                        if (!double.IsNaN(elementRight))
                        {
                            // A Right offset is turned into x. With a width of 800, a desired
                            // width of 200 and Right 10, x is 590.
                            x = finalSize.Width - element.DesiredSize.Width - elementRight;
                        }
                    }

                    double elementTop = Canvas.GetTop(element);
                    if (!double.IsNaN(elementTop))
                    {
                        y = elementTop;
                    }
                    else
                    {
                        double elementBottom = Canvas.GetBottom(element);
                        if (!double.IsNaN(elementBottom))
                        {
                            y = finalSize.Height - element.DesiredSize.Height - elementBottom;
                        }
                    }

                    var size = element.DesiredSize;

                    // A child that fits is clamped to the range 0 to width minus desired width; x
                    // 700 with a width of 800 and a desired width of 200 becomes 600. A child
                    // wider than the area is pinned at 0.
                    if (finalSize.Width >= element.DesiredSize.Width)
                    {
                        if (x > finalSize.Width - element.DesiredSize.Width)
                        {
                            x = finalSize.Width - element.DesiredSize.Width;
                        }
                        if (x < 0)
                        {
                            x = 0;
                        }

                    }
                    else
                    {
                        x = 0;               
                    }
                    if (finalSize.Height >= element.DesiredSize.Height)
                    {
                        if (y > finalSize.Height - element.DesiredSize.Height)
                        {
                            y = finalSize.Height - element.DesiredSize.Height;
                        }
                        if (y < 0)
                        {
                            y = 0;
                        }
                    }
                    else
                    {
                        y = 0;
                    }   
                    // The child is arranged at its DesiredSize, never stretched to the canvas.
                    element.Arrange(new Rect(new Point(x,y), size));
                }
            }
            // Always claims the whole size it was offered, whatever the children's positions.
            return finalSize;
        }
    }
}
