/*
 * Delay-loaded thumbnail for one menu entry in the DVD menu list. It takes its IMenuListItem from
 * the DataContext and asks for that item's Index as the thumbnail index. It reloads when the
 * rendered content size changes or when IsReloading is set to true. When a load finishes or fails,
 * it clears the item's IsLoading and IsReloading flags.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Braveren.TaltaNia;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class MenuListThumbnail : DelayLoadedMrThumbnail
    {
        /// <summary>
        /// ContentWidth property.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register("ContentWidth",
                                         typeof(double),
                                         typeof(MenuListThumbnail),
                                         new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// ContentHeight property.
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight",
                                         typeof(double),
                                         typeof(MenuListThumbnail),
                                         new FrameworkPropertyMetadata(0.0));
        //Use to force the thumbnail to be re-generated.
        public static readonly DependencyProperty IsReloadingProperty =
            DependencyProperty.Register("IsReloading",
                                         typeof(bool),
                                         typeof(MenuListThumbnail),
                                         new FrameworkPropertyMetadata(false, OnIsReloadingChanged));

        /// <summary>
        /// Cached from the DataContext; null when the context is not an IMenuListItem, in which
        /// case loads request index 0 and no flags are reset.
        /// </summary>
        IMenuListItem _myModel;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuListThumbnail()
        {
            ContentChanged += MenuListThumbnail_ContentChanged;

            DataContextChanged += MenuListThumbnail_DataContextChanged;

            // FindResource throws when a key cannot be found, so both skin images must be
            // reachable from this control.
            LoadProgressImageSource = (ImageSource)FindResource("Skin02_LibThumbMenus_Image");
            LoadFailedImageSource = (ImageSource)FindResource("Skin02_LibThumbDownloadFail_Image");

            // Frozen image sources are immutable and can be used from any thread; each one is
            // frozen only when it reports CanFreeze.
            if (LoadFailedImageSource != null && LoadFailedImageSource.CanFreeze)
            {
                LoadFailedImageSource.Freeze();
            }

            if (LoadProgressImageSource != null && LoadProgressImageSource.CanFreeze)
            {
                LoadProgressImageSource.Freeze();
            }
        }

        private void MenuListThumbnail_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is IMenuListItem)
            {
                _myModel = e.NewValue as IMenuListItem;
            }
            else
            {
                _myModel = null;
            }
        }

        /// <summary>
        /// ContentWidth property.
        /// </summary>
        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }

        /// <summary>
        /// ContentHeight property.
        /// </summary>
        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }

        /// <summary>
        /// Creates new thumbnail requests with proper attributes whenever our 
        /// thumbnail is resized.
        /// </summary>
        private void MenuListThumbnail_ContentChanged(object sender, System.EventArgs e)
        {
            // Stores the new size and reloads only when it differs from the stored one. Going from
            // 160x90 to 200x112 triggers one reload; an unchanged size triggers none.
            if ((ContentWidth != ActualContentWidth) ||
                (ContentHeight != ActualContentHeight))
            {
                ContentWidth = ActualContentWidth;
                ContentHeight = ActualContentHeight;

                Reload();
            }
        }

        //-------------------------------------------------
        public bool IsReloading
        {
            get { return (bool)GetValue(IsReloadingProperty); }
            set { SetValue(IsReloadingProperty, value); }
        }
        /// <summary>
        /// Whenever the IsReloading property on this control is changed this method is
        /// called.
        /// </summary>
        /// <param name="d">The element whose IsReloading property value has changed</param>
        /// <param name="e">The event arguments</param>
        private static void OnIsReloadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This callback is registered only for MenuListThumbnail, so the cast holds.
            MenuListThumbnail menuListThumbnail = (MenuListThumbnail)d;
            menuListThumbnail.OnIsReloadingChanged(e);
        }
        /// <summary>
        /// Instance method called when the IsReloading property is changed.
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected virtual void OnIsReloadingChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true reloads; setting the property back to false does nothing.
            if (IsReloading == true)
            {
                Reload();
            }
        }
        //-------------------------------------------------
        protected override void OnThumbnailLoadFailed()
        {
            base.OnThumbnailLoadFailed();

            // Clears the item's loading flags on failure as well, so a failed load does not leave
            // the item shown as loading.
            if (_myModel != null)
            {
                _myModel.IsLoading = false;
                _myModel.IsReloading = false;
            }

        }
        //-------------------------------------------------
        protected override void OnThumbnailLoaded(BitmapSource bitmapSource)
        {
            base.OnThumbnailLoaded(bitmapSource);

            if (Application.Current.Dispatcher != null)
            {
                // The flag reset is queued on the application dispatcher at Normal priority
                // instead of running inside the load callback.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new System.Action(() =>
                {
                    if (_myModel != null)
                    {
                        _myModel.IsLoading = false;
                        _myModel.IsReloading = false;
                    }
                }));
            }
        }
        //-------------------------------------------------
        protected override void SetImageParametersOverride(ref ImageParameters imgParam, ref ThumbnailRequestOptions requestOptions)
        {
            if (_myModel != null)
            {
                // Requests the frame chosen by the item's Index; with no item, frame 0 is used.
                imgParam.ThumbnailIndex = _myModel.Index;
            }
            else
            {
                imgParam.ThumbnailIndex = 0;
            }

            // The base call runs after the index is set, so it receives the chosen ThumbnailIndex.
            base.SetImageParametersOverride(ref imgParam, ref requestOptions);

        }
    }
}
