/*
 * An external media object identified by a GUID, returning media objects by category, optionally
 * narrowed by stream and then by index.
 */
using System;

namespace Braveren.TaltaNia
{
	public interface IMediaExtern : IObjectSnapshot
	{
		Guid MediaGuid { get; }

        IMediaObject GetMediaObject(SourceCategories category);

        IMediaObject GetMediaObject(SourceCategories category, uint stream);

        IMediaObject GetMediaObject(SourceCategories category, uint stream, uint index);
	}
}
