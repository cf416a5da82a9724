using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

using Braveren.AppFramework;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Shows LoadProgressImageSource while a subclass fetches the real image, and lets the subclass
	/// deliver the result later, possibly from another thread.
	/// </summary>
	public abstract class DelayLoadedImage : VisualImage
	{
		public static readonly DependencyProperty SourceObjectProperty =
			DependencyProperty.Register("SourceObject", typeof(object), typeof(DelayLoadedImage),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
				new PropertyChangedCallback(OnSourceObjectPropertyChanged)));

		public static readonly DependencyProperty LoadProgressImageSourceProperty =
			DependencyProperty.Register("LoadProgressImageSource", typeof(ImageSource), typeof(DelayLoadedImage),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty LoadFailedImageSourceProperty =
			DependencyProperty.Register("LoadFailedImageSource", typeof(ImageSource), typeof(DelayLoadedImage),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

		public object SourceObject
		{
			get {return GetValue(SourceObjectProperty);}
			set {SetValue(SourceObjectProperty, value);}
		}

		public ImageSource LoadProgressImageSource
		{
			get {return (ImageSource)GetValue(LoadProgressImageSourceProperty);}
			set {SetValue(LoadProgressImageSourceProperty, value);}
		}

		public ImageSource LoadFailedImageSource
		{
			get {return (ImageSource)GetValue(LoadFailedImageSourceProperty);}
			set {SetValue(LoadFailedImageSourceProperty, value);}
		}

		internal static void OnSourceObjectPropertyChanged(object sender,
			DependencyPropertyChangedEventArgs e)
		{
			DelayLoadedImage image = sender as DelayLoadedImage;

			//
			//  Need to be careful here not to call this during InitializeComponent. In particular, this
			//  can be called once for setting the SourceObjectProperty to null and once setting it when
			//  it hasn't been initialized. Some photo cards use the 'select by aspect' which selects an
			//  aspect of the photo by doing crops from within the code as opposed to in the bound object.
			//  
			//  However, the client often doesn't want the bottom stuff to be initialized until the first
			//  OnRender. LoadImage relies on Width and Height which might not be valid if it is called too
			//  early. Therefore this was changed to let Control call LoadImage. This doesn't appear to
			//  entirely remove the problem because I have seen this called while InitializeComponent is
			//  still in progress but it does eliminate the double call in this case and also the case in
			//  PhotoAssetsView.
			//
			//  Note that for set by aspect we probably will need to requery the control in order to
			//  re-initialize the control when the number of permutations has changed.
			//
			if(image.IsInitialized)
				image.StartLoadingImage();
		}

		/// <summary>
		/// Loading starts before base.OnInitialized, so IsInitialized is already true for
		/// SourceObject changes that arrive after this point.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			StartLoadingImage();
			base.OnInitialized(e);
		}

		public void Reload()
		{
			//  Check for software config register that disables thumbnail loading.
			if(ResDebug.Is_wPrintf_User_Level_Active(DebugUser.Perf.Disable.Thumbnails.user,
				DebugUser.Perf.Disable.Thumbnails.level) &&
				!ResDebug.Is_wPrintf_User_Level_Active(DebugUser.Perf.Disable.Ignore.user,
				DebugUser.Perf.Disable.Ignore.level))
				return;

			// With no source object, Reload keeps the current image, whereas StartLoadingImage
			// shows the progress placeholder.
			if(SourceObject == null) return;

			//  Calling OnReload causes the image to be called with OnReload = true. In such a case,
			//  it should try to load the image in synch mode and if not return LoadProgressImage.
			ImageSource imgsrc = CreateImageSource(SourceObject, DelayImageLoadOptions.Reload,
				LoadFailedImageSource);

			// A null result means the image is not ready yet, so the progress placeholder stays
			// until SetFinalImageSource supplies the real one.
			if(imgsrc == null)
				Source = LoadProgressImageSource;
			else
			{
				Source = imgsrc;
			}
		}

		private void StartLoadingImage()
		{
			//  Check for software config register that disables thumbnail loading.
			if(ResDebug.Is_wPrintf_User_Level_Active(DebugUser.Perf.Disable.Thumbnails.user,
				DebugUser.Perf.Disable.Thumbnails.level) &&
				!ResDebug.Is_wPrintf_User_Level_Active(DebugUser.Perf.Disable.Ignore.user,
				DebugUser.Perf.Disable.Ignore.level))
				return;

			// An InvalidOperationException raised while loading is swallowed, leaving Source as it
			// was.
			try
			{
				if(SourceObject == null)
				{
					Source = LoadProgressImageSource;
					return;
				}

				//  Calling OnStartLoad causes the image to be called with OnReload = false. An
				//  implementation should check if the image is already cached and then should
				//  launch an asynch request to see if the image is in cache and then return
				//  LoadProgressImage. Calling OnReload causes the image to be called with OnReload
				//  = true. In such a case, it should try to load the image in synch mode and if
				//  not return LoadProgressImage.
				ImageSource imgsrc = CreateImageSource(SourceObject, DelayImageLoadOptions.LoadNew,
					LoadFailedImageSource);
				if(imgsrc == null)
					Source = LoadProgressImageSource;
				else
					Source = imgsrc;
			}
			catch (System.InvalidOperationException)
			{

			}
		}

		protected abstract ImageSource CreateImageSource(object imageSource, DelayImageLoadOptions options,
			ImageSource delayLoadDefault);

		protected virtual void FreeCurrentSource()
		{
			SourceSize = Size.Empty;
		}

		/// <summary>
		/// Source is a dependency property and may only be set on the UI thread. Other threads
		/// queue the assignment at Send priority, so it runs ahead of other queued work.
		/// </summary>
		protected void SetFinalImageSource (ImageSource source)
		{
			//  The way this control is currently coded (2/13/07), we can't guarantee that the final image source
			//  will be set in a codepath that is happening in the UI thread as opposed to a background thread.
			//  This delegate exists to make sure that the caller is the UI thread in the shared tooling.
			if(Dispatcher.CheckAccess())
				Source = source;
			else
				this.Dispatcher.BeginInvoke(DispatcherPriority.Send,
					(ImageSourceArgDelegate)delegate(ImageSource src) {Source = src;}, source);
		}

		protected void SetFinalImageSourceAndAspect(ImageSource source, double aspect)
		{
			//  The way this control is currently coded (2/13/07), we can't guarantee that the final image source
			//  will be set in a codepath that is happening in the UI thread as opposed to a background thread.
			//  This delegate exists to make sure that the caller is the UI thread in the shared tooling.
			if(Dispatcher.CheckAccess())
			{
				// The aspect is set before Source, so any re-render triggered by the new image
				// already sees the matching aspect.
				InnerAspect = aspect;
				Source = source;
			}
			else
			{
				this.Dispatcher.BeginInvoke(DispatcherPriority.Send,
					(ImageSourceAspectArgDelegate)delegate(ImageSource src, double a)
					{
						InnerAspect = a; Source = src;
					}, source, aspect);
			}
		}

		private delegate void ImageSourceArgDelegate(ImageSource source);
		private delegate void ImageSourceAspectArgDelegate(ImageSource source, double aspect);
	}
}
