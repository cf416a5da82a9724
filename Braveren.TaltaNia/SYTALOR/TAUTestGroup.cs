/*
 * Lists test groups; Infrastructure is the zero default, and NONE comes last.
 */
namespace SYTALOR
{
    public enum TAUTestGroup
    {
        Infrastructure,
        MovieEditing,
        DiscAuthoring,
        Export,
        SMART,
        Montage,
        Soundstage,
        ContentAnalysis,
        Source,
        Pixie,
        NONE
    }
}
