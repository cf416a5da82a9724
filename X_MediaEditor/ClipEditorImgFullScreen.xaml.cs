/*
 * Shows an image in a window that takes keyboard focus on load and closes on Escape, its close
 * button or a double-click. It also provides GrabImage, a cache target that accepts a raw pixel
 * buffer through a pointer. GrabImage turns that buffer into a frozen BitmapSource kept in a
 * public field, or null when the buffer has no area.
 */
using System;
using Braveren.TaltaNia;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;

namespace MediaEditor
{
    /// <summary>
    /// Interaction logic for ClipEditorImgFullScreen.xaml
    /// </summary>
    public partial class ImageFullScreenWindow : System.Windows.Window
    {
        public ImageFullScreenWindow()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        #region full screen support

        /// <summary>
        /// Focus is taken on load so that key presses, Escape among them, reach
        /// FullScreenWin_KeyDown without the user clicking the window first.
        /// </summary>
        private void FullScreenWin_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }

        private void FullScreenWin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void bnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void FullScreenWin_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        #endregion full screen support
    }

    /// <summary>
    /// Receives decoded pixels from the cache; only the pointer overload of Create produces a
    /// bitmap, which callers read from _bitmapSource afterwards.
    /// </summary>
    internal class GrabImage : ICacheDataTarget
    {
        public BitmapSource _bitmapSource;

        #region ICacheDataTarget Members

        public Braveren.AppFramework.CacheItemCreationHints CreationHints
        {
            get { return CacheItemCreationHints.StartAggressive; }
        }

        public bool NotifyNewRequest(Braveren.AppFramework.ICacheRequest request)
        {
            return true;
        }

        /// <summary>
        /// Managed byte arrays are declined, so only the pointer overload builds an image.
        /// </summary>
        public bool Create(Braveren.AppFramework.ICacheRequest request, byte[] pixels, object bufferDesc)
        {
            return false;
        }

        public bool Create(Braveren.AppFramework.ICacheRequest request, IntPtr pixels, object bufferDesc)
        {

            ThumbnailBufferDescription desc = bufferDesc as ThumbnailBufferDescription;
            System.Windows.Media.PixelFormat pf = System.Windows.Media.PixelFormats.Default;
            // Only 24 and 32 bits per pixel are mapped; any other depth, such as 16, leaves
            // PixelFormats.Default in pf.
            switch (desc.BitsPerPixel)
            {
                case 24:
                    pf = PixelFormats.Bgr24;
                    break;
                case 32:
                    pf = PixelFormats.Bgr32;
                    break;
                default:
                    break;
            }
            int width = desc.PixelWidth;
            int height = desc.PixelHeight;

            // A zero or negative width or height clears any earlier bitmap instead of building an
            // empty one.
            if (width > 0 && height > 0)
            {
                int stride = desc.Stride;
                IntPtr realIntPtr = new IntPtr(pixels.ToInt64());
                _bitmapSource = BitmapSource.Create(width, height, 96.0, 96.0, pf, null, realIntPtr, (int)desc.BufferSize, stride);
                // Freezing makes the bitmap read-only, so WPF lets it be used on threads other
                // than the one that created it.
                _bitmapSource.Freeze();
            }
            else
            {
                _bitmapSource = null;
            }

            // True is returned in both branches, including when no bitmap was built.
            return true;
        }

        #endregion ICacheDataTarget Members
    }
}
