using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// Key of DelayLoadedMrThumbnail's bitmap pool: the size and pixel format of a bitmap.
    /// </summary>
    internal struct BitmapKey
    {
        public int Width;
        public int Height;
        public PixelFormat Format;
    }
}
