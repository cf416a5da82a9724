/*
 * Shows short numeric text, such as times, by drawing each character from pre-rendered bitmaps
 * instead of laying out text each time. BuildCache renders the thirteen supported characters once
 * for each combination of font size, family, weight, style and foreground. GetCache shares that
 * set across all instances through a static dictionary. In image mode, the default, the
 * constructor creates a fixed row of Image elements and UpdateText points them at cached bitmaps;
 * the other mode draws the same bitmaps centred in OnRender. Font and foreground changes rebuild
 * and redraw only after the Loaded handler has run once.
 */
namespace Braveren.NGStudio.EditorComponents.Util
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for CachedTextBlock.xaml
    /// </summary>
    public partial class CachedTextBlock : UserControl
    {
        /// <summary>
        /// Multiplier on the pixel size of each glyph bitmap; OnRender divides pixel widths and
        /// heights by it to get back to layout units.
        /// </summary>
        private double _dScale = 1.0;

        /// <summary>
        /// Number of Image slots created in image mode; UpdateText fills at most one fewer than
        /// this.
        /// </summary>
        private int _nMaxChars       = 12;
        /// <summary>
        /// Chooses between the row of Image slots (true) and drawing in OnRender (false); nothing
        /// in this class changes it after construction.
        /// </summary>
        private bool _bImageMode     = true;
        /// <summary>
        /// Set by the first Loaded event; until then font and foreground changes neither rebuild
        /// the glyphs nor redraw.
        /// </summary>
        private bool _Initialized    = false;

        /// <summary>
        /// Glyph bitmaps shared by all instances, keyed by GetParamIDString, so controls with the
        /// same font settings reuse one set.
        /// </summary>
        static Dictionary<string, Dictionary<Char, RenderTargetBitmap>> Cache = new Dictionary<string, Dictionary<Char, RenderTargetBitmap>>();

        /// <summary>
        /// Every change of Text refreshes the Image slots through TextPropertyChangedCallback,
        /// whether or not the control has loaded yet.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(String), typeof(CachedTextBlock), new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => ((CachedTextBlock)d).TextPropertyChangedCallback(e)));


        static CachedTextBlock()
        {
            // Each override keeps the inherited default but adds AffectsRender and a callback, so
            // a change to any of these five font or brush properties reaches
            // TextPropertiesChanged.
            FontSizeProperty.OverrideMetadata(typeof(CachedTextBlock), new FrameworkPropertyMetadata(FontSizeProperty.GetMetadata(typeof(CachedTextBlock)).DefaultValue, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(FontPropertyChangedCallback)));
            FontFamilyProperty.OverrideMetadata(typeof(CachedTextBlock), new FrameworkPropertyMetadata(FontFamilyProperty.GetMetadata(typeof(CachedTextBlock)).DefaultValue, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(FontPropertyChangedCallback)));
            FontWeightProperty.OverrideMetadata(typeof(CachedTextBlock), new FrameworkPropertyMetadata(FontWeightProperty.GetMetadata(typeof(CachedTextBlock)).DefaultValue, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(FontPropertyChangedCallback)));
            FontStyleProperty.OverrideMetadata(typeof(CachedTextBlock), new FrameworkPropertyMetadata(FontStyleProperty.GetMetadata(typeof(CachedTextBlock)).DefaultValue, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(FontPropertyChangedCallback)));
            ForegroundProperty.OverrideMetadata(typeof(CachedTextBlock), new FrameworkPropertyMetadata(ForegroundProperty.GetMetadata(typeof(CachedTextBlock)).DefaultValue, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(FontPropertyChangedCallback)));
        }

        public static void FontPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CachedTextBlock).TextPropertiesChanged();
        }

        public void TextPropertiesChanged()
        {
            if (_Initialized)
            {
                GetCache(this);
                UpdateText();
            }
        }

        public string GetParamIDString()
        {
            // The cache key is the concatenated text forms of the five settings, starting with the
            // size, for example "14". Settings whose text forms coincide therefore share one glyph
            // set.
            return FontSize.ToString() + FontFamily + FontWeight + FontStyle + Foreground;
        }

        /// <summary>
        /// Returns the shared glyph set for c's settings, building it when missing. An empty
        /// result, which BuildCache gives when the main window has no presentation source yet, is
        /// returned without being stored, so a later call tries again. The second lookup inside the
        /// lock keeps the first stored set when two builds race for the same key.
        /// </summary>
        private static Dictionary<char, RenderTargetBitmap> GetCache(CachedTextBlock c)
        {
            string strKey = c.GetParamIDString();
            if (!Cache.ContainsKey(strKey))
            {
                Dictionary<Char, RenderTargetBitmap> newCache = c.BuildCache();
                if (newCache.Count == 0)
                    return newCache;
                lock (Cache)
                {
                    if (!Cache.ContainsKey(strKey))
                    {
                        Cache.Add(strKey, newCache);
                    }
                }
            }
            return Cache[strKey];
        }

        /// <summary>
        /// Renders each supported character to its own bitmap. A borderless TextBox with the
        /// control's font settings is measured and arranged inside a throwaway Border to get its
        /// size, then drawn through a VisualBrush into a RenderTargetBitmap at the main window's
        /// device scale.
        /// </summary>
        private Dictionary<Char, RenderTargetBitmap> BuildCache()
        {
            //Measure text
            Dictionary<Char, RenderTargetBitmap> LocalCache = new Dictionary<Char, RenderTargetBitmap>();
            // Only these characters get bitmaps; any other character in Text is skipped when
            // displayed.
            var chars = new char[]{'0','1','2','3','4','5','6','7','8','9',':','.',' '};
            double totalWidth = 0;
            foreach (var ch in chars)
            {
                TextBox t = new TextBox()
                {
                    Text = Convert.ToString(ch),
                    BorderThickness = new Thickness(0d),
                    Margin = new Thickness(0d),
                    Padding = new Thickness(-1d, 0d, -1d, 1d),
                    Background = null,
                    SnapsToDevicePixels = true,
                    FontSize = FontSize,
                    FontFamily = FontFamily,
                    FontWeight = FontWeight,
                    FontStyle = FontStyle,
                    Foreground = Foreground
                };


                Border diFake = new Border() { Child = t };
                diFake.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                diFake.Arrange(new Rect(t.DesiredSize));

                // The device transform comes from the application's main window; without a
                // presentation source, no bitmap is made for that character.
                PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
                if (source != null && source.CompositionTarget != null)
                {
                    Matrix transformToDevice = source.CompositionTarget.TransformToDevice;

                    double dx = transformToDevice.M11;
                    double dy = transformToDevice.M22;

                    // Pixel size is layout size times _dScale times the device factor, truncated.
                    // For example, a 7.5-wide glyph at scale 1.0 and device factor 1.25 gives
                    // 9.375, so 9 pixels at 120 DPI.
                    RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(
                        (int)(t.ActualWidth * _dScale * dx),
                        (int)(t.ActualHeight * _dScale * dy),
                        96 * dx,
                        96 * dy,
                        PixelFormats.Pbgra32);
                    totalWidth += t.ActualWidth * dx;
                    var drawingVisual = new DrawingVisual();

                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        if (drawingContext != null)
                        {
                            var v = new VisualBrush(t);
                            drawingContext.DrawRectangle(
                                v,
                                null,
                                new Rect(0d, 0d, t.ActualWidth, t.ActualHeight));
                        }
                    }
                    // Scaling the visual by _dScale makes the glyph fill the pixel buffer that was
                    // enlarged by the same factor above.
                    drawingVisual.Transform = new ScaleTransform(_dScale, _dScale);

                    renderTargetBitmap.Render(drawingVisual);

                    LocalCache.Add(ch, renderTargetBitmap);
                }
            }
            return LocalCache;
        }

        public CachedTextBlock()
        {
            this.InitializeComponent();

            // The row holds a fixed set of Image elements that UpdateText reuses, so text changes
            // only swap their sources.
            if (_bImageMode)
            {
                for (int i = 0; i < _nMaxChars; i += 1)
                {
                    Image img = new Image();
                    img.Stretch = Stretch.None;
                    img.VerticalAlignment = VerticalAlignment.Center;
                    // Nearest-neighbour scaling and aliased edges keep the pre-rendered glyph
                    // pixels from being smoothed.
                    RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.NearestNeighbor);
                    RenderOptions.SetEdgeMode(img, EdgeMode.Aliased);
                    imgHolder.Children.Add(img);
                }
            }
            this.Loaded += CachedTextBlock_Loaded;
        }

        /// <summary>
        /// Builds the glyph set once the control is in a window, marks the control ready for font
        /// changes, shows the current text and unhooks itself so later Loaded events do nothing.
        /// </summary>
        private void CachedTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_Initialized)
            {
                GetCache(this);
                _Initialized = true;
                UpdateText();
                this.Loaded -= CachedTextBlock_Loaded;
            }
        }

        public String Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void TextPropertyChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            UpdateText();
        }

        /// <summary>
        /// Fills the Image slots left to right with the bitmaps of those characters in Text that
        /// have one, then clears every slot after the last used one. For example, "12:34" fills
        /// slots 0 to 4 and clears slots 5 to 11, while text made only of letters clears all
        /// twelve.
        /// </summary>
        private void UpdateText()
        {
            if (_bImageMode)
            {
                int nIndex = 0;
                string s = Text ?? String.Empty;
                for (int i = 0; i < s.Length; ++i)
                {
                    // Stops once nIndex reaches _nMaxChars - 1, so with 12 slots at most 11
                    // characters show and the last slot stays empty.
                    if (nIndex >= _nMaxChars - 1)
                        break;
                    char ch = s[i];
                    Dictionary<Char, RenderTargetBitmap> cache = GetCache(this);
                    if (cache.ContainsKey(ch))
                    {
                        RenderTargetBitmap renderTargetBitmap = cache[ch];
                        Image img = imgHolder.Children[nIndex] as Image;
                        img.Source = renderTargetBitmap;
                        ++nIndex;
                    }
                }
                for (int i = nIndex; i < _nMaxChars; i += 1)
                {
                    Image img = imgHolder.Children[i] as Image;
                    img.Source = null;
                }
            }
        }

        /// <summary>
        /// This drawing path runs only when _bImageMode is false. It sums the glyph widths to
        /// centre the run horizontally, then draws each glyph centred vertically; for example,
        /// glyphs 10 and 8 wide in a 100-wide control start at (100 - 18) / 2 = 41.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (!_bImageMode)
            {
                double actualWidth  = this.ActualWidth;
                double actualHeight = this.ActualHeight;
                string s            = Text;

                Dictionary<Char, RenderTargetBitmap> cache = GetCache(this);

                double totalWidth = 0;
                //Calculate total width
                for (int i = 0; i < s.Length; i += 1)
                {
                    var ch = s[i];
                    if (cache.ContainsKey(ch))
                    {
                        var renderTargetBitmaAConst = cache[ch];
                        // Width in layout units is the pixel width divided by _dScale, the same
                        // value used when drawing below.
                        totalWidth += (renderTargetBitmaAConst.PixelWidth / _dScale);
                    }
                }


                double l = (actualWidth - totalWidth) / 2;
                for (int i = 0; i < s.Length; i += 1)
                {
                    var ch = s[i];
                    if (cache.ContainsKey(ch))
                    {
                        var renderTargetBitmap = cache[ch];
                        var width = (renderTargetBitmap.PixelWidth / _dScale);
                        var height = (renderTargetBitmap.PixelHeight / _dScale);
                        double t = (actualHeight - height) / 2;

                        dc.DrawImage(renderTargetBitmap, new Rect(l, t, width, height));
                        l += width;
                    }
                }
            }
        }
    }
}
