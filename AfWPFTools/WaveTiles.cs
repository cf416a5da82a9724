using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Where one tile of a WaveView sits: its pixel range and the time range it shows.
    /// </summary>
    public class TileInfo
    {
        public int startPix;
        public int totalPix;
        public double startTime;
        public double endTime;
        public Tile tile;
    }

    /// <summary>
    /// A bitmap a WaveView paints a part of its waveform into: the painter writes 32-bit ARGB
    /// pixels into _BackBuffer (row by row, _Width per row) and shows them with RefreshImage.
    /// _UseCnt counts how often the pooled tile was handed out, so late results for an earlier
    /// user can be told apart.
    /// </summary>
    public class Tile
    {
        public readonly Image _Image = new Image();
        public readonly int _Width;
        public readonly int _Height;
        public readonly uint[] _BackBuffer;
        public long _SamplesCnt;
        public int _StartPix;
        public int _UseCnt;
        public int _MyPaintCnt;
        public bool _bDisposed;

        private readonly WriteableBitmap _bitmap;

        public Tile(int width, int height)
        {
            _Width = Math.Max(0, width);
            _Height = Math.Max(0, height);
            _BackBuffer = new uint[_Width * _Height];
            if (_Width > 0 && _Height > 0)
            {
                _bitmap = new WriteableBitmap(_Width, _Height, 96, 96, PixelFormats.Bgra32, null);
                _Image.Source = _bitmap;
            }
            _Image.Width = _Width;
            _Image.Height = _Height;
            _Image.Stretch = Stretch.None;
            _Image.HorizontalAlignment = HorizontalAlignment.Left;
            _Image.VerticalAlignment = VerticalAlignment.Top;
        }

        public void RefreshImage()
        {
            if (_bitmap != null && !_bDisposed)
            {
                _bitmap.WritePixels(new Int32Rect(0, 0, _Width, _Height), _BackBuffer, _Width * 4, 0);
            }
        }

        /// <summary>
        /// Makes the tile blank for its next user.
        /// </summary>
        internal void Clear()
        {
            Array.Clear(_BackBuffer, 0, _BackBuffer.Length);
            _SamplesCnt = 0;
            _StartPix = 0;
            RefreshImage();
        }
    }

    /// <summary>
    /// Reuses the tiles of the WaveViews: GetTile hands out a free tile of the size (or a new one),
    /// ReturnTile takes it back. The free tiles are dropped when the UI dispatcher shuts down.
    /// </summary>
    public static class TilePool
    {
        private static readonly List<Tile> _freeTiles = new List<Tile>();
        private static bool _flushRegistered;

        public static Tile GetTile(int width, int height)
        {
            Tile tile = _freeTiles.Find(t => t._Width == width && t._Height == height);
            if (tile != null)
            {
                _freeTiles.Remove(tile);
                tile.Clear();
            }
            else
            {
                tile = new Tile(width, height);
            }
            tile._UseCnt++;
            return tile;
        }

        public static void ReturnTile(Tile tile)
        {
            if (tile != null && !_freeTiles.Contains(tile))
            {
                tile._UseCnt++;
                _freeTiles.Add(tile);
            }
        }

        public static void RegisterFlush()
        {
            if (_flushRegistered)
            {
                return;
            }
            _flushRegistered = true;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.ShutdownStarted += (sender, e) => Flush();
        }

        public static void Flush()
        {
            foreach (Tile tile in _freeTiles)
            {
                tile._bDisposed = true;
            }
            _freeTiles.Clear();
        }
    }

    public class SpeedKeyframe
    {
        /// <summary>
        /// Source time of the keyframe, in seconds.
        /// </summary>
        public double TimelinePos { get; set; }

        public double SpeedValue { get; set; }
    }

    /// <summary>
    /// The speed of a variable speed clip: one SpeedValue, or Keyframes when IsKeyframeEnable,
    /// counted from the clip's ClipIn.
    /// </summary>
    public class SpeedDataCollection
    {
        private readonly List<SpeedKeyframe> _keyframes = new List<SpeedKeyframe>();

        public bool IsUsedSpped { get; set; }
        public bool IsKeyframeEnable { get; set; }
        public double SpeedValue { get; set; }
        public double ClipIn { get; set; }

        public List<SpeedKeyframe> Keyframes
        {
            get { return _keyframes; }
        }
    }

    /// <summary>
    /// The frozen ranges of a clip: each keyframe is (start time, duration) in seconds.
    /// </summary>
    public class TimeFreezeCollection
    {
        private readonly List<Point> _keyframes = new List<Point>();

        public List<Point> Keyframes
        {
            get { return _keyframes; }
        }
    }
}
