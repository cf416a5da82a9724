using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Image that can lay out a bitmap at its pixel size in device pixels instead of its
	/// DPI-derived size, still applying Stretch and StretchDirection.
	/// </summary>
	public class BraverenImage : Image
	{
		public static readonly DependencyProperty IsDpiIndependentProperty =
		DependencyProperty.Register("IsDpiIndependent", typeof(bool), typeof(BraverenImage),
			new FrameworkPropertyMetadata((bool)false, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

		public bool IsDpiIndependent
		{
			get { return (bool)GetValue(IsDpiIndependentProperty); }
			set { SetValue(IsDpiIndependentProperty, value); }
		}


		protected override Size MeasureOverride(Size constraint)
		{
			if ((!this.IsDpiIndependent) || (this.Source is BitmapSource) == false)
			{
				return base.MeasureOverride(constraint);
			}

			return this.CalcDpiIndependentSize(constraint);
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			if ((!this.IsDpiIndependent) || (this.Source is BitmapSource) == false)
				return base.ArrangeOverride(arrangeSize);

			// Arrange returns the same computed size as measure, not the arranged slot.
			return this.CalcDpiIndependentSize(arrangeSize);
		}

		private Size CalcDpiIndependentSize(Size availableSize)
		{
			Size result = new Size();

			BitmapSource source = this.Source as BitmapSource;
			// Null until the control is in a window; layout then yields an empty size.
			HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual(this);
			if (source == null || hwndSource == null)
			{
				return result;
			}

			Point imageSize = new Point(source.PixelWidth, source.PixelHeight);

			// Converts device pixels to device-independent units, so at 144 DPI a 300-pixel-wide
			// bitmap becomes 200 units and covers 300 screen pixels.
			imageSize = hwndSource.CompositionTarget.TransformFromDevice.Transform(imageSize);

			result = new Size(imageSize.X, imageSize.Y);

			Stretch stretch = this.Stretch;
			StretchDirection stretchDirection = this.StretchDirection;

			double num = 1.0;
			double num2 = 1.0;

			bool flag = !double.IsPositiveInfinity(availableSize.Width);
			bool flag2 = !double.IsPositiveInfinity(availableSize.Height);

			if ((stretch == Stretch.Uniform ||
				stretch == Stretch.UniformToFill ||
				stretch == Stretch.Fill) &&
				(flag || flag2))
			{
				// A zero-pixel side gets factor 0 so the division never runs on zero.
				num = (DoubleUtil.IsZero(result.Width) ? 0.0 : (availableSize.Width / result.Width));
				num2 = (DoubleUtil.IsZero(result.Height) ? 0.0 : (availableSize.Height / result.Height));

				// With one unbounded side, the bounded side's factor is used for both, keeping the
				// aspect ratio whatever the stretch mode.
				if (!flag)
				{
					num = num2;
				}
				else if (!flag2)
				{
					num2 = num;
				}
				else
				{
					switch (stretch)
					{
						case Stretch.Uniform:
							{
								// Uniform takes the smaller factor so the whole image fits;
								// UniformToFill below takes the larger so it covers the space.
								double num3 = ((num < num2) ? num : num2);
								num2 = (num = num3);
							}
							break;
						case Stretch.UniformToFill:
							{
								double num3 = ((num > num2) ? num : num2);
								num2 = (num = num3);
							}
							break;
					}
				}
			}


			switch (stretchDirection)
			{
				case StretchDirection.UpOnly:
					if (num < 1.0)
					{
						num = 1.0;
					}

					if (num2 < 1.0)
					{
						num2 = 1.0;
					}
					break;
				case StretchDirection.DownOnly:
					if (num > 1.0)
					{
						num = 1.0;
					}

					if (num2 > 1.0)
					{
						num2 = 1.0;
					}
					break;
			}

			return new Size(result.Width * num, result.Height * num2);
		}
	}
}
