using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.Windows.Media;
using System.ComponentModel;
using Braveren.TaltaNia.AssetDb;



namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// Interaction logic for GroupTreeViewControl.xaml
	/// </summary>
	internal partial class GroupTreeViewControl : IModelChangeTrackerTarget<GroupTreeViewControl>, INotifyPropertyChanged
	{
		#region members
		private ModelChangeTracker<GroupTreeViewControl> _tracker;

		private SelectionMode _selectionMode;
		private string _rootNodeLabel;
		private Geometry _rootNodeIcon;

        object _groupCheckBoxSelectionGroupObject; 
		private string _category;


		#endregion

		#region events

		/// <summary>
		/// propertychanged event
		/// </summary>

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Properties


		/// <summary>
		/// Root node label string
		/// </summary>
		public string RootNodeLabel
		{
			get { return _rootNodeLabel; }
			private set 
			{
				if (_rootNodeLabel != value)
				{
					_rootNodeLabel = value;
					NotifyPropertyChanged("RootNodeLabel"); 
				}
			}
		}

		/// <summary>
		/// Icon for the toplevel node
		/// </summary>
		public Geometry RootNodeIcon 
		{
			get { return _rootNodeIcon; }
			private set 
			{
				if (_rootNodeIcon != value)
				{
					_rootNodeIcon = value;
					NotifyPropertyChanged("RootNodeIcon"); 
				}
			}
		}


		/// <summary>
		/// Info for the legacy category view.
		/// </summary>
		public string Category
		{
			get { return _category; }
			private set
			{
				if (_category != value)
				{
					_category = value;
					NotifyPropertyChanged("Category");
				}
			}
		}


		/// <summary>
		/// The owner model.
		/// </summary>
		public GroupTreeModel Model
		{
			get
			{
				// Returns null when DataContext holds anything other than a GroupTreeModel.
				return DataContext as GroupTreeModel;
			}
		}

	
		/// <summary>
		/// Mode to control the way how the content of the tree can be selected.
		/// </summary>
		public SelectionMode FolderSelectionMode
		{
			get { return _selectionMode; }
			set
			{
				if (_selectionMode != value)
				{
					_selectionMode = value;
					// Raises PropertyChanged only when the value actually changes.
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs("FolderSelectionMode"));
				}
			}
		}
		#endregion

		#region Constructor

		/// <summary>
		/// GroupTreeViewControl constructor
		/// </summary>
		/// <param name="model"></param>
		public GroupTreeViewControl(GroupTreeModel model)
		{
			_tracker = new ModelChangeTracker<GroupTreeViewControl>(this, OnModelPropertyChanged);

			DataContext = model;

			// Gives the model this control's dispatcher.
			model.UiDispatcher = Dispatcher;

			// All group check boxes share the library model as their selection group. It is set
			// before InitializeComponent so it is in place before any check box initializes.
			_groupCheckBoxSelectionGroupObject = model.LibraryModel;

			InitializeComponent();

			InitCommands();

			// Runs after InitializeComponent so the "this" resource exists. Bindings through that
			// provider then resolve to this control, and Refresh makes them re-evaluate.
			System.Windows.Data.ObjectDataProvider provider = FindResource("this") as System.Windows.Data.ObjectDataProvider;
			if (provider != null)
			{
				provider.ObjectInstance = this;
				provider.Refresh();
			}
		}


		/// <summary>
		/// ModelChangeTracker property.
		/// </summary>
		public ModelChangeTracker<GroupTreeViewControl> ChangeTracker
		{
			get { return _tracker; }
		}


		static GroupTreeViewControl()
		{
			// Runs before any instance creates its tracker.
			ModelChangeTracker<GroupTreeViewControl>.Init();

		}
		#endregion

		#region Methods
		///////////////////////////////////////////////////////////////////////////////////////////
		// Methods

		/// <summary>
		/// Raises the PropertyChanged event for the given property.
		/// </summary>
		/// <param name="propName">Name of the changed property</param>
		private void NotifyPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		/// <summary>
		/// Called when a group checkbox of the tree is initialized. Assigns its selection group.
		/// </summary>
		/// <param name="sender">The checkbox</param>
		/// <param name="e"></param>

		private void OnGroupTreeCheckBoxInitialized(object sender, EventArgs e)
        {
            GroupCheckBox groupCheckBox = sender as GroupCheckBox;

            // The sender must be a GroupCheckBox.
            groupCheckBox.SelectionGroup = _groupCheckBoxSelectionGroupObject;
        }

		public void Configure(CustomFilterUiHints config)
		{
			// A null config resets the label, icon and category but leaves the tooltips as they
			// were.
			if (config == null)
			{
				RootNodeLabel = "<unnamed>";
				RootNodeIcon = null;
				Category = null;
				return;
			}

			// An empty or missing label falls back to "<unnamed>".
			RootNodeLabel = string.IsNullOrEmpty(config.Label) ? "<unnamed>" : config.Label;
			RootNodeIcon = string.IsNullOrEmpty(config.IconGeometryResourceKey)
				? null
				: FindResource(config.IconGeometryResourceKey) as Geometry;

			Category = string.IsNullOrEmpty(config.ParentGroup.ToString()) ? null : config.ParentGroup.ToString();

            // Custom tooltip
            CustomToolTipService.SetCaption(this, config.TooltipCaption);
            CustomToolTipService.SetContent(this, config.TooltipContent);
            CustomToolTipExtension.AttachToolTip(this);

            // Linked tooltip values are set only when a holder is given. Otherwise earlier values
            // stay.
            if (config.LinkedTooltipHolder != null)
            {
                LinkedToolTipEx.SetCaption(this, config.LinkedTooltipHolder.LinkedTooltipCaption);
                LinkedToolTipEx.SetContent(this, config.LinkedTooltipHolder.LinkedTooltipContent);
                LinkedToolTipEx.SetMediaCaption(this, config.LinkedTooltipHolder.LinkedTooltipMediaCaption);
                LinkedToolTipEx.SetMediaLink(this, config.LinkedTooltipHolder.LinkedTooltipMediaLink);
                LinkedToolTipEx.SetMoreInfoCaption(this, config.LinkedTooltipHolder.LinkedTooltipMoreInfoCaption);
                LinkedToolTipEx.SetMoreInfoLink(this, config.LinkedTooltipHolder.LinkedTooltipMoreInfoLink);
            }
		}


		#endregion

		#region Notifications

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			UpdateTreeViewItems();
			UpdateTreeViewVisibility();
		}





		/// <summary>
		/// Notification from ModelChangeTracker. Called when a data binding property has changed.
		/// </summary>
		/// <param name="sender">Not used</param>
		/// <param name="e">Information about the changed property</param>
		private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "RootNodes")
				UpdateTreeViewItems();
			else if (e.PropertyName == "IsHidden")
				UpdateTreeViewVisibility();
		}

		/// <summary>
		/// A tree that hides while empty (HideIfEmpty) collapses its tree view.
		/// </summary>
		private void UpdateTreeViewVisibility()
		{
			treeView.Visibility = Model.IsHidden ? Visibility.Collapsed : Visibility.Visible;
		}

		/// <summary>
		/// Update the entries of the Treeview items.
		/// </summary>
		private void UpdateTreeViewItems()
		{
			var obj = Model.RootNodes;
			// we set ItemsSource to null, and then back to the collection,
			// because WPF seems not to pick up changes so easily on item sets
			treeView.ItemsSource = null;
			treeView.ItemsSource = obj;
		}
        
		private void DisplayFolderList()
		{
			// Builds a nested "(name#count/(...))" text. For example, a root with one child "A" of
			// count 3 and no grandchildren gives "(A#3/())".
			string text= "";

			AddRecursive(Model.RootNode, ref text);
		}

		private void AddRecursive(GroupTreeNode node, ref string text)
		{
			text= text + "(";
			foreach (GroupTreeNode child in node.Children)
			{
                text += child.Name + "#" + child.Count + "/";
				AddRecursive(child, ref text);
			}
			text = text + ")";
		}

		/// <summary>
		/// Called if the checkbox of a treeview item is clicked.
		/// </summary>
		/// <param name="sender">The checkbox</param>
		/// <param name="e"></param>
		private void OnTreeItemRightButtonDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			GroupCheckBox checkBox = sender as GroupCheckBox;
			// A right-click only ever checks the box and never unchecks it.
			if (checkBox.IsChecked == false)
				checkBox.IsChecked = true;
		}

		private void InitCommands()
		{}

		/// <summary>
		/// Called if tree view node is expanded. The manual nodes manager needs to be updated.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTreeViewExpandStateChanged(object sender, RoutedEventArgs e)
		{
			// Only update if the left mouse button is pressed.
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				Model.UpdateExpandedNodeList();
			}
		}
		#endregion


	}
}
