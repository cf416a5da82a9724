/*
 * Hosts one FrameworkElement as an adorner drawn over another element, so a ready-made control can
 * serve as the decoration. The constructor links the child into the adorner's logical and visual
 * trees, layout passes size the child and stretch it over the adorner, and Release undoes both
 * links.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public class FrameworkElementAdorner : Adorner
    {
        private FrameworkElement _childElement;

        public FrameworkElementAdorner(FrameworkElement childElement, FrameworkElement adornedElement)
            : base(adornedElement)
        {
            _childElement = childElement;
            // Both links are needed: the logical link carries inherited properties and resources
            // through the adorner, and the visual link makes the child render and take input.
            AddLogicalChild(_childElement);
            AddVisualChild(_childElement);
        }

        public void Release()
        {
            if (_childElement != null)
            {
                // Unlinking from both trees frees the child to take another parent; the null check
                // makes a second call do nothing.
                RemoveLogicalChild(_childElement);
                RemoveVisualChild(_childElement);
                _childElement = null;
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _childElement.Measure(constraint);
            // The adorner asks for the child's desired size; arrange then gives the child the
            // whole final size, starting at the adorner's origin.
            return _childElement.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _childElement.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return _childElement;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var childPresenter = new ArrayList { _childElement };
                return childPresenter.GetEnumerator();
            }
        }
    }
}
