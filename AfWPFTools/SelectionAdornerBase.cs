/*
 * Defines an abstract adorner base for lasso selection that registers a bubbling LassoRectChanged
 * routed event and requires derived classes to report the lasso's active point.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Braveren.AppFramework.WPF
{
   public abstract class SelectionAdornerBase : Adorner
   {
      public SelectionAdornerBase(UIElement target) : base(target)
      {
      }

      /// <summary>
      /// Registered once per type; the event wrappers below add and remove handlers on this same
      /// identifier.
      /// </summary>
      public static readonly RoutedEvent LassoRectChangedEvent = EventManager.RegisterRoutedEvent("LassoRectChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectionAdornerBase));

      public event RoutedEventHandler LassoRectChanged
      {
         add { AddHandler(LassoRectChangedEvent, value); }
         remove { RemoveHandler(LassoRectChangedEvent, value); }
      }

      public abstract Point LassoActivePoint
      {
         get;
      }
   }

}
