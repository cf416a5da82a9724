/*
 * A taggable image source that can return its media object.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    public interface IDBObject : ITaggable, IImageSource 
    {
        IMediaObject GetMediaObject();
    }
}
