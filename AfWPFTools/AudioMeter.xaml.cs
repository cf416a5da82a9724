/*
 * Draws a multi-channel level meter as a pre-filled bitmap whose pixels are brightened or dimmed
 * in place. ArrangeOverride builds the bitmap for each new size or channel count: one banded row
 * is copied to every row, the gaps and margins are cleared, and the channel state array is reset.
 * New levels arrive through the Levels property, whose change callback raises bars and peaks at
 * once, while a per-frame Rendering handler lets bars fall and peaks expire. Both paths go through
 * SetLevel and Paint, and neither runs before the first arrange. OnRender draws the optional dB
 * scale apart from the bitmap.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Braveren.AppFramework.WPF
  {
  public partial class AudioMeter : UserControl
    {
    #region Dependency Properties

    /// <summary>
    /// When set, this replaces IsVisible in deciding whether LevelsChanged processes incoming
    /// levels; when null, IsVisible decides.
    /// </summary>
    public static readonly DependencyProperty IsVisibleOverrideProperty =
      DependencyProperty.Register("IsVisibleOverride", typeof(System.Nullable<bool>), typeof(AudioMeter),
        new FrameworkPropertyMetadata((System.Nullable<bool>)null));


    public static readonly DependencyProperty ChannelsProperty =
      DependencyProperty.Register("Channels", typeof(int), typeof(AudioMeter),
        new FrameworkPropertyMetadata(2, FrameworkPropertyMetadataOptions.AffectsArrange));

    /// <summary>
    /// The callback runs only when a different AudioMeterLevels reference is assigned, so changing
    /// the array inside the same instance does not repaint.
    /// </summary>
    public static readonly DependencyProperty LevelsProperty =
      DependencyProperty.Register("Levels", typeof(AudioMeterLevels), typeof(AudioMeter),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(StatLevelsChanged)));

    public static readonly DependencyProperty OrientationProperty =
      DependencyProperty.Register("Orientation", typeof(Orientation), typeof(AudioMeter),
        new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsRender,
        new PropertyChangedCallback(StatOrientationChanged)));

    public static readonly DependencyProperty ShowScaleProperty =
      DependencyProperty.Register("ShowScale", typeof(bool), typeof(AudioMeter),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty ShowScaleAlternatePositionProperty =
      DependencyProperty.Register("ShowScaleAlternatePosition", typeof(bool), typeof(AudioMeter),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Default tick positions in dB for the scale drawn by OnRender.
    /// </summary>
    static double[] initScaleDB = { -60, -32, -22, -16, -10, -6, -3, 0 };
    public static readonly DependencyProperty ShowScaleTicksProperty =
      DependencyProperty.Register("ShowScaleTicks", typeof(DoubleCollection), typeof(AudioMeter),
        new FrameworkPropertyMetadata(new DoubleCollection(initScaleDB), FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty ScaleBrushProperty =
      DependencyProperty.Register("ScaleBrush", typeof(Brush), typeof(AudioMeter),
        new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender, null));

    #endregion

    readonly UnsafeTools.MemCpyFunction MemCpy;
    readonly UnsafeTools.MemSetFunction MemSet;
    DrawingContext _dc;
    Pen _pen;

    /// <summary>
    /// Per-channel state, with levels and peaks as fractions of the bitmap width: Level is what is
    /// painted now, LastRealLevel the newest input that Level decays toward, and PeakCnt the frames
    /// left before the peak marker is cleared.
    /// </summary>
    struct ChanInfo
      {
      public double LastRealLevel;
      public double Level;
      public double Peak;
      public int PeakCnt;
      }

    ChanInfo[] _CI;
    /// <summary>
    /// Peak hold time, counted in Rendering frames.
    /// </summary>
    int _PeakHoldValue = 100;
    double _PeakWidth = 0.025;
    double _Width;
    double _Height;
    IopBitmap _BitMap;
    int _ChH;
    int _GapH;
    int _Yofs;
    bool _bArrangeDone = false;
    TimeSpan _lastRender;
    /// <summary>
    /// Kept in a field so OnLoaded and OnUnloaded add and remove the same handler.
    /// </summary>
    readonly EventHandler CompositionTarget_RenderingHandler;

    public AudioMeter()
      {
      InitializeComponent();

      // Covers a vertical value already set when the constructor runs; later changes go through
      // StatOrientationChanged.
      if(Orientation == Orientation.Vertical)
        {
        LayoutTransform = new RotateTransform(-90);
        }

      CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);
      this.Loaded += OnLoaded;
      this.Unloaded += OnUnloaded;

      MemCpy = UnsafeTools.GetMemCpy(typeof(AudioMeter));
      MemSet = UnsafeTools.GetMemSet(typeof(AudioMeter));
      }

    private void OnLoaded(object sender, RoutedEventArgs e)
      {
      // Removing first keeps the handler from being attached twice if the control is loaded again
      // without being unloaded.
      CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
      CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
      }

    private void OnUnloaded(object sender, RoutedEventArgs e)
      {
      CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
      }

    protected override unsafe Size ArrangeOverride(Size finalSize)
      {
      Size retVal = base.ArrangeOverride(finalSize);

      // Rebuilds the bitmap only on the first arrange or when the layout size or the channel count
      // has changed. Otherwise the bitmap and the channel state are kept as they are.
      if(!(_bArrangeDone && _Width == LayoutRoot.ActualWidth && _Height == LayoutRoot.ActualHeight && _CI.Length == Channels))
        {
        if(finalSize.Width <= 0 || finalSize.Height <= 0)
          return retVal;

        _Width = LayoutRoot.ActualWidth;
        _Height = LayoutRoot.ActualHeight;

        // Example with H = 100 and Channels = 2: ChH = 100 / 2.2 = 45.45 and GapH = 9.09,
        // truncated to 45 and 9, so _Yofs = (100 - 99) / 2 = 0. With one channel ChH is the full
        // height and there is no gap.
        int W = (int)Math.Round(_Width);
        int H = (int)Math.Round(_Height);
        double ChH = (H / (Channels + (Channels - 1) / 5.0));
        double GapH = ChH / 5.0;

        _ChH = (int)Math.Truncate(ChH);
        _GapH = (int)Math.Truncate(GapH);
        _Yofs = ((int)_Height - (_ChH * Channels + _GapH * (Channels - 1))) / 2;

        uint[] C = { 0x7f00ff00, 0x7fffff00, 0x7fff8000, 0x7fff0000 };
        double[] X = { ProTools.dB2Pixel(-12), ProTools.dB2Pixel(-3), ProTools.dB2Pixel(-0.50), 1.0 };

        int c = 0;
        int n;
        int m;

        _BitMap = new IopBitmap(W, H, true);
        uint* p = (uint*)(IntPtr)_BitMap.RawData;

        // Fills only the first row, band by band: band c runs up to column W * X[c], and the last
        // X is 1.0, so the final band reaches the right edge.
        for(int i = 0; i < W - 1; c++)
          {
          n = (int)((double)W * X[c]);

          uint D = C[c];
          // Clearing these bits on every fourth column gives each band a faint vertical stripe.
          uint d = C[c] & 0xffefefef;

          for(; i < n; i++)
            p[i] = ((i & 3) == 0) ? d : D;
          }

        // Copies the finished first row into every other row, W * 4 bytes per row.
        for(int j = 1; j < H; j++) 
          MemCpy.Invoke(((uint*)p + j * W), p, (uint)(W * 4));

        // Zeroes the gap rows that sit below each channel except the last.
        for(int j = 1; j < Channels; j++) 
          MemSet.Invoke((((uint*)p) + (_Yofs + (_ChH * j) + _GapH * (j - 1)) * W), 0, (uint)(_GapH * W * 4));

        if(_Yofs > 0) 
          MemSet.Invoke((uint*)p, 0, (uint)(_Yofs * W * 4));

        // m is the first row below the last channel; any rows from there to H are cleared.
        m = _Yofs + _ChH * Channels + _GapH * (Channels - 1);

        if(m < H) 
          MemSet.Invoke((uint*)p + m * W, 0, (uint)((H - m) * W * 4));

        MeterImage.Source = _BitMap.IoBitmap;

        // Resetting the channel state means all bars start at zero on the new bitmap.
        _CI = new ChanInfo[Channels];
        _bArrangeDone = true;
        }
      return retVal;
      }

    void DrawLine(double x1, double y1, double x2, double y2) 
      {
      _dc.DrawLine(_pen, new Point(x1, y1), new Point(x2, y2));
      }

    void DrawDB(double dB, double x, double y) 
      {
      FormattedText FT = new FormattedText(dB.ToString(), System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                            FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, ScaleBrush);

      if(Orientation == Orientation.Vertical)
        {
        // The control itself is rotated by -90 when vertical, so turning the text by 90 about the
        // tick point cancels that rotation.
        RotateTransform tr = new RotateTransform(90);

        tr.CenterX = x;
        tr.CenterY = y;

        _dc.PushTransform(tr);
        _dc.DrawText(FT, new Point(x, y - FT.Height / 2));
        _dc.Pop();
        }
      else
        _dc.DrawText(FT, new Point(x - FT.Width / 2, y));

      }

    /// <summary>
    /// The scale is drawn outside the bitmap: above the control at negative y when
    /// ShowScaleAlternatePosition is set, otherwise just below LayoutRoot. Each tick's dB value is
    /// turned into a fraction of ActualWidth.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
      { 
      if(!ShowScale || ActualWidth < 1) return;

      _dc = dc;
      _pen = new Pen(ScaleBrush, 1.0);

      if(ShowScaleAlternatePosition)
        {
        // The text "-00" is used only to measure a label height, so labels sit their height plus 3
        // units above the top edge.
        FormattedText FT = new FormattedText("-00", System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                          FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, ScaleBrush);
        double h = -FT.Height - 3;
        double x;

        for(int i = 0; i < ShowScaleTicks.Count; i++)
          {
          x = ProTools.dB2Pixel(ShowScaleTicks[i]) * ActualWidth;

          DrawLine(x, -3, x, 0);
          DrawDB((float)ShowScaleTicks[i], x, h);
          }
        }
      else
        {
        double h = LayoutRoot.ActualHeight + 1;
        double x;

        for(int i = 0; i < ShowScaleTicks.Count; i++)
          {
          x = ProTools.dB2Pixel(ShowScaleTicks[i]) * ActualWidth;
          DrawLine(x, h, x, h + 3);
          DrawDB((float)ShowScaleTicks[i], x, h + 3);
          }
        }
      }

    void CompositionTarget_Rendering(object sender, EventArgs e)
      {
      if(!_bArrangeDone) return;
      // Rendering can fire more than once for the same frame time; repeats are skipped so decay
      // runs once per frame.
      if(_lastRender == ((RenderingEventArgs)e).RenderingTime) return;

      _lastRender = ((RenderingEventArgs)e).RenderingTime;

      double Level;
      double Peak;
      bool bUpdate = false;

      // Guards the gap between a Channels change and the next arrange, when _CI still has the old
      // length.
      if(_CI.Count() < Channels) return;

      for(int i = 0; i < Channels; i++)
        {
        Level = _CI[i].Level;

        // PeakCnt drops every frame and can go below zero; only the exact step to zero forces an
        // update when the level itself is steady.
        _CI[i].PeakCnt--;

        if(Level != _CI[i].LastRealLevel || _CI[i].PeakCnt == 0)
          {
          // Bars fall by 0.015 of the width per frame but never below the latest input: from 0.5
          // toward 0.2 this takes 20 frames.
          Level -= 0.015;

          if(Level < _CI[i].LastRealLevel) Level = _CI[i].LastRealLevel;

          Peak = _CI[i].Peak;

          if(_CI[i].PeakCnt <= 0)
            {
            _CI[i].PeakCnt = 0;
            Peak = 0;
            }

          SetLevel(i, Level, Peak);
          bUpdate = true;
          }
        }
      if(bUpdate) _BitMap.IoBitmap.Invalidate();
      }

    private static void StatLevelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
      {
      AudioMeter meter = o as AudioMeter;

      AudioMeterLevels levels = e.NewValue as AudioMeterLevels;

      if(levels == null) return;

      meter.LevelsChanged(levels.Levels);

      }

    public System.Nullable<bool> IsVisibleOverride
      {
      get { return (System.Nullable<bool>)GetValue(IsVisibleOverrideProperty); }
      set { SetValue(IsVisibleOverrideProperty, value); }
      }

    /// <summary>
    /// Raises bars and peaks at once; drops are left to CompositionTarget_Rendering, which decays
    /// Level toward the stored LastRealLevel.
    /// </summary>
    void LevelsChanged(double[] Levels)
      {
      if(!_bArrangeDone) return;
      if(IsVisibleOverride != null)
        {
        if((bool)IsVisibleOverride == false) return;
        }
      else if(IsVisible == false) return;

      double Level;

      if(Levels.Count() < Channels) return;

      for(int i = 0; i < Channels; i++)
        {
        double V = Levels[i];

        // Entries beyond the channel count are merged into every channel: with Channels = 2 and
        // four values, channel 0 shows max(L0, L2, L3).
        for(int j = Channels; j < Levels.Length; j++)
          V = Math.Max(V, Levels[j]);

        Level = ProTools.PCM2Pixel((float)V);

        _CI[i].LastRealLevel = Level;

        if(Level < _CI[i].Level) continue;

        if(Level > _CI[i].Peak)
          {
          // A new peak restarts the hold count, so the marker stays for _PeakHoldValue frames
          // unless a higher level replaces it.
          _CI[i].PeakCnt = _PeakHoldValue;
          SetLevel(i, Level, Level);
          }
        else
          SetLevel(i, Level, _CI[i].Peak);
        }

      _BitMap.IoBitmap.Invalidate(); //  redraws
      }

    /// <summary>
    /// Paints the span between the old and new level, brightening when rising and dimming when
    /// falling. The peak marker is then redrawn if the peak changed or if either level lies within
    /// _PeakWidth of it, since the bar paint may have overwritten the marker.
    /// </summary>
    void SetLevel(int chan, double Level, double Peak)
      {
      bool bPw1 = (Level > Peak - _PeakWidth) || (_CI[chan].Level > Peak - _PeakWidth);
      bool bPw2 = (Peak != _CI[chan].Peak);

      Paint(chan, Level, _CI[chan].Level, (Level > _CI[chan].Level));
      _CI[chan].Level = Level;

      if(!(bPw1) && !(bPw2)) return;

      // Dims the old marker when the peak moved and the old marker lies above the new level.
      if(bPw2 && _CI[chan].Peak > Level) Paint(chan, _CI[chan].Peak - _PeakWidth, _CI[chan].Peak, false);

      // A peak of zero means no marker; otherwise a bright strip 0.025 of the width wide is
      // painted ending at the peak.
      if(Peak > 0) Paint(chan, Peak - 0.025, Peak, true);

      _CI[chan].Peak = Peak;
      }

    /// <summary>
    /// Rewrites the top byte of every pixel in the channel's rows between two width fractions,
    /// keeping the lower 24 bits from the prebuilt bitmap. Example with W = 200, x1 = 0.5 and x2 =
    /// 0.3: the ends swap and columns 60 to 99 are changed.
    /// </summary>
    unsafe void Paint(int chan, double x1, double x2, bool bLight)
      {
      int W = _BitMap.Width;
      int H = _BitMap.Height;

      int XX, X1, X2, Y1, Y2;
      uint C;

      // Clamping to 0..1 keeps the column range inside the bitmap.
      if(x1 < 0) x1 = 0;
      if(x1 > 1) x1 = 1;
      if(x2 < 0) x2 = 0;
      if(x2 > 1) x2 = 1;

      if(x1 < x2)
        {
        X1 = (int)(x1 * W);
        X2 = (int)(x2 * W);
        }
      else
        {
        X2 = (int)(x1 * W);
        X1 = (int)(x2 * W);
        }

      Y1 = _Yofs + chan * (_ChH + _GapH);
      Y2 = Y1 + _ChH;

      C = bLight ? 0xff000000 : 0x7f000000;

      uint* p = (uint*)(IntPtr)_BitMap.RawData;

      for(int i = Y1; i < Y2; i++)
        {
        XX = X1 + i * W;
        for(int j = X1; j < X2; j++)
          {
          p[XX] = (p[XX] & 0x00ffffff) | C;
          ++XX;
          }
        }
      }

    public int Channels
      {
      get { return (int)GetValue(ChannelsProperty); }
      set { SetValue(ChannelsProperty, value); }
      }

    public AudioMeterLevels Levels
      {
      get { return (AudioMeterLevels)GetValue(LevelsProperty); }
      set { SetValue(LevelsProperty, value); }
      }

    public Orientation Orientation
      {
      get { return (Orientation)GetValue(OrientationProperty); }
      set { SetValue(OrientationProperty, value); }
      }

    public bool ShowScale
      {
      get { return (bool)GetValue(ShowScaleProperty); }
      set { SetValue(ShowScaleProperty, value); }
      }

    public bool ShowScaleAlternatePosition
      {
      get { return (bool)GetValue(ShowScaleAlternatePositionProperty); }
      set { SetValue(ShowScaleAlternatePositionProperty, value); }
      }

    public DoubleCollection ShowScaleTicks
      {
      get { return (DoubleCollection)GetValue(ShowScaleTicksProperty); }
      set { SetValue(ShowScaleTicksProperty, value); }
      }

    public Brush ScaleBrush
      {
      get { return (Brush)GetValue(ScaleBrushProperty); }
      set { SetValue(ScaleBrushProperty, value); }
      }

    private static void StatOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
      {
      AudioMeter meter = o as AudioMeter;

      // Rotating the whole layout by -90 turns the horizontal bitmap and scale into a vertical
      // meter.
      if((Orientation)e.NewValue == Orientation.Horizontal)
        {
        meter.LayoutTransform = null;
        }
      else
        {
        meter.LayoutTransform = new RotateTransform(-90);
        }
      }

    }

  /// <summary>
  /// Wraps the level array so that assigning a new instance to AudioMeter.Levels fires its change
  /// callback.
  /// </summary>
  public class AudioMeterLevels
    {
    private  double[] _Levels;

    public AudioMeterLevels(double[] arr)
      {
      _Levels = arr;
      }

    public double[] Levels
      {
      get { return _Levels; }
      set { _Levels = value; }
      }
    }
  }
