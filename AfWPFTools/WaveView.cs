/*
 * Draws an audio waveform on a Canvas as a row of bitmap tiles, each up to 256 pixels wide, that
 * are placed as child images. Changes to width, height, visible timespan or source go through
 * TimespanChanged, which may switch the source between 300 and 1500 samples per second, recomputes
 * TotalDuration and calls CreateTiles to lay out TileInfo slots in timeline pixels, bent by speed
 * keyframes or time-freeze gaps when present. On each render, CreateWaves takes pooled tiles only
 * for slots near the visible window, shifts them by margin and asks the IWaveData source for their
 * samples. Each delivery is marshalled to the view's dispatcher by MyCacheDataTarget, then
 * PaintWaveForm turns per-column peaks into vertical bars in the tile's back buffer. The flags
 * OnRenderDone, _bSuppressedChanges, _bForceTSC and _bRedrawRequired let property callbacks defer
 * or force that rebuild until OnRender runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;

namespace Braveren.AppFramework.WPF
{
    /// <summary>A WaveView displays a waveform using a VERY SIMPLE renderer.</summary>
    public class WaveView : Canvas
    {

        // public properties

        /// <summary> The VisibleStartTime property specifies the start time of the window displayed </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(WaveView),
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Seconds at the left edge of the view; CreateWaves turns it into a pixel offset with
        /// _PixPerSec. It has no callback, so scrolling only moves and loads tiles at the next
        /// render and never rebuilds the layout.
        /// </summary>
        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }
        
        /// <summary> The VisibleTimespan property specifies the duration of the window displayed </summary>
        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(WaveView),
            new FrameworkPropertyMetadata((double)10, FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(StatTimespanChanged)));
        /// <summary>
        /// Seconds shown across the current width, so pixels per second are width divided by this
        /// value; values below 0.01 make TimespanChanged return without doing anything.
        /// </summary>
        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }
        /// <summary>
        /// Unforced, so a change that arrives while a render cycle is open is only recorded in
        /// _bSuppressedChanges and retried by OnRender.
        /// </summary>
        private static void StatTimespanChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((WaveView)o).TimespanChanged((double)e.NewValue, false);
        }

        /// <summary> The TotalDuration property specifies the TOTAL duration of the WaveForm </summary>
        public static readonly DependencyProperty TotalDurationProperty =
            DependencyProperty.Register("TotalDuration", typeof(double), typeof(WaveView),
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Seconds of the whole source; TimespanChanged overwrites it from the byte count, and
        /// CreateTiles uses a nonzero value to size _WavBytes and to end the last tile.
        /// </summary>
        public double TotalDuration
        {
            get { return (double)GetValue(TotalDurationProperty); }
            set { SetValue(TotalDurationProperty, value); }
        }
        private static void StatTotalDurationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((WaveView)o)._bRedrawRequired = true;
        }

        public static readonly DependencyProperty LeftLackofTimeProperty =
            DependencyProperty.Register("LeftLackofTime", typeof(double), typeof(WaveView),
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double LeftLackofTime
        {
            get { return (double)GetValue(LeftLackofTimeProperty); }
            set { SetValue(LeftLackofTimeProperty, value); }
        }
        /// <summary> The WaveBrush property specifies the color of the waveform drawn </summary>

        public static readonly DependencyProperty WaveBrushProperty =
            DependencyProperty.Register("WaveBrush", typeof(Brush), typeof(WaveView),
            new FrameworkPropertyMetadata(Brushes.White,
            FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(StatWaveBrushChanged)));
        /// <summary>
        /// Only a SolidColorBrush's color reaches the pixels; it is packed into the ARGB uint that
        /// the tile back buffers hold.
        /// </summary>
        public Brush WaveBrush
        {
            get { return (Brush)GetValue(WaveBrushProperty); }
            set { SetValue(WaveBrushProperty, value); }
        }
        private static void StatWaveBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WaveView This = o as WaveView;
            SolidColorBrush scb = This.WaveBrush as SolidColorBrush;
            if(scb != null)
            {
                // Packs the channels as A,R,G,B from high byte to low, e.g. A=255, R=0x20, G=0x40,
                // B=0x80 gives 0xFF204080.
                This._WavColor = (uint)(scb.Color.A << 24 | scb.Color.R << 16 | scb.Color.G << 8 | scb.Color.B);
            }
            else
            {
                // Non-solid brushes (gradients, images) fall back to opaque white.
                This._WavColor = 0xffffffff;
            }
        }

        public static readonly DependencyProperty OutOfRangeBrushProperty =
            DependencyProperty.Register("OutOfRangeBrush", typeof(Brush), typeof(WaveView),
            new FrameworkPropertyMetadata(Brushes.White,
            FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OutOfRangeBrushChanged)));
        /// <summary>
        /// Color for columns outside MarkIn..MarkOut; until the property is set, the packed field
        /// keeps its initial gray even though the default brush is white, because the callback runs
        /// only on change.
        /// </summary>
        public Brush OutOfRangeBrush
        {
            get { return (Brush)GetValue(OutOfRangeBrushProperty); }
            set { SetValue(OutOfRangeBrushProperty, value); }
        }
        private static void OutOfRangeBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WaveView This = o as WaveView;
            SolidColorBrush scb = This.OutOfRangeBrush as SolidColorBrush;
            if(scb != null)
            {
                This._OORColor = (uint)(scb.Color.A << 24 | scb.Color.R << 16 | scb.Color.G << 8 | scb.Color.B);
            }
            else
            {
                This._OORColor = 0xff666666;
            }
        }

        /// <summary> The DisableLayout property controls whether or not the images will be reallocated when the image changes, when moving the target we should not reallocate each waveview, only when the unit is over

        /// </summary>
        public static readonly DependencyProperty DisableLayoutProperty =
            DependencyProperty.Register("DisableLayout", typeof(bool), typeof(WaveView),
            new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(StatLayoutChanged)));
        /// <summary>
        /// While true, TimespanChanged stops before rebuilding tiles, so existing tiles are only
        /// moved by CreateWaves.
        /// </summary>
        public bool DisableLayout
        {
            get { return (bool)GetValue(DisableLayoutProperty); }
            set { SetValue(DisableLayoutProperty, value); }
        }
        /// <summary>
        /// Only the change to false does work: it replays the layout that was held back.
        /// </summary>
        private static void StatLayoutChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WaveView This = o as WaveView;
            bool b = (bool)(e.NewValue);
            if(b == false)
            {
                // A call held back by DisableLayout has already left OnRenderDone false, so
                // without this reset the unforced call below would only be deferred; a _bForceTSC
                // left set by such a call still forces the rebuild.
                This.OnRenderDone = true;
                This.TimespanChanged(This.VisibleTimespan, false);
            }
        }

        /// <summary> The WaveSource property specifies the source object from which to extract waveform data </summary>
        public static readonly DependencyProperty WaveSourceProperty =
            DependencyProperty.Register("WaveSource", typeof(IWaveData), typeof(WaveView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(StatWaveSourceChanged)));
        public IWaveData WaveSource
        {
            get { return (IWaveData)GetValue(WaveSourceProperty); }
            set { SetValue(WaveSourceProperty, value); }
        }
        private static void StatWaveSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((WaveView)o).WaveSourceChanged((IWaveData)e.NewValue);
        }
        /// <summary> The MarkIn and Mark Out properties specify the coloration of the Waveform </summary>

        /// <summary> The MarkIn property The MarkIn and Mark Out properties specify timeline markers inside the WaveForm</summary>
        public static readonly DependencyProperty MarkInProperty =
            DependencyProperty.Register("MarkIn", typeof(double), typeof(WaveView),
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(MarkInOutChanged)));
        /// <summary>
        /// MarkIn and MarkOut are in seconds; GetWavColor compares them per pixel column. The
        /// MarkOut default of 1e6 seconds leaves everything after MarkIn in range.
        /// </summary>
        public double MarkIn
        {
            get { return (double)GetValue(MarkInProperty); }
            set { SetValue(MarkInProperty, value); }
        }
        public static readonly DependencyProperty MarkOutProperty =
            DependencyProperty.Register("MarkOut", typeof(double), typeof(WaveView),
            new FrameworkPropertyMetadata(1e6, FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(MarkInOutChanged)));
        public double MarkOut
        {
            get { return (double)GetValue(MarkOutProperty); }
            set { SetValue(MarkOutProperty, value); }
        }
        /// <summary>
        /// Only the draw colors depend on the marks, so the rebuild is left to the next OnRender
        /// through the forced TimespanChanged there.
        /// </summary>
        private static void MarkInOutChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((WaveView)o)._bRedrawRequired = true; // just redraw, do NOT force TSC since there was no change in actual timespan
        }
        /// <summary> The DownMix property specifies whether or not to display separate LR channels or downmix into one and display only the left channel </summary>
        public static readonly DependencyProperty DownMixProperty =
            DependencyProperty.Register("DownMix", typeof(bool), typeof(WaveView),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Read when a tile is painted: channel peaks are merged by maximum into one band that uses
        /// the full tile height.
        /// </summary>
        public bool DownMix
        {
            get { return (bool)GetValue(DownMixProperty); }
            set { SetValue(DownMixProperty, value); }
        }
        /// <summary>
        /// Uses an explicit Width when set, so tile layout can be computed before layout has
        /// produced ActualWidth; NaN means no explicit width.
        /// </summary>
        private double MyActualWidth
        {
            get
            {
                if (Double.IsNaN(Width))
                    return ActualWidth;
                else
                    return Width;
            }
        }

        /// <summary> The SpeedData property specifies the speed data Used For variable speed clip(VSC)</summary>
        public static readonly DependencyProperty SpeedDataProperty =
                                                    DependencyProperty.Register("SpeedData", typeof(SpeedDataCollection), typeof(WaveView),
                                                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                                                    new PropertyChangedCallback(SpeedDataChanged)));
        public SpeedDataCollection SpeedData
        {
            get { return (SpeedDataCollection)GetValue(SpeedDataProperty); }
            set { SetValue(SpeedDataProperty, value); }
        }
        /// <summary> The SwitchColor property specifies whether or not to use default waveform color or use switch waveform color </summary>
        public static readonly DependencyProperty SwitchColorProperty =
                                                    DependencyProperty.Register("SwitchColor", typeof(bool), typeof(WaveView),
                                                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                                                    new PropertyChangedCallback(SwitchColorChanged)));
        /// <summary>
        /// When true every column is drawn in _SwitchColor regardless of the marks; metadata has no
        /// render flag, so the callback repaints by itself.
        /// </summary>
        public bool SwitchColor
        {
            get { return (bool)GetValue(SwitchColorProperty); }
            set { SetValue(SwitchColorProperty, value); }
        }
        /// <summary>
        /// Full rebuild: pending loads are cancelled, tiles are returned to the pool while
        /// TileInfos still points at them, then the slots are recreated and visible ones are
        /// requested at once instead of waiting for OnRender.
        /// </summary>
        private static void SwitchColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WaveView This = o as WaveView;
            This.ClearChildren();
            This.ClearCacheRequests();
            This.ClearTiles();
            This.CreateTiles();
            This.CreateWaves();
        }
        private static void SpeedDataChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WaveView This = o as WaveView;
            This.ClearChildren();
            This.ClearCacheRequests();
            This.ClearTiles();
            This.CreateTiles();
            This.CreateWaves();
        }

        public static readonly DependencyProperty TimeFreezeDataProperty =
                                                    DependencyProperty.Register("TimeFreezeData", typeof(TimeFreezeCollection), typeof(WaveView),
                                                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                                                    new PropertyChangedCallback(TimeFreezeChanged)));
        /// <summary>
        /// Each keyframe point holds the source time of a freeze in X and the freeze length in
        /// seconds in Y; CreateTiles uses it only when no speed data is in use.
        /// </summary>
        public TimeFreezeCollection TimeFreezeData
        {
            get { return (TimeFreezeCollection)GetValue(TimeFreezeDataProperty); }
            set { SetValue(TimeFreezeDataProperty, value); }
        }
        private static void TimeFreezeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SpeedDataChanged(o, e);
        }
        // Drawing methods 
        private void PaintWaveForm(WavCacheResult wcr, double PixPerSec, Tile tile)
        {
            // The delivered sample set must have the channel count of the current format, because
            // the buffers and peaks below are indexed by that format's channel count.
            if (wcr == null || wcr._ws == null || tile == null || tile._bDisposed || tile._Width == 0 || tile._Height == 0 ||
                _WavFormat.nChannels <= 0 || _WavFormat.nChannels != wcr._ws.Channels)
            {
                return;
            }
            if (tile._SamplesCnt <= 0 || tile._Width <= 0)
            {
                return;
            }
            // Counts paints of this tile.
            tile._MyPaintCnt++;
            int height = tile._Height;
            int width = tile._Width;
            // Only 16-bit samples are read as signed little-endian words; any other width reads
            // one byte per sample as an unsigned value.
            long bytesPerSample = _WavFormat.wBitsPerSample / 8;
            long channels = _WavFormat.nChannels;

            // If any channel has no buffer, the tile stays unpainted.
            byte[][] samples = new byte[channels][];
            for (int ch = 0; ch < channels; ch++)
            {
                samples[ch] = wcr._ws.GetSamples((byte)ch);
                if (samples[ch] == null)
                    return;
            }

            // find the peak value of every pixel column for each channel
            double samplesPerPix = (double)tile._SamplesCnt / (double)width;
            // Example: 1000 samples across a 256-pixel tile give 3.90625 samples per column, so
            // column 10 scans samples 39 to 42 of the requested range.
            short[][] peaks = new short[channels][];
            for (int ch = 0; ch < channels; ch++)
            {
                peaks[ch] = new short[width];
                for (int x = 0; x < width; x++)
                {
                    short peak = 0;
                    // The request began at _FirstRequested but the buffer begins at _ws.First, so
                    // this shifts into the buffer; a buffer that starts after the requested sample
                    // aborts the whole paint.
                    long from = (long)(samplesPerPix * x) + wcr._FirstRequested - wcr._ws.First;
                    if (from < 0)
                        return;
                    long to = (long)(samplesPerPix * (x + 1)) + wcr._FirstRequested - wcr._ws.First;
                    // When there are fewer samples than columns, neighboring columns map to the
                    // same index; forcing one sample keeps each column from being empty.
                    if (to == from)
                        to++;
                    from *= bytesPerSample;
                    to *= bytesPerSample;
                    // Clamping keeps reads inside the buffer; a column starting past its end keeps
                    // a zero peak.
                    if (to > samples[ch].Length)
                        to = samples[ch].Length;
                    for (long pos = from; pos < to; pos += bytesPerSample)
                    {
                        short value;
                        if (bytesPerSample == 2)
                            value = (short)(samples[ch][pos] | samples[ch][pos + 1] << 8);
                        else
                            value = samples[ch][pos];
                        short magnitude = value < 0 ? (short)(-value) : value;
                        if (magnitude > peak)
                            peak = magnitude;
                    }
                    peaks[ch][x] = peak;
                }
            }

            // After this, channel 0 holds the larger peak of all channels per column and only one
            // band is drawn.
            if (DownMix)
            {
                for (int ch = 1; ch < channels; ch++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (peaks[0][x] < peaks[ch][x])
                            peaks[0][x] = peaks[ch][x];
                    }
                }
                channels = 1;
            }

            // height / channels divides integers first, e.g. 101 rows and 2 channels give 50-row
            // bands. For 16-bit data _WavMaxVal is 32768, so scale is 25/32768 and a peak of 16384
            // reaches 12 rows from the center.
            double channelHeight = height / channels;
            double scale = channelHeight / 2d / _WavMaxVal;
            uint[] backBuffer = tile._BackBuffer;
            for (int ch = 0; ch < channels; ch++)
            {
                // For band 0 of height 50 the center is row 25, top row 0 and bottom row 50.
                int center = (int)(channelHeight * ch + channelHeight / 2d);
                int top = center - (int)channelHeight / 2;
                int bottom = center + (int)channelHeight / 2;
                for (int x = 0; x < width; x++)
                {
                    // Rows grow downward, so high is below the center and low is its mirror above,
                    // giving a symmetric bar clamped to the tile and to the band.
                    int high = (int)(center + peaks[ch][x] * scale);
                    if (high >= height)
                        high = height - 1;
                    int low = center - (high - center);
                    if (low < top)
                        low = top;
                    if (high > bottom)
                        high = bottom;
                    uint color = GetWavColor(wcr, x, samplesPerPix);
                    // The back buffer is row-major with width pixels per row, so stepping by width
                    // walks down one column.
                    int index = x + low * width;
                    for (int row = low; row <= high; row++)
                    {
                        backBuffer[index] = color;
                        index += width;
                    }
                }
            }
            // Pushes the filled back buffer into the tile's image.
            tile.RefreshImage();
        }

        /// <summary>
        /// Converts MarkIn and MarkOut from seconds to sample indexes, then to columns of this
        /// tile. Example: MarkIn 2 s at 300 samples per second with the tile starting at sample 450
        /// and 3.9 samples per column gives (600 - 450) / 3.9 = 38.46, so columns from 38 up to the
        /// MarkOut column get _WavColor.
        /// </summary>
        private uint GetWavColor(WavCacheResult wcr, int x, double spp)
        {
            if (SwitchColor)
                return _SwitchColor;
            int markInPix = (int)((MarkIn * _WavFormat.nSamplesPerSec - wcr._FirstRequested) / spp);
            int markOutPix = (int)((MarkOut * _WavFormat.nSamplesPerSec - wcr._FirstRequested) / spp);
            if (x >= markInPix && x < markOutPix)
                return _WavColor;
            return _OORColor;
        }

        /// <summary>
        /// Receives the samples for one tile. It captures the dispatcher of the thread that builds
        /// it, which in CreateWaves is the view's thread, and the tile's use count at request time,
        /// so a delivery for a tile that has since been handed out again is dropped.
        /// </summary>
        private class MyCacheDataTarget : ICacheDataTarget
        {
            private WaveView _wv;
            private Tile _tile;
            private int _usecnt;
            private System.Windows.Threading.Dispatcher _myDispatcher;

            public MyCacheDataTarget(WaveView wv, Tile tile, int usecnt)
            {
                _wv = wv;
                _tile = tile;
                _usecnt = usecnt;
                _myDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            }
            #region ICacheDataTarget Members

            /// <summary>
            /// No creation hints are requested.
            /// </summary>
            public CacheItemCreationHints CreationHints
            {
                get
                {
                    return 0;
                }
            }

            // called from non shell thread
            public bool NotifyNewRequest(ICacheRequest request)
            {
                return true;
            }

            /// <summary>
            /// Only the byte-array overload below paints a tile.
            /// </summary>
            public bool Create(ICacheRequest request, IntPtr buffer, object bufferDesc)
            {
                return false;
            }

            public delegate void AsyncPaint(byte[] buffer, object bufferDesc, ICacheRequest request);

            /// <summary>
            /// May be called on a worker thread; Invoke blocks that thread until the paint has run
            /// on the view's dispatcher, since the tile and the view's lists belong to that thread.
            /// </summary>
            public bool Create(ICacheRequest request, Byte[] buffer, object bufferDesc)
            {
                if (!_myDispatcher.CheckAccess())
                {
                    _myDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new AsyncPaint(MyAsyncPaint), buffer, bufferDesc, request);
                    return true;
                }
                else
                {
                    MyAsyncPaint(buffer, bufferDesc, request);
                }
                return true;
            }

            public void MyAsyncPaint(byte[] buffer, object bufferDesc, ICacheRequest request)
            {//Does the async data data need to be double buffered?
                // Removed before the staleness check so a dropped result is not later cancelled
                // through the pending list.
                _wv._CRList.Remove(request);
                WavCacheResult wcr = bufferDesc as WavCacheResult;
                if (_tile._UseCnt != _usecnt)
                    return;
                _wv.PaintWaveForm(wcr, _wv._PixPerSec, _tile);

            }
            #endregion
        }

        #region Fields
        /// <summary>
        /// One slot per tile in timeline pixels and source seconds; its tile stays null until the
        /// slot comes near the visible window.
        /// </summary>
        public List<TileInfo> TileInfos = new List<TileInfo>();
        /// <summary>
        /// Set by a forced TimespanChanged and cleared only after a real rebuild, so a force held
        /// back by DisableLayout still rebuilds later.
        /// </summary>
        private bool _bForceTSC = false;
        /// <summary>
        /// Records an unforced change that arrived while OnRenderDone was false; OnRender retries
        /// it.
        /// </summary>
        private bool _bSuppressedChanges = false;
        /// <summary>
        /// False from the first TimespanChanged past its guards until OnRender finishes.
        /// </summary>
        private bool OnRenderDone = true;
        private IWaveData _WavData;
        /// <summary>
        /// Filled by IWaveData.GetInfo; its sample rate is switched between 300 and 1500 by zoom
        /// level.
        /// </summary>
        private WaveFormat _WavFormat;
        /// <summary>
        /// Byte size of the whole source at the current format; CreateTiles rewrites it from
        /// TotalDuration when that is known.
        /// </summary>
        private int _WavBytes = 0;
        /// <summary>
        /// Requests still waiting for data, so they can be cancelled when tiles are dropped.
        /// </summary>
        private List<ICacheRequest> _CRList = new List<ICacheRequest>();
        /// <summary>
        /// Full-scale sample magnitude, 2 to the power of bits minus one.
        /// </summary>
        private long _WavMaxVal;
        private double _PixPerSec;
        private double _TimeSpan;
        private uint _WavColor = 0xffffffff;
        private uint _SwitchColor = 0xffffffff;
        private uint _OORColor = 0xff666666;
        /// <summary>
        /// Width of a full tile; InsertTiles may make the last tile of a range narrower or wider.
        /// </summary>
        private int MaxWidthPerTile = 256;
        /// <summary>
        /// The last width, height and timespan used, for change detection and the trace output.
        /// </summary>
        double OldActualWidth;
        double OldActualHeigh;
        double OldTimespan;

        #endregion
        #region Methods
        public WaveView()
        {
            Loaded += new RoutedEventHandler(OnLoaded);
            Unloaded += new RoutedEventHandler(OnUnloaded);
            ClipToBounds = true;
            // not only does this significantly improve rendering performance,
            // but its the only way I can get a adiquetly sharp wave pattern in the P1-VE timeline
            SnapsToDevicePixels = true;
            // Nearest-neighbor scaling keeps the one-pixel waveform columns sharp when the image
            // is scaled.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            TilePool.RegisterFlush();

        }
        /// <summary> Invalidate and requery for the waveform data when the object is loaded, instead of on every render </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Forced because unloading dropped the layout; OnRender is then called directly so
            // visible tiles are requested without waiting for a render pass, and it does not use
            // its drawing context.
            TimespanChanged(VisibleTimespan, true);
            OnRender(null);
        }
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Loads are cancelled before tiles go back to the pool, then the layout is dropped;
            // OnLoaded rebuilds it.
            ClearCacheRequests();
            ClearChildren();
            ClearTiles();
        }
        private void ClearCacheRequests()
        {
            foreach (ICacheRequest cr in _CRList)
            {
                cr.Cancel();
            }
            _CRList.Clear();
        }
        private void WaveSourceChanged(IWaveData wd)
        {
            _WavData = wd;
            if (wd == null)
            {
                // Without a source no waveform shows: pending loads are cancelled and the tiles go
                // back to the pool. The tile layout stays, so the next source fills it at the next
                // render, even while DisableLayout holds the layout.
                ClearCacheRequests();
                ClearChildren();
                foreach (TileInfo info in TileInfos)
                    info.tile = null;
            }
            if (wd != null)
            {
                // The first query uses 300 samples per second; later sources keep the current
                // rate, which TimespanChanged switches to 1500 when zoomed in.
                wd.GetInfo(_WavFormat == null ? 300d : _WavFormat.nSamplesPerSec,
                    out _WavFormat, out _WavBytes);
            }
            if (_WavFormat != null)
            {
                // E.g. 16 bits give 32768.
                _WavMaxVal = (long)Math.Pow(2, (_WavFormat.wBitsPerSample - 1)); // signed value has one less significant bit than unsigned
            }
            // Forced so the tiles are rebuilt for the new source even when width and timespan are
            // unchanged.
            TimespanChanged(VisibleTimespan, true);
        }
        private bool _bRedrawRequired = false;
        /// <summary>
        /// Returns true only when it rebuilt the tile layout; the new tiles are filled by the
        /// following CreateWaves.
        /// </summary>
        private bool TimespanChanged(double Timespan, bool bForce)
        {
            // A debug-level switch turns waveform drawing off unless its override switch is also
            // active.
            if (ResDebug.Is_wPrintf_User_Level_Active((uint)DebugUser.Perf.Disable.Waveform.user, (uint)DebugUser.Perf.Disable.Waveform.level) &&
                !ResDebug.Is_wPrintf_User_Level_Active((uint)DebugUser.Perf.Disable.Ignore.user, (uint)DebugUser.Perf.Disable.Ignore.level))
            {
                return false;
            }

            if (_WavData == null || Timespan < 0.01 || MyActualWidth == 0.0)
                return false;
            if ((_WavBytes == 0) || (_WavFormat.nChannels == 0))
                return false;
            // During an open render cycle unforced changes are only remembered; forced ones go
            // through.
            if (!OnRenderDone && !bForce)
            {
                _bSuppressedChanges = true; // remember for next OnRender
                return false;
            }
            OnRenderDone = false;

            if (bForce) // if invalidated or something - force a timespan update so that we're sure to rebuild the waveform
                _bForceTSC = true;

            if (DisableLayout) // poor-man optimization for VE timeline
            {
                return false;
            }
            // Skips when pixels per second moved less than 0.0001 and height less than one pixel,
            // e.g. width 1000 over 10 s stays at 100.
            if (_bForceTSC == false && Math.Abs(MyActualWidth / Timespan - _PixPerSec) < 0.0001 &&
                Math.Abs(OldActualHeigh - ActualHeight) < 1.0) // if there's no actual change, don't bother
            {
                return false;
            }
            // Above 300 pixels per second the source is queried at 1500 samples per second, below
            // it back at 300; exactly 300 keeps the current rate. Example: width 1000 over 2 s
            // gives 500, so 1500 is used.
            double PPS = MyActualWidth / Timespan;
            if (PPS > 300d && _WavFormat.nSamplesPerSec == 300.0)
            {
                _WavData.GetInfo(1500d, out _WavFormat, out _WavBytes);
            }
            if (PPS < 300d && _WavFormat.nSamplesPerSec == 1500.0)
            {
                _WavData.GetInfo(300d, out _WavFormat, out _WavBytes);
            }

            // Bytes to seconds, e.g. 1,200,000 bytes of 16-bit stereo at 300 per second give
            // 1,200,000 * 8 / 16 / 2 / 300 = 1000 s; setting it requests another render.
            TotalDuration = _WavBytes * 8d / _WavFormat.wBitsPerSample / _WavFormat.nChannels /
                                            _WavFormat.nSamplesPerSec;

            ResDebug.wPrintf(2, 8, "TimespanChanged: ");
            if (OldActualWidth != MyActualWidth)
                ResDebug.wPrintf(2, 8, $"Width {(int)OldActualWidth}->{(int)MyActualWidth} ");
            if (OldActualHeigh != ActualHeight)
                ResDebug.wPrintf(2, 8, $"Height {(int)OldActualHeigh}->{(int)ActualHeight} ");
            if (OldTimespan != Timespan)
                ResDebug.wPrintf(2, 8, $"Span {OldTimespan}->{Timespan} ");
            ResDebug.wPrintf(2, 8, $"PPS {_PixPerSec}->{MyActualWidth / Timespan} ");
            ResDebug.wPrintf(2, 8, $"StartTime ={VisibleStartTime} TD={TotalDuration}  force={bForce}");
            ResDebug.wPrintf(2, 8, "\n");
            // Kept for the no-change test above and for the next trace.
            OldActualWidth = MyActualWidth;
            OldActualHeigh = ActualHeight;
            OldTimespan = Timespan;

            _TimeSpan = Timespan;
            _bForceTSC = false;
            // Old tiles go back to the pool before CreateTiles clears the slots that reference
            // them.
            ClearChildren();
            ClearCacheRequests();
            CreateTiles();
            return true;
        }

        private void CreateTiles()
        {
            if (_WavFormat == null)
            {
                return;
            }
            // Keeps the byte count consistent with the known duration at the current rate, e.g.
            // 1000 s of 16-bit stereo at 1500 per second give 6,000,000 bytes.
            if (TotalDuration != 0)
                _WavBytes = (int)(TotalDuration * _WavFormat.wBitsPerSample /
                    8d * _WavFormat.nChannels * _WavFormat.nSamplesPerSec);// ensure total duration

            // Uses VisibleTimespan, not the argument given to TimespanChanged.
            _PixPerSec = MyActualWidth / VisibleTimespan;
            TileInfos.Clear();
            bool bIsUsedSpeed = (SpeedData != null && SpeedData.IsUsedSpped == true);
            // With speed keyframes each segment is a source-time range whose pixel width comes
            // from its timeline duration, so tiles read source samples but are stretched or
            // squeezed to timeline width; the last segment runs to TotalDuration.
            if (bIsUsedSpeed && SpeedData.IsKeyframeEnable == true)
            {
                int count = SpeedData.Keyframes.Count;
                double startPix = 0;
                for (int i = 0; i < count; i++)
                {
                    double startTime = SpeedData.Keyframes[i].TimelinePos;
                    double endTime = (i + 1) >= count ? TotalDuration : SpeedData.Keyframes[i + 1].TimelinePos;
                    double timeSpan = endTime - startTime;

                    double logicalStartTime = SourceTimeToTimelineTime(startTime, SpeedData.ClipIn, SpeedData.Keyframes);
                    double logicalEndTime = SourceTimeToTimelineTime(endTime, SpeedData.ClipIn, SpeedData.Keyframes);
                    logicalStartTime = Math.Min(logicalStartTime, TotalDuration);
                    logicalEndTime = Math.Min(logicalEndTime, TotalDuration);
                    double spanPix = _PixPerSec * (logicalEndTime - logicalStartTime);
                    InsertTiles((int)startPix, spanPix, startTime, timeSpan);
                    startPix += spanPix;
                }
                return;
            }
            // Each freeze point closes the segment since the previous point, then advances the
            // timeline by that segment plus the freeze length, leaving an empty gap. Example: 100
            // pixels per second and a point (2, 1) give a tile range at pixels 0 to 200 for 0 to 2
            // s, and the next range starts at pixel 300.
            if (TimeFreezeData != null && !bIsUsedSpeed && TimeFreezeData.Keyframes.Count > 0)
            {
                double startTime = 0;
                double startPix = 0;
                double timelinePos = 0;
                double duration = 0;
                double timeSpan = 0;
                foreach (Point pos in TimeFreezeData.Keyframes)
                {
                    if (pos.X < 0) continue;

                    timeSpan = pos.X - startTime;
                    duration = _PixPerSec * timeSpan;
                    InsertTiles((int)startPix, duration, startTime, timeSpan);
                    startTime += timeSpan;
                    timelinePos += pos.Y + timeSpan;
                    startPix = _PixPerSec * timelinePos;
                }
                duration = _PixPerSec * (TotalDuration - startTime);
                InsertTiles((int)startPix, duration, startTime, TotalDuration - startTime);
                return;
            }
            else
            {
                // This local shadows the property and comes from the byte count; timeSpan here is
                // a pixel width, divided by a constant speed and truncated, e.g. 100 s at 10
                // pixels per second and speed 2 give 500 pixels.
                double TotalDuration = ((double)_WavBytes * 8d / _WavFormat.wBitsPerSample /
                    _WavFormat.nChannels / _WavFormat.nSamplesPerSec);


                double timeSpan = _PixPerSec * TotalDuration;
                if (SpeedData != null && SpeedData.IsUsedSpped == true)
                    timeSpan = (int)(timeSpan / SpeedData.SpeedValue);
                InsertTiles(0, timeSpan, 0, this.TotalDuration);
            }
        }

        /// <summary>
        /// Splits a pixel range into roughly pixWidth / 256 tiles, rounded to nearest, with a
        /// minimum of one. Example: 700 pixels give 3 tiles, two of 256 and a last of 188 at pixel
        /// 512; 383 pixels give one tile of 383. Ranges with no time, under one pixel or NaN add
        /// nothing.
        /// </summary>
        private void InsertTiles(int pixStart, double pixWidth, double startTime, double timeSpan)
        {
            if (timeSpan <= 0 || pixWidth < 1 || Double.IsNaN(pixWidth))
                return;
            int count = ((int)pixWidth + MaxWidthPerTile / 2) / MaxWidthPerTile;
            if (count < 1)
                count = 1;
            // Source seconds covered by one full-width tile.
            double timeRatio = timeSpan * MaxWidthPerTile / pixWidth;
            for (int i = 0; i < count - 1; i++)
            {
                TileInfo tile = new TileInfo();
                tile.startPix = i * MaxWidthPerTile + pixStart;
                tile.startTime = i * timeRatio + startTime;
                tile.endTime = tile.startTime + timeRatio;
                tile.totalPix = MaxWidthPerTile;
                TileInfos.Add(tile);
            }


            TileInfo lastTile = new TileInfo();
            lastTile.totalPix = (int)pixWidth - MaxWidthPerTile * (count - 1);
            lastTile.startPix = (int)pixWidth - lastTile.totalPix + pixStart;
            lastTile.startTime = (count - 1) * timeRatio + startTime;
            // The last tile ends exactly at the range end, so rounding in the tile widths does not
            // shift the time range.
            lastTile.endTime = timeSpan + startTime;
            TileInfos.Add(lastTile);

        }
        /// <summary>
        /// Returns pooled tiles but leaves the slots pointing at them; each caller then clears the
        /// slots or nulls those references.
        /// </summary>
        private void ClearChildren()
        {
            Children.Clear();
            for (int i = 0; i < TileInfos.Count; i++)
            {
                if (TileInfos[i].tile != null)
                    TilePool.ReturnTile(TileInfos[i].tile);
            }
        }
        private void ClearTiles()
        {
            TileInfos.Clear();
        }

        /// <summary>
        /// Walks every slot, releasing tiles more than 5 pixels outside the view and requesting
        /// data for visible slots that have no tile yet, then positions each tile image by its left
        /// margin.
        /// </summary>
        private void CreateWaves()
        {
            int count = TileInfos.Count;
            if (count == 0 || _WavData == null || ActualHeight == 0.0)
            {
                return;
            }
            if (_WavFormat.nChannels == 0)
            {
                return;
            }

            long time = GBTools.GetTime();
            if (ResDebug.Is_wPrintf_User_Level_Active((uint)DebugUser.Perf.Disable.Waveform.user, (uint)DebugUser.Perf.Disable.Waveform.level) &&
                    !ResDebug.Is_wPrintf_User_Level_Active((uint)DebugUser.Perf.Disable.Ignore.user, (uint)DebugUser.Perf.Disable.Ignore.level))
            {
                return;
            }
            // Example: start 2 s at 100 pixels per second gives 200; with width 1000, a slot at
            // pixel 1300 is 100 pixels past the right edge and released, while a 256-pixel slot at
            // pixel 0 ends 56 pixels inside and stays.
            double pStart = VisibleStartTime * _PixPerSec;
            long fStart;
            double dStart = 0;
            for (int i = 0; i < count; i++)
            {

                fStart = (int)TileInfos[i].startPix;
                if (fStart >= pStart)
                    dStart = (double)fStart - pStart - MyActualWidth;
                else
                    dStart = (double)pStart - fStart - TileInfos[i].totalPix;
                if (dStart > 5)
                {// tile is out of range;
                    if (TileInfos[i].tile != null)
                    {
                        Children.Remove(TileInfos[i].tile._Image);
                        TilePool.ReturnTile(TileInfos[i].tile);
                        TileInfos[i].tile = null;
                    }
                    continue;
                }

                double a;

                if (TileInfos[i].tile == null)
                {

                    TileInfos[i].tile = TilePool.GetTile(TileInfos[i].totalPix, (int)ActualHeight);

                    Children.Add(TileInfos[i].tile._Image);

                    // Offset and count are seconds times samples per second, so both are in
                    // samples of the current format.
                    long byteoffset = (long)(TileInfos[i].startTime * _WavFormat.nSamplesPerSec);

                    long bytecount = (long)(TileInfos[i].endTime * _WavFormat.nSamplesPerSec) - byteoffset;

                    TileInfos[i].tile._SamplesCnt = bytecount;
                    TileInfos[i].tile._StartPix = TileInfos[i].startPix;

                    // The tile's current use count travels with the request so MyAsyncPaint can
                    // drop a late delivery.
                    MyCacheDataTarget cd = new MyCacheDataTarget(this, TileInfos[i].tile, TileInfos[i].tile._UseCnt);

                    ICacheRequest cr = _WavData.GetData(cd, _WavFormat, byteoffset, bytecount);
                    if (cr != null)
                    {
                        _CRList.Add(cr);
                    }
                }

                // Tiles that start left of the view get a negative margin so only their visible
                // part shows.
                a = fStart - pStart;
                if (Double.IsNaN(a))
                    a = 0;
                if (TileInfos[i].tile != null)
                    TileInfos[i].tile._Image.Margin = new Thickness(a, 0, 0, 0);
            }

        }
        /// <summary>
        /// switched spped time to Timeline time,this time varies due to speed
        /// </summary>
        /// <param name="sourceTime"></param>
        /// <param name="tSourceStart"></param>
        /// <param name="keyframes"></param>
        private double SourceTimeToTimelineTime(double sourceTime, double tSourceStart, List<SpeedKeyframe> keyframes)
        {
            int keyframesCount = keyframes.Count;

            // Nothing is played before the clip start or without keyframes.
            if (keyframesCount == 0 || sourceTime <= tSourceStart)
                return 0;

            if (keyframesCount == 1)
                return (double)(sourceTime - tSourceStart) / keyframes[0].SpeedValue;

            double logicalTime = 0;
            double playTime;
            int startIndex = keyframesCount;

            for (int i = 0; i < keyframesCount; i++)
            {
                if (keyframes[i].TimelinePos > tSourceStart)
                {
                    startIndex = i;
                    break;
                }
            }

            // When every keyframe is at or before the start, the last keyframe's speed holds
            // throughout.
            if (startIndex == keyframesCount)
            {
                return (double)(sourceTime - tSourceStart) / keyframes[keyframesCount - 1].SpeedValue;
            }

            for (int i = startIndex; i < keyframesCount; i++)
            {
                double startTime = i == 0 ? 0 : keyframes[i - 1].TimelinePos;
                double endTime = keyframes[i].TimelinePos;
                double startSpeed = i == 0 ? keyframes[i].SpeedValue : keyframes[i - 1].SpeedValue;
                double endSpeed = keyframes[i].SpeedValue;
                if (keyframes[i].TimelinePos <= sourceTime)
                {
                    // The first stretch is cut at tSourceStart, with its start speed interpolated
                    // there.
                    if (i == startIndex)
                    {
                        playTime = GetPlayTime(tSourceStart, endTime,
                            (endSpeed - startSpeed) / (double)(endTime - startTime) * (tSourceStart - startTime) + startSpeed, endSpeed);
                    }
                    else
                    {
                        playTime = GetPlayTime(startTime, endTime, startSpeed, endSpeed);
                    }
                    logicalTime += playTime;
                }
                else
                {
                    // The stretch holding sourceTime is cut there with an interpolated end speed;
                    // stretches that start after sourceTime add zero through GetPlayTime.
                    if (i == startIndex)
                    {
                        playTime = GetPlayTime(tSourceStart, sourceTime,
                            (endSpeed - startSpeed) / (double)(endTime - startTime) * (tSourceStart - startTime) + startSpeed,
                            (endSpeed - startSpeed) / (double)(endTime - startTime) * (sourceTime - startTime) + startSpeed);
                        logicalTime += playTime;
                    }
                    else
                    {
                        logicalTime += GetPlayTime(startTime, sourceTime, startSpeed,
                            (endSpeed - startSpeed) / (double)(endTime - startTime) * (sourceTime - startTime) + startSpeed);
                    }
                }
            }

            // Past the last keyframe the speed stays constant.
            if (keyframes[keyframesCount - 1].TimelinePos < sourceTime)
            {
                logicalTime += ((double)(sourceTime - keyframes[keyframesCount - 1].TimelinePos) / keyframes[keyframesCount - 1].SpeedValue);
            }

            return logicalTime;
        }

        /// <summary>
        /// Time to cover a stretch whose speed ramps linearly: length over average speed, e.g. 4 s
        /// from speed 1 to 3 take 2 s; empty or reversed ranges take zero.
        /// </summary>
        private double GetPlayTime(double from, double to, double startSpeed, double endSpeed)
        {
            if (from >= to)
                return 0;
            return ((double)(to - from)) / (endSpeed + startSpeed) * 2;
        }

        /// <summary>
        /// Order matters: a pending redraw is forced first, a deferred change is retried after
        /// reopening the cycle, a height change rebuilds the slots even while DisableLayout holds,
        /// then an unforced check catches width or timespan changes before CreateWaves places
        /// tiles. Nothing is drawn through the context; the tile images are children.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (_bRedrawRequired)
            {
                _bRedrawRequired = false;
                TimespanChanged(VisibleTimespan, true); // trigger total duration change, and redraw
            }
            if (_bSuppressedChanges) // something happened that caused TSC to be ignored, so lets recheck
            {
                OnRenderDone = true;
                _bSuppressedChanges = false;
                TimespanChanged(VisibleTimespan, false);
            }
            // This path bypasses TimespanChanged, so CreateTiles recomputes pixels per second from
            // VisibleTimespan itself.
            if (TileInfos.Count > 0 && Math.Abs(OldActualHeigh - ActualHeight) > 1.0)
            {// this may not need on visual tree
                ClearChildren();
                ClearTiles();
                CreateTiles();
                OldActualHeigh = ActualHeight;
            }
            if (!Double.IsNaN(VisibleTimespan) && !Double.IsInfinity(VisibleTimespan))
                TimespanChanged(VisibleTimespan, false);

            CreateWaves();
            // Closes the render cycle so later unforced changes are applied immediately.
            OnRenderDone = true;
        }
        #endregion
    }
}
