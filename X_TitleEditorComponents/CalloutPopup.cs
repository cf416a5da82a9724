/*
 * Shows a content element in a transparent popup next to a target element, with a filled triangle
 * pointing from the popup to the target. Setting IsOpen runs DoIsOpen. On the first open, DoIsOpen
 * puts Content on this canvas, wraps the canvas in a root Popup and ties the two IsOpen values
 * together. Every open redraws the triangle. Content_SizeChanged keeps a triangle-high strip free
 * above and below the content. placePopup prefers a spot below the target and falls back to one
 * above it, and DrawTriangle picks the strip to use from where the target ends up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	public class CalloutPopup : Canvas
	{

		public CalloutPopup()
		{
			// The callback is kept in a private dependency property so that the root popup built
			// in DoIsOpen can read it; because Placement defaults to Custom, the popup calls it.
			this.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(placePopup);
		}

		#region Public dependency properties and properties

		public UIElement PlacementTarget
		{
			get
			{
				return (UIElement)GetValue(PlacementTargetProperty);
			}
			set
			{
				SetValue(PlacementTargetProperty, value);
			}
		}
		public static readonly DependencyProperty PlacementTargetProperty =
			DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(CalloutPopup),
			new UIPropertyMetadata(null));

		public bool StaysOpen
		{
			get
			{
				return (bool)GetValue(StaysOpenProperty);
			}
			set
			{
				SetValue(StaysOpenProperty, value);
			}
		}
		public static readonly DependencyProperty StaysOpenProperty =
			DependencyProperty.Register("StaysOpen", typeof(bool), typeof(CalloutPopup),
			new UIPropertyMetadata(false));

		public bool IsOpen
		{
			get
			{
				return (bool)GetValue(IsOpenProperty);
			}
			set
			{
				SetValue(IsOpenProperty, value);
			}
		}

		static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CalloutPopup c = (CalloutPopup)d;
			c.DoIsOpen();
		}

		public static readonly DependencyProperty IsOpenProperty =
			DependencyProperty.Register("IsOpen", typeof(bool), typeof(CalloutPopup),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				new PropertyChangedCallback(OnIsOpenChanged)
				)
			);

		private void DoIsOpen()
		{
			// Without content there is nothing to show, so the change is ignored; no popup exists
			// until Content is set and IsOpen changes again.
			if (null == this.Content)
			{
				return;
			}

			// Only the first open builds the popup; _popup is never cleared, so later opens reuse
			// it and do not add Content to Children a second time.
			if (IsOpen && _popup == null)
			{
				this.Content.SizeChanged -= Content_SizeChanged;
				this.Content.SizeChanged += Content_SizeChanged;

				this.Children.Add(this.Content);

				_popup = new Popup();
				_popup.Opened += On_Popup_Opened;
				_popup.Closed += On_Popup_Closed;
				_popup.AllowsTransparency = true;
				// Makes this canvas the popup's child and binds the popup's placement settings to
				// the same-named properties of this canvas, which is why the private Placement,
				// offset, rectangle and callback properties exist.
				Popup.CreateRootPopup(_popup, this);

				// Bind the new Popup's IsOpen property to this CalloutPopup's
				// IsOpen property. Needed so that if the Popup is closed directly, the change in state
				// is reflected.
				System.Windows.Data.Binding popupBinding = new System.Windows.Data.Binding("IsOpen");
				popupBinding.Mode = System.Windows.Data.BindingMode.TwoWay;
				popupBinding.Source = this;
				// The binding is set on the Popup, so any binding the caller placed on IsOpen
				// stays in place.
				_popup.SetBinding(Popup.IsOpenProperty, popupBinding);
			}

			if (IsOpen)
			{
				// Redrawn on every open because the target may have moved relative to the popup
				// since the last time.
				DrawTriangle();
			}
		}

		#region Events

		public event EventHandler Closed;

		private void On_Popup_Closed(object sender, EventArgs e)
		{
			if (null != this.Closed)
			{
				this.Closed(this, e);
			}
		}

		public event EventHandler Opened;

		private void On_Popup_Opened(object sender, EventArgs e)
		{
			if (null != this.Opened)
			{
				this.Opened(this, e);
			}
		}

		#endregion

		private void Content_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (null == this.Content)
			{
				return;
			}

			// Setting both Top and Bottom to the triangle height reserves a strip above and below
			// the content; with 10x10 triangles and 200x100 content the canvas becomes 200 wide
			// and 120 high.
			SetTop(this.Content, _triangleSize.Height);
			SetBottom(this.Content, _triangleSize.Height);
			this.Width = this.Content.ActualWidth;
			this.Height = 2 * _triangleSize.Height + this.Content.ActualHeight;
		}

		#region - Drawing the "callout" accent

		private Size _triangleSize = new Size(10.0, 10.0);

		private void DrawTriangle()
		{
			if (null == _popup)
			{
				return;
			}

			// The target's top-left corner in the popup child's coordinates; a negative Y means
			// the target lies above the popup.
			Point PlacementTargetLocationInPopupChild = PlacementTarget.TranslatePoint(new Point(0.0, 0.0), _popup.Child);
			FrameworkElement PlacementTargetFE = PlacementTarget as FrameworkElement;
			FrameworkElement PopupChildFE = _popup.Child as FrameworkElement;
			if (null == PlacementTargetFE || null == PopupChildFE)
			{
				return;
			}

			// Drops the previous triangle so that repeated opens leave only one polygon on the
			// canvas.
			if (_pg != null)
			{
				this.Children.Remove(_pg);
			}

			_pg = new Polygon();
			_pg.Fill = TriangleBrush;
			PointCollection pcpoints = new PointCollection();

			double MinAllowablePlacement = this.MinEdgeOffset;
			double MaxAllowablePlacement = PopupChildFE.ActualWidth - this.MinEdgeOffset;

			if (PlacementTargetLocationInPopupChild.Y < 0) // "Above" popup placement
			{
				// When the target is above the popup, the base sits on the top edge of the content
				// and the tip at the target's bottom centre.
				Point Center = PlacementTarget.TranslatePoint(new Point(PlacementTargetFE.ActualWidth / 2.0, PlacementTargetFE.ActualHeight), PopupChildFE);

				// Centres the base under the tip, then clamps it: with child width 200, offset 5
				// and triangle width 10, the left corner stays within 5..185, so a centre at X 3
				// gives 5; Min runs last, so it wins in a popup too narrow for the range.
				double CalloutPlacementX = Math.Max(MinAllowablePlacement, Center.X - _triangleSize.Width / 2);
				CalloutPlacementX = Math.Min((MaxAllowablePlacement - _triangleSize.Width), CalloutPlacementX);

				pcpoints.Add(new Point(CalloutPlacementX, _triangleSize.Height));
				pcpoints.Add(new Point(CalloutPlacementX + _triangleSize.Width, _triangleSize.Height));
				pcpoints.Add(Center);
			}
			else // "Below" popup placement
			{
				// When the target is below or level, the base sits on the content's bottom edge,
				// one triangle height plus the content height down, and the tip at the target's
				// top centre.
				Point Center = PlacementTarget.TranslatePoint(new Point(PlacementTargetFE.ActualWidth / 2.0, 0.0), PopupChildFE);

				double CalloutPlacementX = Math.Max(MinAllowablePlacement, Center.X - _triangleSize.Width / 2);
				CalloutPlacementX = Math.Min((MaxAllowablePlacement - _triangleSize.Width), CalloutPlacementX);

				pcpoints.Add(new Point(CalloutPlacementX, this.Content.ActualHeight + _triangleSize.Height));
				pcpoints.Add(new Point(CalloutPlacementX + _triangleSize.Width, this.Content.ActualHeight + _triangleSize.Height));
				pcpoints.Add(Center);
			}

			_pg.Points = pcpoints;
			this.Children.Add(_pg);
		}

		private Polygon _pg;

		public Brush TriangleBrush
		{
			get
			{
				return (Brush)GetValue(TriangleBrushProperty);
			}
			set
			{
				SetValue(TriangleBrushProperty, value);
			}
		}
		public static readonly DependencyProperty TriangleBrushProperty =
			DependencyProperty.Register("TriangleBrush", typeof(Brush), typeof(CalloutPopup),
			new UIPropertyMetadata(new SolidColorBrush(Colors.Black)));

		public Size TriangleSize
		{
			get
			{
				return _triangleSize;
			}
			set
			{
				// Non-positive sizes are ignored and the old size is kept; a new size takes effect
				// at the next content size change or open.
				if (value.Height <= 0.0)
				{
					return;
				}

				if (value.Width <= 0.0)
				{
					return;
				}

				_triangleSize = value;
			}
		}

		#endregion

		public FrameworkElement Content
		{
			get
			{
				return (FrameworkElement)GetValue(ContentProperty);
			}
			set
			{
				SetValue(ContentProperty, value);
			}
		}
		public static readonly DependencyProperty ContentProperty =
			DependencyProperty.Register("Content", typeof(FrameworkElement), typeof(CalloutPopup),
			new UIPropertyMetadata(null));

		/// <summary>
		/// Minimum gap between the triangle base and the popup's side edges; negative values are
		/// ignored.
		/// </summary>
		private double _minEdgeOffset = 5.0;
		public double MinEdgeOffset
		{
			get
			{
				return _minEdgeOffset;
			}
			set
			{
				if (value < 0.0)
				{
					return;
				}

				_minEdgeOffset = value;
			}
		}

		#endregion

		#region Private dependency properties and properties

		/// <summary>
		/// These values feed the root popup's placement; Placement defaults to Custom so that the
		/// popup positions itself through placePopup, and both offsets default to zero.
		/// </summary>
		private double VerticalOffset
		{
			get
			{
				return (double)GetValue(VerticalOffsetProperty);
			}
			set
			{
				SetValue(VerticalOffsetProperty, value);
			}
		}
		static readonly DependencyProperty VerticalOffsetProperty =
			DependencyProperty.Register("VerticalOffset", typeof(double), typeof(CalloutPopup),
			new UIPropertyMetadata(0.0));

		private double HorizontalOffset
		{
			get
			{
				return (double)GetValue(HorizontalOffsetProperty);
			}
			set
			{
				SetValue(HorizontalOffsetProperty, value);
			}
		}
		static readonly DependencyProperty HorizontalOffsetProperty =
			DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(CalloutPopup),
			new UIPropertyMetadata(0.0));


		private Rect PlacementRectangle
		{
			get
			{
				return (Rect)GetValue(PlacementRectangleProperty);
			}
			set
			{
				SetValue(PlacementRectangleProperty, value);
			}
		}
		static readonly DependencyProperty PlacementRectangleProperty =
			DependencyProperty.Register("PlacementRectangle", typeof(Rect), typeof(CalloutPopup),
			new UIPropertyMetadata(Rect.Empty));

		private System.Windows.Controls.Primitives.PlacementMode Placement
		{
			get
			{
				return (System.Windows.Controls.Primitives.PlacementMode)GetValue(PlacementProperty);
			}
			set
			{
				SetValue(PlacementProperty, value);
			}
		}
		static readonly DependencyProperty PlacementProperty =
			DependencyProperty.Register("Placement", typeof(System.Windows.Controls.Primitives.PlacementMode),
			typeof(CalloutPopup), new UIPropertyMetadata(PlacementMode.Custom));

		private CustomPopupPlacementCallback CustomPopupPlacementCallback
		{
			get
			{
				return (CustomPopupPlacementCallback)GetValue(CustomPopupPlacementCallbackProperty);
			}
			set
			{
				SetValue(CustomPopupPlacementCallbackProperty, value);
			}
		}
		public static readonly DependencyProperty CustomPopupPlacementCallbackProperty =
			DependencyProperty.Register("CustomPopupPlacementCallback", typeof(CustomPopupPlacementCallback),
			typeof(CalloutPopup), new UIPropertyMetadata(null));

		/// <summary>
		/// Offers two positions relative to the target in order of preference: directly below it,
		/// offset by the target's height, then directly above it, offset by the popup's full
		/// height; the second is used when the first does not fit on screen.
		/// </summary>
		private CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
		{
			CustomPopupPlacement[] ret = new CustomPopupPlacement[]{
				new CustomPopupPlacement(new Point(0, targetSize.Height), PopupPrimaryAxis.Vertical),
				new CustomPopupPlacement(new Point(0, -popupSize.Height), PopupPrimaryAxis.Vertical)
			};
			return ret;
		}

		#endregion

		#region Private helpers

		Popup _popup;

		#endregion
	}
}
