/*
 * Lists simulate modes; SM_NoCompile is explicitly zero, and the others follow at 1 and 2.
 */
namespace Braveren.TaltaNia
{
    public enum eSimulateMode
    {
        SM_NoCompile = 0,
        SM_Compile,
        SM_ReSeekOnly
    }
}
