/*
 * Links elements that implement IDrawTools to elements that implement IDrawSource through matching
 * attached string keys, and supplies point-to-segment geometry and display formatting. A tools
 * element carries DrawTarget and a surface carries DrawTargetContext. When either one loads, the
 * manager picks a search scope and looks among its descendants for the element whose opposite key
 * equals its own. A match sets the tools' DrawTarget to the surface and records the pair in
 * _bindings, which the tools side's Unloaded handler uses to undo the link unless KeepBinding is
 * set. Because both sides search, pairing works whichever side loads first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public static class BraverenDrawManager
    {
        /// <summary>
        /// Key placed on the surface element; a tools element whose DrawTarget holds the same
        /// string is its partner. Changing it only arms a Loaded handler, so the lookup runs when
        /// the element loads, not when the value is set.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public static readonly DependencyProperty DrawTargetContextProperty =
            DependencyProperty.RegisterAttached("DrawTargetContext", typeof(string), typeof(BraverenDrawManager),
                                                new PropertyMetadata(string.Empty, DrawTargetContextChanged));

        public static string GetDrawTargetContext(DependencyObject obj)
        {
            if (obj == null)
                return null;
            return (string)(obj.GetValue(DrawTargetContextProperty));
        }

        public static void SetDrawTargetContext(DependencyObject obj, string value)
        {
            obj.SetValue(DrawTargetContextProperty, value);
        }

        public static void DrawTargetContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement s = d as FrameworkElement;
            if (s == null)
            { return; }
            AddTargetHandlers(s);
        }

        private static void AddTargetHandlers(FrameworkElement e)
        {
            // Removing before adding keeps exactly one subscription when the key changes several
            // times on the same element.
            e.Loaded -= OnAttachedTargetLoaded;
            e.Loaded += OnAttachedTargetLoaded;
        }

        /// <summary>
        /// Surface side of the pairing: finds the tools element that names this surface and links
        /// them only if that tools element has no DrawTarget yet, so a link already made from the
        /// tools side is kept. No Unloaded handler is attached on this side.
        /// </summary>
        private static void OnAttachedTargetLoaded(object sender, RoutedEventArgs e)
        {
            DependencyObject s = sender as DependencyObject;
            DependencyObject baseObj = FindOrigion(s);
            if (baseObj != null)
            {
                IDrawSource m = s as IDrawSource;
                IDrawTools base_ = baseObj as IDrawTools;
                if (m == null || base_ == null)
                { return; }
                if (base_.DrawTarget == null)
                {
                    base_.DrawTarget = m;
                    _bindings[baseObj] = s;
                }
            }            
        }

        /// <summary>
        /// An empty or unset DrawTargetContext returns null, so no search is made for an element
        /// without a key.
        /// </summary>
        private static DependencyObject FindOrigion(DependencyObject d)
        {
            string selfKey = GetDrawTargetContext(d);
            string rootKey = GetDrawRelativeRoot(d);
            if (string.IsNullOrEmpty(selfKey))
            {
                return null;
            }
            DependencyObject t = FindOrigion(d, selfKey, rootKey);
            if (t == null)
            {
                return null;
            }
            return t;
        }

        private static DependencyObject FindOrigion(DependencyObject d, string origion, string root)
        {
            if (string.IsNullOrEmpty(origion))
            { return null; }
            DependencyObject rootResult = null;
            // With no DrawRelativeRoot the scope comes from VisualTree.FindTopElement; with one,
            // it is the element VisualTree.FindParentElementByCriteria returns for the test that
            // its DrawRelativeRootContext equals that string, e.g. DrawRelativeRoot "Editor" looks
            // for DrawRelativeRootContext "Editor".
            if (string.IsNullOrEmpty(root))
            {
                rootResult = VisualTree.FindTopElement(d as FrameworkElement);
            }
            else
            {
                rootResult =
                    VisualTree.FindParentElementByCriteria(d, delegate(DependencyObject p) { return GetDrawRelativeRootContext(p) == root; });
            }
            if (rootResult == null)
            { return null; }
            // String == is an ordinal, case-sensitive comparison, so "Canvas1" does not match
            // "canvas1".
            DependencyObject result =
                VisualTree.FindChildElementByCriteria(rootResult,
                                                      delegate(DependencyObject p) { return GetDrawTarget(p) == origion; });
            return result;
        }

        /// <summary>
        /// Key placed on the tools element, naming the surface it should drive. Its change handler
        /// arms both Loaded and Unloaded, so this side both makes and undoes links.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public static readonly DependencyProperty DrawTargetProperty =
            DependencyProperty.RegisterAttached("DrawTarget", typeof(string), typeof(BraverenDrawManager),
                                                new PropertyMetadata(string.Empty, DrawTargetChanged));

        public static string GetDrawTarget(DependencyObject obj)
        {
            if (obj == null)
                return null;
            return (string)(obj.GetValue(DrawTargetProperty));
        }

        public static void SetDrawTarget(DependencyObject obj, string value)
        {
            obj.SetValue(DrawTargetProperty, value);
        }

        public static void DrawTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement s = d as FrameworkElement;
            if (s == null)
            { return; }
            AddHandlers(s);
        }

        /// <summary>
        /// Read from the element doing the search; with no default metadata it stays null until
        /// set, which selects the top-element search.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public static readonly DependencyProperty DrawRelativeRootProperty =
            DependencyProperty.RegisterAttached("DrawRelativeRoot", typeof(string), typeof(BraverenDrawManager));

        public static string GetDrawRelativeRoot(DependencyObject obj)
        {
            if (obj == null)
                return null;
            return (string)(obj.GetValue(DrawRelativeRootProperty));
        }

        public static void SetDrawRelativeRoot(DependencyObject obj, string value)
        {
            obj.SetValue(DrawRelativeRootProperty, value);
        }

        /// <summary>
        /// When true on a tools element, its Unloaded handler returns early, so its DrawTarget and
        /// its _bindings entry survive the unload.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public static readonly DependencyProperty KeepBindingProperty =
            DependencyProperty.RegisterAttached("KeepBinding", typeof(bool), typeof(BraverenDrawManager),
                                                new PropertyMetadata(false));

        public static bool GetKeepBinding(DependencyObject obj)
        {
            if (obj == null)
                return false;
            return (bool)(obj.GetValue(KeepBindingProperty));
        }

        public static void SetKeepBinding(DependencyObject obj, bool value)
        {
            obj.SetValue(KeepBindingProperty, value);
        }

        [Localizability(LocalizationCategory.NeverLocalize)]
        public static readonly DependencyProperty DrawRelativeRootContextProperty =
            DependencyProperty.RegisterAttached("DrawRelativeRootContext", typeof(string), typeof(BraverenDrawManager));

        public static string GetDrawRelativeRootContext(DependencyObject obj)
        {
            if (obj == null)
                return null;
            return (string)(obj.GetValue(DrawRelativeRootContextProperty));
        }

        public static void SetDrawRelativeRootContext(DependencyObject obj, string value)
        {
            obj.SetValue(DrawRelativeRootContextProperty, value);
        }

        /// <summary>
        /// Maps each linked tools element to its surface; entries are added by both Loaded handlers
        /// and removed only by RemoveBinding.
        /// </summary>
        private static Dictionary<DependencyObject, DependencyObject> _bindings = new Dictionary<DependencyObject, DependencyObject>();

        private static void AddHandlers(FrameworkElement e)
        {
            e.Loaded -= OnAttachedObjectLoaded;
            e.Loaded += OnAttachedObjectLoaded;
            e.Unloaded -= OnAttachedObjectUnLoaded;
            e.Unloaded += OnAttachedObjectUnLoaded;
        }

        /// <summary>
        /// The lookup runs again on every load: a match overwrites DrawTarget unconditionally,
        /// unlike the surface side, and no match clears any earlier link recorded for this element.
        /// </summary>
        private static void OnAttachedObjectLoaded(object sender, RoutedEventArgs e)
        {
            DependencyObject s = sender as DependencyObject;
            if (s == null)
            { return; }
            DependencyObject targetElement = FindTarget(s);
            if (targetElement == null)
            { RemoveBinding(s); return; }
            AddBinding(s, targetElement);
        }

        private static void OnAttachedObjectUnLoaded(object sender, RoutedEventArgs e)
        {
            DependencyObject s = sender as DependencyObject;
            if (s == null)
            { return; }
            if (GetKeepBinding(s))
            { return; }
            RemoveBinding(s);
        }

        /// <summary>
        /// DrawTarget is cleared only if the recorded partner is an IDrawSource and this element an
        /// IDrawTools, but an existing entry is removed in every case.
        /// </summary>
        private static void RemoveBinding(DependencyObject d)
        {
            if (!_bindings.ContainsKey(d))
            { return; }
            IDrawSource target = _bindings[d] as IDrawSource;
            IDrawTools origion = d as IDrawTools;
            if (target != null && origion != null)
            {
                // ContBinding sets DrawTarget to null; for DrawingToolsBase that setter also
                // unsubscribes from the surface's mouse events.
                ContBinding(origion, target);
            }
            _bindings.Remove(d);
        }

        private static void AddBinding(DependencyObject origion, DependencyObject target)
        {
            IDrawSource s = target as IDrawSource;
            IDrawTools t = origion as IDrawTools;
            if (s == null || t == null)
            { return; }
            Binding(t, s);
            _bindings[origion] = target;
        }

        private static void Binding(IDrawTools t, IDrawSource s)
        {
            if (t == null || s == null)
            { return; }
            t.DrawTarget = s;
        }

        private static void ContBinding(IDrawTools t, IDrawSource s)
        {
            if (t == null || s == null)
            { return; }
            t.DrawTarget = null;
        }

        private static DependencyObject FindTarget(DependencyObject d)
        {
            string selfTarget = GetDrawTarget(d);
            string rootKey = GetDrawRelativeRoot(d);
            if (string.IsNullOrEmpty(selfTarget))
            {
                return null;
            }
            DependencyObject t = FindTarget(d, selfTarget, rootKey);
            if (t == null)
            {
                return null;
            }
            return t;
        }

        /// <summary>
        /// Mirrors FindOrigion with the keys swapped: this element's DrawTarget is matched against
        /// descendants' DrawTargetContext.
        /// </summary>
        private static DependencyObject FindTarget(DependencyObject d, string target, string root)
        {
            if (string.IsNullOrEmpty(target))
            { return null; }
            DependencyObject rootResult = null;
            if (string.IsNullOrEmpty(root))
            {
                rootResult = VisualTree.FindTopElement(d as FrameworkElement);
            }
            else
            {
                rootResult =
                    VisualTree.FindParentElementByCriteria(d, delegate(DependencyObject p) { return GetDrawRelativeRootContext(p) == root; });
            }
            if (rootResult == null)
            { return null; }
            DependencyObject result =
                VisualTree.FindChildElementByCriteria(rootResult, delegate(DependencyObject p) { return GetDrawTargetContext(p) == target; });
            return result;
        }
    }

    public static class DrawHelper
    {
        /// <summary>
        /// 计算垂点
        /// </summary>
        /// <param name="segmentP1">线段起点</param>
        /// <param name="segmentP2">线段终点</param>
        /// <param name="p3">垂点到线段画垂线，此点为垂线的另外一个点</param>
        /// <returns>垂点</returns>
        public static Point CalcProject(Point segmentP1, Point segmentP2, Point p3)
        {
            // The dot product P1P3·P1P2 tells how far along P1P2 the foot lies: at or below zero
            // it is before P1, at or above |P1P2|² it is past P2, otherwise the foot is P1 +
            // (dot/|P1P2|²)·P1P2. Example: P1=(0,0), P2=(10,0), p3=(4,3) gives dot 40, lenSquare
            // 100, foot (4,0); p3=(12,1) gives dot 120 ≥ 100, so P2 is returned.
            Vector P1P3 = p3 - segmentP1;
            Vector P1P2 = segmentP2 - segmentP1;

            // A zero-length segment gives dot 0 and returns segmentP1 before any division by
            // lenSquare.
            double dotResult = Vector.Multiply(P1P3, P1P2);
            //说明垂点在线段的起点外侧
            if (dotResult <= 0)
                return segmentP1;
            //线段长度平方
            double lenSquare = Vector.Multiply(P1P2, P1P2);
            //说明垂点在线段的终点外侧
            if (lenSquare <= dotResult)
                return segmentP2;
            //计算垂点
            return segmentP1 + (dotResult / lenSquare) * P1P2;
        }

        public static double CalcDistance(Point segmentP1, Point segmentP2, Point p3)
        {
            // Shortest distance from p3 to the segment: the distance to an endpoint when p3 lies
            // beyond it, otherwise the perpendicular height |P1P2 × P1P3| / |P1P2|.
            Vector P1P2 = segmentP2 - segmentP1;
            Vector P1P3 = p3 - segmentP1;
            Vector P2P3 = p3 - segmentP2;

            //如果是钝角
            if (Vector.Multiply(P1P2, P1P3) <= 0)
                return P1P3.Length;
            //如果是钝角
            if (Vector.Multiply(P1P2, P2P3) >= 0)
                return P2P3.Length;

            // Example: P1=(0,0), P2=(10,0), p3=(4,3): P1P2·P1P3=40>0 and P1P2·P2P3=-60<0, so the
            // result is |10·3-0·4|/10 = 3. A zero-length segment never reaches this line, since
            // its first dot product is 0.
            return Math.Abs(Vector.CrossProduct(P1P2, P1P3) / P1P2.Length);
        }

        #region Utils
        /// <summary>
        /// Alpha is not shown; each component is formatted with the invariant culture, e.g. pure
        /// red gives "R:255 G:0 B:0".
        /// </summary>
        public static string ColorToDisplay(Color value)
        {
            return string.Format("R:{0} G:{1} B:{2}", value.R.ToString(CultureInfo.InvariantCulture),
                                 value.G.ToString(CultureInfo.InvariantCulture),
                                 value.B.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The value is narrowed to float, then given two decimals with a '.' separator, e.g.
        /// 3.14159 gives "3.14" and 2 gives "2.00".
        /// </summary>
        public static string DoubleForDisplay(double value)
        {
            return ((float)value).ToString("f2", CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
