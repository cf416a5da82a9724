using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Debug traces of the media library: general ones and those of reading and saving the
    /// library's settings, which name the object that writes them.
    /// </summary>
    internal static class Dbg
    {
        public const uint User = 240;

        public static class Level
        {
            public const uint General = 1;
            public const uint Settings = 2;
        }

        public static void Traceln(string text)
        {
            DebugLog.Traceln(User, Level.General, "MediaBrowser: {0}", text);
        }

        public static void TracelnSettings(object source, string text)
        {
            DebugLog.Traceln(User, Level.Settings, "MediaBrowser settings ({0:X8}): {1}", source == null ? 0 : source.GetHashCode(), text);
        }
    }
}
