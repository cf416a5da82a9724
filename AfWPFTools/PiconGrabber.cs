/*
 * Captures one frame of a video into a RenderTargetBitmap. Given a file name or URI, it creates a
 * paused MediaElement and waits for MediaOpened, so State stays NoMedia until that event or
 * MediaFailed fires; the MediaElement overload renders the given element at once. Bitmap returns
 * null unless State is ImageReady.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{


	class PiconGrabber
	{

		MediaElement mediaelement; // not static or stuff would fail
		public RenderTargetBitmap bitmap;

		PiconGrabberState state;


		public PiconGrabber(string MediaFileName)
		{
			state = PiconGrabberState.NoMedia;
			grab(MediaFileName);
		}

		public PiconGrabber(Uri MediaFileUri)
		{
			state = PiconGrabberState.NoMedia;
			grab(MediaFileUri);
		}

		public PiconGrabber(MediaElement extmediaelement)
		{
			state = PiconGrabberState.NoMedia;
			mediaelement = extmediaelement;
			grab();
		}



		private void grab(string MediaFileName)
		{
			Uri mediaUri = new Uri(MediaFileName);
			if (mediaUri == null)
			{
				state = PiconGrabberState.ImageFailed;
				return;
			}
			grab(mediaUri);
		}

		// our private method that does all the work
		private void grab(Uri MediaFileUri)
		{
			mediaelement = new MediaElement();
			if (mediaelement == null)
				return;

			mediaelement.BeginInit();
			mediaelement.MediaOpened += OnMediaLoaded;
			mediaelement.MediaFailed += OnMediaFailed;
			mediaelement.Source = MediaFileUri;
			mediaelement.Stretch = Stretch.Uniform;
			mediaelement.LoadedBehavior = MediaState.Pause;
			// With loading paused, scrubbing lets the element still present a frame that can be
			// rendered.
			mediaelement.ScrubbingEnabled = true;
			mediaelement.EndInit();
		}

		public void OnMediaLoaded(object sender, RoutedEventArgs e)
		{
			(sender as MediaElement).Width = (sender as MediaElement).NaturalVideoWidth;
			(sender as MediaElement).Height = (sender as MediaElement).NaturalVideoHeight;
			// The element sits outside any visual tree, so this manual layout pass sizes it to the
			// natural video dimensions; without it ActualWidth and ActualHeight stay zero and grab
			// fails.
			mediaelement.Measure(new Size(mediaelement.Width, mediaelement.Height));
			mediaelement.Arrange(new Rect(0, 0, mediaelement.Width, mediaelement.Height));
			mediaelement.LoadedBehavior = MediaState.Pause;
			grab();
		}

		public void OnMediaFailed(object sender, RoutedEventArgs e)
		{
			state = PiconGrabberState.ImageFailed;
		}


		// our private method that does all the work
		private void grab()
		{
			state = PiconGrabberState.Processing;
			// Sizes are truncated, so a width of 0.6 becomes 0 and counts as a failure.
			if ((int)mediaelement.ActualWidth == 0 || (int)mediaelement.ActualHeight == 0)
			{
				state = PiconGrabberState.ImageFailed;
				return;
			}
			// 96 dpi with premultiplied BGRA gives one bitmap pixel per device-independent unit.
			bitmap = new RenderTargetBitmap(
				(int)mediaelement.ActualWidth,
				(int)mediaelement.ActualHeight, 96, 96, PixelFormats.Pbgra32);

			if (bitmap != null)
			{
				bitmap.Render(mediaelement);
				state = PiconGrabberState.ImageReady;
				return;
			}
			state = PiconGrabberState.ImageFailed;
		}

		public System.Windows.Media.Imaging.RenderTargetBitmap Bitmap
		{
			get
			{
				if (state == PiconGrabberState.ImageReady)
					return bitmap;
				else
					return null;
			}
		}

		public PiconGrabberState State
		{
			get { return state; }
		}

	}
}
