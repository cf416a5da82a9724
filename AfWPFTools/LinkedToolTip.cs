/*
 * Creates a single transparent Popup in its static constructor and keeps it in the internal static
 * Instance property, beside an internal static ElementType field.
 */
namespace Braveren.AppFramework.WPF
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class LinkedToolTip : Popup
    {
        internal static Type ElementType;

        internal static LinkedToolTip Instance { get; set; }

        static LinkedToolTip()
        {
            Instance = new LinkedToolTip() { AllowsTransparency = true };
        }
    }
}
