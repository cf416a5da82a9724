using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    /// <summary>
    /// Thumbnail of the current theme's demo movie.
    /// </summary>
    public class DemoThumbnail : BaseReloadableThumbnail
    {
    }
}
