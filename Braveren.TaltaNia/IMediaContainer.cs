/*
 * A set of media GUIDs that can be listed, or tested for membership, optionally within an in/out
 * time range.
 */
using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
	#region public interface

	public interface IMediaContainer
	{
		bool HasMedia { get; }

		IList<System.Guid> GetMediaList();

		bool Contains(System.Guid guid);
		bool Contains(System.Guid guid, MTime clipIn, MTime clipOut);
	}
	#endregion // public interface
}
