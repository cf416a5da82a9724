/*
 * Declares attached properties that describe path trimming on any element: the path text, which is
 * null by default, and a switch that is on by default. Subclasses supply the work in ActivateCore,
 * and callers start it through the public Activate, which only forwards to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// This is the base class for PathTrimming. It is abstract, that means that is cannot be instantiated.
    /// </summary>
    public abstract class PathTrimmer : DependencyObject
    {
        #region Attached properties

        /// <summary>
        /// Registered as attached, so it can be set on any DependencyObject rather than only on
        /// PathTrimmer instances, and read back through GetPath.
        /// </summary>
        public static readonly DependencyProperty PathProperty =
           DependencyProperty.RegisterAttached(
              "Path",
              typeof(string),
              typeof(PathTrimmer),
              new FrameworkPropertyMetadata(null, OnPathChanged));

        public static string GetPath(DependencyObject d)
        {
            return (string)d.GetValue(PathProperty);
        }

        public static void SetPath(DependencyObject d, string value)
        {
            d.SetValue(PathProperty, value);
        }

        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Defaults to true, so trimming counts as enabled on every element that never sets it.
        /// </summary>
        public static readonly DependencyProperty IsPathTrimmingEnabledProperty =
            DependencyProperty.RegisterAttached(
              "IsPathTrimmingEnabled",
              typeof(bool),
              typeof(PathTrimmer),
              new FrameworkPropertyMetadata(true, OnIsPathTrimmingEnabledChanged));

        public static bool GetIsPathTrimmingEnabled(DependencyObject d)
        {
            return (bool)d.GetValue(IsPathTrimmingEnabledProperty);
        }

        public static void SetIsPathTrimmingEnabled(DependencyObject d, bool value)
        {
            d.SetValue(IsPathTrimmingEnabledProperty, value);
        }

        private static void OnIsPathTrimmingEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion //Attached properties

        /// <summary>
        /// Each subclass implements its own activation here; Activate is the only public way to
        /// reach it.
        /// </summary>
        protected abstract void ActivateCore();
        public void Activate()
        {
            ActivateCore();
        }
    }
}
