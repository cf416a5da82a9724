/*
 * Enumerates text cursor moves by word, letter, line, mouse position or layer bounds, and the
 * face, edge and shadow parts of a title.
 */
namespace Braveren.TaltaNia
{
    public enum CursorMoveTypes
    {
        LeftWord = 0,
        LeftLetter = 1,
        RightWord = 2,
        RightLetter = 3,
        UpLine = 4,
        DownLine = 5,
        MousePosition = 6,
        StartLayer = 7,
        EndLayer = 8
    }

    public enum DetailTypes
    {
        Face = 0,
        Edge = 1,
        Shadow = 2
    }
}
