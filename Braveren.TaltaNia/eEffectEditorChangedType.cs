/*
 * Marks an editor change as Start, Value or End, with values 0 to 2.
 */
namespace Braveren.TaltaNia
{
    public enum eEffectEditorChangedType
    {
        Start = 0,
        Value = 1,
        End = 2,
    }
}
