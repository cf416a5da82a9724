/*
 * Reports an object's source categories as one SourceCategories value.
 */
namespace Braveren.TaltaNia
{
    public interface ICategories : IObjectSnapshot, IQueryInterface
    {
        SourceCategories Categories { get; }
    }
}
