/*
 * Queries allowed and current routings for a given set of source categories.
 */
namespace Braveren.TaltaNia
{
    public interface IRouting : IObjectSnapshot
    {
        Routings GetAllowedRoutings(SourceCategories categories);
        Routings GetRoutings(SourceCategories categories);
    }
}
