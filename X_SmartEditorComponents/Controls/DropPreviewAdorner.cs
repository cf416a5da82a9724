/*
 * Draws a single child element in the adorner layer over an adorned element, shifted by Left and
 * Top. The child is measured and arranged at the adorner's size. The offset is added to the
 * layer's own transform in GetDesiredTransform, not applied through layout.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    /// <summary>
    /// Shows an element (the insertion cursor) over the adorned element, at Left/Top in the adorned
    /// element's coordinates.
    /// </summary>
    public class DropPreviewAdorner : Adorner
    {
        private readonly UIElement _child;
        private readonly AdornerLayer _layer;
        private double _left;
        private double _top;

        public DropPreviewAdorner(UIElement child, UIElement adornedElement, AdornerLayer layer)
            : base(adornedElement)
        {
            _child = child;
            _layer = layer;
            // Keeps the adorner from catching hit tests, so drag events reach the element
            // underneath.
            IsHitTestVisible = false;
            AddVisualChild(_child);
        }

        public double Left
        {
            get { return _left; }
            // Updating the layer makes it ask for GetDesiredTransform again, so the child moves at
            // once.
            set { _left = value; _layer.Update(AdornedElement); }
        }

        public double Top
        {
            get { return _top; }
            set { _top = value; _layer.Update(AdornedElement); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // Added after the layer's own transform. For example, Left 10 and Top 0 move the child
            // 10 units to the right.
            result.Children.Add(new TranslateTransform(_left, _top));
            return result;
        }
    }
}
