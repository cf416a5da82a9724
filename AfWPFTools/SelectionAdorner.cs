/*
 * Declares a bubbling routed Select event owned by SelectionAdorner, and its argument type, which
 * carries a settable mouse position for handlers.
 */
using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
	public class SelectionAdorner
	{
		public static readonly RoutedEvent SelectEvent =
					EventManager.RegisterRoutedEvent("Select",
					RoutingStrategy.Bubble, typeof(EventHandler<SelectEventArgs>),
					typeof(SelectionAdorner));

		public class SelectEventArgs : RoutedEventArgs
		{

			public SelectEventArgs(RoutedEvent e)
				: base(e)
			{ }

			private Point _mousePos;
			public Point MousePosition
			{
				get { return _mousePos; }
				set { _mousePos = value; }
			}
		}
	}
}
