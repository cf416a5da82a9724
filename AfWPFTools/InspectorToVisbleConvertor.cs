/*
 * Decides the visibility of a ValuePropertyBag row from its position among the visible nested bags
 * as they are laid out when expanded. Odd positions are shown and even ones collapsed, so every
 * other row is visible.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
   public class InspectorToVisbleConvertor : IMultiValueConverter
   {
      #region IMultiValueConverter Members

      /// <summary>
      /// Counts the visible bag descendants shown under an expanded bag, recursing. A collapsed
      /// bag, or one without a list, contributes 0, and a hidden bag hides its whole subtree.
      /// </summary>
      private int GetValuePropertyBagSubItemCount(ValuePropertyBag bag)
      {
         if (bag.ValuePropertyList == null || !bag.IsExpanded)
            return 0;
         int count = 0;
         foreach (ValuePropertyBase prop in bag.ValuePropertyList)
         {
            if (prop is ValuePropertyBag && (prop as ValuePropertyBag).Visible)
            {
               count ++;
               count += GetValuePropertyBagSubItemCount(prop as ValuePropertyBag);
            }
         }
         return count;
      }
      /// <summary>
      /// A bag whose parent isn't a bag is at position 0. Otherwise the position is the parent's,
      /// plus one for each visible sibling bag up to this one, plus the shown descendants of
      /// earlier siblings. For a root with children A (expanded, with child A1) and B, A is 1, A1
      /// is 2 and B is 3.
      /// </summary>
      private int GetValuePropertyBagIndex(ValuePropertyBag bag)
      {
         ValuePropertyBag bagParent = bag.Parent as ValuePropertyBag;
         if (bagParent == null)
            return 0;
         int index = GetValuePropertyBagIndex(bagParent);
         foreach (ValuePropertyBase prop in bagParent.ValuePropertyList)
         {
            if (prop is ValuePropertyBag && (prop as ValuePropertyBag).Visible)
            {
               index++;
               if (prop == bag)
                  break;
               index += GetValuePropertyBagSubItemCount(prop as ValuePropertyBag);
            }
         }
         return index;
      }
      public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         if (values == null || values.Length == 0)
            return Visibility.Collapsed;

         // Only values[0] is read. Other bound values only make WPF call Convert again when they
         // change.
         ValuePropertyBag bag = values[0] as ValuePropertyBag;
         if (bag == null)
            return Visibility.Collapsed;

         int index = GetValuePropertyBagIndex(bag);
         return (index % 2)==0 ? Visibility.Collapsed : Visibility.Visible;
      }
      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
      {
         throw new NotSupportedException();
      }
      #endregion 
   }
}
