/*
 * Lists keyboard navigation targets: first and last, single steps, and page steps.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    enum KeyboardNavigationPoint
    {
        First,
        Last,
        Previous,
        Next,
        PreviousPage,
        NextPage
    }
}
