/*
 * Names five speaker positions: center, plus front and rear on each of left and right.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    enum SpeakerType
    {
        Center,
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight
    }
}
