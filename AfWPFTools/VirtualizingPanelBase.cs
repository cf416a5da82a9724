/*
 * Implements a virtualizing WPF panel that keeps child containers only for the items a derived
 * class reports as visible, and reuses those containers as the viewport moves. Scroll changes from
 * every ancestor ScrollViewer update the viewport rectangle, which triggers RefreshVisual,
 * RealizeContainers and ReassignContainers in that order. These assign items to containers, set
 * each container's visibility, and leave arranging to ArrangeOverride, which asks the derived
 * class for each item's rectangle and can animate moves. Two maps are kept in step with
 * InternalChildren: a list parallel to the children that records which item each container holds,
 * and a dictionary from item index back to child index. Idle-priority dispatcher passes either
 * pre-create containers up to a derived-class limit or hand free containers back to an optional
 * external pool.
 */
using Braveren.AppFramework.WPF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
    ///  <summary>
    ///  Base VirtualizingPanel for those implementations that want to inherit from Panel and implement their own panel logic.
    /// </summary>
    public abstract class VirtualizingPanelBase : Panel
    {
        /// <summary>
        /// Per-container bookkeeping, stored at the same index as its container in
        /// InternalChildren; a free container has IsUsed false and ItemIndex -1.
        /// </summary>
        private class ItemContainerInfo {
			public bool IsUsed;
			public int ItemIndex;
		} // eo class ItemContainerInfo

        /// <summary>
        /// Start state for one container's layout animation: the horizontal offset to slide back
        /// from, the start scale on each axis, and the centre point for that scale.
        /// </summary>
        private class ItemAnimationInfo
        {
            public double AnimateFromX;
            public double ScaleRatioX = 1.0;
            public double ScaleRatioY = 1.0;
            public Point ScaleCenter;

            public ItemAnimationInfo(double animateFromX, double scaleRatioX, double scaleRatioY, Point scaleCenter)
            {
                AnimateFromX = animateFromX;
                ScaleRatioX = scaleRatioX;
                ScaleRatioY = scaleRatioY;
                ScaleCenter = scaleCenter;
            }
        } // eo class ItemAnimationInfo

        /// <summary>
        /// The item source; replacing it resets every container assignment, and any change forces
        /// measure, arrange and render.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(BraverenObservableCollection<object>), typeof(VirtualizingPanelBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
                    OnItemsPropertyChanged));

        /// <summary>
        /// Scroll offset and viewport size of the hooked ScrollViewer, in panel coordinates;
        /// Rect.Empty means no viewport is known yet or the extent is zero.
        /// </summary>
        private Rect _viewportRect;
        /// <summary>
        /// The panel's own bounds at origin (0,0), refreshed from RenderSize before viewport checks
        /// and before each visual refresh.
        /// </summary>
        private Rect _panelRect;
        private IFrameworkElementPool _elementPool;

        /// <summary>
        /// Parallel to InternalChildren: entry i describes child i, so every insert or removal of a
        /// child must be mirrored here.
        /// </summary>
        private List<ItemContainerInfo> _containerToItemMap;
		/// <summary>
		/// Item index to child index, covering used containers only; it is rebuilt by
		/// CreateItemToContainerMap after any change that shifts child positions.
		/// </summary>
		private Dictionary<int, int> _itemToContainerMap;

        /// <summary>
        /// Every ScrollViewer whose ScrollChanged event is hooked, kept so that
        /// UninstallScrollHandlers can detach all of them.
        /// </summary>
        private List<ScrollViewer> _hookedScrollViewers = new List<ScrollViewer>();
        private bool _isLoaded;
        private bool _itemsCollectionHasChanged;
        /// <summary>
        /// Set by a derived class through SetAnimateLayoutTrigger and cleared at the end of the
        /// next ArrangeOverride, so it enables animation for one arrange pass only.
        /// </summary>
        private bool _animateLayoutTrigger;
        private int _firstVisibleItemIndex;
        private int _lastVisibleItemIndex;
        /// <summary>
        /// Item indices that ReassignContainers last processed; entries already matched to an
        /// existing container are stored as -1.
        /// </summary>
        private List<int> _visibleItems;
        /// <summary>
        /// Gates the chain of idle KeptItemsMaintenance passes; clearing it makes the next queued
        /// pass return at once.
        /// </summary>
        private bool _doItemsMaintenance;
		/// <summary>
		/// Prevents ScheduleRefreshVisual from queueing a second dispatcher refresh while one is
		/// still waiting.
		/// </summary>
		private bool _isRefreshVisualPending;

        public BraverenObservableCollection<object> Items
        {
            get { return (BraverenObservableCollection<object>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Runs when a new collection is assigned, including the assignment in the constructor,
        /// which is why the maps are created before Items is set there.
        /// </summary>
        private static void OnItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var vp = (VirtualizingPanelBase)d;

            // Old item indices mean nothing for the new collection, so every container is freed
            // before the reverse map is rebuilt, leaving it empty.
            foreach (var icInfo in vp._containerToItemMap)
            {
                icInfo.ItemIndex = -1;
                icInfo.IsUsed = false;
            }

            vp.CreateItemToContainerMap();
            // Moves the CollectionChanged subscription from the old collection to the new one and
            // marks the items as changed, so the next realization reassigns containers even if the
            // visible range is unchanged.
            vp.UpdateItemsChangedHandler(e.OldValue as INotifyBraverenCollectionChanged, e.NewValue as INotifyBraverenCollectionChanged);

		    // Before initialization only the bookkeeping is reset; the derived hook and the
		    // refresh wait until the panel is initialized.
		    if (vp.IsInitialized)
        {
          vp.OnItemsChanged();
          vp.ScheduleRefreshVisual();
        }
        }

		public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(VirtualizingPanelBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
                    OnItemTemplatePropertyChanged));

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Swaps the template on existing default containers in place, so already realized items
        /// pick up the new template without being recreated.
        /// </summary>
        private static void OnItemTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var vp = (VirtualizingPanelBase) d;
            foreach (var child in vp.InternalChildren)
            {
                var cp = child as ContentPresenter;
                // Only presenters named "panelContainer" by CreateContainerFromItem are touched;
                // containers returned by CreateContainerFromItemOverride keep their own content.
                if (cp != null && cp.Name == "panelContainer")
                {
                    cp.ContentTemplate = (DataTemplate)e.NewValue;
                }
            }
            vp.ScheduleRefreshVisual();
        }

        public static readonly DependencyProperty AnimateLayoutProperty =
            DependencyProperty.Register("AnimateLayout", typeof(bool), typeof(VirtualizingPanelBase), new PropertyMetadata(false));

        public bool AnimateLayout
        {
            get { return (bool) GetValue(AnimateLayoutProperty); }
            set { SetValue(AnimateLayoutProperty, value); }
        }

        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register("AnimationDuration", typeof(Duration), typeof(VirtualizingPanelBase),
                new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(250))));

        public Duration AnimationDuration
        {
            get { return (Duration) GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        public static readonly DependencyProperty AnimationDecelerationRatioProperty =
            DependencyProperty.Register("AnimationDecelerationRatio", typeof(double), typeof(VirtualizingPanelBase), new PropertyMetadata(0.0));

        public double AnimationDecelerationRatio
        {
            get { return (double)GetValue(AnimationDecelerationRatioProperty); }
            set { SetValue(AnimationDecelerationRatioProperty, value); }
        }

        /// <summary>
        /// Chooses the idle work in StartItemsMaintenance: when true, containers are pre-created up
        /// to GetMaintenanceContainersCount; when false and a pool is set, free containers are
        /// returned to the pool. Changing it restarts that work.
        /// </summary>
        public static readonly DependencyProperty AllowItemsMaintenanceProperty =
            DependencyProperty.Register("AllowItemsMaintenance", typeof(bool), typeof(VirtualizingPanelBase),
                new PropertyMetadata(OnAllowItemsMaintenancePropertyChanged));

        public bool AllowItemsMaintenance
        {
            get { return (bool)GetValue(AllowItemsMaintenanceProperty); }
            set { SetValue(AllowItemsMaintenanceProperty, value); }
        }

        private static void OnAllowItemsMaintenancePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VirtualizingPanelBase) d).ResetItemsMaintenance();
        }

        /// <summary>
        /// Gets or sets a custom container pool to use for the virtualized items.
        /// </summary>
        /// <remarks>
        /// Pooling is used to reduce element creation overhead when items scroll in and out of view.
        /// </remarks>
        public IFrameworkElementPool FrameworkElementPool
        {
            // Write-only; the pool is consulted when a new container is needed and when free
            // containers are purged or trimmed.
            set { _elementPool = value; }
        }

        /// <summary>
        /// The maps and lists must exist before Items is assigned, because assigning Items runs
        /// OnItemsPropertyChanged, which iterates _containerToItemMap.
        /// </summary>
        protected VirtualizingPanelBase()
        {
            _visibleItems = new List<int>();
            _viewportRect = Rect.Empty;
            _panelRect = Rect.Empty;
            _containerToItemMap = new List<ItemContainerInfo>();
            _itemToContainerMap = new Dictionary<int, int>();
            Items = new BraverenObservableCollection<object>();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        protected Rect ViewportRect
        {
            get { return _viewportRect; }
        }

        /// <summary>
        /// While true, RefreshVisual returns immediately; it is used to suppress the refreshes
        /// SetViewport would trigger while scroll handlers are being installed.
        /// </summary>
        private bool BlockRefreshVisual { get; set; }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, and a panel outside a Window has no scroll host to
            // hook yet, so both cases return early.
            if (_isLoaded || VisualTree.FindAssignableParent<Window>(this) == null)
            {
                return;
            }
            _isLoaded = true;
            // Installing each handler can call SetViewport and so RefreshVisual(true); blocking
            // here collapses those calls into the one scheduled refresh just below.
            BlockRefreshVisual = true;
            InstallScrollHandlers();
            BlockRefreshVisual = false;
            ScheduleRefreshVisual();
            // Passing the same collection as old and new removes any existing subscription before
            // adding one, so the handler is attached once even after an unload released it.
            UpdateItemsChangedHandler(Items, Items);

        }

        /// <summary>
        /// Frees every container, detaches from all ScrollViewers and the item collection, and
        /// empties the viewport so InstallScrollHandler can take its first viewport again on the
        /// next load.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs args)
        {
            _isLoaded = false;
            StopItemsMaintenance();
            PurgeContainers(false);
            UninstallScrollHandlers();
            ReleaseItemsChangedHandler(Items);
            _viewportRect = Rect.Empty;
        }

        /// <summary>
        /// Becoming visible schedules a refresh; becoming hidden stops pre-creation and frees every
        /// container, passing false so even used containers are released.
        /// </summary>
        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                ScheduleRefreshVisual();
            }
            else
            {
                StopItemsMaintenance();
                PurgeContainers(false);
            }
        }

        /// <summary>
        /// Defaults to the current rectangle, which yields no position or width difference in
        /// ArrangeOverride, so no animation runs unless a derived class returns the earlier layout
        /// rectangle.
        /// </summary>
        protected virtual Rect OnGetInternalItemOldRect(UIElement container, int itemIndex)
        {
            return OnGetInternalItemRect(container, itemIndex);
        }

        /// <summary>
        /// Returns false when nothing should be shown, which frees every container; otherwise it
        /// reports the visible index range and, optionally, the exact indices to realize. A null
        /// list means every index in the range.
        /// </summary>
        protected abstract bool CalculateVisibleItemsRange(Rect panelRect, Rect viewportRect, out int firstVisibleItemIndex, out int lastVisibleItemIndex, out IList<int> itemsNotToSkip);
        /// <summary>
        /// Target container count for pre-creation; values above 150 make KeptItemsMaintenance
        /// return without creating anything.
        /// </summary>
        protected abstract int GetMaintenanceContainersCount();
        protected abstract Rect OnGetInternalItemRect(UIElement container, int itemIndex);

        protected virtual void OnItemsChanged()
        {
        }

        /// <summary>
        /// Always detaches from the old collection before attaching to the new one, so the handler
        /// is never attached twice to the same instance.
        /// </summary>
        private void UpdateItemsChangedHandler(INotifyBraverenCollectionChanged oldCollection, INotifyBraverenCollectionChanged newCollection)
        {
            ReleaseItemsChangedHandler(oldCollection);
            AddItemsChangedHandler(newCollection);
            _itemsCollectionHasChanged = true;
        }

        private void AddItemsChangedHandler(INotifyBraverenCollectionChanged newCollection)
        {
            if (newCollection != null)
            {
                newCollection.CollectionChanged += OnItemsCollectionChanged;
            }
        }

        private void ReleaseItemsChangedHandler(INotifyBraverenCollectionChanged notify)
        {
            if (notify != null)
            {
                notify.CollectionChanged -= OnItemsCollectionChanged;
            }
        }

        /// <summary>
        /// Items added need no bookkeeping, because the refresh realizes them; removals and resets
        /// free the affected containers first so they can take other items.
        /// </summary>
        protected virtual void OnItemsCollectionChanged(object sender, NotifyBraverenCollectionChangedEventArgs e)
        {
            _itemsCollectionHasChanged = true;
            switch (e.Action)
            {
                case NotifyBraverenCollectionChangedAction.Add:
                    //do nothing but realize more elements
                    break;

                case NotifyBraverenCollectionChangedAction.Remove:
                    var startRemove = e.OldStartingIndex;
                    // The removed block is inclusive; for example, OldStartingIndex 5 with three
                    // removed items gives endRemove 7, so containers holding items 5, 6 and 7 are
                    // freed.
                    var endRemove = startRemove + e.OldItems.Count - 1;
                    foreach (var icInfo in _containerToItemMap)
                    {
                        if (icInfo.ItemIndex >= startRemove && icInfo.ItemIndex <= endRemove)
                        {
                            if (_itemToContainerMap.ContainsKey(icInfo.ItemIndex))
                            {
                                _itemToContainerMap.Remove(icInfo.ItemIndex);
                            }
                            icInfo.ItemIndex = -1;
                            icInfo.IsUsed = false;
                        }
                    }
                    break;

                // A reset invalidates every index, so every container is freed and the reverse map
                // emptied.
                case NotifyBraverenCollectionChangedAction.Reset:
                    foreach (var icInfo in _containerToItemMap)
                    {
                        icInfo.ItemIndex = -1;
                        icInfo.IsUsed = false;
                    }
                    _itemToContainerMap.Clear();
                    break;
            }

            // False defers the refresh through ScheduleRefreshVisual, so several collection
            // changes in one dispatcher turn lead to a single refresh.
            RefreshVisual(false);
        }

        /// <summary>
        /// Lets a derived class ask for animation on the next arrange only; the flag is cleared at
        /// the end of ArrangeOverride.
        /// </summary>
        protected void SetAnimateLayoutTrigger()
        {
            _animateLayoutTrigger = true;
        }

        protected virtual void OnPreArrange(Size finalSize) { }

        protected virtual void RefreshExpendedRectangle() { }

        /// <summary>
        /// Arranges only used containers, each at the rectangle the derived class returns for its
        /// item; free containers stay collapsed and are not arranged here.
        /// </summary>
        protected sealed override Size ArrangeOverride(Size finalSize)
        {
            OnPreArrange(finalSize);
            var animateDict = new Dictionary<FrameworkElement, ItemAnimationInfo>();

			var animateLayout = AnimateLayout & _animateLayoutTrigger;	// do not do anything in case we only have partial layout information
            // icIndex holds the container count and icCounter walks from 0, so the loop visits
            // each container once in child order.
            for (int icIndex = _containerToItemMap.Count, icCounter = 0; icCounter < icIndex; icCounter++)
            {
                var icInfo = _containerToItemMap[icCounter];
                if (icInfo.IsUsed)
                {
                    var child = InternalChildren[icCounter] as FrameworkElement;
                    var childRect = OnGetInternalItemRect(child, icInfo.ItemIndex);
                    child.Arrange(childRect);

                    //if animating layout changes, store the items that will get animations when everything is arranged
                    if (animateLayout)
                    {
                        var beforeRect = OnGetInternalItemOldRect(child, icInfo.ItemIndex);

                        // Animation starts only when the X position moves by more than one pixel
                        // or the width changes; a change in Y or height alone does not animate.
                        if (Math.Abs(beforeRect.X - childRect.X) > 1 ||
                            !DoubleUtil.AreClose(beforeRect.Width, childRect.Width))
                        {
                            // Distance between the two rectangles' horizontal centres; for
                            // example, old X 100 and width 50 against new X 200 and width 100
                            // gives 100 + 25 - 200 - 50 = -125, and a start scale of 0.5 on X.
                            var animateFromDistance = beforeRect.X + beforeRect.Width / 2.0 - childRect.X - childRect.Width / 2.0;
                            // The scale start is clamped to at least 0.01 so it never animates
                            // from zero. A zero Width or Height on the new rect leaves that axis
                            // unscaled.
                            var scaleRatioX = childRect.Width > 0.0 ? Math.Max(0.01, beforeRect.Width / childRect.Width) : 1.0;
                            var scaleRatioY = childRect.Height > 0.0 ? Math.Max(0.01, beforeRect.Height / childRect.Height) : 1.0;
                            // The scale centre is taken from the old rectangle's size, so the item
                            // grows or shrinks about the centre it had before the layout change.
                            Point scaleCenter = new Point(beforeRect.Width / 2.0, beforeRect.Height / 2);
                            animateDict.Add(child, new ItemAnimationInfo(animateFromDistance, scaleRatioX, scaleRatioY, scaleCenter));
                        }
                    }
                }
            }

            if (animateLayout)
            {
                foreach (var keyValuePair in animateDict)
                {
                    var element = keyValuePair.Key;
                    var animateXFrom  = keyValuePair.Value.AnimateFromX;
                    var scaleRatioX   = keyValuePair.Value.ScaleRatioX;
                    var scaleRatioY   = keyValuePair.Value.ScaleRatioY;
                    var scaleCenter   = keyValuePair.Value.ScaleCenter;

                    // Each animated element gets a fresh transform group, which replaces any
                    // RenderTransform it had; the translation is added first and the scale, when
                    // needed, second.
                    var transformGroup = new TransformGroup();
                    element.RenderTransform = transformGroup;

                    var translate = new TranslateTransform(0.0, 0.0);
                    transformGroup.Children.Add(translate);

                    var animationX = new DoubleAnimation(animateXFrom, 0, AnimationDuration);
                    animationX.DecelerationRatio = AnimationDecelerationRatio;
                    animationX.Freeze();

                    // The scale transform and its two animations are created only when either
                    // start ratio differs from 1; otherwise only the translation runs.
                    if (!DoubleUtil.IsOne(scaleRatioX) || !DoubleUtil.IsOne(scaleRatioY))
                    {
                        var scale = new ScaleTransform(1.0, 1.0, scaleCenter.X, scaleCenter.Y);
                        transformGroup.Children.Add(scale);

                        var animationScaleX = new DoubleAnimation(scaleRatioX, 1.0, AnimationDuration);
                        animationScaleX.Freeze();
                        var animationScaleY = new DoubleAnimation(scaleRatioY, 1.0, AnimationDuration);
                        animationScaleY.Freeze();

                        scale.BeginAnimation(ScaleTransform.ScaleXProperty, animationScaleX);
                        scale.BeginAnimation(ScaleTransform.ScaleYProperty, animationScaleY);
                    }

                    translate.BeginAnimation(TranslateTransform.XProperty, animationX);
                }
            }


            RefreshExpendedRectangle();
            // Consumes the one-shot trigger, so the next arrange animates only if a derived class
            // sets it again.
            _animateLayoutTrigger = false;
            return finalSize;
        }

        /// <summary>
        /// Hooks one ScrollViewer and, while no viewport is known yet, takes its current offsets
        /// and size as the viewport, provided both viewport dimensions are positive.
        /// </summary>
        public void InstallScrollHandler(ScrollViewer scrollViewer)
        {
            scrollViewer.ScrollChanged += OnScrollChanged;
            _hookedScrollViewers.Add(scrollViewer);

            // A viewport from an earlier ScrollViewer is kept; only the first one with a valid
            // viewport sets it.
            if (_viewportRect.IsEmpty)
            {
                _panelRect = new Rect(RenderSize);

                //if this new scroll viewer has a valid viewport init scrolling with its params
                if (scrollViewer.ViewportWidth > 0.0 && scrollViewer.ViewportHeight > 0.0)
                {
                    SetViewport(new Rect(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset, scrollViewer.ViewportWidth, scrollViewer.ViewportHeight));
                }
            }
        }

        private void InstallScrollHandlers()
        {
            // Walks every visual ancestor and hooks each ScrollViewer found, not only the nearest
            // one.
            DependencyObject p = this;
            while (p != null)
                {
                p = VisualTreeHelper.GetParent(p);
                    if (p != null)
                    {
                        var sv = p as ScrollViewer;
                        if (sv != null)
                        {
                            InstallScrollHandler(sv);
                        }
                    }
                }
            }

        /// <summary>
        /// Detaches from every ScrollViewer hooked so far and forgets them; the viewport rectangle
        /// is left as it is.
        /// </summary>
        public void UninstallScrollHandlers()
        {
            foreach (var sv in _hookedScrollViewers)
            {
                sv.ScrollChanged -= OnScrollChanged;
            }
            _hookedScrollViewers.Clear();
        }

        /// <summary>
        /// Refreshes immediately, not deferred, so containers follow the scroll in the same
        /// dispatcher turn; OnViewportChanged is called even when no refresh runs.
        /// </summary>
        private void SetViewport(Rect viewportRect)
        {
            _viewportRect = viewportRect;

            // Rect.Empty intersects nothing, so an empty viewport or panel skips the refresh.
            if (_panelRect.IntersectsWith(_viewportRect))
            {
                RefreshVisual(true);
                }
            OnViewportChanged(_viewportRect);
            }

        protected virtual void OnViewportChanged(Rect viewportRect)
        {
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged bubbles from nested ScrollViewers; only events raised by the hooked
            // viewer itself are used.
            if (e.OriginalSource != sender)
            {
                return;
            }
            // A ScrollViewer with zero extent has no content to scroll, so the viewport is
            // cleared, which also skips the refresh in SetViewport.
            if (e.ExtentWidth == 0.0 && e.ExtentHeight == 0.0) {
                SetViewport(Rect.Empty);
                return;
            }
            var sv = sender as ScrollViewer;
            _panelRect = new Rect(RenderSize);
            SetViewport(new Rect(sv.HorizontalOffset, sv.VerticalOffset, sv.ViewportWidth, sv.ViewportHeight));
        }

        /// <summary>
        /// Returns -1 when the element is not a child of this panel, and also for a child that
        /// currently holds no item.
        /// </summary>
        public int GetItemIndexForContainer(UIElement container)
        {
            var icIndex = InternalChildren.IndexOf(container);
            if (icIndex < 0)
            {
                return -1;
            }

            return _containerToItemMap[icIndex].ItemIndex;
        }

        /// <summary>
        /// Returns null when no used container holds the item, for example when it is outside the
        /// realized range.
        /// </summary>
        public UIElement GetContainerForItemIndex(int itemIndex)
        {
            int icIndex;
            if (_itemToContainerMap.TryGetValue(itemIndex, out icIndex))
            {
                return InternalChildren[icIndex];
            }
            return null;
        }

        /// <summary>
        /// Frees containers, all of them when keepUsed is false or only the unused ones when it is
        /// true, then gives the free ones to the pool or removes them, and finally rebuilds the
        /// reverse map because child positions shift.
        /// </summary>
        protected void PurgeContainers(bool keepUsed)
        {
            //free unused containers first
            FreeContainers(keepUsed);

            if (_elementPool != null)
            {
                //return free containers to pool, because we have a custom context pool to reuse containers when needed
                ReturnContainersToPool(_elementPool, InternalChildren.Count);
            }
            else
            {
                //not using any custom pool, let's just remove the free containers from our children
                var interalChildrenLocal = InternalChildren;
                // Walks backwards so RemoveAt does not shift the children still to be visited, and
                // removes the matching entry from the parallel list.
                for (var i = interalChildrenLocal.Count - 1; i >= 0; i--)
                {
                    if (!_containerToItemMap[i].IsUsed)
                    {
                        interalChildrenLocal.RemoveAt(i);
                        _containerToItemMap.RemoveAt(i);
                    }
                }

                CreateItemToContainerMap();
            }
        }

        /// <summary>
        /// A freed container is kept as a child but is collapsed, unmapped and given a null data
        /// context so it can later take any item.
        /// </summary>
        private void FreeContainers(bool keepUsed)
        {
            var interalChildrenLocal = InternalChildren;
            for (var icCounter = 0; icCounter < interalChildrenLocal.Count; ++icCounter)
            {
                var icInfo = _containerToItemMap[icCounter];
                // With keepUsed false every container is freed; with true only those not currently
                // in use.
                if (!keepUsed || !icInfo.IsUsed)
                {
                    if (_itemToContainerMap.ContainsKey(icInfo.ItemIndex))
                {
                        _itemToContainerMap.Remove(icInfo.ItemIndex);
                    }
                    icInfo.IsUsed = false;
                    icInfo.ItemIndex = -1;

                     //mark this containers as available by collapsing it and wiping out its datacontext
                    var icChild = interalChildrenLocal[icCounter] as FrameworkElement;
                    icChild.Visibility = Visibility.Collapsed;
                    SetChildDataContext(icChild, null);
                }
            }
        }

        /// <summary>
        /// itemsCount caps how many containers are handed over: PurgeContainers passes the child
        /// count so every free one can go, while the idle trim passes 3 per pass.
        /// </summary>
        private void ReturnContainersToPool(IFrameworkElementPool pool, int itemsCount)
                {
            //return unused containers to the pool but keep a min threshold
            var interalChildrenLocal = InternalChildren;
            // Iterates from the last child down so that removals leave lower indices valid,
            // stopping once the cap is reached.
            for (var i = interalChildrenLocal.Count - 1; i >= 0 && itemsCount > 0; --i)
            {
                // Only free containers with no item assigned are handed to the pool.
                if (!_containerToItemMap[i].IsUsed && _containerToItemMap[i].ItemIndex == -1)
                {
                    var lastChild = interalChildrenLocal[i] as FrameworkElement;
                    SetChildDataContext(lastChild, null);
                    pool.AddElement(lastChild);
                    interalChildrenLocal.RemoveAt(i);
                    _containerToItemMap.RemoveAt(i);
                    itemsCount--;
                }
            }
            CreateItemToContainerMap();
        }

        /// <summary>
        /// Prefers a pooled element and creates a new default container only when there is no pool
        /// or the pool returns null; either way the element is appended as a free, collapsed child.
        /// </summary>
        private FrameworkElement GenerateNewItemContainer()
        {
            FrameworkElement fe = null;
            if (_elementPool != null)
            {
                fe = _elementPool.NextElement;
            }

            if (fe == null)
            {
                fe = CreateContainerFromItem(null);
            }

            AddItemContainer(fe);

            return fe;
        }

        /// <summary>
        /// Adds the child and its bookkeeping entry together, keeping the parallel list aligned
        /// with InternalChildren.
        /// </summary>
        private void AddItemContainer(UIElement container)
        {
            container.Visibility = Visibility.Collapsed;
            InternalChildren.Add(container);
            _containerToItemMap.Add(new ItemContainerInfo() { ItemIndex = -1, IsUsed = false });
        }

        /// <summary>
        /// Creates a container when the panel has none; otherwise returns the first used container,
        /// falling back to the first child when none is in use.
        /// </summary>
        protected FrameworkElement GetFirstContainer()
        {
            if (InternalChildren.Count == 0)
            {
                return GenerateNewItemContainer();
            }

            //loop over the containers
            for (var icIndex = 0; icIndex < _containerToItemMap.Count; icIndex++)
            {
                //return the first container in use
                if (_containerToItemMap[icIndex].IsUsed)
                {
                    return InternalChildren[icIndex] as FrameworkElement;
                }
            }

            //if no container is in use return the first one
            return InternalChildren[0] as FrameworkElement;
        }

        /// <summary>
        /// Lets a derived class supply its own container type; returning null keeps the default
        /// ContentPresenter built from ItemTemplate.
        /// </summary>
        protected virtual FrameworkElement CreateContainerFromItemOverride(object panelItem)
        {
            return null;
        }

        /// <summary>
        /// A derived container is collapsed and given the item as its data context; otherwise a
        /// ContentPresenter is built with the current ItemTemplate.
        /// </summary>
        private FrameworkElement CreateContainerFromItem(object panelItem)
        {
            FrameworkElement container = CreateContainerFromItemOverride(panelItem);

            if (container != null)
            {
                container.Visibility = Visibility.Collapsed;
                SetChildDataContext(container, panelItem);
                return container;
            }

            var pc = new ContentPresenter()
            {
                Visibility = Visibility.Collapsed,
                Content = panelItem,
                ContentTemplate = ItemTemplate,
            };

            // Applying the template right away creates the presenter's visual child, which is read
            // below to copy its alignment and clipping.
            pc.ApplyTemplate();
            // This name marks the presenter as a default container for
            // OnItemTemplatePropertyChanged.
            pc.Name = "panelContainer";
            var child = VisualTreeHelper.GetChild(pc, 0) as FrameworkElement;
            //make sure sizing properties propagate to the content presenter as well
            pc.HorizontalAlignment = child.HorizontalAlignment;
            pc.VerticalAlignment = child.VerticalAlignment;
            pc.ClipToBounds = child.ClipToBounds;
            return pc;
        }

        /// <summary>
        /// Rebuilds item-to-child lookups from scratch; because Dictionary.Add throws on a repeated
        /// key, each used container must hold a distinct item index.
        /// </summary>
        private void CreateItemToContainerMap()
        {
            _itemToContainerMap.Clear();
            for (int icIndex = _containerToItemMap.Count, icCounter = 0; icCounter < icIndex; icCounter++)
            {
                var icInfo = _containerToItemMap[icCounter];
                if (icInfo.IsUsed)
                {
                    _itemToContainerMap.Add(icInfo.ItemIndex, icCounter);
                }
            }
        }

        /// <summary>
        /// Hook that may substitute the object a container receives; returning true makes the out
        /// value replace the requested item.
        /// </summary>
        protected virtual bool UpdateChildDataContextOverride(object oldItem, object newItem, out object overridenItem)
        {
            overridenItem = null;
            return false;
        }

        /// <summary>
        /// Writes the item into Content for a ContentPresenter or into DataContext for any other
        /// element, after giving the override hook a chance to replace it.
        /// </summary>
        protected void SetChildDataContext(FrameworkElement child, object item)
        {
            object oldItem = null;
            var newItem = item;
            object overridenItem;

            var contentPresenter = child as ContentPresenter;
            if (contentPresenter != null)
            {
                oldItem = contentPresenter.Content;
            }
            else
            {
                oldItem = child.DataContext;
            }

            if (UpdateChildDataContextOverride(oldItem, newItem, out overridenItem))
            {
                newItem = overridenItem;
            }

            if (contentPresenter != null)
            {
                // A null item is always written so the container is cleared; any other item is
                // written only when it is a different reference, which avoids needless rebinding.
                if (newItem == null || contentPresenter.Content != newItem)
                {
                    contentPresenter.Content = newItem;
                }
            }
            else
            {
                if (newItem == null || child.DataContext != newItem)
                {
                    child.DataContext = newItem;
                }
            }
        }

        /// <summary>
        /// Returns the child index already mapped to this item only when that child's DataContext
        /// still equals the item; otherwise -1, so the item is treated as unmatched.
        /// </summary>
        private int GetBestMatchingContainerIndex(UIElementCollection elements, BraverenObservableCollection<object> items, int itemIndex)
        {
            if (_itemToContainerMap.TryGetValue(itemIndex, out int icIndex))
            {

                //inspect this index to verify if it points to a 'good' container that holds this item
                var itemValue = items[itemIndex];
                var chValue = (elements[icIndex] as FrameworkElement).DataContext;
                var comparable = chValue as IComparable;
                // IComparable values are compared with CompareTo and others with Equals; for
                // example, a child whose DataContext is 42 matches the item 42 either way.
                if ((comparable != null && comparable.CompareTo(itemValue) == 0) || (comparable == null && Equals(chValue, itemValue)))
                {
                    //found a container already serving this index, return it right away
                    return icIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reclaims containers that still show their item from the previous pass, marks them used
        /// again, and returns the indices that matched.
        /// </summary>
        private IEnumerable<int> UpdateBestMatchingContainers(IEnumerable<int> indexList)
        {
            var matchingItems = new List<int>();
            var interalChildrenLocal = InternalChildren;
            var itemsLocal = Items;

            //loop over visible item indeces
            foreach (var idx in indexList)
            {
                var matchingContainerIndex = GetBestMatchingContainerIndex(interalChildrenLocal, itemsLocal, idx);
                if (matchingContainerIndex >= 0)
                {
                    //container index matched, update some states and save it
                    matchingItems.Add(idx);
                    var icInfo = _containerToItemMap[matchingContainerIndex];
                    icInfo.IsUsed = true;
                    icInfo.ItemIndex = idx;
                }
            }
            return matchingItems;
        }

        /// <summary>
        /// Realizes the requested indices in two passes: containers already showing an item are
        /// kept, then the remaining items take free containers in child order, with new containers
        /// created when none are free. Returns true when any container changed or stayed unused.
        /// </summary>
        private bool ReassignContainers(int newItemStartIndex, int newItemEndIndex, IList<int> itemsNotToSkip)
        {
            var internalItems = Items;
            using (new GBMess(988u, 0, "VirtualizingPanelBase.ReassignContainers"))
            {
                var doRefreshVisual = false;

                //set everyone as unused but dont touch the mapping to maintain the container/item association. we're going to reuse as many containers as possible
                foreach (var icInfo in _containerToItemMap)
                {
                    icInfo.IsUsed = false;
                }

                //build a container index out of indeces NOT already matched to a given container
                var unmatchedIndexList = new List<int>();
                // A list from the derived class wins over the range; without one every index from
                // the start (clamped at 0) to the end is realized.
                if (itemsNotToSkip != null)
                {
                    unmatchedIndexList.AddRange(itemsNotToSkip);
                }
                else
                {
                    // Without a list every item of the range is realized.
                    for (var itemIndex = Math.Max(0, newItemStartIndex); itemIndex <= newItemEndIndex; itemIndex++)
                    {
                        unmatchedIndexList.Add(itemIndex);
                    }
                }

                //update semi-matched containers
                foreach (var bestContainerIndex in UpdateBestMatchingContainers(unmatchedIndexList))
                {
                    // Matched indices are replaced by -1 rather than removed, so the next loop
                    // skips them; for example, range 3 to 6 with item 4 still in place leaves [3,
                    // -1, 5, 6].
                    unmatchedIndexList[unmatchedIndexList.BinarySearch(bestContainerIndex)] = -1;
                }

                //now update all the remaining items, starting off pattern-matched ones
                var interalChildrenLocal = InternalChildren;
                using (new GBMess(988u, 0, "VirtualizingPanelBase.UpdateUnmatching"))
                {
                    var clientIndex = 0;
                    // clientIndex only moves forward, since each container it stops at becomes
                    // used, so the search for free containers scans the children once in total.
                    foreach (var itemIdx in unmatchedIndexList)
                    {
                        if (itemIdx < 0)
                        {
                            continue;
                        }

                        //find next unused container
                        while (clientIndex < _containerToItemMap.Count && _containerToItemMap[clientIndex].IsUsed)
                        {
                            // When the scan runs past the end, GenerateNewItemContainer appends a
                            // child at exactly that index, so the lookup below still finds its
                            // entry.
                            clientIndex++;
                        }

                        FrameworkElement chElement;
                        if (clientIndex < _containerToItemMap.Count)
                        {
                            //we found a container to process, so let's use it
                            chElement = interalChildrenLocal[clientIndex] as FrameworkElement;
                        }
                        else
                        {
                            //we havent found a container to process, so let's create a new one
                            chElement = GenerateNewItemContainer();
                        }
                        // The item index is recorded before the data context is set, so the
                        // reverse map rebuilt afterwards points at this container.
                        var icInfo = _containerToItemMap[clientIndex];
                        icInfo.ItemIndex = itemIdx;
                        icInfo.IsUsed = true;
                        SetChildDataContext(chElement, internalItems[itemIdx]);
                        doRefreshVisual = true;
                    }
                }

                if (!doRefreshVisual)
                {
                    //if we have no unused container available it's likely we had one in our children which couldn't be matched somewhere else: we need to refresh our visual in this case too to collapse the unused container
                    for (var i=0; i<_containerToItemMap.Count; ++i)
                    {
                        if (!_containerToItemMap[i].IsUsed)
                    {
                        doRefreshVisual = true;
                        break;
                    }
                }
                }

                // The reverse map is rebuilt only when something changed; otherwise the entries
                // kept by the matching pass are still accurate.
                if (doRefreshVisual)
                {
                    CreateItemToContainerMap();
                }

                // Stores the processed list, including the -1 placeholders for items that kept
                // their container.
                _visibleItems = unmatchedIndexList;
                return doRefreshVisual;
            }
        }

        /// <summary>
        /// Asks the derived class what is visible and reassigns containers only when items exist
        /// and either the range or the collection changed; when nothing is visible, every container
        /// is freed.
        /// </summary>
        private bool RealizeContainers()
        {
            IList<int> itemsNotToSkip;
            int newItemStartIndex, newItemEndIndex;

            // The return value says whether anything should be shown, not whether a refresh is
            // needed; the refresh result comes from ReassignContainers or the free-all branch.
            var doRefreshVisual = CalculateVisibleItemsRange(_panelRect, _viewportRect, out newItemStartIndex, out newItemEndIndex, out itemsNotToSkip);

            var refreshContainers = false;
            if (doRefreshVisual)
            {
                if (Items.Count > 0 && (_firstVisibleItemIndex != newItemStartIndex || _lastVisibleItemIndex != newItemEndIndex || _itemsCollectionHasChanged))
                {
                    refreshContainers = ReassignContainers(newItemStartIndex, newItemEndIndex, itemsNotToSkip);
                }
            }
            else
            {
                // Resetting the stored range to -1 makes the next visible range always differ, so
                // containers are reassigned when items come back into view.
                _firstVisibleItemIndex = -1;
                _lastVisibleItemIndex = -1;
                foreach (var icInfo in _containerToItemMap)
                {
                    icInfo.IsUsed = false;
                }
                _visibleItems.Clear();
                _itemToContainerMap.Clear();
                refreshContainers = true;
            }

            // Runs after every realization so idle pre-creation or pool trimming catches up with
            // the new state.
            StartItemsMaintenance();

            _firstVisibleItemIndex = newItemStartIndex;
            _lastVisibleItemIndex = newItemEndIndex;

            return refreshContainers;
        }

        /// <summary>
        /// Idle work is queued at ContextIdle priority so it runs after layout and input have been
        /// processed.
        /// </summary>
        private void StartItemsMaintenance()
        {
            if (!AllowItemsMaintenance)
            {
                if (_elementPool != null)
                {
                    // With maintenance disallowed, a pool is trimmed instead of containers being
                    // pre-created.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action<IFrameworkElementPool, DispatcherPriority>(ReturnItemsToPoolMaintenance), _elementPool, DispatcherPriority.ContextIdle);
                }
                return;
            }
            // Pre-creation starts only when the panel is loaded and its measure is valid, since
            // GetMaintenanceContainersCount may rely on current layout.
            if (_isLoaded && IsMeasureValid)
            {
                _doItemsMaintenance = true;
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action<DispatcherPriority>(KeptItemsMaintenance), DispatcherPriority.ContextIdle);
            }
        }

        /// <summary>
        /// Only clears the flag; an already queued KeptItemsMaintenance pass sees it and returns
        /// without work.
        /// </summary>
        private void StopItemsMaintenance()
        {
            _doItemsMaintenance = false;
        }

        /// <summary>
        /// Stops and restarts so the newly chosen mode in AllowItemsMaintenance takes effect.
        /// </summary>
        private void ResetItemsMaintenance()
        {
            StopItemsMaintenance();
            StartItemsMaintenance();
        }

        /// <summary>
        /// Returns up to three free containers per idle pass and queues itself again while each
        /// pass still removes something, so trimming is spread over several dispatcher turns.
        /// </summary>
        private void ReturnItemsToPoolMaintenance(IFrameworkElementPool pool, DispatcherPriority priority)
        {
            var interalChildrenLocal = InternalChildren;
            // Three or fewer children are left as they are; for example, ten free children drop to
            // 7, then 4, then 1 across three passes.
            if (interalChildrenLocal.Count <= 3)
            {
                StopItemsMaintenance();
                return;
            }

            var count = interalChildrenLocal.Count;
            // The pass count is compared with the child count afterwards to detect whether
            // anything was returned.
            ReturnContainersToPool(pool, 3);
            if (interalChildrenLocal.Count < count)
            {
                Dispatcher.BeginInvoke(priority, new Action<IFrameworkElementPool, DispatcherPriority>(ReturnItemsToPoolMaintenance), pool, priority);
            }
            else
            {
                StopItemsMaintenance();
            }
        }

        /// <summary>
        /// Adds one container per idle pass until the child count reaches
        /// GetMaintenanceContainersCount, requeueing itself between passes so the UI stays
        /// responsive.
        /// </summary>
        private void KeptItemsMaintenance(DispatcherPriority priority)
        {
            if (!_doItemsMaintenance)
            {
                return;
            }

            if (!IsVisible || !_isLoaded)
            {
                StopItemsMaintenance();
                return;
            }

            var interalChildrenLocal = InternalChildren;
            // For example, with a target of 20 and 12 children, eight further passes each add one
            // container before the flag is cleared.
            var maxContainers = GetMaintenanceContainersCount();
            if (maxContainers > 150) // hack to handle possible neverending operation
            {
                return;
            }

            if (interalChildrenLocal.Count >= maxContainers)
            {
                StopItemsMaintenance();
                return;
            }

            // The loop body runs exactly once, so each pass creates a single free, collapsed
            // container.
            for (var i=1; i>0; i--)
            {
                GenerateNewItemContainer();
            }

            // Requeues at the same priority until the target is reached, then clears the flag.
            if (interalChildrenLocal.Count < maxContainers)
            {
                Dispatcher.BeginInvoke(priority, new Action<DispatcherPriority>(KeptItemsMaintenance), priority);
            }
            else
            {
                StopItemsMaintenance();
            }
        }

        /// <summary>
        /// Refresh the visual, forcing its re-creation immediately or postponing it
        /// </summary>
        /// <param name="forceRefresh">when true, refreshes the visual immediately, otherwise defer</param>
        public void RefreshVisual(bool forceRefresh)
        {
            if (BlockRefreshVisual)
            {
                //expect one call to RefreshVisual(true) after blocking state is disabled
                return;
            }

            // The forced path refreshes synchronously; the deferred path queues a single
            // dispatcher refresh.
            if (forceRefresh)
            {
                RefreshVisualCore();
            }
            else
            {
                ScheduleRefreshVisual();
            }
        }


        /// <summary>
        /// Schedule a delayed refresh of the UI
        /// </summary>
        public void ScheduleRefreshVisual()
        {
            // At most one refresh is queued; the flag is cleared by RefreshVisualCore when the
            // queued refresh runs.
            if (!_isRefreshVisualPending)
            {
                // Send is the highest dispatcher priority, so the queued refresh runs before
                // pending layout and input work.
                Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<bool>(RefreshVisual), true);
            }
            _isRefreshVisualPending = true;
        }

        /// <summary>
        /// Realizes containers for the current viewport, then makes used containers visible and
        /// free ones collapsed, and requests a new render when any assignment changed.
        /// </summary>
        private void RefreshVisualCore()
        {
            // An unloaded panel does nothing but clears the pending flag so a later schedule is
            // accepted.
            if (!_isLoaded)
            {
                _isRefreshVisualPending = false;
                return;
            }
            // The panel bounds are refreshed first because RealizeContainers passes them to
            // CalculateVisibleItemsRange.
            _panelRect = new Rect(RenderSize);
            var animateLayout = RealizeContainers();
            var interalChildrenLocal = InternalChildren;
            // Visibility is set for every container on each refresh, so containers freed by a
            // removal or reset are collapsed even when no reassignment happened.
            for (var icIndex = _containerToItemMap.Count - 1; icIndex >= 0; icIndex--)
            {
                var icChild = interalChildrenLocal[icIndex] as FrameworkElement;
                icChild.Visibility = _containerToItemMap[icIndex].IsUsed ? Visibility.Visible : Visibility.Collapsed;
            }

            // The result of RealizeContainers is true when containers were reassigned or freed, so
            // a render pass is requested only then.
            if (animateLayout)
            {
                InvalidateVisual();
            }

            _isRefreshVisualPending = false;
        }
    }
}
