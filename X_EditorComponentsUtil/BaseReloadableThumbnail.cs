using System;
using System.Windows;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// Thumbnail that reloads when ReloadTrigger changes, when its width change alters
    /// ThumbnailWidth or ThumbnailHeight, or when it turns visible with a deferred request. While
    /// hidden, requests only set a dirty flag.
    /// </summary>
    public class BaseReloadableThumbnail : DelayLoadedMrThumbnail
    {
        public BaseReloadableThumbnail()
        {
            IsVisibleChanged += OnIsVisibleChanged;
        }

        #region ReloadTrigger

        // Sets the value of the reload trigger; each change pushes a new reload request.
        public int ReloadTrigger
        {
            get { return (int)GetValue(ReloadTriggerProperty); }
            set 
            { 
                SetValue(ReloadTriggerProperty, value);
            }
        }

        public static readonly DependencyProperty ReloadTriggerProperty =
            DependencyProperty.Register("ReloadTrigger", typeof(int), typeof(BaseReloadableThumbnail),
            new PropertyMetadata(0, OnReloadTriggerChanged));

        /// <summary>
        /// WPF raises this only when the stored int actually differs, so setting the same value
        /// again triggers nothing. A change in either direction does.
        /// </summary>
        private static void OnReloadTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thumbnail = d as BaseReloadableThumbnail;
            if (thumbnail != null)
            {
                thumbnail.PushReloadRequest();
            }
        }

        #endregion

        #region ThumbnailSize

        // Note: do as little here as possible.
        // Each time the thumbnail size changes, a new thumbnail request is pushed.
        protected virtual void UpdateThumbnailSize(Size renderSize)
        {
            // If you've driven ThumbnailHeight / ThumbnailWidth via settings client-side,
            // you probably don't need to do anything here.
        }

        private bool OnUpdateThumbnailSize(Size renderSize)
        {
            var oldwidth = ThumbnailWidth;
            var oldheight = ThumbnailHeight;
            UpdateThumbnailSize(renderSize);
            // True only when the override changed ThumbnailWidth or ThumbnailHeight. A resize that
            // leaves both unchanged causes no reload.
            return ((ThumbnailWidth != oldwidth) || (ThumbnailHeight != oldheight));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // only re-run thumbnail gen if width changes.
            if (sizeInfo.WidthChanged)
            {
                if (OnUpdateThumbnailSize(sizeInfo.NewSize))
                {
                    // kicks off a new request.
                    PushReloadRequest();
                }
            }
        }
        #endregion

        private bool _isDirty;

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming visible reloads at once rather than through the Dispatcher, if a request
            // was deferred while hidden or the size has changed.
            var hasChanged = OnUpdateThumbnailSize(RenderSize);

            if (IsVisible)
            {
                if (_isDirty || hasChanged)
                {
                    ReloadThumbnailCore();
                }
            }
        }

        private bool _isReloadPending;


        // This is the internal mechanism that kicks off a reload.
        // When visible, the reload is queued on the Dispatcher, so that several
        // requests in a row result in a single reload.
        //
        // If we're invisible, we'll just set a dirty flag for now, then pick it up once we turn visible.
        protected void PushReloadRequest()
        {
            if (IsVisible)
            {
                // Use the Dispatcher queue to clump together a bunch of property changes.
                if (!_isReloadPending)
                {
                    // _isReloadPending stays true until ReloadThumbnailCore runs, so later
                    // requests before then add no further queue entries.
                    Dispatcher.BeginInvoke(
                       DispatcherPriority.Send,
                       new Action(ReloadThumbnailCore)
                       );
                }
                _isReloadPending = true;
            }
            else
            {
                // No reload is queued while hidden. OnIsVisibleChanged handles it once IsVisible
                // turns true.
                _isDirty = true;
            }
        }

        private void ReloadThumbnailCore()
        {
            // Both flags are cleared, so this one reload covers every earlier queued or deferred
            // request.
            Reload();
            _isDirty = false;
            _isReloadPending = false;
        }
    }
}
