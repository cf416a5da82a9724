namespace Braveren.TaltaNia
{
    /// <summary>
    /// A non threadsafe collection of tags describing an object.
    /// </summary>
    public interface ITagCollection
    {
        /// <summary>
        /// Tags by index. The collection is read-only through this interface.
        /// </summary>
        string this[int index]
        {
            get; 
        }

    }

    /// <summary>
    /// An object that carries tags and a rating.
    /// </summary>
    public interface ITaggable
    {
        ITagCollection Tags { get; }
        IRating Rating { get; }
    }
}
