using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


#region PROGRAM NAMESPACE

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// BraverenFocusManager encapsulates all focus management through attached properties.
	/// </summary>
	public class BraverenFocusManager
	{
		#region SetFocus Control Properties

		/// <summary>
		/// Defines the control we are going to focus on.
		/// </summary>
		/// <remarks>
		/// Typically this is the parent object of the current element if the current element
		/// does not by itself allow for Focus() operation. A Border is a good example of that
		/// since it is superceded in the visual tree by its child, therefore the child would
		/// be the control we would use to perform the Focus operation
		/// Tip! 
		/// If you have a TextBox nested containined in a Border nested in a Grid. Add the 
		/// FocusDestinationProperty in the XAML to the TextBox and point it to the Border.
		/// What will happen is that the FocusOnMouseDownProperty and other Focus "actions"
		/// will center on the attahed property of the Border instead of the TextBox which
		/// is not visible to the Visual Tree - so this is a convenience property for using
		/// the Braveren FocusManager with controls.
		/// </remarks>
		public static readonly DependencyProperty FocusDestinationProperty =
			DependencyProperty.RegisterAttached("FocusDestination", 
			typeof(UIElement), 
			typeof(BraverenFocusManager));

		/// <summary>
		/// Helper function that gets the FocusDestinationProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		public static UIElement GetFocusDestination(DependencyObject d)
		{
			return (UIElement)d.GetValue(FocusDestinationProperty);
		}

		/// <summary>
		/// Helper function that sets the FocusDestinationProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		/// <param name="value">The value we apply on the FocusDestinationProperty</param>
		public static void SetFocusDestination(DependencyObject d, UIElement value)
		{
			d.SetValue(FocusDestinationProperty, value);
		}

		#endregion

		#region SetPersistFocus Control Properties

		/// <summary>
		/// Defines whether the control will persist focus across mouse operations.
		/// </summary>
		/// <remarks>
		/// Normally, when using for example the FocusOnMouseUpProperty or the FocusOnMouseDownProperty,
		/// attached behviours will perform "Focus()" operations whenever the mouse is up or is down. This
		/// is sometimes what you want, but at other times you don't want this behviour to happen.
		/// For example, if you overrode the FocusOnMouseUp behaviour and added a TextBox inside a ListBoxItem
		/// Template. You may want the TextBox (by a double click operation) to bring about editing and focus,
		/// if so, it's a good idea to add the PersistFocusProperty onto the TextBox and FocusOnMouseUp behaviour
		/// will "ignore" what's going on with the TextBox - the PersistFocusProperty exists for this purpose,
		/// to allow any control to persist Focus across things like FocusOnMouseUp.
		/// </remarks>
		public static readonly DependencyProperty PersistFocusProperty =
			DependencyProperty.RegisterAttached("PersistFocus", 
			typeof(bool), 
			typeof(BraverenFocusManager));

		/// <summary>
		/// Helper function that gets the PersistFocusProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		public static bool GetPersistFocus(DependencyObject d)
		{
			return (bool)d.GetValue(PersistFocusProperty);
		}

		/// <summary>
		/// Helper function that sets the PersistFocusProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		/// <param name="value">The value we apply on the PersistFocusProperty</param>
		public static void SetPersistFocus(DependencyObject d, bool value)
		{
			d.SetValue(PersistFocusProperty, value);
		}

		#endregion

		#region SetFocusOnMouseUp Control Properties

		/// <summary>
		/// Defines whether a control should perform a Focus() operation on the attached property's FocusDestinationProperty
		/// parent control or FocusDestinationProperty if set on mouse UP.
		/// </summary>
		public static readonly DependencyProperty FocusOnMouseUpProperty =
			DependencyProperty.RegisterAttached("FocusOnMouseUp", 
			typeof(bool), 
			typeof(BraverenFocusManager),
			new PropertyMetadata(false, new PropertyChangedCallback(OnFocusOnMouseUpChanged)));

		/// <summary>
		/// Helper function that gets the FocusOnMouseUpProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		public static bool GetFocusOnMouseUp(DependencyObject d)
		{
			return (bool)d.GetValue(FocusOnMouseUpProperty);
		}

		/// <summary>
		/// Helper function that sets the FocusOnMouseUpProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		/// <param name="value">The value we apply on the FocusOnMouseUpProperty</param>
		public static void SetFocusOnMouseUp(DependencyObject d, bool value)
		{
			d.SetValue(FocusOnMouseUpProperty, value);
		}

		/// <summary>
		/// OnFocusOnMouseUpChanged event trap. When the mouse goes up in a control that has the FocusOnMouseUpProperty
		/// set, the OnAttachedElementMouseUp event trap will run and perfom a Focus operation on the control that needs focus.
		/// </summary>
		static void OnFocusOnMouseUpChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The cast is not checked for null, so this property must only be set on a UIElement.
			UIElement element = d as UIElement;

			if ((bool)e.NewValue)
				element.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnAttachedElementMouseUp), true);
			else
				element.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnAttachedElementMouseUp));
		}

		#endregion

		#region SetFocusOnMouseDown Control Properties

		/// <summary>
		/// Defines whether a control should perform a Focus() operation on the attached property's FocusDestinationProperty
		/// parent control or FocusDestinationProperty if set on mouse DOWN.
		/// </summary>
		public static readonly DependencyProperty FocusOnMouseDownProperty =
			DependencyProperty.RegisterAttached("FocusOnMouseDown", 
			typeof(bool), 
			typeof(BraverenFocusManager),
			new PropertyMetadata(false, new PropertyChangedCallback(OnFocusOnMouseDownChanged)));

		/// <summary>
		/// Helper function that gets the FocusOnMouseDownProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		public static bool GetFocusOnMouseDown(DependencyObject d)
		{
			return (bool)d.GetValue(FocusOnMouseDownProperty);
		}

		/// <summary>
		/// Helper function that sets the FocusOnMouseDownProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		/// <param name="value">The value we apply on the FocusOnMouseDownProperty</param>
		public static void SetFocusOnMouseDown(DependencyObject d, bool value)
		{
			d.SetValue(FocusOnMouseDownProperty, value);
		}

		/// <summary>
		/// OnFocusOnMouseDownChanged event trap. When the mouse goes down in a control that has the FocusOnMouseDownProperty
		/// property set, the OnAttachedElementMouseDown event trap will run and perfom a Focus operation on the control that needs focus.
		/// </summary>
		static void OnFocusOnMouseDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			UIElement element = d as UIElement;

			if ((bool)e.NewValue)
				element.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnAttachedElementMouseDown), true);
			else
				element.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnAttachedElementMouseDown));
		}
		#endregion

		#region SetFocusOnDrop Control Properties

		/// <summary>
		/// Defines whether a control should perform a Focus() operation on the attached property's FocusDestinationProperty
		/// parent control or FocusDestinationProperty if DROPPING something in this control.
		/// </summary>
		public static readonly DependencyProperty FocusOnDropProperty =
			DependencyProperty.RegisterAttached("FocusOnDrop", 
			typeof(bool), 
			typeof(BraverenFocusManager),
			new PropertyMetadata(false, new PropertyChangedCallback(OnFocusOnDropChanged)));

		/// <summary>
		/// Helper function that gets the FocusOnDropProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		public static bool GetFocusOnDrop(DependencyObject d)
		{
			return (bool)d.GetValue(FocusOnDropProperty);
		}

		/// <summary>
		/// Helper function that sets the FocusOnDropProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		/// <param name="value">The value we apply on the FocusOnDropProperty</param>
		public static void SetFocusOnDrop(DependencyObject d, bool value)
		{
			d.SetValue(FocusOnDropProperty, value);
		}

		/// <summary>
		/// OnFocusOnDropChanged event trap. When something goes DROP in a control that has the FocusOnDropProperty
		/// property set, the OnAttachedElementDrop event trap will run and perfom a Focus operation on the control that needs focus.
		/// </summary>
		static void OnFocusOnDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			UIElement element = d as UIElement;

			if ((bool)e.NewValue)
				element.AddHandler(UIElement.DropEvent, new DragEventHandler(OnAttachedElementDrop), true);
			else
				element.RemoveHandler(UIElement.DropEvent, new DragEventHandler(OnAttachedElementDrop));
		}
		#endregion

		#region MOUSE DOWN, MOUSE UP & DROP EVENT HANDLERS

		/// <summary>
		/// OnAttachedElementMouseDown event trap.
		/// </summary>
		static void OnAttachedElementMouseDown(object sender, MouseButtonEventArgs e)
		{
			// OriginalSource is the innermost element that was hit, which can be deeper than the
			// element this behaviour is attached to. The checks below walk upward from it.
			DependencyObject d = e.OriginalSource as DependencyObject;

			if (d == null)
				return;

			// We ignore any mouse down operations performed on buttons and TextBoxes, because this will have the effect
			// that any mouse operations performed within that TextBox will perform a Focus() operations (hijack the Focus)
			// This can be annoying, because you will loose any selected items when double clicking inside a text box etc.
			// One example of this was in the ListEditor Dialog because we had a TextBox containing a filtered string and in
			// the ListBox was another filtered string, we didn't want the focus to hijack everytime we clicked inside the TextBox.
			if (VisualTree.FindAssignableParent(d, typeof(ButtonBase), true) != null)              
				return;

			if (VisualTree.FindAssignableParent(d, typeof(TextBoxBase), true) != null)
				return;

			// Also perform a check for the PersistFocus attached property of controls, if a mouse event
			// took place in a DependencyObject of a control with this property, we ignore it
			if (VisualTree.FindParentElementByCriteria(d, delegate(DependencyObject x) { return BraverenFocusManager.GetPersistFocus(x); }) != null)
				return;
	                
			// The sender is the element the behaviour is attached to, not the element that was
			// clicked, so the focus target comes from its FocusDestination.
			UIElement attachedElement = sender as UIElement;

			if (attachedElement != null) 
				Focus(GetFocusTarget(attachedElement));
		}

		/// <summary>
		/// OnAttachedElementMouseUp event trap.
		/// </summary>
		static void OnAttachedElementMouseUp(object sender, MouseButtonEventArgs e)
		{
			DependencyObject d = e.OriginalSource as DependencyObject;

			if (d == null)
				return;

			// We ignore any mouse up operations performed on TextBoxes, so that a selection made
			// in a TextBox is not lost when the mouse is released and the focus would otherwise
			// move to the attached element.
			if (VisualTree.FindAssignableParent(d, typeof(TextBoxBase), true) != null)
				return;

			// Also perform a check for the PersistFocus attached property of controls, if a mouse event
			// took place in a DependencyObject of a control with this property, we ignore it
			if (VisualTree.FindParentElementByCriteria(d, delegate(DependencyObject x) { return BraverenFocusManager.GetPersistFocus(x); }) != null)
				return;

			UIElement attachedElement = sender as UIElement;

			if (attachedElement != null) 
				Focus(GetFocusTarget(attachedElement));
		}

		/// <summary>
		/// OnAttachedElementDrop event trap.
		/// </summary>
		static void OnAttachedElementDrop(object sender, DragEventArgs e)
		{
			// A drop does not go through the Button, TextBox or PersistFocus checks, so it always
			// moves focus to the target.
			UIElement attachedElement = sender as UIElement;

			if (attachedElement != null) 
				Focus(GetFocusTarget(attachedElement));
		}

		#endregion

		/// <summary>
		/// Helper static function that exexcutes a Focus() operation and synchronises focus scope of the WPF tree appropriately
		/// </summary>
		static void Focus(UIElement element)
		{
			// Focus() can fail when the element is not focusable, but the focus scope below is
			// still pointed at it.
			element.Focus();

			// Keep FocusScope in Sync
			FocusManager.SetFocusedElement(FocusManager.GetFocusScope(element), element);
		}

		/// <summary>
		/// Helper static function that gets the FocusTarget, if there is a destination attached property, the destination
		/// element will be the control that will get focus, if not then the attachedElement will be FocusedElement
		/// </summary>
		static UIElement GetFocusTarget(UIElement attachedElement)
		{
			// Use the FocusDestination property to focus on another element than the attached one
			// Typical use case is when the visual tree has a border with e.g. the FocusOnMouseDown
			// property set and a child element (not set) in the border.  Pressing on the border - the border
			// - not the child - will gain focus.  By setting the FocusDestination property, you can point
			// to the destination which you want to get the focus for.
			UIElement actionTarget = BraverenFocusManager.GetFocusDestination(attachedElement);

			// When no FocusDestination is set, the attached element itself receives focus.
			if (actionTarget == null)
				return attachedElement;

			return actionTarget;
		}
	}
}
#endregion
