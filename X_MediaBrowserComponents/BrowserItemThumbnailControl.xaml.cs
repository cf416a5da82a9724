using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using ICommand = System.Windows.Input.ICommand;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MediaBrowser.Properties;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

using AP = Braveren.TaltaNia;


namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for BrowserThumbnailControl.xaml
    /// </summary>
    internal partial class BrowserItemThumbnailControl : BaseBrowserItemThumbnailControl
    {
        /// <summary>
        /// The thumbnail Width DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ThumbnailWidthProperty =
                DependencyProperty.Register("ThumbnailWidth", typeof(double), typeof(BrowserItemThumbnailControl));

        /// <summary>
        /// The thumbnail Height DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ThumbnailHeightProperty =
                DependencyProperty.Register("ThumbnailHeight", typeof(double), typeof(BrowserItemThumbnailControl));

        /// <summary>
        /// Identifies the <see cref="IsScrubbing"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey IsScrubbingPropertyKey =
                DependencyProperty.RegisterReadOnly("IsScrubbing", typeof(bool), typeof(BrowserItemThumbnailControl),
                    new PropertyMetadata(false));

        public static readonly DependencyProperty IsScrubbingProperty = IsScrubbingPropertyKey.DependencyProperty;

        /// <summary>
        /// Width of the thumbnail.
        /// </summary>
        public double ThumbnailWidth
        {
            get { return (double)GetValue(ThumbnailWidthProperty); }
            set { SetValue(ThumbnailWidthProperty, value); }
        }

        /// <summary>
        /// Height of the thumbnail.
        /// </summary>
        public double ThumbnailHeight
        {
            get { return (double)GetValue(ThumbnailHeightProperty); }
            set { SetValue(ThumbnailHeightProperty, value); }
        }

        /// <summary>
        /// True while the user is scrubbing the item.
        /// </summary>
        public bool IsScrubbing
        {
            get { return (bool)GetValue(IsScrubbingProperty); }
            private set { SetValue(IsScrubbingPropertyKey, value); }
        }

        public BrowserItemThumbnailControl()
        {
            // Created before InitializeComponent so that XAML bindings to PlayCommand find it.
            _playCommand = new ModelCommand(ExecutePlay, null);
            InitializeComponent();
        }

        /// <summary>
        /// Puts the caption in edit mode.
        /// </summary>
        protected override void ChangeCaption()
        {
            label.IsInEditMode = true;
        }

        /// <summary>
        /// Called only when there is an actual change in the model.
        /// </summary>
        protected override void OnLibraryModelChanged()
        {
            base.OnLibraryModelChanged();

            // Only runs on an actual model change; style and size changes arrive through
            // OnLibraryModelPropertyChanged.
            UpdateThumbnailSize();            
        }

        protected override void OnLibraryModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
 	        base.OnLibraryModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "ItemDisplayStyle":
                case "ItemDisplaySize":
                    UpdateThumbnailSize();
                    break;
            }
        }


        protected override void OnItemSelectionStateChanged()
        {
            base.OnItemSelectionStateChanged();

            // If we are editing, but the item was deselected, end editing.
            if (!ItemModel.IsSelected && label.IsInEditMode != ItemModel.IsSelected)
            {
                label.EndEdit();
            }
        }

        /// <summary>
        /// The preview for this type of control is always using the screens population, but it may get unloaded
        /// if not on screen
        /// </summary>
        protected override void InitFromItemModelOverride()
        {
            // We also need to reset the preview to an "unplayed" state,
            // to unload USN files if needed, and account for thumbnails in the model.
            if (ItemModel.IsPlayable)
            {
                // Only playable items carry a playing state to reset.
                ItemModel.IsPlaying = false;
            }

            if (Preview != null)
            {
                // Preview can be null; the item then has no preview or scrubber set up.
                Preview.Init(
                    ItemModel.LibraryModel.GetDbObject(ItemModel.RecordId),
                    previewHolder, scrubberHolder, null);
            }
        }

        protected override void OnPreviewPropertyChanged(
                object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsPlaying")
            {
                // Keeps the item model in step with the preview's actual playing state.
                ItemModel.IsPlaying = Preview.IsPlaying;

                if (Preview.IsPlaying && InfoPlayerWindow.IsWindowVisible)
                {
                    InfoPlayerWindow.SwitchToInfo();
                }
            }
        }

        private readonly ModelCommand _playCommand;

        public ICommand PlayCommand
        {
            get { return _playCommand; }
        }

        private void ExecutePlay(object parameter)
        {
            DebugLog.Traceln(650u, 0u, "Trigger play. Alt pressed: {0}", ((ModifierKeys.Alt & Keyboard.Modifiers) == 0) == false);
            // The argument is true when Alt is held.
            PreviewItem((ModifierKeys.Alt & Keyboard.Modifiers) == 0 == false);
        }

        /// <summary>
        /// Change ThumbnailControl width/height from LibraryModel's ItemDisplay property, which corresponds to ItemDisplayStyle in the library model
        /// </summary>
        private void UpdateThumbnailSize()
        {
            // Square by default
            double aspectRatio = 1;
            // Display styles not listed here keep the square ratio of 1.
            switch (LibraryModel.ItemDisplay)
            {
                case ItemDisplayStyle.TV:
                    aspectRatio = 1.2;
                    break;
                case ItemDisplayStyle.SquareThumbnail:
                    aspectRatio = 1;
                    break;
                case ItemDisplayStyle.Classic:
                    aspectRatio = 4.0 / 3.0;
                    break;
            }

            // Set thumbnails dimensions
            ThumbnailWidth = LibraryModel.ItemDisplaySize;

            // The height follows from the width. For example, a size of 120 gives 90 for Classic,
            // 100 for TV and 120 for Square.
            ThumbnailHeight = LibraryModel.ItemDisplaySize / aspectRatio;
            
        }

        /// <summary>
        /// Change state of thumbnail to show scrubbing.
        /// </summary>
        private void OnScrubberMouseDown(object sender, MouseButtonEventArgs e)
        {
            IsScrubbing = true;
            // The scrubbing flag is set before the preview state changes, so bindings on
            // IsScrubbing see the change first.
            Preview.SetState(DbObjectPreview.State.Scrubbing);

            // Forward event to main listbox, since the scrubber houses the tool connector.
            SelectionAdorner.SelectEventArgs selectEventArg = new SelectionAdorner.SelectEventArgs(SelectionAdorner.SelectEvent);
            // The position is taken relative to this control before the event is raised upward.
            selectEventArg.MousePosition = e.GetPosition(this);
            RaiseEvent(selectEventArg);
        }

        /// <summary>
        /// Restore state of thumbnail when scrubbing's finished.
        /// </summary>
        private void OnScrubberMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsScrubbing = false;
            Preview.SetState(DbObjectPreview.State.ReadyShowPreview);
        }

        /// <summary>
        /// Ensures that any name current currently edited is committed.
        /// </summary>
        private void OnThumbnailMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            label.EndEdit();
        }

        /// <summary>
        /// The click point has just gone down, meaning that we are about to start a drag and drop.
        /// We need to stop the preview operation now, but can't do it in PreviewMouseLeftButtonUp, since the user may drag.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnThumbMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Preview.IsPlaying)
            {
                // Marking the event handled stops the press from going further once the running
                // preview is stopped.
                Preview.SetState(DbObjectPreview.State.ReadyShowPreview);
                e.Handled = true;
            }
        }

    }

    public class BrowserItemPlayRoutedEventArgs : RoutedEventArgs
    {

        public BrowserItemPlayRoutedEventArgs(RoutedEvent e)
            : base(e)
        {
        }

        public BrowserItemPlayMode Mode { get; set; }

        public Braveren.TaltaNia.AssetDb.IDbObject DbObject { get; set; }
    }

}
