namespace Braveren.TaltaNia
{
    /// <summary>
    /// An effect applied to a source or clip; its properties are read per source category.
    /// </summary>
    public interface IEffect : IAccessProperty, ICategories
    {
    }
}
