/*
 * Defines a boolean attached flag whose getter does not read the element's own value directly: it
 * asks VisualTree.FindParentElementByCriteria for an element on which the flag is true, returns
 * that element's value, and returns false when the search finds none.
 */
using System.Windows;

namespace Braveren.AppFramework.WPF {

    public class LinkedToolTipArea {
        public static readonly DependencyProperty IsShowableInExporterProperty =
           DependencyProperty.RegisterAttached("IsShowableInExporter", typeof(bool), typeof(LinkedToolTipArea), new PropertyMetadata(false));
        public static void SetIsShowableInExporter(DependencyObject element, bool value) {
            element.SetValue(IsShowableInExporterProperty, value);
        }
        public static bool GetIsShowableInExporter(DependencyObject element) {
            element = VisualTree.FindParentElementByCriteria(element, o => (bool)o.GetValue(IsShowableInExporterProperty));

            if (element == null) return false;

            return (bool)element.GetValue(IsShowableInExporterProperty);
        }
    }
}
