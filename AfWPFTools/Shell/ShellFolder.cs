/*
 * Represents a shell folder as a node in a checkable tree, and fills that node's children lazily
 * from the Windows shell. Init binds the folder's IShellFolder COM interface. UpdateChildFolders
 * and UpdateChildItems then enumerate subfolders and non-folder items into one shared m_Children
 * collection, either inline or on a background delegate that posts each new child to the
 * Dispatcher. ChildFolders and ChildItems are two filtered CollectionViewSource views over that
 * same collection. The tri-state IsChecked value flows down to folder children and back up through
 * VerifyCheckState on each ancestor. DisposeShellItem releases the COM folder.
 */
using ShellAPI = Braveren.AppFramework.WPF.Shell.ShellAPI;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Data;
using System.Windows.Input;
using CommandManager = System.Windows.Input.CommandManager;

namespace Braveren.AppFramework.WPF.Shell
{
	public class ShellFolder : ShellItem
	{
		/// <summary>
		/// Set only by the constructors; used to seed the initial check state and to recompute
		/// ancestors when this folder's check state changes.
		/// </summary>
		public ShellFolder Parent { get; private set; }

		public static ShellFolder CreateDesktop()
		{
			return CreateForCSIDL(ShellAPI.CSIDL.DESKTOP, null);
		}

		public static ShellFolder CreateForCSIDL(ShellAPI.CSIDL csidl, ShellFolder parent)
		{
			IntPtr pidl = IntPtr.Zero;
			ShellAPI.SHGetSpecialFolderLocation(IntPtr.Zero, csidl, out pidl);
			return new ShellFolder(new PIDL(pidl, false), parent);
		}

		/// <summary>
		/// ILCombine joins the parent's absolute PIDL with the child's relative one, so Init can
		/// bind the result from the desktop.
		/// </summary>
		public ShellFolder(IntPtr parentPidl, IntPtr pidl, ShellFolder parent) 
			: this(new PIDL(PIDL.ILCombine(parentPidl, pidl), false), parent)
		{
		}

		// Constructor call for initial folder...
		public ShellFolder(string path, ShellFolder parent) : base(new PIDL(path))
		{
			this.Parent = parent;
			// A new child inherits true when the parent is true or indeterminate (null), and false
			// only when the parent is false. Going through the IsChecked setter runs the full
			// SetIsChecked path, so a true value also reads this folder's Children and re-verifies
			// the parent.
			if (this.Parent != null)
				this.IsChecked = this.Parent.IsChecked != false;
		}

		public ShellFolder(PIDL pidl, ShellFolder parent) : base(pidl)
		{
			this.Parent = parent;
			if (this.Parent != null)
				this.IsChecked = this.Parent.IsChecked != false;
		}


		protected override void Init()
		{
			// Set first, so every folder defaults to background enumeration unless a caller
			// changes it before the first fetch.
			this.IsAsyncChildFetch = true;

			// Default state
			PIDL tPidl = this.PIDL;
			if (tPidl.IsFolder == false)
			{
				throw new ArgumentException("PIDL isn't a folder.");
			}

			// Check for the Desktop PIDL
			if (tPidl.Equals(PIDL.Desktop))
			{
				// The desktop is taken straight from SHGetDesktopFolder instead of being bound
				// from itself.
				ShellAPI.SHGetDesktopFolder(out IntPtr ptrFolder);
				this.m_ShellFolder = (IShellFolder)Marshal.GetTypedObjectForIUnknown(ptrFolder, typeof(IShellFolder));
			}
			else
			{
				IShellFolder desktopFolder = null;
				try
				{
					// If BindToObject fails, m_ShellFolder stays null and both enumeration cores
					// return early, leaving the folder empty.
					if (ShellAPI.GetDesktopFolder().BindToObject(tPidl.Ptr, IntPtr.Zero, ref ShellAPI.IID_IShellFolder,
					    out IntPtr ptrFolder) == ShellAPI.S_OK)
					{
						this.m_ShellFolder = (IShellFolder)Marshal.GetTypedObjectForIUnknown(ptrFolder, typeof(IShellFolder));
					}
				}
				finally
				{
					if (desktopFolder != null)
						Marshal.ReleaseComObject(desktopFolder);
					desktopFolder = null;
				}
			}
		}

