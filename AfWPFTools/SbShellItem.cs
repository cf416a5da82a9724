/*
 * Models one shell namespace entry for a lazily expanding, tri-state checkable folder tree. Each
 * SbShellItem wraps a PIDL, and Children first holds a shared dummy entry so a tree shows an
 * expander. Expanding replaces the dummy with real children enumerated through IShellFolder,
 * either at once or queued to the dispatcher. Setting IsChecked pushes a definite value down to
 * loaded subfolders and has the parent recompute its state from its subfolders, optionally refined
 * by an IShellBrowseControlHelper. HandCheck marks a checked subtree so children created later
 * start checked, and each IsChecked assignment reports a ShellItemInfo to the owning
 * ShellBrowseControl.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using Braveren.AppFramework.WPF.Shell;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Observable so a bound tree view updates as children are added or cleared.
    /// </summary>
    public class SbShellItemCollection : System.Collections.ObjectModel.ObservableCollection<SbShellItem>
    {
    }
    /// <summary>
    /// Represents a recursive item in the shell.
    /// </summary>
    public class SbShellItem : DispatcherObject, INotifyPropertyChanged
    {
        #region Delegates and Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Delegates and Events

        #region Fields

        /// <summary>
        /// Absolute identifier of this entry; null only for the shared dummy placeholder.
        /// </summary>
        private PIDL m_Pidl;
        private bool m_IsExpanded;
        private ShellBrowseConfig m_Config;
        /// <summary>
        /// Optional predicate each enumerated child must pass; handed on unchanged to every child.
        /// </summary>
        private Predicate<PIDL> m_Filter;
        /// <summary>
        /// Created on the first read of Children; holds folders and, depending on the config,
        /// non-folder items.
        /// </summary>
        private SbShellItemCollection m_Children;
        private bool m_IsSelected;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Resolves a special folder identifier to its PIDL and wraps it as an item, typically a
        /// tree root.
        /// </summary>
        public static SbShellItem CreateForCSIDL(ShellAPI.CSIDL csidl, ShellBrowseConfig config, Predicate<PIDL> filter, SbShellItem parent, ShellBrowseControl parentControl, IShellBrowseControlHelper helper)
        {
            IntPtr pidl = IntPtr.Zero;
            ShellAPI.SHGetSpecialFolderLocation(IntPtr.Zero, csidl, out pidl);
            return new SbShellItem(new PIDL(pidl, false), config, filter, parent, parentControl, helper);
        }

        public static SbShellItem CreateForPidl(IntPtr pidl, ShellBrowseConfig config, Predicate<PIDL> filter, SbShellItem parent, ShellBrowseControl parentControl, IShellBrowseControlHelper helper)
        {
            return new SbShellItem(new PIDL(pidl, false), config, filter, parent, parentControl, helper);
        }
        private bool _firstExpand = true;

        /// <summary>
        /// Holds only the children that are folders. Both the synchronous and the asynchronous
        /// fetch fill it.
        /// </summary>
        private SbShellItemCollection _subfolders = new SbShellItemCollection();

        /// <summary>
        /// Tri-state value: true is checked, false unchecked, null mixed. Items start unchecked.
        /// </summary>
        protected bool? _isChecked = false;
        public SbShellItem(PIDL pidl, ShellBrowseConfig config, Predicate<PIDL> filter, SbShellItem parent, ShellBrowseControl parentControl, IShellBrowseControlHelper helper)
        {
            HandCheck = false;
            m_Pidl = pidl;
            m_Config = config;
            m_Filter = filter;
            this.ParentControl = parentControl;
            this.Parent = parent;
            this.ShellHelper = helper;
            // Children created under a hand-checked parent start checked. This goes through the
            // IsChecked setter, so the parent recomputes its state and the control gets a report.
            if (parent != null && parent.HandCheck)
                IsChecked = true;
        }

        #endregion // Constructors

        #region Public Properties
        public PIDL PIDL
        {
            get
            {
                return m_Pidl;
            }
        }
        public String DisplayName
        {
            get
            {
                // Only the shared placeholder has no PIDL; SetHandCheck relies on this name to
                // skip it.
                if (m_Pidl == null)
                    return "Dummy";
                return m_Pidl.DisplayName;
            }
        }

        /// <summary>
        /// Shows whether an Item has sub-entries
        /// </summary>
        public bool HasChildren
        {
            get
            {
                if (m_Pidl == null)
                    return false;
                return m_Pidl.IsFolder;
            }
        }
        /// <summary>
        /// Decides from the first entry of Children only: true when that entry has a PIDL that is a
        /// folder. Before expansion the first entry is the dummy with a null PIDL, so the result
        /// stays false until children are fetched. Reading it also creates Children if needed.
        /// </summary>
        public bool HasSubfolders
        {
            get
            {
                bool ret = false;
                if(this.PIDL != null && this.PIDL.IsFolder)
                {
                    foreach(SbShellItem item in Children)
                    {
                        if (item.PIDL == null || !item.PIDL.IsFolder)
                            break;
                        ret = true;
                        break;
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// SbShellItem sub-entries
        /// </summary>
        public SbShellItemCollection Children
        {
            get
            {

                // A folder gets the shared s_Dummy as its only entry, so a tree shows an expander
                // before any enumeration happens.
                if (m_Children == null)
                {
                    m_Children = new SbShellItemCollection();
                    if (HasChildren)
                        m_Children.Add(s_Dummy);
                }
                return m_Children;
            }
        }

        /// <summary>
        /// Folder-only subset of Children, filled alongside it during a fetch; check propagation
        /// and SetHandCheck walk this list, so unfetched items have none.
        /// </summary>
        public SbShellItemCollection Subfolders
        {
            get
            {
                return _subfolders;
            }
        }

        public SbShellItem Parent
        {
            get;
            private set;
        }

        public ShellBrowseControl ParentControl
        {
            get;
            private set;
        }

        public IShellBrowseControlHelper ShellHelper
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by SetHandCheck on a checked item and its loaded folder descendants, and read by the
        /// constructor of each new child.
        /// </summary>
        public bool HandCheck
        {
            get;
            private set;
        }

        /// <summary>
        /// Get/set isSelected state
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_IsSelected;
            }
            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Sets or returns the whether the item is expanded
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return m_IsExpanded;
            }
            set
            {
                if (m_IsExpanded != value)
                {
                    m_IsExpanded = value;
                    // The first expansion while the dummy is present triggers the real fetch; the
                    // dummy is then gone, so collapsing and re-expanding does not fetch again,
                    // even if the fetch found nothing.
                    if (m_IsExpanded && Children.Contains(s_Dummy))
                        UpdateChildren();
                    OnPropertyChanged("IsExpanded");
                }
            }
        }
        public System.Windows.Media.ImageSource SmallIcon
        {
            get
            {
                // The icon is looked up from the PIDL's path on every read; the second argument is
                // false here and true in LargeIcon.
                return Shell.ShellAPI.GetIcon(m_Pidl.Path, false);
            }
        }
        public System.Windows.Media.ImageSource LargeIcon
        {
            get
            {
                return Shell.ShellAPI.GetIcon(m_Pidl.Path, true);
            }
        }

        #endregion // Public Properties

        #region Protected Methods

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // Protected Methods

        #region Private Methods

        private void UpdateChildren()
        {
            
            // The dummy and non-folder entries have nothing to enumerate.
            if (m_Pidl == null || !HasChildren)
                return;
            
            // Clears the dummy and any earlier results from both lists before fetching again.
            Children.Clear();

            _subfolders.Clear();
            // The AsyncChildFetch config bit chooses between filling the lists now or queuing each
            // child on the dispatcher.
            UpdateChildren((m_Config & ShellBrowseConfig.AsyncChildFetch) != 0);
        }

        /// <summary>
        /// Sets the state of the checkbox. Used to check on to specific conditions.
        /// </summary>
        /// <remarks>
        /// This is introduced to avoid UI issues on the checkboxes. Do not use to set the checkbox's state in properties.
        /// Directly setting _isChecked will not notify the UI so pointless.
        /// </remarks>
        public void SetSpecialCheckItem(bool? check)
        {
            // When HasSubfolders is false the requested value is taken as is, except in the case
            // below.
            if (!HasSubfolders) //childless folder, match parent state
            {
                if (this.PIDL != null && this.PIDL.IsFolder && !string.IsNullOrEmpty(this.PIDL.Path))
                {
                    System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(this.PIDL.Path);
                    // A folder whose children are not loaded yet but which has subdirectories on
                    // disk is shown as mixed when the requested value differs from the parent's
                    // state.
                    if (dirInfo.Exists && dirInfo.GetDirectories("*.*", System.IO.SearchOption.TopDirectoryOnly).Length > 0)
                    {
                        if (this.Parent != null && check != this.Parent.IsChecked) //workaround for gui refresh issue
                        {
                            check = null;
                        }
                    }
                }
                // Assigned directly, so nothing is pushed to children or to the parent; only the
                // notification at the end tells the UI.
                _isChecked = check;
            }
            else
            {
                // Both flags start true, and each is cleared by the first subfolder that breaks
                // it; the loop stops once both are false.
                bool gotChecked = true;
                bool gotUnchecked = true;

                foreach (SbShellItem item in this.Subfolders)
                {
                    if (gotChecked)
                    {
                        if (item.IsChecked != true)
                            gotChecked = false;
                    }
                    if (gotUnchecked)
                    {
                        if (item.IsChecked != false)
                            gotUnchecked = false;
                    }
                    if (!gotChecked && !gotUnchecked)
                        break;
                }
                // A definite value is kept only if every subfolder agrees with it, otherwise the
                // item becomes mixed. For example, check true with subfolders true and null gives
                // null, while check false with all subfolders false gives false.
                if (check == true && gotChecked)
                    this._isChecked = true;
                else if (check == false && gotUnchecked)
                    this._isChecked = false;
                else
                    this._isChecked = null;
            }
            OnPropertyChanged("IsChecked");
        }

        /// <summary>
        /// Updates the sub-entries of a shell item. When an item is created, the entries are not filled.
        /// This method should be called when the item is expanded or one wants to rescan the sub-entries tree.
        /// </summary>
        private void UpdateChildren(bool isAsync)
        {
            IShellFolder desktop = null;

            try
            {

                uint result;
                IntPtr desktopPtr;
                // The desktop folder is obtained directly; any other PIDL is bound to an
                // IShellFolder through the desktop folder.
                if (m_Pidl.Equals(PIDL.Desktop))
                {
                    result = ShellAPI.SHGetDesktopFolder(out desktopPtr);

                    desktop =
                        (IShellFolder) Marshal.GetTypedObjectForIUnknown(desktopPtr, typeof (IShellFolder));
                }
                else
                {
                    result = (uint) ShellAPI.GetDesktopFolder().BindToObject(m_Pidl.Ptr, IntPtr.Zero,
                                                                             ref ShellAPI.IID_IShellFolder, out desktopPtr);

                    // If binding fails, desktop stays null; the enumeration call below then
                    // throws, the inner catch writes the exception to the console, and both lists
                    // stay empty.
                    if (result == ShellAPI.S_OK)
                        desktop =
                            (IShellFolder) Marshal.GetTypedObjectForIUnknown(desktopPtr, typeof (IShellFolder));
                }

                IEnumIDList pEnum = null;
                try
                {

                    ShellAPI.SFGAO attributes = 0;

                    ShellAPI.SHCONTF flags = 0;

                    // ShowFolder and ShowItem choose which kinds of entry the shell enumerates;
                    // with neither set the flags stay zero.
                    if ((m_Config & ShellBrowseConfig.ShowFolder) != 0)
                        flags |= ShellAPI.SHCONTF.FOLDERS;

                    if ((m_Config & ShellBrowseConfig.ShowItem) != 0)
                        flags |= ShellAPI.SHCONTF.NONFOLDERS;

                    // These two bits are not passed to the shell; they become attributes that a
                    // child must have all of, checked after enumeration.
                    if ((m_Config & ShellBrowseConfig.ShowFileSystemOnly) != 0)
                        attributes |= ShellAPI.SFGAO.FILESYSTEM;

                    if ((m_Config & ShellBrowseConfig.ShowStorageFolder) != 0)
                        attributes |= ShellAPI.SFGAO.STORAGE;

                    result = (uint) desktop.EnumObjects(IntPtr.Zero, flags, out pEnum);

                    if (result == ShellAPI.S_OK)
                    {

                        IntPtr pdl = IntPtr.Zero;
                        Int32 nItemsFetched = 0;

                        // Fetches one relative ID per call and stops on any result other than S_OK
                        // with exactly one item.
                        while ((result = (uint) pEnum.Next(1, ref pdl, out nItemsFetched)) == ShellAPI.S_OK &&
                               nItemsFetched == 1)
                        {
                            // Joins this item's absolute PIDL with the relative one from the
                            // enumerator, so each child holds an absolute PIDL.
                            PIDL pidl = new PIDL(PIDL.ILCombine(PIDL.Ptr, pdl), false);
                            // For example, with both ShowFileSystemOnly and ShowStorageFolder set,
                            // a child that has only the FILESYSTEM attribute is skipped.
                            if (attributes != 0 && (pidl.Attributes & attributes) != attributes)
                                continue;

                            if (m_Filter != null && !m_Filter(pidl))
                                continue;

                            if (isAsync)
                            {
                                // Each child is built now but added to m_Children later at
                                // Background priority, so the list fills after expansion returns.
                                // Folder children also enter Subfolders at that time.
                                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                  new EventHandlerT<SbShellItem>(delegate(
                                                                                                     SbShellItem
                                                                                                         aShellItem)
                                                                                                     {
                                                                                                         m_Children.
                                                                                                             Add(
                                                                                                             aShellItem
                                                                                                             );
                                                                                                         if (aShellItem.PIDL != null && aShellItem.PIDL.IsFolder)
                                                                                                             _subfolders.Add(aShellItem);
                                                                                                     }),
                                                                  new SbShellItem(pidl, m_Config, m_Filter, this, this.ParentControl, this.ShellHelper));
                            }
                            else
                            {
                                // In the synchronous path the child enters Children at once, and
                                // Subfolders too when it is a folder.
                                SbShellItem item = new SbShellItem(pidl, m_Config, m_Filter, this, this.ParentControl, this.ShellHelper);
                                m_Children.Add(item);
                                if (item.PIDL != null && item.PIDL.IsFolder)
                                {
                                    _subfolders.Add(item);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Enumeration errors are only written to the console; children added before
                    // the error stay in the lists.
                    System.Console.WriteLine(ex.ToString());
                }
                finally
                {
                    // Releases the COM enumerator whether or not enumeration succeeded.
                    if (pEnum != null)
                        Marshal.ReleaseComObject(pEnum);
                    pEnum = null;
                }
            }
            finally
            {
                // Releases the bound folder after the enumerator obtained from it.
                if (desktop != null)
                    Marshal.ReleaseComObject(desktop);
                desktop = null;
            }
        }

        #endregion // Private Methods

        #region Statics
        /// <summary>
        /// One placeholder instance shared by every item; Children.Contains(s_Dummy) is how
        /// IsExpanded detects an unfetched list.
        /// </summary>
        private static SbShellItem s_Dummy = new SbShellItem(null, ShellBrowseConfig.None, null, null, null, null);

        #endregion // Statics

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Propagation runs only on a real change, but the report to ParentControl and the
                // HandCheck update below run on every assignment.
                if (value != _isChecked)
                {
                    SetIsChecked(value, true, true);
                }
                // Each assignment reports the item's path and new value to the owning control
                // through a new ShellItemInfo.
                if (this.ParentControl != null)
                    this.ParentControl.ShellItemInfo = new ShellItemInfo(this.PIDL.Path, value);
                // True marks this folder and its loaded subfolders as hand-checked; false or null
                // clears the mark.
                if (value == true)
                {
                    SetHandCheck(this, true);
                }
                else
                {
                    SetHandCheck(this, false);
                }
                if(this.PIDL != null)
                    Console.WriteLine("IsChecked: " + this.PIDL.Path + " - SET HandCheck: " + this.HandCheck);
            }
        }

        /// <summary>
        /// Recurses through Subfolders, so only loaded descendants are marked. It skips items
        /// without a path, paths shorter than three characters and the placeholder named "Dummy".
        /// </summary>
        private void SetHandCheck(SbShellItem folder, bool handCheck)
        {
            if (folder.PIDL == null || string.IsNullOrEmpty(folder.PIDL.Path))
                return;
            if (folder.PIDL.Path.Length < 3) //filter drive letters!
                return;
            if (folder != null && folder.PIDL != null && folder.PIDL.IsFolder)
            {
                folder.HandCheck = handCheck;
                if (folder.Subfolders.Count > 0)
                {
                    foreach (SbShellItem item in folder.Subfolders)
                    {
                        if (item.DisplayName != "Dummy")
                            SetHandCheck(item, handCheck);
                    }
                }
            }
        }

        /// <summary>
        /// Stops when the value is unchanged, which also ends the mutual recursion with
        /// VerifyCheckState.
        /// </summary>
        protected void SetIsChecked(bool? value, Boolean updateChildren, Boolean updateParent)
        {
        
        
            if (value == _isChecked)
                return;

            _isChecked = value;


            // Only a definite value is pushed down. Each child updates its own children but not
            // its parent, so the parent is recomputed once below rather than once per child.
            if (updateChildren && _isChecked.HasValue && Subfolders.Count > 0)
                foreach (SbShellItem item in Subfolders)
                    item.SetIsChecked(_isChecked, true, false);

            // The parent recomputes from its subfolders and then recurses upward through its own
            // SetIsChecked.
            if (updateParent && Parent != null)
                Parent.VerifyCheckState();

            OnPropertyChanged("IsChecked");
        }

        /// <summary>
        /// Derives this item's state from its subfolders: the shared value if all agree, otherwise
        /// null. An item with no loaded subfolders keeps its current value.
        /// </summary>
        private void VerifyCheckState()
        {
            Console.WriteLine("---------------VerifyCheckState " + this.PIDL.Path);
            bool? state = null;
            if (Subfolders.Count > 0)
            {
                for (int i = 0; i < Subfolders.Count; ++i)
                {
                    bool? current = Subfolders[i].IsChecked;
                    if (i == 0)
                    {
                        state = current;
                    }
                    else if (state != current)
                    {
                        state = null;
                        break;
                    }
                }
            }
            else
            {
                state = this.IsChecked;
            }
            if (ShellHelper != null)
            {
                bool? dirChecked = null;
                bool hasChild = false;
                ShellHelper.GetDirCheckedStatus(this.PIDL.Path, out dirChecked, out hasChild);
                // The helper can turn a definite value into mixed. For example, all subfolders
                // true with dirChecked false and hasChild false gives null, while hasChild true
                // keeps true.
                if (state == true)
                {
                    if (dirChecked == true || hasChild)
                        state = true;
                    else
                        state = null;
                }
                if (state == false)
                {
                    if (dirChecked == false || hasChild)
                        state = false;
                    else
                        state = null;
                }
            }
            // Updates parents only, never children, so recomputing does not overwrite the
            // subfolders' own values.
            SetIsChecked(state, false, true);

        }

    }

    /// <summary>
    /// Routed event arguments that carry the path and check state of an item.
    /// </summary>
    public class SbShellItemCheckedRoutedEventArgs : RoutedEventArgs
    {
        public ShellItemInfo ShellItemInfo { get; private set; }

        public SbShellItemCheckedRoutedEventArgs(RoutedEvent routedEvent, object source, ShellItemInfo shellItemInfo)
            : base(routedEvent, source)
        {
            ShellItemInfo = shellItemInfo;
        }
    }

    /// <summary>
    /// Immutable pair of a path and its tri-state check value, as assigned to
    /// ShellBrowseControl.ShellItemInfo.
    /// </summary>
    public class ShellItemInfo
    {
        public string Path { get; private set; }
        public bool? IsChecked { get; private set; }

        public ShellItemInfo(string path, bool? isChecked)
        {
            Path = path;
            IsChecked = isChecked;
        }
    }
}
