/*
 * Sizes an image from its bitmap's pixel dimensions, converted to the device-independent units of
 * the window it is shown in, when IsDpiIndependent is set. Measure and arrange both call one size
 * calculation, which then applies the Stretch and StretchDirection rules. Otherwise the base Image
 * layout is used unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace Braveren.AppFramework.WPF
{
	public class BraverenImage : Image
	{
		/// <summary>
		/// Defaults to false; a change invalidates measure and arrange, so the new sizing takes
		/// effect on the next layout pass.
		/// </summary>
		public static readonly DependencyProperty IsDpiIndependentProperty =
		DependencyProperty.Register("IsDpiIndependent", typeof(bool), typeof(BraverenImage),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

		public bool IsDpiIndependent
		{
			get { return (bool)GetValue(IsDpiIndependentProperty); }
			set { SetValue(IsDpiIndependentProperty, value); }
		}


		protected override Size MeasureOverride(Size constraint)
		{
			// Non-bitmap sources have no pixel size, so they fall back to the base layout.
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

			// Arrange returns the same computed size as measure rather than the offered
			// arrangeSize, so both passes agree.
			return this.CalcDpiIndependentSize(arrangeSize);
		}

		private Size CalcDpiIndependentSize(Size availableSize)
		{
			Size result = new Size();

			BitmapSource source = this.Source as BitmapSource;
			HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual(this);
			// An element not yet connected to a window has no presentation source, so it measures
			// as zero size.
			if (source == null || hwndSource == null)
			{
				return result;
			}

			Point imageSize = new Point(source.PixelWidth, source.PixelHeight);

			// Converts device pixels to DIPs: a 200x100 bitmap on a 144 DPI display becomes
			// 133.3x66.7.
			imageSize = hwndSource.CompositionTarget.TransformFromDevice.Transform(imageSize);

			result = new Size(imageSize.X, imageSize.Y);

			Stretch stretch = this.Stretch;
			StretchDirection stretchDirection = this.StretchDirection;

			double scaleX = 1.0;
			double scaleY = 1.0;

			bool widthBounded = !double.IsPositiveInfinity(availableSize.Width);
			bool heightBounded = !double.IsPositiveInfinity(availableSize.Height);

			// Stretch.None, or a constraint unbounded on both axes, keeps scale 1 so the natural
			// DIP size is used.
			if ((stretch == Stretch.Uniform ||
				stretch == Stretch.UniformToFill ||
				stretch == Stretch.Fill) &&
				(widthBounded || heightBounded))
			{
				// A zero-size image gets scale 0 instead of dividing by zero.
				scaleX = (DoubleUtil.IsZero(result.Width) ? 0.0 : (availableSize.Width / result.Width));
				scaleY = (DoubleUtil.IsZero(result.Height) ? 0.0 : (availableSize.Height / result.Height));

				// The unbounded axis has an infinite ratio, so it copies the bounded axis's ratio
				// and the aspect is kept.
				if (!widthBounded)
				{
					scaleX = scaleY;
				}
				else if (!heightBounded)
				{
					scaleY = scaleX;
				}
				else
				{
					switch (stretch)
					{
						// Example: 133.3x66.7 in 100x100 gives ratios 0.75 and 1.5; Uniform takes
						// 0.75 for 100x50, UniformToFill takes 1.5 for 200x100, and Fill keeps
						// both ratios.
						case Stretch.Uniform:
							{
								double scale = ((scaleX < scaleY) ? scaleX : scaleY);
								scaleY = (scaleX = scale);
							}
							break;
						case Stretch.UniformToFill:
							{
								double scale = ((scaleX > scaleY) ? scaleX : scaleY);
								scaleY = (scaleX = scale);
							}
							break;
					}
				}
			}


			// UpOnly forbids shrinking and DownOnly forbids enlarging; Both leaves the scales as
			// computed.
			switch (stretchDirection)
			{
				case StretchDirection.UpOnly:
					if (scaleX < 1.0)
					{
						scaleX = 1.0;
					}

					if (scaleY < 1.0)
					{
						scaleY = 1.0;
					}
					break;
				case StretchDirection.DownOnly:
					if (scaleX > 1.0)
					{
						scaleX = 1.0;
					}

					if (scaleY > 1.0)
					{
						scaleY = 1.0;
					}
					break;
			}

			return new Size(result.Width * scaleX, result.Height * scaleY);
		}
	}
}
