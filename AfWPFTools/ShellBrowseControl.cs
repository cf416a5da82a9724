/*
 * Provides WPF building blocks for browsing the shell. A templated control builds a collection of
 * shell root items from flag settings and tracks the selection of whatever TreeView or Selector
 * its template names PART_ItemsControl. A check box coordinates single selection through a static
 * registry of loaded boxes keyed by group object. A decorator shrinks, shifts and fades its child
 * by animating a 0-to-1 progress value that drives measure and arrange. The root items are built
 * on the first load while the collection is empty, and rebuilt whenever the root folder flags or
 * the browse configuration change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BraverenFW = Braveren.AppFramework.WPF.Shell;
using System.IO;
using System.ComponentModel;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Implementation of a control representing the Shell (file system folders and files) in a tree structure.
    /// </summary>
    /// <remarks>The control allows for single or multiple file and folder selection, as well as can be used for selecting
    /// drives, computers and networks.</remarks>
    public class ShellBrowseControl : Control, INotifyPropertyChanged
    {
        /// <summary>
        /// Root items shown by the template. UpdateRootItems clears and refills this one instance
        /// and never replaces it, so anything holding the ShellItems reference sees the refill.
        /// </summary>
        private SbShellItemCollection m_ShellItems = new SbShellItemCollection();
        /// <summary>
        /// Both fields are set from the same template part. A TreeView is not a Selector in WPF, so
        /// at most one of the two selection handlers gets attached.
        /// </summary>
        private TreeView m_TreeView;
        private Selector m_Selector;

        #region DepenencyPropertyDefs

        /// <summary>
        /// Internal property to indicate a change in the AFBShellItemCheckable
        /// </summary>
        public static readonly DependencyProperty SbShellItemCheckProperty =
            DependencyProperty.Register("SbShellItemCheck", typeof(ShellItemInfo), typeof(ShellBrowseControl),
            new FrameworkPropertyMetadata((ShellItemInfo)null, new PropertyChangedCallback(OnSbShellItemCheckPropertyChanged)));

        /// <summary>
        /// Handles <see cref="ShellItemInfo"/> changed event
        /// </summary>
        public static readonly RoutedEvent CheckBoxClickedEvent =
            EventManager.RegisterRoutedEvent("CheckBoxClicked", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ShellBrowseControl));

        /// <summary>
        /// Initial default folder. Can be the special folder path or full file path. Must be one of visible root folders, otherwise it will "jump" to visible one.
        /// </summary>
        public static readonly DependencyProperty DefaultFolderProperty =
            DependencyProperty.Register("DefaultFolder", typeof(string), typeof(ShellBrowseControl),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Defines which Shell root folders will be visible. More than one enum value can be specified
        /// </summary>
        public static readonly DependencyProperty VisibleRootFolderTypesProperty =
            DependencyProperty.Register("VisibleRootFolderTypes", typeof(RootFolderType), typeof(ShellBrowseControl),
            new FrameworkPropertyMetadata(RootFolderType.MyComputer, new PropertyChangedCallback(OnVisibleRootFolderTypesChanged)));

        /// <summary>
        /// The default shows items and folders, limits them to the file system and fetches children
        /// asynchronously. Any change rebuilds the root items from scratch.
        /// </summary>
        public static readonly DependencyProperty ShellBrowseConfigProperty =
            DependencyProperty.Register("ShellBrowseConfig", typeof(ShellBrowseConfig), typeof(ShellBrowseControl),
            new UIPropertyMetadata(ShellBrowseConfig.ShowItem | ShellBrowseConfig.ShowFolder | ShellBrowseConfig.ShowFileSystemOnly | ShellBrowseConfig.AsyncChildFetch,
            new PropertyChangedCallback(OnShellBrowseConfigChanged)));

        /// <summary>
        /// Passed to each root item when it is created. There is no change callback, so a new
        /// filter only reaches root items built by a later UpdateRootItems call.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(Predicate<BraverenFW.PIDL>),
            typeof(ShellBrowseControl),
            new UIPropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty AllowMultipleSelectionProperty =
            DependencyProperty.Register("AllowMultipleSelection", typeof(bool), typeof(ShellBrowseControl),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Written only by this control's own selection handlers, through the private setter. A
        /// change is routed to the virtual OnSelectedShellItemChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedShellItemProperty =
            DependencyProperty.Register("SelectedShellItem", typeof(SbShellItem), typeof(ShellBrowseControl),
            new FrameworkPropertyMetadata((SbShellItem)null, new PropertyChangedCallback(OnSelectedShellItemChanged))
            );

        #endregion

        /// <summary>
        /// Read only when UpdateRootItems creates root items, so it must be set before the first
        /// load or before a rebuild to reach them.
        /// </summary>
        public IShellBrowseControlHelper ShellHelper { get; set; }

        static ShellBrowseControl()
        {
            // Makes WPF look up the theme style keyed by this type. Without it the control would
            // use Control's style and would have no PART_ItemsControl.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ShellBrowseControl),
                new FrameworkPropertyMetadata(typeof(ShellBrowseControl)));
        }

        public ShellBrowseControl()
        {
            // Root items are built lazily on Loaded rather than in the constructor, so property
            // values set from XAML are already applied.
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        /// <summary>
        /// Internal property to update the state (IsThreeState, IsChecked) based on LoadChildrenOnStateChange
        /// </summary>
        public ShellItemInfo ShellItemInfo
        {
            get { return (ShellItemInfo)GetValue(SbShellItemCheckProperty); }
            set { SetValue(SbShellItemCheckProperty, value); }
        }

        /// <summary>
        /// Raises a bubbling CheckBoxClicked carrying the new value whenever the value changes,
        /// including to null. Setting the same value again raises nothing, because dependency
        /// property callbacks only run on a real change.
        /// </summary>
        private static void OnSbShellItemCheckPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ShellBrowseControl shellBrowseControl = d as ShellBrowseControl;
            ShellItemInfo shellItemInfo = e.NewValue as ShellItemInfo;
            // The original source argument is null, so RaiseEvent fills in this control as the
            // source.
            RoutedEventArgs rargs = new SbShellItemCheckedRoutedEventArgs(CheckBoxClickedEvent, null, shellItemInfo);

            shellBrowseControl.RaiseEvent(rargs);
        }

        /// <summary> 
        /// Handles <see cref="ShellItemInfo"/> changed event
        /// </summary> 
        public event RoutedEventHandler CheckBoxClicked
        {
            add { AddHandler(CheckBoxClickedEvent, value); }
            remove { RemoveHandler(CheckBoxClickedEvent, value); }
        }

        /// <summary>
        /// Initial default folder. Can be the special folder path or full file path. Must be one of visible root folders, otherwise it will "jump" to visible one.
        /// </summary>
        public string DefaultFolder
        {
            get { return (string)GetValue(DefaultFolderProperty); }
            set { SetValue(DefaultFolderProperty, value); }
        }

        /// <summary>
        /// Defines which Shell root folders will be visible. More than one enum value can be specified
        /// </summary>
        public RootFolderType VisibleRootFolderTypes
        {
            get { return (RootFolderType)GetValue(VisibleRootFolderTypesProperty); }
            set { SetValue(VisibleRootFolderTypesProperty, value); }
        }

        public ShellBrowseConfig ShellBrowseConfig
        {
            get { return (ShellBrowseConfig)GetValue(ShellBrowseConfigProperty); }
            set { SetValue(ShellBrowseConfigProperty, value); }
        }

        public Predicate<BraverenFW.PIDL> Filter
        {
            get { return (Predicate<BraverenFW.PIDL>)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public bool AllowMultipleSelection
        {
            get { return (bool)GetValue(AllowMultipleSelectionProperty); }
            set { SetValue(AllowMultipleSelectionProperty, value); }
        }

        public SbShellItem SelectedShellItem
        {
            get { return (SbShellItem)GetValue(SelectedShellItemProperty); }
            // The setter is private so only the template's selection changes can drive it.
            private set { SetValue(SelectedShellItemProperty, value); }
        }

        public SbShellItemCollection ShellItems
        {
            get { return m_ShellItems; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the part is missing or is neither a TreeView nor a Selector, no handler is
            // attached and SelectedShellItem stays unchanged.
            object itemsControl = GetTemplateChild("PART_ItemsControl");

            m_TreeView = itemsControl as TreeView;
            m_Selector = itemsControl as Selector;

            if (m_TreeView != null)
            {
                m_TreeView.SelectedItemChanged += OnTreeViewSelectedItemChanged;
                return;
            }

            if (m_Selector != null)
            {
                m_Selector.SelectionChanged += OnSelectorSelectionChanged;
                return;
            }
        }

        /// <summary>
        /// If not item is selected, will try to select and expand shell items represented by the given full or partial path.
        /// If any part of the item path is not visible (based on the current settings, any non visible part from the path will be skipped).
        /// </summary>
        /// <param name="collection">Root collection to start the search from.</param>
        /// <param name="itemPath">Full or partial path.</param>
        public void SelectShellItem(SbShellItemCollection collection, string itemPath)
        {
            // Builds the chain from itemPath up to its root with Directory.GetParent. For example,
            // "C:\A\B" yields "C:\A\B", "C:\A", "C:\" and stops when the root's parent is null. A
            // null or empty itemPath leaves the list empty and nothing happens.
            List<string> itemList = new List<string>();
            string path = itemPath;

            while (true)
            {
                if (string.IsNullOrEmpty(path))
                    break;

                itemList.Add(path);

                DirectoryInfo info = Directory.GetParent(path);

                if (info == null)
                    break;

                path = info.FullName;
            }

            // The list is reversed so the walk runs from the root down.
            itemList.Reverse();

            SbShellItemCollection curCollection = collection;

            // Each level is matched by exact string equality between the item's PIDL path and the
            // path part, and the first match wins. Entries that are not SbShellItem are ignored.
            foreach (string partPath in itemList)
            {
                SbShellItem itemToSelect = null;

                foreach (object o in curCollection)
                {
                    SbShellItem item = o as SbShellItem;

                    if (item == null)
                        continue;

                    if (item.PIDL.Path == partPath) {
                        itemToSelect = item;
                        break;
                    }
                }

                // A level with no matching item ends the walk, so deeper parts are never reached.
                if (itemToSelect == null)
                    break;

                // Only the last part equals itemPath. That item is selected, and every ancestor on
                // the way is expanded instead.
                if (partPath.Equals(itemPath)) {
                    itemToSelect.IsSelected = true;
                } else {
                    itemToSelect.IsExpanded = true;
                }

                // The next path part is searched only among the matched item's children.
                curCollection = itemToSelect.Children;
            }
        }

        /// <summary>
        /// Loaded can fire more than once, for example after the control is re-parented. The count
        /// check keeps existing roots, and their expansion state, instead of rebuilding them.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (m_ShellItems.Count != 0)
                return;

            UpdateRootItems();
        }

        private static void OnSelectedShellItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShellBrowseControl)d).OnSelectedShellItemChanged(e);
        }

        /// <summary>
        /// This is an empty hook in the base class. Derived controls override it to react to
        /// selection changes.
        /// </summary>
        protected virtual void OnSelectedShellItemChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnShellBrowseConfigChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //force new initial selection
            ((ShellBrowseControl)d).UpdateRootItems();
        }

        private static void OnVisibleRootFolderTypesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShellBrowseControl)d).UpdateRootItems();
        }

        private void OnSelectorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selected item that is not an SbShellItem sets the property to null.
            SelectedShellItem = ((Selector)sender).SelectedItem as SbShellItem;
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedShellItem = ((TreeView)sender).SelectedItem as SbShellItem;
        }

        /// <summary>
        /// Roots are always added in a fixed order whatever order the flags are written in:
        /// Desktop, My Documents, My Computer, the DefaultFolder item, then Network. For example,
        /// MyComputer | Network yields DRIVES then NETWORK. Each root gets the current
        /// configuration, filter, helper and this control.
        /// </summary>
        public void UpdateRootItems()
        {
            m_ShellItems.Clear();

            RootFolderType rootFolderType = VisibleRootFolderTypes;
            
            if ((rootFolderType & RootFolderType.DesktopFolder) != 0)
                m_ShellItems.Add(SbShellItem.CreateForCSIDL(BraverenFW.ShellAPI.CSIDL.DESKTOP, ShellBrowseConfig, Filter, null, this, ShellHelper));

            if ((rootFolderType & RootFolderType.MyDocuments) != 0)
                m_ShellItems.Add(SbShellItem.CreateForCSIDL(BraverenFW.ShellAPI.CSIDL.PERSONAL, ShellBrowseConfig, Filter, null, this, ShellHelper));

            if ((rootFolderType & RootFolderType.MyComputer) != 0)
                m_ShellItems.Add(SbShellItem.CreateForCSIDL(BraverenFW.ShellAPI.CSIDL.DRIVES, ShellBrowseConfig, Filter, null, this, ShellHelper));

            // The DefaultFolder root is added only when its flag is set and DefaultFolder is
            // non-null. The string is parsed as a shell display name through the desktop folder to
            // get a PIDL.
            if ((rootFolderType & RootFolderType.SpecialFolder) != 0 && DefaultFolder != null)
            {
                var desktop = BraverenFW.ShellAPI.GetDesktopFolder();
                // Both values are in/out parameters of ParseDisplayName. An attribute mask of 0
                // queries no attributes.
                uint eaten = 0;
                BraverenFW.ShellAPI.SFGAO attributes = 0;
                IntPtr phidl;
                desktop.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, DefaultFolder, ref eaten, out phidl, ref attributes);

                m_ShellItems.Add(SbShellItem.CreateForPidl(phidl, ShellBrowseConfig, Filter, null, this, ShellHelper));
            }

            if ((rootFolderType & RootFolderType.Network) != 0)
                m_ShellItems.Add(SbShellItem.CreateForCSIDL(BraverenFW.ShellAPI.CSIDL.NETWORK, ShellBrowseConfig, Filter, null, this, ShellHelper));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Represents a CheckBox that enables selections between <see cref="CheckBox"/>es.
    /// </summary>
    /// <remarks>The selection can be made by using the SelectionMode property, as well as enabling/disabling
    /// the functionality based on the IsCheckable property.</remarks>
    public class GroupCheckBox : CheckBox
    {
        /// <summary>
        /// SelectionMode.Single is the default, which makes boxes sharing a group behave like radio
        /// buttons.
        /// </summary>
        private static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(GroupCheckBox),
            new FrameworkPropertyMetadata(SelectionMode.Single));

        private static readonly DependencyProperty SelectionGroupProperty =
            DependencyProperty.Register("SelectionGroup", typeof(Object), typeof(GroupCheckBox),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        private static readonly DependencyProperty IsCheckableProperty =
            DependencyProperty.Register("IsCheckable", typeof(bool), typeof(GroupCheckBox),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// A static registry shared by every GroupCheckBox in the process. It is keyed through the
        /// group object's Equals and GetHashCode, so boxes with equal group values share a group
        /// even in different windows. Only loaded boxes are listed.
        /// </summary>
        private static Dictionary<Object, List<GroupCheckBox>> _checkBoxes =
            new Dictionary<Object, List<GroupCheckBox>>();

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        [Localizability(LocalizationCategory.NeverLocalize)]
        public object SelectionGroup
        {
            get { return GetValue(SelectionGroupProperty); }
            set { SetValue(SelectionGroupProperty, value); }
        }

        public bool IsCheckable
        {
            get { return (bool)GetValue(IsCheckableProperty); }
            set { SetValue(IsCheckableProperty, value); }
        }

        public GroupCheckBox()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Registers this box under its group. The Contains check matters because Loaded can fire
        /// repeatedly. A box with no group is never registered.
        /// </summary>
        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (SelectionGroup == null)
                return;

            List<GroupCheckBox> list;

            if (!_checkBoxes.TryGetValue(SelectionGroup, out list))
            {
                list = new List<GroupCheckBox>();
                _checkBoxes.Add(SelectionGroup, list);
            }

            if (!list.Contains(this))
            {
                list.Add(this);
            }
        }

        /// <summary>
        /// Removes this box from its group and drops the group key once its list is empty, so the
        /// registry holds no empty groups.
        /// </summary>
        public void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (SelectionGroup == null)
                return;

            List<GroupCheckBox> list;

            if (_checkBoxes.TryGetValue(SelectionGroup, out list))
            {
                list.Remove(this);

                if (list.Count == 0)
                {
                    _checkBoxes.Remove(SelectionGroup);
                }
            }
        }

        /// <summary>
        /// Unchecks every loaded box in the group, and does nothing for an unknown group. A null
        /// selectionGroup throws ArgumentNullException from Dictionary.TryGetValue.
        /// </summary>
        public static void ClearGroup(object selectionGroup)
        {
            List<GroupCheckBox> list = null;

            if (_checkBoxes.TryGetValue(selectionGroup, out list))
            {
                foreach (GroupCheckBox box in list)
                {
                    box.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// In Single mode, checking one box unchecks every other registered member. Those boxes run
        /// OnUnchecked, not OnChecked, so this does not recurse. A box checked before it is loaded
        /// leaves the others alone.
        /// </summary>
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);

            if (IsLoaded && SelectionGroup != null && SelectionMode == SelectionMode.Single)
            {
                List<GroupCheckBox> list = null;

                if (_checkBoxes.TryGetValue(SelectionGroup, out list))
                {
                    foreach (GroupCheckBox box in list)
                    {
                        if (box != this)
                        {
                            box.IsChecked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the box is not checkable, base.OnClick is skipped, so the click neither toggles nor
        /// raises Click or runs Command.
        /// </summary>
        protected override void OnClick()
        {
            if (!IsCheckable)
                return;

            // Single mode forces the box to checked instead of toggling it, so clicking a checked
            // box keeps it checked. Base is skipped here as well, so Click is not raised either.
            if (SelectionMode == SelectionMode.Single)
            {
                IsChecked = true;
            }
            else
            {
                base.OnClick();
            }
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // ButtonBase marks MouseLeftButtonUp as handled. Clearing that lets ancestors'
            // ordinary handlers still receive the bubbling event.
            base.OnMouseLeftButtonUp(e);
            e.Handled = false;
        }
    }

    /// <summary>
    /// Represents the HideDecorator.
    /// </summary>
    /// <remarks>This class provides a mechanism for hiding or showing a decorated element with animated effects.</remarks>
    public class HideDecorator : Decorator
    {
        /// <summary>
        /// Changing IsHidden starts the transition through Animate.
        /// </summary>
        public static readonly DependencyProperty IsHiddenProperty =
            DependencyProperty.Register("IsHidden", typeof(bool), typeof(HideDecorator),
            new UIPropertyMetadata(false, OnIsHiddenChanged));

        /// <summary>
        /// Time for a full transition between 0 and 1. Partial transitions run for a proportional
        /// share of it.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register("AnimationDuration", typeof(TimeSpan), typeof(HideDecorator),
            new UIPropertyMetadata(TimeSpan.FromMilliseconds(300)));

        public static readonly DependencyProperty HorizontalHideModeProperty =
            DependencyProperty.Register("HorizontalHideMode", typeof(HorizontalHideMode), typeof(HideDecorator),
            new UIPropertyMetadata(HorizontalHideMode.LeftToRight));

        public static readonly DependencyProperty VerticalHideModeProperty =
            DependencyProperty.Register("VerticalHideMode", typeof(VerticalHideMode), typeof(HideDecorator),
            new UIPropertyMetadata(VerticalHideMode.None));

        public static readonly DependencyProperty IsAnimateOpacityProperty =
            DependencyProperty.Register("IsAnimateOpacity", typeof(bool), typeof(HideDecorator),
            new UIPropertyMetadata(true));

        /// <summary>
        /// 1 means fully shown and 0 fully hidden. AffectsMeasure makes every animated tick
        /// remeasure the decorator, and coercion clamps values to the 0-to-1 range.
        /// </summary>
        protected static readonly DependencyProperty AnimationProgressProperty =
            DependencyProperty.Register("AnimationProgress", typeof(double), typeof(HideDecorator),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure, null, OnCoerceAnimationProgress));

        static HideDecorator()
        {
            // Clipping is on by default so the parts of the child outside the shrunken size are
            // not drawn.
            UIElement.ClipToBoundsProperty.OverrideMetadata(typeof(HideDecorator), new FrameworkPropertyMetadata(true));
        }

        public bool IsHidden
        {
            get { return (bool)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }

        public TimeSpan AnimationDuration
        {
            get { return (TimeSpan)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        public HorizontalHideMode HorizontalHideMode
        {
            get { return (HorizontalHideMode)GetValue(HorizontalHideModeProperty); }
            set { SetValue(HorizontalHideModeProperty, value); }
        }

        public VerticalHideMode VerticalHideMode
        {
            get { return (VerticalHideMode)GetValue(VerticalHideModeProperty); }
            set { SetValue(VerticalHideModeProperty, value); }
        }

        public bool IsAnimateOpacity
        {
            get { return (bool)GetValue(IsAnimateOpacityProperty); }
            set { SetValue(IsAnimateOpacityProperty, value); }
        }

        protected double AnimationProgress
        {
            get { return (double)GetValue(AnimationProgressProperty); }
            set { SetValue(AnimationProgressProperty, value); }
        }

        private static void OnIsHiddenChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((HideDecorator)sender).Animate((bool)e.NewValue);
        }

        /// <summary>
        /// Clamps the value, so 1.2 becomes 1.0 and -0.1 becomes 0.0. NaN passes through, since
        /// both comparisons are false for it.
        /// </summary>
        private static object OnCoerceAnimationProgress(DependencyObject d, object value)
        {
            double newVal = (double)value;

            if (newVal < 0)
                return 0.0;

            if (newVal > 1)
                return 1.0;

            return value;
        }

        /// <summary>
        /// The child is measured at full size, and only the reported size is scaled on axes whose
        /// mode is not None. For example, a 200x50 child at progress 0.25 with LeftToRight and
        /// vertical None reports 50x50.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            UIElement child = Child;

            if (child != null)
            {
                child.Measure(availableSize);
                double percent = AnimationProgress;

                double width = CalculateWidth(child.DesiredSize.Width, percent, HorizontalHideMode);
                double height = CalculateHeight(child.DesiredSize.Height, percent, VerticalHideMode);

                return new Size(width, height);
            }

            return new Size();
        }

        /// <summary>
        /// The child is arranged at its full desired size but offset, and the decorator's returned
        /// size is the scaled one. Together with clipping, this shows only a window onto the child.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElement child = Child;

            if (child != null)
            {
                double percent = AnimationProgress;
                var horMode = HorizontalHideMode;
                var verMode = VerticalHideMode;
                double childWidth = child.DesiredSize.Width;
                double childHeight = child.DesiredSize.Height;

                double x = CalculateLeft(childWidth, percent, horMode);
                double y = CalculateTop(childHeight, percent, verMode);

                child.Arrange(new Rect(x, y, childWidth, childHeight));

                double width = CalculateWidth(child.RenderSize.Width, percent, horMode);
                double height = CalculateHeight(child.RenderSize.Height, percent, verMode);

                return new Size(width, height);
            }

            return new Size();
        }

        /// <summary>
        /// With RightToLeft, width 200 and progress 0.25, the child is moved to -150, so only its
        /// right-most 50 show. CenterToEdges gives -75, which shows the middle 50. Any other mode
        /// keeps the left edge at 0, so the right side is cut off.
        /// </summary>
        private static double CalculateLeft(double width, double percent, HorizontalHideMode mode)
        {
            if (mode == HorizontalHideMode.RightToLeft)
            {
                return (percent - 1) * width;
            }
            if (mode == HorizontalHideMode.CenterToEdges)
            {
                return (percent - 1) * width * 0.5;
            }

            return 0;
        }

        /// <summary>
        /// Works the same way vertically. BottomToTop with height 80 and progress 0.5 gives -40,
        /// which keeps the lower half visible.
        /// </summary>
        private static double CalculateTop(double height, double percent, VerticalHideMode mode)
        {
            if (mode == VerticalHideMode.BottomToTop)
            {
                return (percent - 1) * height;
            }
            if (mode == VerticalHideMode.CenterToEdges)
            {
                return (percent - 1) * height * 0.5;
            }

            return 0;
        }

        /// <summary>
        /// An axis whose mode is None keeps its full size. Any other mode scales the size by
        /// progress.
        /// </summary>
        private static double CalculateWidth(double originalWidth, double percent, HorizontalHideMode mode)
        {
            if (mode == HorizontalHideMode.None)
                return originalWidth;

            return originalWidth * percent;
        }

        private static double CalculateHeight(double originalHeight, double percent, VerticalHideMode mode)
        {
            if (mode == VerticalHideMode.None)
                return originalHeight;

            return originalHeight * percent;
        }

        /// <summary>
        /// The duration is scaled by the distance still to cover. Hiding from progress 0.6 takes
        /// 0.6 × 300 = 180 ms, and showing from 0.6 takes 0.4 × 300 = 120 ms.
        /// </summary>
        private void Animate(bool isHidden)
        {
            double percent = AnimationProgress;

            if (!isHidden)
            {
                percent = 1 - percent;
            }

            if (IsLoaded)
            {
                // No From is set, so the animation starts at the current animated value. HoldEnd
                // keeps the final value in force after the animation completes.
                var animation = new System.Windows.Media.Animation.DoubleAnimation
                {
                    To = isHidden ? 0.0 : 1.0,
                    Duration = TimeSpan.FromMilliseconds(AnimationDuration.TotalMilliseconds * percent),
                    FillBehavior = System.Windows.Media.Animation.FillBehavior.HoldEnd
                };

                BeginAnimation(AnimationProgressProperty, animation);

                // Opacity reuses the same animation, so fading runs in step with the size change,
                // ending at 0 or 1.
                if (IsAnimateOpacity)
                    BeginAnimation(OpacityProperty, animation);
            }
            else
            {
                // Before the element is loaded, the progress jumps straight to the end value
                // without animating.
                AnimationProgress = isHidden ? 0.0 : 1.0;
            }
        }
    }

    /// <summary>
    /// A serializable map from string keys to MessageBoxResult values.
    /// </summary>
    [Serializable]
    public class DontAskAgainDictionary : ObservableDictionary<string, MessageBoxResult>
    {
        public DontAskAgainDictionary() { }

        /// <summary>
        /// This is the serialization constructor that the formatter calls during deserialization.
        /// It only hands the data to the base dictionary.
        /// </summary>
        protected DontAskAgainDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
