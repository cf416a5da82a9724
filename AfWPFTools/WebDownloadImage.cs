using System;
using System.Net;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.IO;

namespace Braveren.AppFramework.WPF
{
	public class WebDownloadImage : DelayLoadedImage
	{
		string _downloadTargetFileName;

		private delegate void NoArgsDelegate();

		protected override ImageSource CreateImageSource(object imageSource, DelayImageLoadOptions loadOptions, ImageSource delayLoadDefault)
		{
			Uri uri = imageSource as Uri;
			if ( uri != null )
			{
				return LoadImageFromUri( uri );
			}

			string s = imageSource as string;
			if ( s != null )
			{
				try
				{
					// Absolute file paths parse too and reach LoadImageFromUri.
					uri = new Uri( s );		// This only generates an exception of bad input
					return LoadImageFromUri( uri );
				}
				catch ( UriFormatException )
				{
					// It's not a uri.. just ignore it and treat it like a file
				}
				return LoadImageFromFile( Path.GetFullPath( s ) );
			}

			return null;
		}

		private BitmapSource LoadImageFromUri( Uri uri )
		{
			// Only well-formed plain http addresses are downloaded; other schemes and malformed
			// strings are loaded as files.
			if (!uri.IsWellFormedOriginalString() || uri.GetLeftPart(UriPartial.Scheme).ToLowerInvariant() != "http://")
				return LoadImageFromFile( uri.OriginalString );
			
			string cacheFile = ImageCache.GetCacheFileName( uri );
			FileInfo fileInfo = new FileInfo( cacheFile );
			// A cached copy is used without contacting the server again.
			if ( fileInfo.Exists )
			{ 
				return LoadImageFromFile( cacheFile );
			}

			InitWebDownload( uri, cacheFile );
			// Null while the download runs; the downloaded file is handed to SetFinalImageSource
			// from the worker thread.
			return null;
		}

		private BitmapSource LoadImageFromFile( string file )
		{
			BitmapImage BitmapSource = new BitmapImage();
			BitmapSource.BeginInit();
			BitmapSource.UriSource = new Uri( file );
			BitmapSource.EndInit();
			return BitmapSource;
		}

		private void InitWebDownload( Uri uri, string cacheFile )
		{
			_downloadTargetFileName = cacheFile;
			Thread downloadThread = new Thread( DownloadFileAsync );
			downloadThread.Start( uri );
		}

		private void DownloadFileAsync( object uri )
		{
			string targetFileName = ImageCache.GetCacheFileName( uri as Uri );
			WebClient webClient = new WebClient();
			try
			{
				webClient.DownloadFile( uri as Uri, targetFileName );
				BitmapSource bitmap = LoadImageFromFile( targetFileName );
				// Made on this thread, the bitmap is frozen so that the UI thread may take it.
				bitmap.Freeze();
				SetFinalImageSource( bitmap );
			}
			catch ( Exception )
			{
				// On any failure the failed image replaces the source on the UI thread.
				Dispatcher.BeginInvoke( new NoArgsDelegate( () => Source = LoadFailedImageSource ) );
			}
		}
	}
}