		public bool IsAsyncChildFetch { get; set; }

		/// <summary>
		/// Reports only that this PIDL is a folder, not whether it actually contains anything.
		/// </summary>
		public bool HasChildren
		{
			get { return this.PIDL.IsFolder; }
		}

		// Default filter for the Children property...
		private ShellAPI.SFGAO m_ChildFilter;
		/// <summary>
		/// A zero mask keeps every child; otherwise a child is kept only when it has all the mask
		/// bits, e.g. mask 0b110 rejects attributes 0b010.
		/// </summary>
		public ShellAPI.SFGAO ChildFilter
		{
			get { return this.m_ChildFilter; }
			set { this.m_ChildFilter = value; }
		}

		/// <summary>
		/// One collection holds both folders and items; the two views split them with
		/// OnFilterShellFolders and OnFilterShellItems.
		/// </summary>
		private ShellItemCollection m_Children = new ShellItemCollection();
		private bool m_IsChildItemVisible = true;
		private bool m_IsChildFolderVisible = true;

		public bool IsChildItemVisible
		{
			get { return m_IsChildItemVisible; }
			set { m_IsChildItemVisible = value; }
		}

		public bool IsChildFolderVisible
		{
			get { return m_IsChildFolderVisible; }
			set { m_IsChildFolderVisible = value; }
		}

		/// <summary>
		/// Starts both fetches. In async mode it returns the collection while it may still be
		/// filling.
		/// </summary>
		public ShellItemCollection Children
		{
			get 
			{
				this.UpdateChildFolders();
				this.UpdateChildItems();
				return m_Children; 
			}
		}

		public System.ComponentModel.ICollectionView ChildItems
		{
			get 
			{ 
				if (this.m_CollectionViewItems == null)
					this.UpdateChildItems();
				return this.m_CollectionViewItems.View; 
			}
		}

		public System.ComponentModel.ICollectionView ChildFolders
		{
			get 
			{ 
				if (this.m_CollectionViewFolders == null)
					this.UpdateChildFolders();
				return this.m_CollectionViewFolders.View; 
			}
		}

		/// <summary>
		/// null means indeterminate, meaning folder children disagree.
		/// </summary>
		protected bool? _isChecked = false;
		/// <summary>Gets or sets the state of the checkbox.</summary>
		/// <value>The state of the checkbox.</value>
		public bool? IsChecked
		{
			get { return this._isChecked; }
			set { this.SetIsChecked(value, true, true); }
		}

		protected void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
		{
			// The equality early return stops the recursion between a child and its parent once
			// the states settle.
			if (value == this._isChecked)
			{
				return;
			}

			this._isChecked = value;

			// A null state is never pushed down. Children are updated with updateParent false, so
			// the parent is recomputed once here rather than once per child.
			if (updateChildren && this._isChecked.HasValue)
			{
				// Only children already present get the state. Children added later by an async
				// fetch pick it up through the constructor instead.
				foreach (ShellItem item in this.Children)
				{
					if (item is ShellFolder child)
						child.SetIsChecked(this._isChecked, true, false);
				}
			}

			if (updateParent && this.Parent != null)
			{
				// VerifyCheckState ends in SetIsChecked(state, false, true), so the recomputation
				// climbs each ancestor in turn.
				this.Parent?.VerifyCheckState();
			}

			this.OnPropertyChanged("IsChecked");
		}

		protected void VerifyCheckState()
		{
			// The first folder child's value sets the state, and any differing value makes it
			// indeterminate. With no children the result is null.
			bool? state = null;
			bool isFirst = true;
			// Only ShellFolder children count; plain items are skipped. For example, children
			// true, true give true, and true, false gives null.
			for (int i = 0; i < this.Children.Count; ++i)
			{
				if (!(this.Children[i] is ShellFolder child))
					continue;
				bool? current = child.IsChecked;
				if (isFirst)
				{
					state = current;
					isFirst = false;
				}
				else if (state != current)
				{
					state = null;
					break;
				}
			}
			// updateChildren is false so a mixed (null) result does not overwrite the children
			// that produced it.
			this.SetIsChecked(state, false, true);
		}

