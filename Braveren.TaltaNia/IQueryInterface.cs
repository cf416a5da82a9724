/*
 * Generic type query: Is<T> tests for a type, and As<T> returns the object as T.
 */
namespace Braveren.TaltaNia
{
    public interface IQueryInterface
    {
        T As<T> ();
        bool Is<T> ();
    }
}
