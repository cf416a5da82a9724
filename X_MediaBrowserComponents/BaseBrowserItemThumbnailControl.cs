using System;
using System.ComponentModel;
using System.Windows.Media;
using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// Common thumbnail control functionality of frame-lace and horizontal linear browser items.
	/// </summary>
	internal abstract class BaseBrowserItemThumbnailControl : BrowserItemControlBase
	{
		#region Dependency props

		/// <summary>
		/// Only changes of this value matter. Assigning a DependencyProperty the same object raises
		/// no change, so incrementing this number is how an unchanged source object gets redrawn.
		/// </summary>
		public static readonly System.Windows.DependencyProperty ThumbnailReloadTriggerProperty
			= System.Windows.DependencyProperty.Register("ThumbnailReloadTrigger", typeof(int),
			typeof(BaseBrowserItemThumbnailControl));
		/// <summary>
		/// Trigger a thumbnail reload by incrementing, even if the thumbnail source object has not changed
		/// itentity or revision.
		/// </summary>
		public int ThumbnailReloadTrigger
		{
			get { return (int)GetValue(ThumbnailReloadTriggerProperty); }
			set { SetValue(ThumbnailReloadTriggerProperty, value); }
		}


		public static readonly System.Windows.DependencyProperty ThumbnailSourceObjectProperty
			= System.Windows.DependencyProperty.Register("ThumbnailSourceObject", typeof(object),
				typeof(BaseBrowserItemThumbnailControl));
		/// <summary>
		/// The DB object corresponding to the thumbnail or null if no thumbnail should be shown.  May be a clip
		/// for which the render method controls the type of thumbnail shown (frame, mix, poster frame).
		/// </summary>
		public object ThumbnailSourceObject
		{
			get { return GetValue(ThumbnailSourceObjectProperty); }
			set { SetValue(ThumbnailSourceObjectProperty, value); }
		}

		public static readonly System.Windows.DependencyProperty ThumbnailLoadProgressSourceProperty
			= System.Windows.DependencyProperty.Register("ThumbnailLoadProgressSource", typeof(ImageSource),
				typeof(BaseBrowserItemThumbnailControl));
		/// <summary>
		/// Display this thumbnail until the actual thumbnail is loaded.  Usually an image that represents
		/// the asset type e.g. camera for media, koo-koo clock for extra time, etc.
		/// </summary>
		public System.Windows.Media.ImageSource ThumbnailLoadProgressSource
		{
			get { return (ImageSource)GetValue(ThumbnailLoadProgressSourceProperty); }
			set { SetValue(ThumbnailLoadProgressSourceProperty, value); }
		}

		#endregion

		#region Ctor

		/// <summary>
		/// Hooked once per instance, so hiding the control stops any running preview.
		/// </summary>
		public BaseBrowserItemThumbnailControl()
		{
			IsVisibleChanged += OnIsVisibleChanged;
		}

		#endregion

		#region Implementation of base class abstract methods

		/// <summary>
		/// Set the state of the item, as far as which preview overlays can be controlled.
		/// </summary>
		/// <param name="showControls">True iff the trim slider and other play controls should be shown.</param>
		/// <param name="stopPlaying">True iff playing should be stopped.</param>
		private void SetPreviewState(bool showControls, bool stopPlaying)
		{
			// Tests the field, not the Preview property, because reading Preview would create a
			// preview just to set its state.
			if (null == _preview)
			{
				// If the thumbnail control has been destroyed (e.g. when its parent item was recycled),
				// there's nothing to do here.
				return;
			}
			if (Preview.IsClipLoaded && Preview.IsPlaying && !stopPlaying)
			{
				// Item should keep playing right now.  The coding conventions here are a little confusing.
				// A preview is in "playing" state whenever a clip is loaded and an audio/video engine is associated
				// with the item, even when the actual play is _STOPPED (rather than _PLAYING).
				return;
			}
			// The current item (showControls) goes to Paused or Prepared so its controls appear;
			// other items drop to Stopped, or to None when no clip is loaded.
			if (Preview.IsClipLoaded)
			{
				Preview.SetState(showControls ? DbObjectPreview.State.ReadyShowPreview : DbObjectPreview.State.ShowPreviewOnly);
			}
			else
			{
				Preview.SetState(showControls ? DbObjectPreview.State.ReadyReset : DbObjectPreview.State.Inactive);
			}
		}

		#endregion
		#region Player interaction

		/// <summary>
		/// Play/Stop the preview of this thumbnail, selecting the item first.
		/// </summary>
		/// <param name="inPlacePlay">True == preview in place, False == show player.</param>
		public override void PreviewItem(bool inPlacePlay, bool fullScreen)
		{
			// The item is made the single selection before anything plays.
			ItemModel.LibraryModel.SingleSelect(ItemModel.RecordId);
			// Reading Preview creates the preview on first use, so _preview is non-null from here
			// on.
			if (Preview.IsPlaying)
			{
				// A second call while playing sends PlayStop and never opens a player window.
				Preview.SetState(DbObjectPreview.State.ReadyShowPreview);
				return;
			}
			AppFramework.DebugLog.Traceln(0x28a, 0, "Preview is not playing.", new object[0]);
			BrowserItemPlayMode playMode = GetPlayModeForItem(ItemModel, inPlacePlay);
			AppFramework.DebugLog.Traceln(0x28a, 0, "playMode is {0}", new object[] { playMode });
			// Only InPlaceLoop plays inside the thumbnail; every other play mode opens the player
			// window.
			if (playMode == BrowserItemPlayMode.InPlacePlay)
			{
				Preview.SetState(Braveren.NGStudio.EditorComponents.Util.DbObjectPreview.State.Playing);
			}
			else
			{
				OpenPlayerWindowWithItem(ItemModel, playMode, fullScreen);
			}
		}

		/// <summary>
		/// Stop the preview, if one has been created.
		/// </summary>
		protected override void StopPreview()
		{
			// Uses the field so that stopping never creates a preview that did not exist.
			if (null != _preview)
			{
				_preview.SetState(DbObjectPreview.State.Inactive);
			}
		}

		#endregion
		#region Ratings

		/// <summary>
		/// On an already selected item the press is marked handled, so handlers further up the
		/// route do not see it.
		/// </summary>
		protected void OnRatingMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (ItemModel.IsSelected)
			{
				e.Handled = true;
			}
		}

		protected void OnRatingMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Tag is "Active" while the pointer is over the slider and empty after it leaves;
			// these are the only two values set here.
			Braveren.AppFramework.WPF.BraverenDiscreteRangeControl slider = sender as Braveren.AppFramework.WPF.BraverenDiscreteRangeControl;
			slider.Tag = "Active";
		}

		protected void OnRatingMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Braveren.AppFramework.WPF.BraverenDiscreteRangeControl slider = sender as Braveren.AppFramework.WPF.BraverenDiscreteRangeControl;
			slider.Tag = String.Empty;
		}

		#endregion
		#region Misc

		/// <summary>
		/// Smallest power of two not below value, e.g. 5 gives 8 and 8 gives 8; any value of 1 or
		/// less gives 1.
		/// </summary>
		protected int NextHigherPow2(int value)
		{
			int pow2 = 1;
			while (pow2 < value)
				pow2 *= 2;
			return pow2;
		}

        #endregion
        #region Helpers

		private void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// Hiding the item stops the preview, so a preview does not keep playing out of view.
			if ((bool)e.NewValue == false)
			{
				StopPreview();
			}
		}

		/// <summary>
		/// Same instance: bump ThumbnailReloadTrigger when forced or when the record's modification
		/// time moved. Different instance: reassign the source when forced, when either side is
		/// null, when the record id differs or when the stored time differs.
		/// </summary>
		private void UpdateSourceObject(bool forceReload)
		{
			IDbObject asset = ItemModel.LibraryModel.GetDbObject(ItemModel.RecordId);
			IDbObject currentAsset = ThumbnailSourceObject as IDbObject;

			// Reference comparison, because the property is typed object.
			if (ThumbnailSourceObject == asset)
			{
				if (forceReload
                    || (((null!=asset)&&(_thumbnailModificationTime != asset.Record.ModificationTime))))
				{
					++ThumbnailReloadTrigger;
					// The time is stored so later non-forced calls reload only after the record is
					// modified again; with no asset it falls back to DateTime.MinValue.
					_thumbnailModificationTime = null != asset ? asset.Record.ModificationTime : DateTime.MinValue;
				}
			}
			else if (forceReload
				|| (null == asset)
				|| (null == currentAsset)
                || (null == currentAsset.Record)
				|| (currentAsset.Record.Id != ItemModel.Record.Id)
				|| (_thumbnailModificationTime != ItemModel.Record.ModificationTime))
			{
				ThumbnailSourceObject = asset;
				// Same rule as above: remember the loaded record's time, or DateTime.MinValue when
				// there is no asset.
				_thumbnailModificationTime = null != asset ? asset.Record.ModificationTime : DateTime.MinValue;
			}
		}

		private void SetLoadProgressImageFromResource(DbRecord rec)
		{
			// The placeholder depends only on the asset type and is shown until the real thumbnail
			// arrives.
			this.ThumbnailLoadProgressSource = MediaLibraryViewConfig.Instance.GetThumbnailPlaceholder(rec.AssetType);
		}

		#endregion
        #region Event handlers

		protected override void OnItemModelRecordChanged(object sender, EventArgs e)
		{
			base.OnItemModelRecordChanged(sender, e);
			// A replaced record always reloads, even when its modification time matches the stored
			// one.
			UpdateSourceObject(true);
		}

		protected override void OnLibraryModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnLibraryModelPropertyChanged(sender, e);

			switch (e.PropertyName)
			{
				case "IsActive":
					// when the library becomes active again, refresh the thumbnail source
					if ((null != LibraryModel) && LibraryModel.IsActive && LibraryModel.IsUpdateViewEnabled)
					{
						// Not forced, so the thumbnail reloads only if the record changed while
						// the library was inactive.
						UpdateSourceObject(false);
					}
					break;

				default:
					break;
			}
		}

		protected override void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// The preview is stopped before the base class handles unloading.
			StopPreview();
			base.OnUnloaded(sender, e);
		}

		protected override void OnItemSelectionStateChanged()
		{
			if ((null != _preview) && _preview.IsPlaying)
			{
				// If item was selected, it will be stop()'ed when unselected (it may be stopped already
				// because it's also being unloaded).  If item was unselected, it will be stopped at this time.
				_preview.SetState(DbObjectPreview.State.ReadyShowPreview);
			}
		}

		protected override void OnItemCurrentStateChanged(bool currentItemChanged, bool activeItemChanged)
		{
			base.OnItemCurrentStateChanged(currentItemChanged, activeItemChanged);

			// Items that cannot play are left alone. The preview stops once the item is no longer
			// active, and controls show only while it is current.
			if (ItemModel.IsPlayable)
			{
				bool stopPlaying = !ItemModel.IsActive;
				SetPreviewState(ItemModel.IsCurrent, stopPlaying);
			}
		}

        #endregion
	    #region Thumbnail management

        protected override void UpdateUiFromItemModel(bool forceReload)
        {
            DbRecord rec = ItemModel.Record;
            // Without a record neither the placeholder nor the source is touched.
            if (null == rec)
            {
                return;
            }

            // The placeholder is set first so it is in place while the source object loads.
            SetLoadProgressImageFromResource(rec);
            UpdateSourceObject(forceReload);
        }

        #endregion

	    #region Preview

		/// <summary>
		/// Preview object for playing the underlying asset.  Brush is created on demand (see below).
		/// <remarks>Why create preview on demand?  For playback time-saving and also because rendering thumbnail
		/// and creating preview simultaneously triggers disk read conflicts in the media/pre-render section.</remarks>
		/// </summary>
		protected Braveren.NGStudio.EditorComponents.Util.DbObjectPreview Preview
		{
			get
			{
				// Created once per control. Force2D and the single PropertyChanged subscription
				// are set only at creation, so the handler is never attached twice.
				if (null == _preview)
				{
					_preview = new Braveren.NGStudio.EditorComponents.Util.DbObjectPreview();
					_preview.Force2D = true;
					_preview.PropertyChanged += OnPreviewPropertyChanged;
				}
				return _preview;
			}
		}

		/// <summary>
		/// Subclasses must override this to handle specific signaling when preview progress changes
		/// such as triggering a visual redraw event.
		/// </summary>
		protected virtual void OnPreviewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// No op by default, subclasses can override and may wish to call this anyway.
		}

		#endregion

		#region Member Variables

		/// <summary>
		/// Starts as default(DateTime), the same value used for "no asset".
		/// </summary>
		private DateTime _thumbnailModificationTime;
		private Braveren.NGStudio.EditorComponents.Util.DbObjectPreview _preview;

	    #endregion
	}
}
