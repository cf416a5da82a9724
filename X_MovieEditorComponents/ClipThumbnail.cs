using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ClipThumbnail : BaseReloadableThumbnail
    {
        public static readonly DependencyProperty AspectRatioProperty = DependencyProperty.Register("AspectRatio", typeof(double), typeof(ClipThumbnail), new FrameworkPropertyMetadata((double)0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty InvalidateTriggerProperty = DependencyProperty.Register("InvalidateTrigger", typeof (bool), typeof (ClipThumbnail));
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(MTime), typeof(ClipThumbnail), new UIPropertyMetadata(new MTime(0),
                                                                                                                 OnPositionChanged));
        public static readonly DependencyProperty ClipIndexProperty =
            DependencyProperty.Register("ClipIndex", typeof(uint), typeof(ClipThumbnail), new UIPropertyMetadata(
                                         OnClipIndexChanged));
        public static readonly DependencyProperty TrackIndexProperty =
            DependencyProperty.Register("TrackIndex", typeof(uint), typeof(ClipThumbnail), new UIPropertyMetadata(
                                         OnTrackIndexChanged));

        private const double THUMBNAIL_SIZE_ADDON = 5.0;

        /// <summary>
        /// The position, clip and track that identify the frame are copied into every thumbnail
        /// request.
        /// </summary>
        protected override void SetImageParametersOverride(ref ImageParameters imgParam, ref ThumbnailRequestOptions requestOptions)
        {
            imgParam.Position = this.Position;
            imgParam.ClipIndex = this.ClipIndex;
            imgParam.TrackIndex = this.TrackIndex;

            requestOptions = requestOptions | ThumbnailRequestOptions.TimeOptional; // failsafe -> always try to return an image

            // if user sets thumbnail explicitly, we don't want to check in the borderline cases
            // however, this would have a bad effect if the clip offset were changed because then
            // the newly created thumbnail wouldn't be quite visible
            requestOptions = requestOptions & ~ThumbnailRequestOptions.ExplicitThumbnailSpecified;
        }

        protected override bool UseLowQualityThumb()
        {
            return false;
        }

        protected override System.Windows.Media.ImageSource CreateImageSource(object imgSrc, DelayImageLoadOptions loadOptions, ImageSource delayLoadDefault)
        {
            // The trigger is one-shot. It is cleared here so only the next image load skips
            // delayed loading.
            if (this.InvalidateTrigger)
            {
                // if (external) invalidation is requested, don't use delayed image loading
                loadOptions = DelayImageLoadOptions.LoadNew;
                this.InvalidateTrigger = false;
            }

            return base.CreateImageSource(imgSrc, loadOptions, delayLoadDefault);
        }

        /// <summary>
        /// Example: a 100x40 render with AspectRatio 1.5 gives max(100, 60) = 100, plus 5 = 105,
        /// rounded up to 128.
        /// </summary>
        protected override void UpdateThumbnailSize(Size renderSize)
        {
            // renderSize is always the full size in pixels, but thumbnails don't need to be as big.
            // in zoom mode 1:2, the full size of a clip is only half of an image
            // so we only need 64 pixel width per image (or even less)

            double thumbnailDimension = Math.Max(renderSize.Width, renderSize.Height);
            if (AspectRatio != 0.0)
            {
                // the rendered height can also be a limiting factor
                thumbnailDimension = Math.Max(renderSize.Height * AspectRatio, thumbnailDimension);
            }
            thumbnailDimension += THUMBNAIL_SIZE_ADDON; // need some buffer

            // round up to a multiple of 32
            int thumbDim = (int)Math.Ceiling(thumbnailDimension / 32.0) * 32;
            // The thumbnail size only grows, so zooming out never shrinks it or forces a reload at
            // a smaller size.
            if (thumbDim > Math.Max(ThumbnailWidth, ThumbnailHeight))
            {
                ThumbnailWidth = thumbDim;
                ThumbnailHeight = thumbDim;
            }
        }

        public double AspectRatio
        {
            get { return (double)GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        public bool InvalidateTrigger
        {
            get { return (bool)GetValue(InvalidateTriggerProperty); }
            set { SetValue(InvalidateTriggerProperty, value); }
        }

        public MTime Position
        {
            get { return (MTime)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// Any change to position, clip or track queues a thumbnail reload.
        /// </summary>
        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ClipThumbnail thumb = d as ClipThumbnail;
            if (thumb != null)
            {
                thumb.PushReloadRequest();
            }
        }

        public uint ClipIndex
        {
            get { return (uint)GetValue(ClipIndexProperty); }
            set { SetValue(ClipIndexProperty, value); }
        }

        private static void OnClipIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ClipThumbnail thumb = d as ClipThumbnail;
            if (thumb != null)
            {
                thumb.PushReloadRequest();
            }
        }

        public uint TrackIndex
        {
            get { return (uint)GetValue(TrackIndexProperty); }
            set { SetValue(TrackIndexProperty, value); }
        }

        private static void OnTrackIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ClipThumbnail thumb = d as ClipThumbnail;
            if (thumb != null)
            {
                thumb.PushReloadRequest();
            }
        }
    }
}
