/*
 * Declares a ScrollViewer subclass that owns four attached dependency properties: the auto-tooltip
 * placement and the auto-tooltip content of its horizontal and vertical scroll bars. They can be
 * set on the viewer itself through its CLR wrappers, or on any DependencyObject through the static
 * Get and Set accessors. When the viewer is created by another control's template, OnApplyTemplate
 * binds the two content properties to the same properties on that templated parent, so an outer
 * control can pass tooltip content through. The placement properties are never bound this way and
 * must be set directly or by a style.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Scroll viewer that carries auto-tooltip placement and content for its horizontal and
    /// vertical scroll bars, so a style or an outer element can set them once for the template's
    /// BraverenScrollBar parts.
    /// </summary>
    [Localizability(LocalizationCategory.Ignore)]
    [TemplatePart(Name = "PART_HorizontalScrollBar", Type = typeof(BraverenScrollBar))]
    [TemplatePart(Name = "PART_VerticalScrollBar", Type = typeof(BraverenScrollBar))]
    [TemplatePart(Name = "PART_ScrollContentPresenter", Type = typeof(ScrollContentPresenter))]
    public class BraverenScrollViewer : ScrollViewer
    {
        /// <summary>
        /// These are attached rather than plain properties, so the same keys can be set on elements
        /// that are not scroll viewers. One such element is the control whose template hosts this
        /// viewer, which BindToTemplatedParent then reads.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarAutoToolTipPlacementProperty;
        public static readonly DependencyProperty HorizontalScrollBarAutoToolTipContentProperty;
        public static readonly DependencyProperty VerticalScrollBarAutoToolTipPlacementProperty;
        public static readonly DependencyProperty VerticalScrollBarAutoToolTipContentProperty;

        static BraverenScrollViewer()
        {
            // Placement defaults to AutoToolTipPlacement.None and content defaults to null. No
            // metadata flag makes either value inherit down the tree, so a value only reaches
            // another element through an explicit binding such as the one added in
            // OnApplyTemplate.
            HorizontalScrollBarAutoToolTipPlacementProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarAutoToolTipPlacement", typeof(AutoToolTipPlacement), typeof(BraverenScrollViewer), new FrameworkPropertyMetadata(AutoToolTipPlacement.None));
            HorizontalScrollBarAutoToolTipContentProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarAutoToolTipContent", typeof(object), typeof(BraverenScrollViewer), new FrameworkPropertyMetadata(null));

            VerticalScrollBarAutoToolTipPlacementProperty = DependencyProperty.RegisterAttached("VerticalScrollBarAutoToolTipPlacement", typeof(AutoToolTipPlacement), typeof(BraverenScrollViewer), new FrameworkPropertyMetadata(AutoToolTipPlacement.None));
            VerticalScrollBarAutoToolTipContentProperty = DependencyProperty.RegisterAttached("VerticalScrollBarAutoToolTipContent", typeof(object), typeof(BraverenScrollViewer), new FrameworkPropertyMetadata(null));

            // Without this override the control would keep using the plain ScrollViewer style and
            // the PART_ scroll bars would not be BraverenScrollBar instances.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenScrollViewer), (PropertyMetadata)new FrameworkPropertyMetadata(typeof(BraverenScrollViewer)));
        }

        /// <summary>
        /// Instance wrappers over the attached properties, read and written on this viewer. Style
        /// setters, bindings on the viewer and the static accessors below all share one stored
        /// value.
        /// </summary>
        public AutoToolTipPlacement HorizontalScrollBarAutoToolTipPlacement
        {
            get
            {
                return (AutoToolTipPlacement)GetValue(HorizontalScrollBarAutoToolTipPlacementProperty);
            }
            set
            {
                SetValue(HorizontalScrollBarAutoToolTipPlacementProperty, value);
            }
        }
        public object HorizontalScrollBarAutoToolTipContent
        {
            get
            {
                return GetValue(HorizontalScrollBarAutoToolTipContentProperty);
            }
            set
            {
                SetValue(HorizontalScrollBarAutoToolTipContentProperty, value);
            }
        }

        public AutoToolTipPlacement VerticalScrollBarAutoToolTipPlacement
        {
            get
            {
                return (AutoToolTipPlacement)GetValue(VerticalScrollBarAutoToolTipPlacementProperty);
            }
            set
            {
                SetValue(VerticalScrollBarAutoToolTipPlacementProperty, value);
            }
        }
        public object VerticalScrollBarAutoToolTipContent
        {
            get
            {
                return GetValue(VerticalScrollBarAutoToolTipContentProperty);
            }
            set
            {
                SetValue(VerticalScrollBarAutoToolTipContentProperty, value);
            }
        }

        /// <summary>
        /// Static accessors for the attached form. Each one rejects a null element with
        /// ArgumentNullException before it touches the property system.
        /// </summary>
        public static AutoToolTipPlacement GetHorizontalScrollBarAutoToolTipPlacement(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (AutoToolTipPlacement)element.GetValue(HorizontalScrollBarAutoToolTipPlacementProperty);
        }

        public static void SetHorizontalScrollBarAutoToolTipPlacement(DependencyObject element, AutoToolTipPlacement placement)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(HorizontalScrollBarAutoToolTipPlacementProperty, placement);
        }

        public static object GetHorizontalScrollBarAutoToolTipContent(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return element.GetValue(HorizontalScrollBarAutoToolTipContentProperty);
        }

        public static void SetHorizontalScrollBarAutoToolTipContent(DependencyObject element, object content)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(HorizontalScrollBarAutoToolTipContentProperty, content);
        }

        public static object GetVerticalScrollBarAutoToolPlacement(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (AutoToolTipPlacement)element.GetValue(VerticalScrollBarAutoToolTipPlacementProperty);
        }

        public static void SetVerticalScrollBarAutoToolTipPlacement(DependencyObject element, AutoToolTipPlacement placement)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(VerticalScrollBarAutoToolTipPlacementProperty, placement);
        }

        public static object GetVerticalScrollBarAutoToolTipContent(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return element.GetValue(VerticalScrollBarAutoToolTipContentProperty);
        }

        public static void SetVerticalScrollBarAutoToolTipContent(DependencyObject element, object content)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(VerticalScrollBarAutoToolTipContentProperty, content);
        }

        public override void OnApplyTemplate()
        {
            // Bindings are added only when TemplatedParent is set, that is, when this viewer was
            // created by another control's template. A standalone viewer keeps whatever values it
            // was given.
            if (TemplatedParent != null)
            {
                BindToTemplatedParent(BraverenScrollViewer.HorizontalScrollBarAutoToolTipContentProperty);
                BindToTemplatedParent(BraverenScrollViewer.VerticalScrollBarAutoToolTipContentProperty);
            }
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Binds property on this viewer to the same property on the templated parent. The path is
        /// built from the DependencyProperty object, so it resolves the attached property on the
        /// parent even when the parent is not a BraverenScrollViewer; a parent that never set it
        /// yields the default, null.
        /// </summary>
        private void BindToTemplatedParent(DependencyProperty property)
        {
            // The binding is created only when ControlHelper.HasDefaultValue returns true for this
            // property on this element.
            if (ControlHelper.HasDefaultValue(property, this, this, null))
            {
                Binding b = new Binding();
                b.RelativeSource = RelativeSource.TemplatedParent;
                b.Path = new PropertyPath(property);
                SetBinding(property, b);
            }
        }
    }
}
