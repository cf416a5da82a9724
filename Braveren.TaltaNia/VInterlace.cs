/*
 * NotInitialized is 0x40000000, so it never equals Progressive, which is zero.
 */
namespace Braveren.TaltaNia
{
    public enum VInterlace
    {
        NotInitialized    = 0x40000000,
        Progressive       = 0,
        OddLinesOnOddFields   = 0x00000001,
        OddLinesOnEvenFields  = 0x00000010
    }
}
