/*
 * Supplies browser thumbnails that choose an image from the database record they show. A thumbnail
 * falls back to the caller's default when thumbnails are switched off by a debug setting or the
 * source is not a database object, and shows a locked image when the asset is offline. Audio and
 * bundle asset types get skin images, loaded once into static fields and shared by every instance.
 * All other records go through the base thumbnail loading. Layout keeps the image at its source
 * size scaled by the Stretch mode, and requested thumbnail sizes are rounded up to powers of two
 * and only ever grow.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Runtime.ExceptionServices;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// The browser thumbnail is a subclass of the delay loaded image which
    /// uses the Pinnacle Thumbnail service to populate its source on demand.
    /// </summary>
    class BrowserThumbnail : BaseReloadableThumbnail
    {
        #region Constants & Variables

        /// <summary>
        /// Image used in place of a thumbnail for offline records that are not audio; see
        /// CreateImageSource.
        /// </summary>
        private static readonly DependencyProperty LockedVideoImageSourceProperty =
            DependencyProperty.Register("LockedVideoImageSource", typeof(ImageSource), typeof(DelayLoadedImage),
                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Image used in place of a thumbnail for offline audio records.
        /// </summary>
        private static readonly DependencyProperty LockedAudioImageSourceProperty =
            DependencyProperty.Register("LockedAudioImageSource", typeof(ImageSource), typeof(DelayLoadedImage),
                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Asset type ids resolved by name in the static constructor; if the registry is not
        /// available they keep their default value.
        /// </summary>
        private static readonly uint AudioAssetType;
        private static readonly uint MovieBundleType;
        private static readonly uint DVDBundleType;
        /// <summary>
        /// Read once, so changing the debug level later has no effect on thumbnails already loaded
        /// by the running process.
        /// </summary>
        private static readonly bool ThumbnailsDisabled;

        /// <summary>
        /// Lazily loaded skin images, shared by all instances; each is set on its first use in
        /// CreateDefaultImageSource.
        /// </summary>
        private static ImageSource _audioImageSource = null;
        private static ImageSource _movieBundleImageSource = null;
        private static ImageSource _dvdBundleImageSource = null;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Custom source value for video assets.
        /// </summary>
        public ImageSource LockedVideoImageSource
        {
            get { return (ImageSource)GetValue(LockedVideoImageSourceProperty); }
            set { SetValue(LockedVideoImageSourceProperty, value); }
        }

        /// <summary>
        /// Custom source value for audio assets.
        /// </summary>
        public ImageSource LockedAudioImageSource
        {
            get { return (ImageSource)GetValue(LockedAudioImageSourceProperty); }
            set { SetValue(LockedAudioImageSourceProperty, value); }
        }

        #endregion

        #region Construction & Destruction

        /// <summary>
        /// Static constructor, run once before the first declaration.
        /// </summary>
        static BrowserThumbnail()
        {
            IAssetTypeRegistry typeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
            if (typeRegistry != null)
            {
                AudioAssetType = typeRegistry.GetTypeIdByName("Audio");
                // Movie and DVD project bundles are separate asset types but are later given the
                // same skin image.
                MovieBundleType = typeRegistry.GetTypeIdByName(ProjectFileTypes.ProjectBundleAssetName);
                DVDBundleType = typeRegistry.GetTypeIdByName(DVDEditorAssetTypes.DVDProjectBundleAssetName);
            }

            ThumbnailsDisabled = ResDebug.Is_wPrintf_User_Level_Active(DebugUser.Perf.Disable.Thumbnails.user,
                                                                       DebugUser.Perf.Disable.Thumbnails.level);
        }

        #endregion

        #region Layout & Rendering

        /// <summary>
        /// Sets parameters used when requesting a thumbnail image.
        /// </summary>
        protected override void SetImageParametersOverride(ref ImageParameters imgParam,
                                                           ref ThumbnailRequestOptions requestOptions)
        {
            // We don't need the thumbnail to return the media URI separately,
            // so strip out that option.
            requestOptions &= ~ThumbnailRequestOptions.WantMediaUri;

            // The flag is cleared before the base call, so the base sees the reduced options.
            base.SetImageParametersOverride(ref imgParam, ref requestOptions);
        }

        /// <summary>
        /// Gets whether the delay-loaded image should use a low quality thumbnail.
        /// </summary>
        protected override bool UseLowQualityThumb()
        {
            // Thumbnails here are always requested at full quality.
            return false;
        }

        /// <summary>
        /// Handles pre-setting source for non-standard assets.
        /// </summary>
        protected override ImageSource CreateImageSource(object imgSrc, DelayImageLoadOptions loadOptions,
                                                         ImageSource delayLoadDefault)
        {
            // Any other kind of source makes dbObject null, which leads to the default image
            // below.
            IDbObject dbObject = imgSrc as IDbObject;

            // Cancel any pending thumbnail requests (whether we complete them or not,
            // we aren't going to create one now)
            CancelPendingRequests();

            // The current source is freed before falling back, so the previous record's thumbnail
            // is not kept.
            if (ThumbnailsDisabled == true || dbObject == null)
            {
                FreeCurrentSource();
                return delayLoadDefault;
            }

            bool isAudio = dbObject.Record.AssetType == AudioAssetType;
            bool isEffect = dbObject.Record is DbFxRecord;
            DbSubRecord subRec = dbObject.Record as DbSubRecord;
            bool subRecOfEffect = false;
            if (subRec != null)
                subRecOfEffect = subRec.SuperRecord is DbFxRecord;

            // Offline effect records and offline sub-records of effects skip this branch and still
            // get a normal thumbnail.
            if ((dbObject.Record.StatusFlags & DbRecordStatusFlags.Offline) != 0 &&
                !isEffect && !subRecOfEffect)
            {
                FreeCurrentSource();
                // Audio versus video only decides which locked image is returned; either property
                // may be null if it was never set.
                return (isAudio == true) ? LockedAudioImageSource : LockedVideoImageSource;
            }

            uint assetType = dbObject.Record.AssetType;

            // Order matters only for readability, since an asset type can match at most one of
            // these ids unless two of them resolve to the same value.
            if (assetType == AudioAssetType)
            {
                return CreateDefaultImageSource(ref _audioImageSource, "Skin02_LibThumbMusic_Image",
                                                dbObject, loadOptions, delayLoadDefault);
            }
            else if (assetType == MovieBundleType)
            {
                return CreateDefaultImageSource(ref _movieBundleImageSource, "Skin02_LibThumbProjectBundles_Image",
                                                dbObject, loadOptions, delayLoadDefault);
            }
            else if (assetType == DVDBundleType)
            {
                return CreateDefaultImageSource(ref _dvdBundleImageSource, "Skin02_LibThumbProjectBundles_Image",
                                                dbObject, loadOptions, delayLoadDefault);
            }

            // Records of any other type use the base thumbnail with the caller's default.
            return base.CreateImageSource(dbObject, loadOptions, delayLoadDefault);
        }

        /// <summary>
        /// Helper for setting default thumbnails for certain asset types (audio, bundles).
        /// </summary>
        private ImageSource CreateDefaultImageSource(ref ImageSource defaultSource, string defaultResourceID,
                                                     IDbObject dbObject, DelayImageLoadOptions loadOptions,
                                                     ImageSource delayLoadDefault)
        {
            // The static cache is filled on first use, and FindResource throws if the key cannot
            // be resolved from this element.
            if (defaultSource == null)
            {
                defaultSource = (ImageSource)FindResource(defaultResourceID);
            }

            // The skin image, not delayLoadDefault, is the fallback given to the base, so audio
            // and bundle items show their type image while loading.
            ImageSource result = base.CreateImageSource(dbObject, loadOptions, defaultSource);

            // A null result means the base produced nothing even with the skin fallback, so the
            // caller's default is used instead.
            if (result == null)
            {
                FreeCurrentSource();
                return delayLoadDefault;
            }

            return result;
        }

        /// <summary>
        /// Override base size calcuation to apply power of two thumbnails.
        /// </summary>
        protected override void UpdateThumbnailSize(Size renderSize)
        {
            // Convert to power of two sizes
            double dimension = Math.Max(renderSize.Width, renderSize.Height);
            // Rounds the larger side up to a power of two: for 100x60 the dimension is 100, log2
            // gives about 6.64, the ceiling is 7, and the result is 128.
            int nearestPowerOfTwo = (int)Math.Pow(2, Math.Ceiling(Math.Log(dimension, 2)));

            // The size only grows: a 128 request after a 256 thumbnail leaves 256 in place, so
            // shrinking the control does not trigger a new, smaller request.
            if (nearestPowerOfTwo > Math.Max(ThumbnailWidth, ThumbnailHeight))
            {
                ThumbnailWidth = nearestPowerOfTwo;
                ThumbnailHeight = nearestPowerOfTwo;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Measure and arrange share the same sizing rules, so both passes report the same
            // size.
            return MeasureArrangeHelper(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return MeasureArrangeHelper(finalSize);
        }

        private Size MeasureArrangeHelper(Size inputSize)
        {
            // Reference: Image.MeasureArrangeHelper

            ImageSource imageSource = Source;

            // Image will collapse to 0 size with infinite constraint
            if (double.IsInfinity(inputSize.Width) || double.IsInfinity(inputSize.Height))
            {
                // An unbounded constraint returns the natural source size instead of scaling to
                // infinity.
                return SourceSize;
            }

            if (imageSource == null)
            {
                // With no image yet the control takes the whole space offered.
                return inputSize;
            }

            // if image loaded using binding, try to scale
            // otherwise it must have image size, set later
            Size outputSize = SourceSize.IsEmpty ? new Size(Source.Width, Source.Height) : SourceSize;

            // The scale factors come from the Stretch mode; a result of 1,1 leaves the source size
            // unchanged.
            Size assignedSize = ComputeScaleFactor(inputSize, outputSize,
                                                   Stretch);
            outputSize.Width *= assignedSize.Width;
            outputSize.Height *= assignedSize.Height;

            return outputSize;
        }

        private static Size ComputeScaleFactor(Size availableSize, Size contentSize,
                                               Stretch stretch)
        {
            // These stay at 1.0 for Stretch.None or when both sides are unbounded, meaning no
            // scaling.
            double widthScaleFactor = 1.0;
            double heightScaleFactor = 1.0;

            bool stretchWidth = !double.IsPositiveInfinity(availableSize.Width);
            bool stretchHeight = !double.IsPositiveInfinity(availableSize.Height);

            if (stretch == Stretch.Uniform ||
                stretch == Stretch.UniformToFill ||
                stretch == Stretch.Fill)
            {
                if (stretchWidth || stretchHeight)
                {
                    // A zero content side gives a factor of 0 instead of dividing by zero.
                    widthScaleFactor = IsZero(contentSize.Width) ? 0.0 : (availableSize.Width / contentSize.Width);
                    heightScaleFactor = IsZero(contentSize.Height) ? 0.0 : (availableSize.Height / contentSize.Height);

                    // Scale fill to match infinity constraint of one of the dimensions
                    if (!stretchWidth)
                    {
                        // With one side unbounded, that side copies the other's factor, which
                        // keeps the aspect ratio.
                        widthScaleFactor = heightScaleFactor;
                    }
                    else if (!stretchHeight)
                    {
                        heightScaleFactor = widthScaleFactor;
                    }
                    else
                    {
                        switch (stretch)
                        {
                            // Example: 200x100 available for 400x400 content gives factors 0.5 and
                            // 0.25; Uniform uses 0.25 for both, so the content fits.
                            case Stretch.Uniform:
                                // pick the lesser scale factor
                                double minscale = widthScaleFactor < heightScaleFactor ? widthScaleFactor : heightScaleFactor;
                                heightScaleFactor = widthScaleFactor = minscale;
                                break;
                            // Same example: UniformToFill uses 0.5 for both, so the content covers
                            // the area and may overflow.
                            case Stretch.UniformToFill:
                                // pick the larger scale factor
                                double maxscale = widthScaleFactor > heightScaleFactor ? widthScaleFactor : heightScaleFactor;
                                heightScaleFactor = widthScaleFactor = maxscale;
                                break;
                            // Fill keeps the two independent factors, here 0.5 and 0.25, so the
                            // content is distorted.
                            default:
                                break;
                        }
                    }
                }
            }

            return new Size(widthScaleFactor, heightScaleFactor);
        }

        private static bool IsZero(double value)
        {
            // double.Epsilon is the smallest positive double, so this is true only for zero or
            // negative zero.
            return Math.Abs(value) < double.Epsilon;
        }

        #endregion // Layout & Rendering
    }
}
