/*
 * Declares attached properties that let XAML attach extra data to any element. Extend holds an
 * arbitrary object, and IsMouseOverReceiver copies each new value into IsMouseOverCustom through
 * OnPropertyChanged.
 */
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public class ExtendProperties
    {
        /// <summary>
        /// Gets or sets object.
        /// </summary>
        /// <remarks>
        /// This property allow inject an object to extend properties.
        /// </remarks>
        public static readonly DependencyProperty ExtendProperty =
            DependencyProperty.RegisterAttached("Extend", typeof(object), typeof(ExtendProperties),
                                                new UIPropertyMetadata(null));

        /// <summary>
        /// Returns null when nothing has been attached, since that is the registered default.
        /// </summary>
        public static object GetExtend(DependencyObject obj)
        {
            return obj.GetValue(ExtendProperty);
        }

        public static void SetExtend(DependencyObject obj, object value)
        {
            obj.SetValue(ExtendProperty, value);
        }

        /// <summary>
        /// Gets or sets a bool indicate when mouse over.
        /// </summary>
        /// <remarks>
        /// This property allow key behavior receive mouse over event.
        /// </remarks>
        public static readonly DependencyProperty IsMouseOverReceiverProperty =
            DependencyProperty.RegisterAttached("IsMouseOverReceiver", typeof(bool), typeof(ExtendProperties),
                                                new UIPropertyMetadata(false, OnPropertyChanged));

        /// <summary>
        /// Registered under the name "IsMouseOverCustom", which is the name XAML and bindings use,
        /// so its accessors are GetIsMouseOverCustom and SetIsMouseOverCustom.
        /// </summary>
        public static readonly DependencyProperty IsIsMouseOverCustomProperty =
            DependencyProperty.RegisterAttached("IsMouseOverCustom", typeof(bool), typeof(ExtendProperties),
                                                new UIPropertyMetadata(false));

        /// <summary>
        /// Runs only when IsMouseOverReceiver actually changes: setting the receiver to true makes
        /// the custom flag true, and setting it back to false clears it. A direct set of
        /// IsMouseOverCustom afterwards is not undone, so the two can differ until the receiver
        /// changes again.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetIsMouseOverCustom(d, (bool)e.NewValue);
        }

        public static bool GetIsMouseOverReceiver(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMouseOverReceiverProperty);
        }

        public static void SetIsMouseOverReceiver(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMouseOverReceiverProperty, value);
        }

        public static bool GetIsMouseOverCustom(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsIsMouseOverCustomProperty);
        }

        public static void SetIsMouseOverCustom(DependencyObject obj, bool value)
        {
            obj.SetValue(IsIsMouseOverCustomProperty, value);
        }
    }
}
