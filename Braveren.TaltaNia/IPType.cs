/*
 * Enum whose only member, IPT_Time, equals 1.
 */
namespace Braveren.TaltaNia
{
    public enum IPType : int
    {
        IPT_Time = 1,
    }
}
