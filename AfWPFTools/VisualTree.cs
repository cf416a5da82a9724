using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Searches up and down the element tree. Going up follows the visual parent, or the logical
    /// parent for elements that are not visuals (text elements, for example); going down follows
    /// the visual children, depth first.
    /// </summary>
    public static class VisualTree
    {
        public static DependencyObject GetParent(DependencyObject d)
        {
            if (d == null)
            {
                return null;
            }
            if (d is Visual || d is Visual3D)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(d);
                if (parent != null)
                {
                    return parent;
                }
            }
            return LogicalTreeHelper.GetParent(d);
        }

        /// <summary>
        /// The nearest ancestor that is a T (or d itself, with includeSelf).
        /// </summary>
        public static T FindAssignableParent<T>(DependencyObject d, bool includeSelf) where T : class
        {
            return FindAssignableParent(d, typeof(T), includeSelf) as T;
        }

        public static T FindAssignableParent<T>(DependencyObject d) where T : class
        {
            return FindAssignableParent<T>(d, false);
        }

        public static DependencyObject FindAssignableParent(DependencyObject d, Type type)
        {
            return FindAssignableParent(d, type, false);
        }

        public static DependencyObject FindAssignableParent(DependencyObject d, Type type, bool includeSelf)
        {
            return FindParentElementByCriteria(includeSelf ? d : GetParent(d), p => type.IsInstanceOfType(p), true);
        }

        public static T FindParent<T>(DependencyObject d) where T : class
        {
            return FindAssignableParent<T>(d, false);
        }

        /// <summary>
        /// Like FindAssignableParent with includeSelf.
        /// </summary>
        public static T FindAncestorOrSelf<T>(DependencyObject d) where T : class
        {
            return FindAssignableParent<T>(d, true);
        }

        /// <summary>
        /// The nearest T at or above d, but only below the first TStop: the search ends with null
        /// at a TStop.
        /// </summary>
        public static T FindAncestorOrSelf<T, TStop>(DependencyObject d) where T : class where TStop : class
        {
            for (DependencyObject current = d; current != null; current = GetParent(current))
            {
                if (current is T)
                {
                    return current as T;
                }
                if (current is TStop)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest ancestor of d (d itself excluded) that is a FrameworkElement with the name.
        /// </summary>
        public static FrameworkElement FindParentName(FrameworkElement d, string name)
        {
            return FindParentElementByCriteria(GetParent(d), p => p is FrameworkElement && ((FrameworkElement)p).Name == name, true) as FrameworkElement;
        }

        /// <summary>
        /// d itself or its nearest ancestor that meets the criteria.
        /// </summary>
        public static DependencyObject FindParentElementByCriteria(DependencyObject d, Predicate<DependencyObject> criteria)
        {
            return FindParentElementByCriteria(d, criteria, true);
        }

        private static DependencyObject FindParentElementByCriteria(DependencyObject d, Predicate<DependencyObject> criteria, bool includeSelf)
        {
            for (DependencyObject current = includeSelf ? d : GetParent(d); current != null; current = GetParent(current))
            {
                if (criteria(current))
                {
                    return current;
                }
            }
            return null;
        }

        /// <summary>
        /// The root of the tree d is in.
        /// </summary>
        public static FrameworkElement FindTopElement(FrameworkElement d)
        {
            FrameworkElement top = d;
            for (DependencyObject current = GetParent(d); current != null; current = GetParent(current))
            {
                if (current is FrameworkElement)
                {
                    top = (FrameworkElement)current;
                }
            }
            return top;
        }

        /// <summary>
        /// The first element below d (or d itself) that meets the criteria.
        /// </summary>
        public static DependencyObject FindChildElementByCriteria(DependencyObject d, Predicate<DependencyObject> criteria)
        {
            if (d == null)
            {
                return null;
            }
            if (criteria(d))
            {
                return d;
            }
            if (!(d is Visual || d is Visual3D))
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(d);
            for (int i = 0; i < count; i++)
            {
                DependencyObject found = FindChildElementByCriteria(VisualTreeHelper.GetChild(d, i), criteria);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The first descendant that is a T (or d itself, with includeSelf).
        /// </summary>
        public static T FindAssignableChild<T>(DependencyObject d, bool includeSelf) where T : class
        {
            return FindAssignableChild(d, typeof(T), includeSelf) as T;
        }

        public static T FindAssignableChild<T>(DependencyObject d) where T : class
        {
            return FindAssignableChild<T>(d, false);
        }

        public static DependencyObject FindAssignableChild(DependencyObject d, Type type)
        {
            return FindAssignableChild(d, type, false);
        }

        public static DependencyObject FindAssignableChild(DependencyObject d, Type type, bool includeSelf)
        {
            if (d == null)
            {
                return null;
            }
            if (includeSelf && type.IsInstanceOfType(d))
            {
                return d;
            }
            if (!(d is Visual || d is Visual3D))
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(d);
            for (int i = 0; i < count; i++)
            {
                DependencyObject found = FindAssignableChild(VisualTreeHelper.GetChild(d, i), type, true);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The first descendant that is a T.
        /// </summary>
        public static T FindChild<T>(DependencyObject d) where T : class
        {
            return FindAssignableChild<T>(d, false);
        }

        /// <summary>
        /// The first descendant that is a FrameworkElement with the name.
        /// </summary>
        public static DependencyObject FindChild(DependencyObject d, string name)
        {
            if (d == null)
            {
                return null;
            }
            int count = (d is Visual || d is Visual3D) ? VisualTreeHelper.GetChildrenCount(d) : 0;
            for (int i = 0; i < count; i++)
            {
                DependencyObject found = FindChildElementByCriteria(VisualTreeHelper.GetChild(d, i),
                    p => p is FrameworkElement && ((FrameworkElement)p).Name == name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Every descendant that is a T, depth first.
        /// </summary>
        public static List<DependencyObject> FindAllChild<T>(DependencyObject d) where T : DependencyObject
        {
            List<DependencyObject> found = new List<DependencyObject>();
            CollectChildren<T>(d, found);
            return found;
        }

        private static void CollectChildren<T>(DependencyObject d, List<DependencyObject> found) where T : DependencyObject
        {
            if (d == null || !(d is Visual || d is Visual3D))
            {
                return;
            }
            int count = VisualTreeHelper.GetChildrenCount(d);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(d, i);
                if (child is T)
                {
                    found.Add(child);
                }
                CollectChildren<T>(child, found);
            }
        }
    }
}
