/*
 * Builds the control panel's two-level display: a column of category buttons from CategoriesMap
 * and, for the chosen category, one model view per subcategory entry. On Loaded it rebuilds the
 * buttons and selects the remembered category, or else the first button's. Clicking a button
 * highlights it and replaces the subcategory area. The views made for the current category are
 * tracked so they can be shut down when replaced and when the control unloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ControlPanelComponents
{
	/// <summary>
	/// Interaction logic for ControlPanelView.xaml
	/// </summary>
	public partial class ControlPanelControl : UserControl
	{
		#region Properties
		
		/// <summary>
		/// ControlPanelMainView sets this to the model's own Categories list, which is kept sorted
		/// by priority and then by name. Buttons are built from it only in the Loaded handler.
		/// </summary>
		public List<ControlPanelMainModel.Category> CategoriesMap { get { return _categoriesMap;  } set { this._categoriesMap = value; } }
		private List<ControlPanelMainModel.Category> _categoriesMap = null;
		
		#endregion

		#region private Data
		
		/// <summary>
		/// Views made for the category on display. Each one is shut down before the list is
		/// cleared.
		/// </summary>
		private List<IView> _currentSubCategoryViewList = new List<IView>();
		/// <summary>
		/// Category to show on load. SwitchTo sets it; if it is still null, SelectFirstCategory
		/// takes the first button's category.
		/// </summary>
		private ControlPanelMainModel.Category _firstCategory = null;
		
		#endregion

		#region Construction
		public ControlPanelControl()
		{
			InitializeComponent();
			
			this.Loaded += new RoutedEventHandler(ControlPanelControl_Loaded);
			this.Unloaded += new RoutedEventHandler(ControlPanelControl_Unloaded);
		}
		
		internal void ShowError(string message)
		{
			System.Windows.MessageBox.Show(message, StringTranslator.GetString("ControlPanel Title"));
		}
		#endregion

		#region EventHandling
		/// <summary>
		/// Shuts down the subcategory views and removes the buttons and content, so the next Loaded
		/// builds everything afresh from CategoriesMap.
		/// </summary>
		private void ControlPanelControl_Unloaded(object sender, RoutedEventArgs e)
		{
			foreach (IView view in _currentSubCategoryViewList)
			{
				view.Shutdown();
			}

			_currentSubCategoryViewList.Clear();
			categories.Children.Clear();
			subCategoryContainer.Content = null;
		}

		private void ControlPanelControl_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateCategories();
			SelectFirstCategory();

			// show up the F1 Help flyout if enabled
		    if (Help.HelpWindowVisible)
				Help.ShowF1Help(this);
		}

		void button_Click(object sender, RoutedEventArgs e)
		{
			StateButton button = e.Source as StateButton;

			// The Tag holds the Category that UpdateCategories attached to the button.
			UpdateButtonStates ( button.Tag as ControlPanelMainModel.Category );
			UpdateSubcategories( button.Tag as ControlPanelMainModel.Category );
		}

		/// <summary>
		/// Keeps the F1 help flyout showing the element that gains focus, but only while help is
		/// visible.
		/// </summary>
		private void OnPreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if (Help.HelpWindowVisible)
				Help.ShowF1Help(e.OriginalSource as FrameworkElement);
		}
		#endregion



		#region Update Support
		private void UpdateCategories()
		{
			categories.Children.Clear();

			if (_categoriesMap == null)
				return;

			// Three hidden separators leave space above the first button. The loop inserts the
			// same three between priority groups.
			categories.Children.Add ( new Separator () { Visibility = System.Windows.Visibility.Hidden } );
			categories.Children.Add ( new Separator () { Visibility = System.Windows.Visibility.Hidden } );
			categories.Children.Add ( new Separator () { Visibility = System.Windows.Visibility.Hidden } );

			// -1 means no button yet, so no spacer goes before the first category. With priorities
			// 1, 1, 2, a spacer goes only before the third button.
			int previousPrio = -1;
	
			foreach (ControlPanelMainModel.Category cat in this._categoriesMap)
			{
				// insert spacer if this is a new category (-> new priority)
				if ((cat.Priority != previousPrio) && (previousPrio != -1))
				{
					categories.Children.Add ( new Separator () { Visibility = System.Windows.Visibility.Hidden } );
					categories.Children.Add ( new Separator () { Visibility = System.Windows.Visibility.Hidden } );
					categories.Children.Add ( new Separator () { Visibility = System.Windows.Visibility.Hidden } );
				}

				StateButton button = new StateButton();
				
				button.Content	  = cat.Name;
				button.Tag		  = cat;

				// don't go into this control on tab with the keyboard
				button.Focusable  = false;
				
				// FindResource throws if this style is not in any reachable resource dictionary.
				button.Style = (Style) this.FindResource("Skin02_ButtonIconTextMenu_Style");
				
				button.Click += new RoutedEventHandler(button_Click);

				if (null != cat.LinkedTooltipHolder)
				{
					LinkedToolTipEx.SetCaption(button, cat.LinkedTooltipHolder.LinkedTooltipCaption);
					LinkedToolTipEx.SetContent(button, cat.LinkedTooltipHolder.LinkedTooltipContent);
					LinkedToolTipEx.SetMediaCaption(button, cat.LinkedTooltipHolder.LinkedTooltipMediaCaption);
					LinkedToolTipEx.SetMediaLink(button, cat.LinkedTooltipHolder.LinkedTooltipMediaLink);
				}

				categories.Children.Add(button);
				previousPrio = cat.Priority;
			}
		}

		private void UpdateSubcategories(ControlPanelMainModel.Category cat)
		{
			// The container is cleared first, so nothing of the previous category stays visible
			// when the method returns early.
			subCategoryContainer.Content = null;
			
			if (_categoriesMap == null)
				return;

			if (cat == null)
				return;

			foreach (IView view in _currentSubCategoryViewList)
			{
				view.Shutdown();
			}

			_currentSubCategoryViewList.Clear();
			
			// With exactly one subcategory, its entries fill a stretching DockPanel directly.
			// Otherwise each subcategory gets an expanded Expander, and all of them stack in one
			// vertical panel.
			bool onlyOneCategory = (cat.SubCategories.Keys.Count == 1);
			
			// each subcategory gets its own panel
			StackPanel subCategoryPanel = null;
			
			foreach (string subCatTitle in cat.SubCategories.Keys)
			{
				try
				{
					Panel panel = null;

					if (onlyOneCategory)
					{
						panel = new DockPanel();

						panel.HorizontalAlignment = HorizontalAlignment.Stretch;
						panel.VerticalAlignment = VerticalAlignment.Stretch;

						subCategoryContainer.Content = panel;
					}
					else
					{
						panel = new StackPanel();

						panel.HorizontalAlignment = HorizontalAlignment.Stretch;
						panel.VerticalAlignment = VerticalAlignment.Stretch;

						// The shared vertical panel is made for the first subcategory and becomes
						// the container's content. Later subcategories add their expanders to it.
						if (null == subCategoryPanel)
						{
							subCategoryPanel = new StackPanel();
							subCategoryPanel.Orientation = Orientation.Vertical;
							subCategoryPanel.HorizontalAlignment = HorizontalAlignment.Stretch;

							subCategoryContainer.Content = subCategoryPanel;
						}

						Expander expander = new Expander();
						expander.Header = subCatTitle;
						expander.IsExpanded = true;
						expander.ExpandDirection = ExpandDirection.Down;
						expander.Content = panel;
						
						expander.SetResourceReference(Expander.StyleProperty, "SkinExpanderStyle");
						
						subCategoryPanel.Children.Add(expander);
					}

					// for each entry, create a control and display
					foreach (ControlPanelMainModel.SubCategoryEntry entry in cat.SubCategories[subCatTitle])
					{
						// Each entry's model gets its view from the model-view manager with a
						// normal expert-level hint. The view is recorded so it can be shut down
						// later.
						IView view = ModelViewManager.GetView(entry.Model, new MvViewHint(MvExpertLevel.Normal, null));

						_currentSubCategoryViewList.Add(view);
						UIElement viewElement = view.UIElement;

						panel.Children.Add(viewElement);
					}

					// The header is set inside the loop, so a category with no subcategories
					// leaves the previous header text.
					categoryHeader.Text = cat.Header;
				}
				catch (Exception e)
				{
					// An exception skips the rest of that subcategory. Views already added before
					// it stay in the panel and in the list.
					ResDebug.wPrintf(10, 6, string.Format("ControlPanel::UpdateSubcategories() EXCEPTION {0}\n", e));
				}
			}
		}

		/// <summary>
		/// The exact type check skips the separators. The button whose Tag is the same Category
		/// object gets State 1, and all others get 0; == here compares references.
		/// </summary>
		private void UpdateButtonStates(ControlPanelMainModel.Category cat)
		{
			if (cat == null)
				return;
			
			foreach(UIElement element in categories.Children)
			{
				if(element.GetType() != typeof(StateButton))
					continue;

				StateButton button = element as StateButton;
				ControlPanelMainModel.Category category = button.Tag as ControlPanelMainModel.Category;

				if(cat == category)
					button.State = 1;
				else
					button.State = 0;
			}
		}

		/// <summary>
		/// Falls back to the first button's category only when none was remembered. With no
		/// buttons, both calls below get null and return at once.
		/// </summary>
		private void SelectFirstCategory()
		{
			if (_firstCategory == null)
			{
				foreach(UIElement element in categories.Children)
				{
					if(element.GetType() != typeof(StateButton))
						continue;

					StateButton button = element as StateButton;

					_firstCategory = button.Tag as ControlPanelMainModel.Category;
					break;
				}
			}

			UpdateButtonStates (_firstCategory);
			UpdateSubcategories(_firstCategory);
		}


		// switch to a given category by name
		public void SwitchTo(string category)
		{
			// find category with name 'category' and make it active

			foreach (ControlPanelMainModel.Category cat in this._categoriesMap)
			{
				// Names must match exactly; if none matches, nothing changes.
				if (cat.Name != category)
					continue;
				
				UpdateButtonStates(cat);
				UpdateSubcategories(cat);

				// Remembered so that SelectFirstCategory shows this category again on the next
				// load, as happens when SwitchTo runs before the dialog opens.
				_firstCategory = cat;

				categoryHeader.Text = _firstCategory.Header;
				return;
			}
		}
		
		#endregion
	}
}