		protected override void DisposeShellItem()
		{
			// Release our shell folder...
			if (this.m_ShellFolder != null)
			{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ShellFolder);
				this.m_ShellFolder = null;
			}

			// Let our base class do the rest...
			base.DisposeShellItem();
		}

		public void UpdateChildFolders()
		{
			// The view is created even when folders are hidden, so ChildFolders always has a View
			// to return.
			if (this.m_CollectionViewFolders == null)
			{
				this.m_CollectionViewFolders = new CollectionViewSource();
				this.m_CollectionViewFolders.Source = this.m_Children;
				this.m_CollectionViewFolders.Filter += new FilterEventHandler(OnFilterShellFolders);
			}

			if (this.IsChildFolderVisible == false || this.m_ChildFoldersValid)
			{
				return;
			}

			if (this.IsAsyncChildFetch)
			{
				// The valid flag is set before the background work starts, so repeated reads of
				// Children do not start a second fetch.
				this.m_ChildFoldersValid = true;
				if (this.m_ChildFolderFetchCallback == null)
				{
					this.m_ChildFolderFetchCallback = this.UpdateChildFoldersCore;
					// Runs UpdateChildFoldersCore(true) on a background thread; the callback field
					// stays non-null until that run ends.
					this.m_ChildFolderFetchCallback.BeginInvoke(true, null, null);
				}
			}
			else
			{
				this.UpdateChildFoldersCore(false);
				this.m_ChildFoldersValid = true;
			}
		}

