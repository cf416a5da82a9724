/*
 * Returns false when the bag is missing, lacks two ValuePropertyBag ancestors, or has
 * DisableWhenFirst set while its parent is the first entry of the grandparent's list whose ID is
 * not MaskShape_ObjectMask; otherwise returns true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
  public class MaskShapeTransformEnableConverter : IValueConverter
  {
    public object Convert(object value, Type targetType,
        object parameter,
        CultureInfo culture)
    {
      ValuePropertyBag bag0 = value as ValuePropertyBag;   // MaskShapeAffectProperties.Modulation bag
      if (bag0 == null)
        return false;

      ValuePropertyBag bag1 = bag0.Parent as ValuePropertyBag;  // MaskShapeAffectProperties bag
      if (bag1 == null)
        return false;

      ValuePropertyBag bag2 = bag1.Parent as ValuePropertyBag;  // MaskShape bag
      if (bag2 == null)
        return false;

      bool isFirst = false;
      // Only the first entry whose ID is not the object mask decides, and then the loop stops:
      // [MaskShape_ObjectMask, bag1, other] sets isFirst, while an empty or mask-only list leaves
      // it false, which enables.
      for (int i = 0; i < bag2.ValuePropertyList.Count; i++)
      {
        if (bag2.ValuePropertyList[i].ID != "MaskShape_ObjectMask") // skip shape mask when counting
        {
        if (bag2.ValuePropertyList[i] == bag1)
        {
          isFirst = true;
          break;
        }
        else
        {
          isFirst = false;
          break;
        }
        }
      }

      if (isFirst && bag0.DisableWhenFirst)
        return false;

      return true;
    }

    public object ConvertBack(object value, Type targetType,
        object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
