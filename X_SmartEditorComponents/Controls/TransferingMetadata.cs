/*
 * Holds fixed string keys naming the audio and video item lists and the properties that carry
 * them.
 */
namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    public class TransferingMetadata
    {
        public static string AudioItemsListDataName = "AudioItemList";
        public static string VideoItemsListDataName = "VideoItemList";
        public static string AudioItemsListPropertyName = "AudioList";
        public static string VideoItemsListPropertyName = "VideoList";
    }
}
