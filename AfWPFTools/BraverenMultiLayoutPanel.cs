using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Panel that stacks its children as a pile, either staggered by a fixed offset or centred with
	/// random rotation.
	/// </summary>
	public class BraverenMultiLayoutPanel : Panel
	{
		private const double _cMaxRandomPileRotate = 15.0;

		// how much to move the origin of one sheet in the pile over relative to the last.
		// When just stacking the sheets on top of one another the origin stays in the same place,
		// so we get a perfect pyramid with the bottom sheet covering all the other sheets.
		// By moving the origin over for each successive sheet we stagger the sheets, resulting
		// in the appearance of an fanning out stack.
		private const double _PileOffsetX = 5.0;
		private const double _PileOffsetY = 5.0;

		#region Dependency Properties

		public static readonly DependencyProperty LayoutTypeProperty =
			DependencyProperty.Register(
				"LayoutType",
				typeof(LayoutType),
				typeof(BraverenMultiLayoutPanel),
				new FrameworkPropertyMetadata(LayoutType.Pile,
					 FrameworkPropertyMetadataOptions.AffectsMeasure |
					 FrameworkPropertyMetadataOptions.AffectsArrange));

		#endregion

		#region Layout

		// how the child elements are to be arranged in this BraverenMultiLayoutPanel

		public LayoutType LayoutType
		{
			get { return (LayoutType)GetValue(LayoutTypeProperty); }
			set { SetValue(LayoutTypeProperty, value); }
		}

		#endregion

		// Measure the children.
		// Return the size you computed as the layout computation.
		protected override Size MeasureOverride(Size constraint)
		{
			// First we need the constraint for measuring our children
			Size measureSize = constraint;
			double maxChildWidth = 0.0;
			double maxChildHeight = 0.0;

			Size desiredSize = new Size();
			switch (LayoutType)
			{
				case LayoutType.Pile:
					// first measure children and record max desired child sizes
					UIElementCollection children = base.InternalChildren;
					foreach (UIElement child in children)
					{
						child.Measure(measureSize);
						Size childDesiredSize = child.DesiredSize;
						maxChildWidth = Math.Max(maxChildWidth, childDesiredSize.Width);
						maxChildHeight = Math.Max(maxChildHeight, childDesiredSize.Height);
					}
					// we whill layout our childern such that the lower elements stick out and we see stacked
					// paper. To fit them in nicely we extend our desired size by offset*childCount
					// so that the children will fit
					int count = children.Count;

					// A pile of 4 children at most 100 x 60 asks for 115 x 75: three steps of 5 in
					// each direction.
					desiredSize.Width = maxChildWidth;
					desiredSize.Height = maxChildHeight;

					if (count > 1)
					{
						desiredSize.Width += ((count - 1) * _PileOffsetX);
						desiredSize.Height += ((count - 1) * _PileOffsetY);
					}

					break;

				case LayoutType.RandomPile:
					// first measure children and record max desired child sizes
					children = base.InternalChildren;
					foreach (UIElement child in children)
					{
						child.Measure(measureSize);
						Size childDesiredSize = child.DesiredSize;
						maxChildWidth = Math.Max(maxChildWidth, childDesiredSize.Width);
						maxChildHeight = Math.Max(maxChildHeight, childDesiredSize.Height);
					}

					desiredSize.Width = maxChildWidth;
					desiredSize.Height = maxChildHeight;

					if (children.Count > 1)
					{
						// Uses the bounding box of the largest child turned by plus and minus 15
						// degrees. With 100 x 60 at +15 degrees the width works out to about 81
						// and the height to about 84, so 100 x 84 is requested.
						double halfWidth = desiredSize.Width / 2.0;
						double halfHeight = desiredSize.Height / 2.0;
						double minRadian = (_cMaxRandomPileRotate * (Math.PI / 180.0));
						double newWidth = 2.0 * (Math.Cos(minRadian) * halfWidth - Math.Sin(minRadian) * halfHeight);
						double newHeight = 2.0 * ((Math.Sin(minRadian) * halfWidth) + (Math.Cos(minRadian) * halfHeight));
						desiredSize.Width = Math.Max(desiredSize.Width, newWidth);
						desiredSize.Height = Math.Max(desiredSize.Height, newHeight);
						newWidth = 2.0 * (Math.Cos(-minRadian) * halfWidth - Math.Sin(-minRadian) * halfHeight);
						newHeight = 2.0 * ((Math.Sin(-minRadian) * halfWidth) + (Math.Cos(-minRadian) * halfHeight));
						desiredSize.Width = Math.Max(desiredSize.Width, newWidth);
						desiredSize.Height = Math.Max(desiredSize.Height, newHeight);
					}

					break;
			}

			return desiredSize;
		}

		// Arrange the children.
		// Return the final size.
		protected override Size ArrangeOverride(Size finalSize)
		{
			// ArrangeOverride is passed essentially what we return as our desired size, 
			// however we are free to stick the children wherever.

			// The important thing to consider is the final size.  If we dont return the required size (DesiredSize)
			// we can cause a clipping artifact.  This is an important concept to understand both as a panel designer
			// and more importantly as a user, which is how much space the panel really requires.  For example if a
			// user sticks a child item which is much larger than what the panel eventually requires, and our panel
			// is one of those greedy panels which takes all the space it is offered, you may end up with a clipped 
			// child even though you technically have all the space you need.  To avoid problems like this, it is 
			// important to only accumulate what you think is required in your MeasureOverride method.  In this sample 
			// we accumulate the max of child's desired sizes and only request that.  This helps keeps us safe.

			// first we need the children
			UIElementCollection children = Children;

			LayoutType layoutType = LayoutType;
			Rect runningRect = new Rect(0, 0, 0, 0);

			Point center = VisualObjectAlign.CenterPoint(finalSize);

			int count = children.Count;

			switch (layoutType)
			{
				case LayoutType.Pile:
					// Now we want to arrange the children on top of each other sorted by
					// bottom left alignment. The last item must sit on the bottom
					runningRect = new Rect(0, 0, 0, 0); // for last element
					// Iterates from the last child, which gets the origin, to the first, which is
					// offset furthest and drawn on top.
					for (int i = count - 1; i >= 0; i--)
					{
						UIElement child = children[i];
						child.Arrange(new Rect(runningRect.Location, child.DesiredSize));
						runningRect.Offset(_PileOffsetX, _PileOffsetY);
					}
					break;
				case LayoutType.RandomPile:
					{
						// A new Random on every arrange means the angles change whenever the
						// layout runs again.
						Random rand = new Random();
						double rotateAmount = 0;

						for (int i = count - 1; i >= 0; i--)
						{
							UIElement child = children[i];
							RotateTransform transform = null;

							// The rotation is created only once per child; later passes expect the
							// first transform of an existing TransformGroup to be a
							// RotateTransform.
							TransformGroup childTransform = child.RenderTransform as TransformGroup;
							if (childTransform == null)
							{
								childTransform = new TransformGroup();
								transform = new RotateTransform();
								child.RenderTransformOrigin = new Point(.5d, .5d);
								child.RenderTransform = childTransform;
								childTransform.Children.Add(transform);
							}
							else
							{
								transform = childTransform.Children[0] as RotateTransform;
							}
							child.Arrange(VisualObjectAlign.CenterOverPoint(child.DesiredSize, center));
							// The bottom child is never rotated; later children get a whole-degree
							// angle from -15 to 14 drawn on the step before.
							transform.Angle = rotateAmount;

							rotateAmount = rand.Next(30) - _cMaxRandomPileRotate;
						}
					}
					break;
			}

			return finalSize;
		}
	}
}
