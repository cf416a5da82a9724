/*
 * Turns a TreeViewItem's nesting level into a number, such as an indent. It counts TreeViewItem
 * ancestors in the visual tree and multiplies the count by the parameter.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
    [ValueConversion(typeof(TreeViewItem), typeof(double))]
    public class HierarchicalToDoubleConverter : IValueConverter
    {
        /// <summary>
        /// Walks up the visual tree and returns the nearest TreeView or TreeViewItem ancestor, or
        /// null when there is none.
        /// </summary>
        private object GetParent(object source)
        {
            DependencyObject parent = source as DependencyObject;
            while(parent != null)
            {
                parent = VisualTreeHelper.GetParent(parent);
                if (parent is TreeView || parent is TreeViewItem)
                    return parent;
            }
            return parent;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = 1.0;
            if( parameter is string)
                d = double.Parse((string)parameter, CultureInfo.InvariantCulture );
            int depth = 0;

            object o = GetParent(value);

            // A top-level item's first ancestor found is the TreeView, giving depth 0; each level
            // deeper adds 1. With parameter "19" and depth 2, the result is 38.
            while( o != null && !(o is TreeView ))
            {
                o = GetParent(o);
                depth++;
            }
            return depth * d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
