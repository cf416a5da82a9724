using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Shows a DropFeedbackControl over the adorned element: sized like the element when
    /// MatchAttachedElementSize, at TopLeft within it, clipped to the container's bounds when
    /// ClipToContainer. With ControlDropFlags.UseElementAdoner it lives in the element's own
    /// adorner layer, otherwise in the container's.
    /// </summary>
    internal class DropFeedbackAdorner : Adorner
    {
        private readonly DropFeedbackControl _Control;
        private readonly UIElement _Container;
        private readonly bool _MatchSize;
        private readonly bool _ClipToContainer;
        private readonly ControlDropFlags _ControlDropFlags;
        private AdornerLayer _Layer;
        private Point _TopLeft;

        public DropFeedbackAdorner(DropFeedbackControl control, UIElement adornedElement, UIElement container,
                                   bool matchAttachedElementSize, bool clipToContainer, ControlDropFlags controlDropFlags)
            : base(adornedElement)
        {
            _Control = control;
            _Container = container;
            _MatchSize = matchAttachedElementSize;
            _ClipToContainer = clipToContainer;
            _ControlDropFlags = controlDropFlags;
            // Hit testing stays off so drag and mouse events pass through the feedback to the
            // elements under it, including the drop target itself.
            IsHitTestVisible = false;
            // The control is a visual child of this adorner only; VisualChildrenCount and
            // GetVisualChild must keep reporting it as the one child.
            AddVisualChild(_Control);
        }

        public Point TopLeft
        {
            get { return _TopLeft; }
            set
            {
                _TopLeft = value;
                UpdateAdorner();
            }
        }

        public void Attach()
        {
            // Without a container, the element's own layer is the only one to use.
            UIElement layerOwner = ((_ControlDropFlags & ControlDropFlags.UseElementAdoner) != 0 || _Container == null) ? AdornedElement : _Container;
            _Layer = AdornerLayer.GetAdornerLayer(layerOwner);
            // This is null when there is no adorner layer above the owner; nothing is then shown
            // and Detach does nothing.
            if (_Layer != null)
            {
                _Layer.Add(this);
            }
        }

        public void Detach()
        {
            if (_Layer != null)
            {
                _Layer.Remove(this);
                _Layer = null;
            }
        }

        public void UpdateAdorner()
        {
            // Measure runs again for a new TopLeft or size, and the layer re-places the adorners
            // of the element.
            InvalidateMeasure();
            if (_Layer != null)
            {
                _Layer.Update(AdornedElement);
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _Control;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Matching the size ignores the constraint: the control gets the element's current
            // RenderSize.
            Size size = _MatchSize ? AdornedElement.RenderSize : constraint;
            _Control.Measure(size);
            return _MatchSize ? AdornedElement.RenderSize : _Control.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = _MatchSize ? AdornedElement.RenderSize : _Control.DesiredSize;
            _Control.Arrange(new Rect(_TopLeft, size));
            return finalSize;
        }

        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (_ClipToContainer && _Container != null)
            {
                // Adorner coordinates are those of the adorned element, so the container's bounds
                // are mapped into them. Without a transform no clip is set.
                GeneralTransform toAdorned = _Container.TransformToDescendant(AdornedElement);
                if (toAdorned != null)
                {
                    return new RectangleGeometry(toAdorned.TransformBounds(new Rect(_Container.RenderSize)));
                }
            }
            return base.GetLayoutClip(layoutSlotSize);
        }
    }
}
