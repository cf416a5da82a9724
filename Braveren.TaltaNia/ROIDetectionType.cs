/*
 * Lists detection kinds: None or ABSimple.
 */
namespace Braveren.TaltaNia
{
    public enum ROIDetectionType
    {
        None,
        ABSimple
    }
}
