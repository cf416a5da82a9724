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

	/// <summary>
	/// A cache that produces data (thumbnails) for a key on request and hands it to the request's
	/// ICacheDataTarget.
	/// </summary>
	public interface ICache
	{
		/// <summary>
		/// Looks the key up and/or produces its data, as the options say. The returned request
		/// reports completion through its State; properties describe the wanted data.
		/// </summary>
		ICacheRequest RequestDataAsync(object key, ICacheDataTarget target, object properties,
			CacheRequestPriority priority, CacheOptions options, object state);

		ICacheRequest RequestDataAsync(object key, ICacheDataTarget target, object properties);

		/// <summary>
		/// Drops everything the cache holds.
		/// </summary>
		void Clear();
	}

	public enum CacheRequestPriority
	{
		Background,
		Normal,
		Visible
	}

	[Flags]
	public enum CacheOptions
	{
		None = 0x00,
		LookupCache = 0x01,
		ProduceIfNecessary = 0x02
	}

	/// <summary>
	/// The thumbnail size a thumbnail request asks for.
	/// </summary>
	public class ThumbnailProperties
	{
		public ThumbnailProperties(int width, int height)
			: this(width, height, false)
		{
		}

		public ThumbnailProperties(int width, int height, bool keepAspectRatio)
		{
			Width = width;
			Height = height;
			KeepAspectRatio = keepAspectRatio;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool KeepAspectRatio { get; private set; }
	}

	/// <summary>
	/// Describes the pixel buffer a thumbnail is delivered in.
	/// </summary>
	public class ThumbnailBufferDescription
	{
		public int PixelWidth { get; set; }
		public int PixelHeight { get; set; }
		public int BitsPerPixel { get; set; }
		public int Stride { get; set; }
		public int BufferSize { get; set; }
	}
}
