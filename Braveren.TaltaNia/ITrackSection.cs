/*
 * Declares a time span, read as a Start and an End MTime.
 */
namespace Braveren.TaltaNia
{
    public interface ITrackSection
    {
        MTime Start
        {
            get;
        }

        MTime End
        {
            get;
        }
    }
}
