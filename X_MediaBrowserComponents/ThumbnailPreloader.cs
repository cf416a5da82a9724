using System;

using System.Collections.Generic;

using System.Windows;
using System.Windows.Interop;
using System.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework.Caches;

using Braveren.NGStudio.Api;




namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// Helper class that allows to preload thumbnails for a list of assets.
	/// </summary>
	class ThumbnailPreloader
	{
		/// <summary>
		/// There is one worker thread per preloader. Restart creates it when it is missing, and
		/// Shutdown drops it.
		/// </summary>
		Thread _thumbPreloadThread;
		AutoResetEvent _preloadThreadWakeupEvent= new AutoResetEvent(false);
		bool _thumbnailPreloadThreadActive;
		DummyThumbnail _dummyThumbnail;
		bool _oneShotMode;


		/// <summary>
		/// Launch the thumbnail preload thread, which will preload thumbnails for as many assets as possible.
		/// </summary>
		public void Restart(Braveren.NGStudio.Api.IMediaLibraryModel model, bool oneShot)
		{
			// The thread reads this after every pass, so a later call also changes the mode of a
			// thread that is already running.
			_oneShotMode = oneShot;

			// The model is handed over only when the thread starts. Later calls just wake the
			// existing thread and do not replace its model.
			if (_thumbPreloadThread == null)
			{
				_dummyThumbnail = new DummyThumbnail();
				_thumbnailPreloadThreadActive = true;
				_thumbPreloadThread = new Thread(new ParameterizedThreadStart(ThumbPreloadThreadStart));
				_thumbPreloadThread.Priority = ThreadPriority.BelowNormal;
				// As a background thread it never keeps the process alive.
				_thumbPreloadThread.IsBackground = true;
				_thumbPreloadThread.Name = "ThumbnailPreloader";
				_thumbPreloadThread.SetApartmentState(ApartmentState.STA);
				_thumbPreloadThread.Start(model);
			}
			_preloadThreadWakeupEvent.Set();
		}

		/// <summary>
		/// Shut down the preload thread and requests by stopping the request processing.
		/// </summary>
		public void Shutdown()
		{
			// The flag is cleared before the event is set, so the woken thread sees it and exits.
			// Clearing the field lets the next Restart create a new thread.
			_thumbnailPreloadThreadActive = false;
			_preloadThreadWakeupEvent.Set();
			_thumbPreloadThread = null;
		}


		/// <summary>
		/// Thumbnail preloader loop
		/// </summary>
		/// <param name="threadParam"></param>
		void ThumbPreloadThreadStart(object threadParam)
		{
			Dbg.Traceln("Entering ThumbPreloadThreadStart()");

			IMediaLibraryModel model = threadParam as IMediaLibraryModel;
			// When set, the next pass skips waiting for the event.
			bool restart = false;		// Used for restart without sleeping
			while (true)
			{
				if (restart)
				{
					Dbg.Traceln("ThumbPreloadThreadStart(): Forced restart");
					restart = false;
				}
				else
				{
					Dbg.Traceln("ThumbPreloadThreadStart(): Waiting...");
					_preloadThreadWakeupEvent.WaitOne();
				}

				if (!_thumbnailPreloadThreadActive)
				{
					Dbg.Traceln("Exiting ThumbPreloadThreadStart()");
					return;
				}

				// Wait for some seconds for the GUI to settle
				do
				{
					// Polls once a second until the cache is idle, and checks for shutdown on
					// every tick.
					Thread.Sleep(1000);
					if (!_thumbnailPreloadThreadActive)
					{
						Dbg.Traceln("Exiting ThumbPreloadThreadStart()");
						return;
					}
				} while (!ThumbnailCache.IsIdle);
				// Drops wakeups that arrived during the settle wait, so they do not abort the pass
				// below straight away.
				_preloadThreadWakeupEvent.Reset();

				// This is an estimated value, for the maximum amount of requests that will be handled by mem cache
				int count = Math.Min(ThumbnailCache.MemCacheKeepRequestsCount, model.AssetRecordView.Count);
				Dbg.Traceln("ThumbPreloadThreadStart(): Start preloading for " + count + " assets");
				int loaded = 0;
				List<uint> indices;
				try
				{
					// Takes a snapshot of the view. If the view changes while it is being copied,
					// the loop starts again without waiting for the event.
					indices = new List<uint>(model.AssetRecordView);
				}
				catch (Exception)
				{
					// Catch potential exceptions that occur if the list view is updated meanwhile.
					restart = true;
					continue;
				}

				foreach (uint index in indices)
				{
					IDbObject dbObject= model.GetDbObject(index);
					if (dbObject == null)
						continue;

					// Do not create thumbnails for folders
					if ((dbObject.Record.StatusFlags & (DbRecordStatusFlags.Folder | DbRecordStatusFlags.SmartCollection)) != 0
						&& (dbObject.Record is DbFxRecord) == false)
						continue;

					ImageParameters parms= new ImageParameters();
					parms.Width= (uint)model.ItemDisplaySize;
					parms.Height= (uint)model.ItemDisplaySize;
					try
					{
						dbObject.GetImage(_dummyThumbnail, parms, ThumbnailRequestOptions.None, null);
						loaded++;
					}
					catch (Exception)
					{
					}


					// Check if the thumbnails should be restarted
					if (_preloadThreadWakeupEvent.WaitOne(0, false))
					{
						restart = true;
						break;
					}
					if (loaded >= count)
						break;

				}
				Dbg.Traceln("ThumbPreloadThreadStart(): Preloaded " + loaded + " thumbnails");

				// Shutdown sets the event, so the next iteration wakes up, sees the cleared flag
				// and exits.
				if (_oneShotMode)
					Shutdown();
			}
		}
	}

	/// <summary>
	/// Helper class as a callback for thumbnails requests
	/// </summary>
	internal class DummyThumbnail : ICacheDataTarget
	{
		/// <summary>
		/// Every callback accepts the request and ignores the data.
		/// </summary>
		public CacheItemCreationHints CreationHints
		{
			get { return CacheItemCreationHints.None; }
		}


		public bool NotifyNewRequest(AppFramework.ICacheRequest request)
		{
			return true;
		}


		public bool Create(ICacheRequest request, byte[] pixels, object bufferDesc)
		{
			return true;
		}

		public bool Create(ICacheRequest request, IntPtr pixels, object bufferDesc)
		{
			return true;
		}
	}
}
