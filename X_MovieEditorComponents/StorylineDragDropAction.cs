/*
 * Lists the drop kinds that CanDoDrop reports: nothing, inserting a clip or filter, or moving a
 * clip.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    enum StorylineDragDropAction
    {
        None,
        ClipInsert,
        FilterInsert,
        ClipMove
    }
}