		// We're running in the background thread...
		private void UpdateChildFoldersCore(bool isAsync)
		{
			PIDL tPidl = this.PIDL;
			IEnumIDList tEnumList = null;
			try
			{
				// Parameter validation...
				if (tPidl == null || tPidl.IsFolder == false || m_ShellFolder == null)
					return;

				// SHCONTF.FOLDERS limits the enumeration to subfolders.
				if (this.m_ShellFolder.EnumObjects(IntPtr.Zero, ShellAPI.SHCONTF.FOLDERS, out tEnumList) == ShellAPI.S_OK)
				{
					IntPtr ptrElement = IntPtr.Zero;
					int nElementsReturned = 0;

					ShellAPI.SFGAO ulMask = this.ChildFilter;

					// Children are fetched one at a time until Next stops returning S_OK or
					// returns no element.
					while (tEnumList.Next(1, ref ptrElement, out nElementsReturned) == ShellAPI.S_OK && nElementsReturned == 1)
					{
						PIDL tChildPidl = new PIDL(PIDL.ILCombine(this.PIDL.Ptr, ptrElement), false);

						if (tChildPidl.IsFolder == true)
						{
							if (ulMask == 0 || (tChildPidl.Attributes & ulMask) == ulMask)
							{
								if (isAsync)
								{
									// m_Children is bound to the collection views, so additions
									// are posted to the Dispatcher at Background priority. Each
									// child copies this folder's fetch, visibility and filter
									// settings, so the settings spread down the tree.
									this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (EventHandlerT<PIDL>) (aPidl =>
									{
										ShellFolder tFolder1 = new ShellFolder(aPidl, this);
										tFolder1.IsAsyncChildFetch = this.IsAsyncChildFetch;
										tFolder1.IsChildItemVisible = this.IsChildItemVisible;
										tFolder1.IsChildFolderVisible = this.IsChildFolderVisible;
										tFolder1.ChildFilter = this.ChildFilter;
										this.m_Children.Add(tFolder1);
									}), tChildPidl);
								}
								else
								{
									ShellFolder tFolder2 = new ShellFolder(tChildPidl, this);
									tFolder2.IsAsyncChildFetch = this.IsAsyncChildFetch;
									tFolder2.IsChildItemVisible = this.IsChildItemVisible;
									tFolder2.IsChildFolderVisible = this.IsChildFolderVisible;
									tFolder2.ChildFilter = this.ChildFilter;
									this.m_Children.Add(tFolder2);
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Errors are written to the console and swallowed; children added before the
				// failure remain.
				Console.WriteLine(e.ToString());
			}
			finally
			{
				// Make sure the enum list gets killed...
				if (tEnumList != null)
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(tEnumList);
				}
				tEnumList = null;
			}

			if (isAsync)
			{
				// Clearing the field lets a later async fetch create a new callback.
				this.m_ChildFolderFetchCallback = null; // Clean up only when it's an async fetch...
			}
		}

		public void UpdateChildItems()
		{
			if (this.m_CollectionViewItems == null)
			{
				this.m_CollectionViewItems = new CollectionViewSource();
				this.m_CollectionViewItems.Source = this.m_Children;
				this.m_CollectionViewItems.Filter += new FilterEventHandler(OnFilterShellItems);
			}

			if (this.IsChildItemVisible == false || this.m_ChildItemsValid)
			{
				return;
			}

			if (this.IsAsyncChildFetch)
			{
				// Same ordering as the folder fetch: mark valid first, then start at most one
				// background run.
				this.m_ChildItemsValid = true;
				if (this.m_ChildItemFetchCallback == null)
				{
					this.m_ChildItemFetchCallback = this.UpdateChildItemsCore;
					this.m_ChildItemFetchCallback.BeginInvoke(true, null, null);
				}
			}
			else
			{
				this.UpdateChildItemsCore(false);
				this.m_ChildItemsValid = true;
			}
		}

		// We're running in the background thread...
		private void UpdateChildItemsCore(bool isAsyncInvoke)
		{
			PIDL tPidl = this.PIDL;
			IEnumIDList tEnumList = null;
			try
			{
				// Parameter validation...
				if (tPidl == null || tPidl.IsFolder == false || this.m_ShellFolder == null)
					return;

				// SHCONTF.NONFOLDERS enumerates only non-folder items. These are wrapped as plain
				// ShellItem objects and never recurse.
				if (this.m_ShellFolder.EnumObjects(IntPtr.Zero, ShellAPI.SHCONTF.NONFOLDERS, out tEnumList) == ShellAPI.S_OK)
				{
					IntPtr ptrElement = IntPtr.Zero;
					int nElementsReturned = 0;

					ShellAPI.SFGAO ulMask = this.ChildFilter;

					while (tEnumList.Next(1, ref ptrElement, out nElementsReturned) == ShellAPI.S_OK && nElementsReturned == 1)
					{
						PIDL tChildPidl = new PIDL(PIDL.ILCombine(this.PIDL.Ptr, ptrElement), false);

						// The same ChildFilter mask rule applies here as for folders.
						if (ulMask == 0 || (tChildPidl.Attributes & ulMask) == ulMask)
						{
							if (isAsyncInvoke)
							{
								this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (EventHandlerT<PIDL>) (aPidl => { this.m_Children.Add(new ShellItem(aPidl)); }), tChildPidl);
							}
							else
							{
								this.m_Children.Add(new ShellItem(tChildPidl));
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
			finally
			{
				// Make sure the enum list gets killed...
				if (tEnumList != null)
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(tEnumList);
				}
				tEnumList = null;
			}

			if (isAsyncInvoke)
			{
				this.m_ChildItemFetchCallback = null;
			}
		}

		private void OnFilterShellItems(object sender, FilterEventArgs e)
		{
			// Items view: accepts anything that is not a ShellFolder.
			e.Accepted = !(e.Item is ShellFolder);
		}

		private void OnFilterShellFolders(object sender, FilterEventArgs e)
		{
			// Folders view: accepts only ShellFolder children.
			e.Accepted = e.Item is ShellFolder;
		}

		/// <summary>
		/// Null when binding failed or after DisposeShellItem released it.
		/// </summary>
		private IShellFolder m_ShellFolder;

		private CollectionViewSource m_CollectionViewItems;
		private CollectionViewSource m_CollectionViewFolders;
		/// <summary>
		/// Once true, the matching Update method returns early.
		/// </summary>
		private bool m_ChildItemsValid;
		private bool m_ChildFoldersValid;
		/// <summary>
		/// Non-null only while an async fetch of that kind is in flight.
		/// </summary>
		private EventHandlerT< bool > m_ChildItemFetchCallback;
		private EventHandlerT< bool > m_ChildFolderFetchCallback;
	}
}
