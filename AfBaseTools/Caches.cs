using System;

namespace Braveren.AppFramework
{
	/// <summary>
	/// A request for cached data (thumbnails, waveforms); the data is delivered to the request's
	/// ICacheDataTarget.
	/// </summary>
	public interface ICacheRequest : IAsyncResult
	{
		uint RequestId { get; }
		CacheRequestState State { get; }
		event EventHandler<CacheRequestStateEventArgs> StateChanged;
		bool KeepAlive { get; set; }
		CancelCacheRequestResult Cancel();
		void DisposeRequest();
	}

	/// <summary>
	/// Receives the data of the cache requests made for it.
	/// </summary>
	public interface ICacheDataTarget
	{
		CacheItemCreationHints CreationHints { get; }

		/// <summary>
		/// Called when a request for this target is made; false refuses it.
		/// </summary>
		bool NotifyNewRequest(ICacheRequest request);

		bool Create(ICacheRequest request, IntPtr buffer, object bufferDesc);
		bool Create(ICacheRequest request, byte[] buffer, object bufferDesc);
	}

	public enum CacheRequestState
	{
		Complete,
		Error
	}

	[Flags]
	public enum CacheItemCreationHints
	{
		None = 0x00,
		PreferDataAsPointer = 0x01,
		StartAggressive = 0x02,
		WritePixels = 0x04
	}

	public enum CancelCacheRequestResult
	{
	}

	public class CacheRequestStateEventArgs : EventArgs
	{
	}
}
