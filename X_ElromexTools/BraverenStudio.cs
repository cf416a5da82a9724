/*
 * Shared static strings giving the application's registry subkey, its display name and two
 * executable names.
 */
namespace Braveren.NGStudio.ElromexTools
{
    public class BraverenStudio
    {
        public static string BraverenStudioRegPath = "Braveren" + "\\" + "Studio 2";
        public static string BraverenStudioAppName = "Pinnacle Studio 2";
        public static string BraverenStudioExeName = "PinnacleStudio";
        public static string BraverenStudioNGExeName = "NGStudio";
    }
}
