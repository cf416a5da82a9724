using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;


namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Provides set of helper-methods to deal with common visual objects alignment and positioning task.
	/// </summary>
	public static class VisualObjectAlign
	{
		#region public methods

		/// <summary>
		/// Calculates size of an object, that is the same ratio to container size and
		/// as close to it in one dimension as possible.
		/// </summary>
		public static Size FillWithRatio( Size objectSize, Size containerSize )
		{
			// The larger ratio marks the dimension that touches the container, so the result fits
			// inside and keeps the aspect ratio, scaling up or down. Example: 400x200 into 100x100
			// gives ratios 4 and 2, so 100x50. Results are truncated to whole units; a zero
			// container side gives a zero result.
			double ratioW = (double) objectSize.Width / containerSize.Width;
			double ratioH = (double) objectSize.Height / containerSize.Height;

			double ratio = Math.Max( ratioW, ratioH );

			return new Size(
						(int)(objectSize.Width / ratio),
						(int)(objectSize.Height / ratio)
			   );
		}

		/// <summary>
		/// Calculates object's size that is same ratio to the object's container size and fits the
		/// container inside. Also centers it to the place that the container occupies.
		/// </summary>
		public static Rect FillWithRatio( Size objectSize, Rect containerRect )
		{
			Size size = FillWithRatio( objectSize, containerRect.Size );

			// Centres the fitted size in the container. Example: container at 10,20 sized 100x100
			// with a 100x50 fit gives a rect at 10,45.
			return new Rect(
					containerRect.Width / 2.0 - size.Width / 2 + containerRect.X,
					containerRect.Height / 2.0 - size.Height / 2 + containerRect.Y,
					size.Width,
					size.Height
					);
		}

		/// <summary>
		/// Calculates the center point for a given object's coordinates
		/// </summary>
		public static Point CenterPoint( Size objectSize )
		{
			return new Point( objectSize.Width / 2.0, objectSize.Height / 2.0 );
		}

		/// <summary>
		/// Calculates the center point for a given object's coordinates
		/// </summary>
		public static Point CenterPoint( Rect objectRect )
		{
			// Relative to the rect's own top-left: X and Y are not added, so a rect at 100,100
			// sized 20x20 gives 10,10.
			return new Point( objectRect.Width / 2.0, objectRect.Height / 2.0 );
		}

		/// <summary>
		/// Calculates coordinates that position a given object's size centered to a given point.
		/// </summary>
		public static Rect CenterOverPoint( Size objectSize, Point point )
		{
			return new Rect(
				point.X - objectSize.Width / 2.0,
				point.Y - objectSize.Height / 2.0,
				objectSize.Width,
				objectSize.Height
				);
		}

		/// <summary>
		/// Calculates coordinates that position a given object's rect centered to a given point.
		/// </summary>
		public static Rect CenterOverPoint( Rect objectRect, Point point )
		{
			return new Rect(
				point.X - objectRect.Width / 2.0,
				point.Y - objectRect.Height / 2.0,
				objectRect.Width,
				objectRect.Height
				);
		}

		/// <summary>
		/// Calculates coordinates that position a given object's rect centered over a given container rect.
		/// </summary>
		public static Rect CenterOverRect( Rect objectRect, Rect containerRect )
		{
			// Shifts that origin-relative centre by the container's position, so the result lies
			// over the container itself.
			return CenterOverPoint(
				objectRect,
				CenterPoint( containerRect ) + (Vector) containerRect.Location
				);
		}

		/// <summary>
		/// Moves the given point inside of the given rect.
		/// </summary>
		public static Point MoveInto( Point point, Rect containerRect )
		{
			Point resultPoint = point;

			// Edges are inclusive; a point on Right or Bottom stays where it is.
			if (resultPoint.X < containerRect.X)
				resultPoint.X = containerRect.X;
			else if (resultPoint.X > containerRect.Right)
				resultPoint.X = containerRect.Right;

			if (resultPoint.Y < containerRect.Y)
				resultPoint.Y = containerRect.Y;
			else if (resultPoint.Y > containerRect.Bottom)
				resultPoint.Y = containerRect.Bottom;

			return resultPoint;
		}

		/// <summary>
		/// Snaps the point to the device pixel.
		/// </summary>
		/// <param name="point">The point to snap.</param>
		/// <param name="source">The PresentationSource of the Window.</param>
		/// <returns>The snapped point.</returns>
		public static Point SnapToDevicePixels( PresentationSource source, Point point )
		{
			if (source == null)
				return point;

			Point pixelPt = source.CompositionTarget.TransformToDevice.Transform( point );
			// Math.Round goes to the nearest pixel, halves to even. Example at 1.5 scale: 10.3
			// becomes 15.45 pixels, then 15, then 10 units back.
			pixelPt.X = Math.Round( pixelPt.X ); //jump into next whole pixel
			pixelPt.Y = Math.Round( pixelPt.Y ); //jump into next whole pixel

			return source.CompositionTarget.TransformFromDevice.Transform( pixelPt ); //transform back to WPF units
		}

		/// <summary>
		/// SnapTo the device pixel for x and Y of the rect.
		/// </summary>
		/// <param name="rect">the rect to snap.</param>
		/// <param name="source">The PresentionSource of the Window</param>
		/// <returns>The snapped rect</returns>
		public static Rect SnapToDevicePixels( PresentationSource source, Rect rect )
		{
			if (source == null)
				return rect;
			Point np = SnapToDevicePixels( source, rect.Location );

			// Corners are snapped separately, so width and height can change by up to a pixel.
			Point nbr = SnapToDevicePixels( source, rect.BottomRight );
			return new Rect( np, nbr );
		}

		/// <summary>
		/// ConvertFromDevicePixels that is safe to use when PresentationSource is unavailable or not connected.
		/// </summary>
		/// <param name="source">The PresentionSource of the Window</param>
		/// <param name="rect">The device pixel rect</param>
		/// <returns>The resulting device-independent rect</returns>
		public static Rect ConvertFromDevicePixels( PresentationSource source, Rect rect )
		{
			// Without a source or composition target the rect comes back unchanged, still in its
			// input units.
			if (source == null || source.CompositionTarget == null)
				return rect;

			Matrix m = source.CompositionTarget.TransformFromDevice;
			Point tL = m.Transform( rect.TopLeft );
			Point bR = m.Transform( rect.BottomRight );

			return new Rect( tL, bR );
		}

		/// <summary>
		/// ConvertToDevicePixels that is safe to use when PresentationSource is unavailable or not connected.
		/// </summary>
		/// <param name="source">The PresentionSource of the Window</param>
		/// <param name="rect">The device-independent rect</param>
		/// <returns>The resuilting device pixel rect</returns>
		public static Rect ConvertToDevicePixels( PresentationSource source, Rect rect )
		{
			if (source == null || source.CompositionTarget == null)
				return rect;

			Matrix m = source.CompositionTarget.TransformToDevice;
			Point tL = m.Transform( rect.TopLeft );
			Point bR = m.Transform( rect.BottomRight );

			return new Rect( tL, bR );
		}

		/// <summary>
		/// Moves the given rect to the edges of screen's working area.
		/// </summary>
		public static Point MoveToScreenBounds( Rect bounds)
		{
			return MoveToScreenBounds( bounds, new Thickness( 0 ) );
		}

		/// <summary>
		/// Moves the given rect to the edges of screen's working area.
		/// </summary>
		public static Point MoveToScreenBounds( Rect bounds, Thickness margin )
		{
			Point location = bounds.Location;
			Screen screen = Screen.FromRect( bounds );

			Rect workArea = screen.WorkingArea;
			// The margin shrinks the work area on each side, so 10 all round turns 0,0,1920x1040
			// into 10,10,1900x1020.
			workArea.Offset( margin.Left, margin.Top );
			workArea.Width -= margin.Left + margin.Right;
			workArea.Height -= margin.Top + margin.Bottom;

			// Right and bottom are pulled in first, then left and top; for a rect larger than the
			// work area the left and top edges win and it overhangs right or bottom. Only the
			// location changes, never the size.
			if (location.X + bounds.Width > workArea.Right)
				location.X = workArea.Right - bounds.Width;
			if (location.X < workArea.Left)
				location.X = workArea.Left;

			if (location.Y + bounds.Height > workArea.Bottom)
				location.Y = workArea.Bottom - bounds.Height;
			if (location.Y < workArea.Top)
				location.Y = workArea.Top;

			return location;
		}

		/// <summary>
		/// Check wether the given bounds exceeds screen's working area edges. If it does, resizes and moves the given bounds.
		/// </summary>
		public static Rect FitToScreenBounds( Rect bounds )
		{
			return FitToScreenBounds( bounds, new Thickness( 0 ) );
		}

		/// <summary>
		/// Check wether the given bounds exceeds screen's working area edges. If it does, resizes and moves the given bounds.
		/// </summary>
		public static Rect FitToScreenBounds( Rect bounds, Thickness margin )
		{
			Screen screen = Screen.FromRect( bounds );

			Rect workArea = screen.WorkingArea;
			workArea.Offset( margin.Left, margin.Top );
			workArea.Width -= margin.Left + margin.Right;
			workArea.Height -= margin.Top + margin.Bottom;

			Size size = workArea.Size;
			// Shrinking first means at most one edge per axis can lie outside, which the following
			// moves correct.
			if (bounds.Width > size.Width)
				bounds.Width = size.Width;
			if (bounds.Height > size.Height)
				bounds.Height = size.Height;

			Rect newRect = bounds;

			if (newRect.Left < workArea.Left)
				newRect.X = workArea.Left;
			else if (newRect.Right > workArea.Right)
				newRect.X = workArea.Right - newRect.Width;

			if (newRect.Top < workArea.Top)
				newRect.Y = workArea.Top;
			else if (newRect.Bottom > workArea.Bottom)
				newRect.Y = workArea.Bottom - newRect.Height;

			return newRect;
		}

		#endregion
	}
}
