/*
 * Attaches a collection of FloatingWindowItem objects to a framework element and binds each item's
 * panel model, activation and header to that element's DataContext. Setting the attached value
 * hooks DataContextChanged and binds at once, and each later DataContext change rebinds every item
 * through SetBinding, using the paths each item carries.
 */
using System.Windows;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF.Controls.FloatingWindow
{
	public class FloatingWindowRegistry
	{
		#region FloatingWindowItems

		public static DependencyProperty FloatingWindowItemsProperty = DependencyProperty.RegisterAttached(
				"FloatingWindowItems",
				typeof(FloatingWindowItemCollection),
				typeof(FloatingWindowRegistry),
				new PropertyMetadata
				(
                    (FloatingWindowItemCollection) null,
					FloatingWindowItemsChanged
				)
			);
		public static void SetFloatingWindowItems(UIElement element, FloatingWindowItemCollection value)
		{
			element.SetValue(FloatingWindowItemsProperty, value);
		}

		public static FloatingWindowItemCollection GetFloatingWindowItems(UIElement element)
		{
			return (FloatingWindowItemCollection)element.GetValue(FloatingWindowItemsProperty);
		}

		public static void FloatingWindowItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is FrameworkElement)
			{
				AddHandlers(sender as FrameworkElement);
				BindFloatingWindowsToDataContext(sender as FrameworkElement);
			}
		}

		private static void AddHandlers(FrameworkElement e)
		{
			// Removing first keeps repeated assignments of the attached value from subscribing the
			// handler more than once.
			e.DataContextChanged -= new DependencyPropertyChangedEventHandler(OnAttachedObjectDataContextChanged);
			e.DataContextChanged += new DependencyPropertyChangedEventHandler(OnAttachedObjectDataContextChanged);
		}

		private static void OnAttachedObjectDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is FrameworkElement && e.OldValue != e.NewValue)
			{
				BindFloatingWindowsToDataContext(sender as FrameworkElement);
			}
		}

		private static void BindFloatingWindowsToDataContext(FrameworkElement sender)
		{
			// A null collection (the attached value cleared) binds nothing, though the handler
			// stays subscribed.
			FloatingWindowItemCollection c = GetFloatingWindowItems(sender);
			if (c == null)
			{
				return;
			}
			foreach (FloatingWindowItem f in c)
			{
				// Each item is bound to every data context that is set; a cleared data context
				// leaves the items bound as they were.
				if (sender.DataContext != null)
				{
					f.HostControl = sender;
					SetBinding(f, FloatingWindowItem.FloatingWindowPanelModelProperty, sender.DataContext, f.PanelModelBindingPath, BindingMode.OneWay);
					// Two-way, so a close from the window's command writes false back to the data
					// context.
					SetBinding(f, FloatingWindowItem.IsActivatedProperty, sender.DataContext, f.IsWindowActivatedBindingPath, BindingMode.TwoWay);
					SetBinding(f, FloatingWindowItem.HeaderProperty, sender.DataContext, f.HeaderBindingPath, BindingMode.OneWay);
				}
			}
		}
		#endregion


		public static bool SetBinding(
            DependencyObject dObj, 
            DependencyProperty dProp, 
            object dataContext,
            string bindingPath, 
            BindingMode bindingMode = BindingMode.Default)
        {
			if (dProp == null || dObj == null)
			{
				throw new System.ArgumentNullException();
			}
            
			Binding b = null;

			// A non-empty path always builds a new binding. An empty path reuses an existing
			// binding's path only when that binding's Source differs from the new context, so a
			// binding to Foo on the old context becomes Foo on the new one; otherwise b stays
			// null.
			if (!string.IsNullOrEmpty(bindingPath))
			{
				b = new Binding(bindingPath);
			}
			else if (BindingOperations.IsDataBound(dObj, dProp))
			{
				Binding existingBinding = BindingOperations.GetBinding(dObj, dProp);
				            
                if (existingBinding != null && existingBinding.Source != dataContext)
                {
                    b = new Binding(existingBinding.Path.Path);
                }
			}

			// Any existing binding is removed first, so with no new binding or a null context the
			// property ends up unbound and the method returns false.
			BindingOperations.ClearBinding(dObj, dProp);

			if (b != null && dataContext != null)
			{
				b.Source = dataContext;
				b.Mode = bindingMode;
				BindingOperations.SetBinding(dObj, dProp, b);
				return true;
			}
			return false;
		}
	}
}
