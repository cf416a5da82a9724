/*
 * Draws an ImageSource directly in OnRender, with its own layout for the four Stretch modes and
 * with content alignment, a fixed aspect ratio, a border and an offset shadow rectangle. Every
 * appearance property is registered with AffectsRender, so a change to any of them causes a new
 * render. OnRender picks the outer rectangle and hands it to DrawImage, which insets it for the
 * border, draws shadow, image and border, and calls the DrawOverride hook. OnRender then records
 * the painted size and raises ContentChanged. The border pen and the shadow settings are cached
 * between renders and reset by property-change callbacks.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
  public class VisualImage : FrameworkElement
  {
    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof (ImageSource),
        typeof (VisualImage),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public ImageSource Source
    {
      get { return (ImageSource) GetValue(SourceProperty); }
      set { SetValue(SourceProperty, value); }
    }

    /// <summary>
    /// When not Empty, this replaces the source's own size for layout. DrawImage treats it as the
    /// part of the source, taken from its top-left corner in the source's units, that fills the
    /// content area.
    /// </summary>
    public static readonly DependencyProperty SourceSizeProperty = DependencyProperty.Register("SourceSize", typeof(Size),
        typeof(VisualImage), new FrameworkPropertyMetadata(Size.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

    public Size SourceSize
    {
      get { return (Size) GetValue(SourceSizeProperty); }
      set { SetValue(SourceSizeProperty, value); }
    }

    public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof (Stretch),
        typeof (VisualImage), new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsRender));

    public Stretch Stretch
    {
      get { return (Stretch) GetValue(StretchProperty); }
      set { SetValue(StretchProperty, value); }
    }


    public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment),
        typeof(VisualImage), new FrameworkPropertyMetadata(HorizontalAlignment.Center, FrameworkPropertyMetadataOptions.AffectsRender));

    public HorizontalAlignment HorizontalContentAlignment
    {
      get { return (HorizontalAlignment) GetValue(HorizontalContentAlignmentProperty); }
      set { SetValue(HorizontalContentAlignmentProperty, value); }
    }

    public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment),
        typeof(VisualImage), new FrameworkPropertyMetadata(VerticalAlignment.Center, FrameworkPropertyMetadataOptions.AffectsRender));

    public VerticalAlignment VerticalContentAlignment
    {
      get { return (VerticalAlignment) GetValue(VerticalContentAlignmentProperty); }
      set { SetValue(VerticalContentAlignmentProperty, value); }
    }

    /// <summary>
    /// When nonzero, this is used as the width/height ratio in Uniform and UniformToFill instead of
    /// the image's own ratio.
    /// </summary>
    public static readonly DependencyProperty InnerAspectProperty = DependencyProperty.Register("InnerAspect", typeof(double),
        typeof(VisualImage), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
    public double InnerAspect
    {
      get { return (double) GetValue(InnerAspectProperty); }
      set { SetValue(InnerAspectProperty, value); }
    }

    public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush),
        typeof(VisualImage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                                                     OnBorderBrushPropertyChanged));

    public Brush BorderBrush
    {
      get { return (Brush) GetValue(BorderBrushProperty); }
      set { SetValue(BorderBrushProperty, value); }
    }

    /// <summary>
    /// The border is stroked and the image inset only when this is greater than 1. Uniform also
    /// reserves twice this value inside the render size.
    /// </summary>
    public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(double),
        typeof(VisualImage),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnBorderThicknessPropertyChanged));

    public double BorderThickness
    {
      get { return (double) GetValue(BorderThicknessProperty); }
      set { SetValue(BorderThicknessProperty, value); }
    }


    public static readonly DependencyProperty ShadowBrushProperty = DependencyProperty.Register("ShadowBrush", typeof(Brush),
        typeof(VisualImage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                                                     OnShadowBrushPropertyChanged));

    public Brush ShadowBrush
    {
      get { return (Brush) GetValue(ShadowBrushProperty); }
      set { SetValue(ShadowBrushProperty, value); }
    }

    /// <summary>
    /// Cached copy of ShadowBrush, filled at draw time when null and cleared by its change
    /// callback.
    /// </summary>
    private Brush _shadowBrush;

    public static readonly DependencyProperty ShadowOffsetProperty = DependencyProperty.Register("ShadowOffset", typeof(double),
        typeof(VisualImage),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender,
                                      OnShadowOffsetPropertyChanged));

    public double ShadowOffset
    {
      get { return (double) GetValue(ShadowOffsetProperty); }
      set { SetValue(ShadowOffsetProperty, value); }
    }

    /// <summary>
    /// Cached ShadowOffset; 0 also means "not cached", so a zero offset is simply read again at
    /// each draw.
    /// </summary>
    private double _shadowOffset;

    /// <summary>
    /// Frozen pen built lazily in DrawImage; a change to BorderBrush or BorderThickness nulls it,
    /// so the next render rebuilds it.
    /// </summary>
    protected Pen BorderPen { get; private set; }

    /// <summary>
    /// Raised at the end of each render that painted; renders that return early for a null source
    /// or a zero render size do not raise it.
    /// </summary>
    public event EventHandler<EventArgs> ContentChanged;

    /// <summary>
    /// Painted width and height from the last render, border included. They are reset to 0 when a
    /// render starts, so they stay 0 when nothing was drawn.
    /// </summary>
    private double _contentWidth;
    private double _contentHeight;

    public double ActualContentWidth
    {
      get { return _contentWidth; }
    }

    public double ActualContentHeight
    {
      get { return _contentHeight; }
    }

    protected override void OnRender(DrawingContext dc)
    {
      base.OnRender(dc);

      _contentWidth = 0;
      _contentHeight = 0;

      // Nothing to paint
      if (Source == null)
        return;

      // Width or Height of Panel is 0 so no need to paint.
      if (RenderSize.Width == 0.0 || RenderSize.Height == 0.0)
        return;

      double imageWidth, imageHeight;
      // A set SourceSize wins over the source's reported Width and Height for every size
      // calculation below.
      if (SourceSize != Size.Empty)
      {
        imageWidth = SourceSize.Width;
        imageHeight = SourceSize.Height;
      }
      else
      {
        imageWidth = Source.Width;
        imageHeight = Source.Height;
      }

      switch (Stretch)
      {
        case Stretch.Fill:
          // Just stretch the image and fill panel
          DrawImage(dc, Source, new Rect(RenderSize));
          _contentWidth = RenderSize.Width;
          _contentHeight = RenderSize.Height;
          break;

        // Drawn from the origin at its own size; the alignment properties are not used here.
        case Stretch.None:
          // Showing the image as it is
          DrawImage(dc, Source, new Rect(0, 0, imageWidth, imageHeight));
          _contentWidth = imageWidth;
          _contentHeight = imageHeight;
          break;
        case Stretch.Uniform:
          // A zero-sized image is stretched over the whole panel, and the content size stays 0.
          if (imageWidth == 0 || imageHeight == 0)
          {
            DrawImage(dc, Source, new Rect(0, 0, RenderSize.Width, RenderSize.Height));
          }
          else
          {
            // Calculating scaling factor
            double imageAspect = InnerAspect!=0?InnerAspect:imageWidth/imageHeight;
            double viewerWidth = RenderSize.Width - 2*BorderThickness;
            double viewerHeight = RenderSize.Height - 2 * BorderThickness;
            double scale;
            // If the panel is relatively narrower than the image, width limits the scale;
            // otherwise height does. Image 400×200 in 300×300 with no border: 1 < 2, effective
            // width 400, scale 0.75, drawn 300×150.
            if ((viewerWidth/viewerHeight) < imageAspect)
            {
              // With an InnerAspect below 1, the effective width comes from the height through
              // that ratio instead of from the image width.
              double imageEffectiveWidth = imageAspect < 1 ? imageHeight*imageAspect : imageWidth;
              scale = viewerWidth/imageEffectiveWidth;
            }
            else
            {
              double imageEffectiveHeight = imageAspect > 1 ? imageWidth/imageAspect : imageHeight;
              scale = viewerHeight/imageEffectiveHeight;
            }

            // Arranging image in order to preserve aspect ratio
            double width = imageWidth*scale + 2 * BorderThickness;
            double height = imageHeight*scale + 2 * BorderThickness;


            double x;
            // Center and Stretch both fall to the default and center; Right puts the far edge on
            // the panel's edge.
            switch (HorizontalContentAlignment)
            {
              case HorizontalAlignment.Left:
                x = 0;
                break;
              case HorizontalAlignment.Right:
                x = RenderSize.Width - width;
                break;
              default:
                x = (RenderSize.Width - width)/2;
                break;
            }

            double y;
            // Same rule vertically: the 300×150 example, centered, gets y = (300 − 150) / 2 = 75.
            switch (VerticalContentAlignment)
            {
              case VerticalAlignment.Top:
                y = 0;
                break;
              case VerticalAlignment.Bottom:
                y = RenderSize.Height - height;
                break;
              default:
                y = (RenderSize.Height - height)/2;
                break;
            }
            DrawImage(dc, Source, new Rect(x, y, width, height));
            _contentWidth = width;
            _contentHeight = height;

          }
          break;
        case Stretch.UniformToFill:
          // Calculating scaling factor
          double aspect = InnerAspect != 0 ? InnerAspect : imageWidth / imageHeight;
          double scale1;
          // This test is the opposite of Uniform's: the panel's less constrained side sets the
          // scale, so the image covers the panel. Image 400×200 in 300×300: 1 < 2, effective
          // height 200, scale 1.5, drawn 600×300 at x = −150.
          if ((RenderSize.Width / RenderSize.Height) < aspect)
          {
            var imageEffectiveHeight = aspect > 1 ? imageWidth / aspect : imageHeight;
            scale1 = RenderSize.Height / imageEffectiveHeight;
          }
          else
          {
            var imageEffectiveWidth = aspect < 1 ? imageHeight * aspect : imageWidth;
            scale1 = RenderSize.Width / imageEffectiveWidth;
          }

          // Arranging image
          double width1 = imageWidth * scale1;
          double height1 = imageHeight * scale1;

          // Clips to the panel so the overflow is not drawn; this mode always centers, whatever
          // the alignment properties say.
          Geometry clip = new RectangleGeometry(new Rect(0, 0, RenderSize.Width, RenderSize.Height));
          clip.Freeze();
          dc.PushClip(clip);
          DrawImage(dc, Source, new Rect((RenderSize.Width - width1) / 2, (RenderSize.Height - height1) / 2,
              width1, height1));
          _contentWidth = RenderSize.Width;
          _contentHeight = RenderSize.Height;
          break;
      }
      if (ContentChanged != null)
        ContentChanged(this, new EventArgs());
    }

    /// <summary>
    /// Paints back to front: shadow, then image, then border stroke, then DrawOverride. The border
    /// therefore lies over the image edges and the hook over everything.
    /// </summary>
    private void DrawImage(DrawingContext dc, ImageSource source, Rect rect)
    {
      double lt = rect.X;
      double rt = rect.X + rect.Width;
      double tp = rect.Y;
      double bm = rect.Y + rect.Height;
      Rect r0 = new Rect(lt, tp, rect.Width, rect.Height);
      Rect r1 = r0;
      // For rect (0,0,100,50) and thickness 4, r1, the stroke path, is (2,2,96,46), so the
      // centered 4-unit pen exactly covers the outer 4 units. rc, the image area, is (4,4,92,42).
      // At thickness 1 or less, both equal rect.
      if (BorderThickness > 1)
      {
        r1.Offset(0.5 * BorderThickness, 0.5 * BorderThickness);
        r1.Width = Math.Max(0, r1.Width - BorderThickness);
        r1.Height = Math.Max(0, r1.Height - BorderThickness);
      }
      if (_shadowOffset == 0)
        _shadowOffset = ShadowOffset;
      if (_shadowBrush == null)
        _shadowBrush = ShadowBrush;
      if (_shadowBrush!=null)
      {
        // The shadow is the stroke rectangle shifted by the offset on both axes. It is drawn
        // first, so the image covers all of it except the offset strip.
        Rect rs = r1;
        rs.Offset(_shadowOffset, _shadowOffset);
        dc.DrawRectangle(_shadowBrush, null, rs);
      }
      Rect rc = r0;
      if (BorderThickness > 1)
      {
        rc.Offset(BorderThickness, BorderThickness);
        rc.Width = Math.Max(0, rc.Width-2*BorderThickness);
        rc.Height = Math.Max(0, rc.Height - 2*BorderThickness);
      }
      if (SourceSize == Size.Empty)
      {
        // Guidelines on the border and image edges snap those edges to device pixels, so thin
        // border lines stay sharp.
        dc.PushGuidelineSet(new GuidelineSet(new [] {r1.Left,r1.Right,rc.Left,rc.Right}, new[] { r1.Top, r1.Bottom, rc.Top, rc.Bottom }));
        dc.DrawImage(source,rc);
      }
      else
      {
        // The source is scaled so that SourceSize maps onto rc, then clipped to rc. Source 200
        // wide, SourceSize 100, rc 300 wide: it is drawn 600 wide, and only the left 300, the
        // source's left half, shows.
        Rect rInt = rc;
        rInt.Width = (rInt.Width * Source.Width) / SourceSize.Width;
        rInt.Height = (rInt.Height * Source.Height) / SourceSize.Height;
        dc.PushGuidelineSet(new GuidelineSet(new[] { r1.Left, r1.Right, rInt.Left, rInt.Right }, new[] { r1.Top, r1.Bottom, rInt.Top, rInt.Bottom }));
        Geometry clip = new RectangleGeometry(rc);
        clip.Freeze();
        dc.PushClip(clip);
        dc.DrawImage(source, rInt);
        dc.Pop();
      }
      // Rebuilt only after BorderBrush or BorderThickness changed; freezing lets WPF use it
      // without change tracking.
      if (BorderPen==null)
      {
        BorderPen = new Pen(BorderBrush, BorderThickness);
        BorderPen.Freeze();

      }
      dc.DrawRectangle(null,BorderPen,r1);
      // Pops the guideline set pushed in either branch; in the SourceSize branch the clip was
      // already popped above it.
      dc.Pop();
      DrawOverride(dc, rect);
    }

    /// <summary>
    /// Hook for subclasses, called after the border with the same outer rectangle, for drawing over
    /// the image.
    /// </summary>
    protected virtual void DrawOverride(DrawingContext dc, Rect contentRect)
    {

    }

    internal static void OnBorderBrushPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var image = (VisualImage)sender;
      image.BorderPen = null;
    }
    internal static void OnBorderThicknessPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var image = (VisualImage)sender;
      image.BorderPen = null;
    }
    internal static void OnShadowBrushPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var image = (VisualImage)sender;
      image._shadowBrush = null;
    }
    internal static void OnShadowOffsetPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var image = (VisualImage)sender;
      image._shadowOffset = 0;
    }
    /// <summary>
    /// Requests a new measure pass whenever the rendered size changes; hooked up in the
    /// constructor.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      InvalidateMeasure();
    }

    public VisualImage()
    {
      SizeChanged += OnSizeChanged;
    }

  }
}
