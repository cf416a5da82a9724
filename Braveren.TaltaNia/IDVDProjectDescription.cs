/*
 * Returns a DVD project's description, optionally without unlinked buttons, and its validation as
 * strings.
 */
namespace Braveren.TaltaNia
{
    public interface IDVDProjectDescription : IObjectSnapshot, IQueryInterface
    {
        string GetDVDProjectDescription(bool bExcludeUnlinkedButtons);
        string GetDVDProjectValidation();
    }
}
