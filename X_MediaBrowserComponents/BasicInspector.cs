using Braveren.NGStudio.Api;
namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// The sub-class of OptionsItem for sorting and displaying thumbnail images on the drop-down control.
    /// </summary>
    public class ThumbnailItem : OptionsItem
    {
        protected ThumbnailOptions _option;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="option">Option setting.</param>
        /// <param name="caption">Option caption.</param>
        /// <param name="libModel">MediaLibraryModel referece.</param>
        /// <param name="iconPath">Optional icon geometry.</param>
        public ThumbnailItem(ThumbnailOptions option, string caption, IMediaLibraryModel libModel, System.Windows.Media.Geometry iconPath)
        {
            _caption = caption;
            _option = option;
            _libModel = libModel;
            // Subscribes to the shared model so the check mark follows option changes made
            // elsewhere, not only through this item.
            _libModel.PropertyChanged += LibModel_PropertyChanged;
            _iconPath = iconPath;
        }

        void LibModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ThumbnailOptions")
            {
                this.OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Returns true if the option has been enabled in ILibraryModel.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                // Checked when any bit of this option is set in the model's flag set.
                return ((_libModel.ThumbnailOptions & _option) != 0);
            }
            set
            {
                // XOR flips this option's bits and leaves the others; the value assigned is
                // ignored, so a setter called with the current state still toggles it.
                _libModel.ThumbnailOptions ^= _option;
                OnPropertyChanged("IsChecked");
            }
        }
    }

    /// <summary>
    /// The sub-class of OptionsItem for sorting and displaying Item Preference information on the drop-down control.
    /// </summary>
    public class ItemDisplayItem : OptionsItem
    {
        private ItemDisplayOptions _option;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="option">Option setting.</param>
        /// <param name="caption">Option caption.</param>
        /// <param name="libModel">MediaLibraryModel reference.</param>
        /// <param name="iconPath">Optional icon geometry.</param>
        public ItemDisplayItem(ItemDisplayOptions option, string caption, IMediaLibraryModel libModel, System.Windows.Media.Geometry iconPath)
        {
            _caption = caption;
            _option = option;
            _libModel = libModel;
            // Subscribes to the shared model so the check mark follows option changes made
            // elsewhere, not only through this item.
            _libModel.PropertyChanged += LibModel_PropertyChanged;
            _iconPath = iconPath;
        }

        void LibModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ItemDisplayOptions")
            {
                this.OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Returns true if the option has been enabled in ILibraryModel.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                // Checked when any bit of this option is set in the model's flag set.
                return ((_libModel.ItemDisplayOptions & _option) != 0);
            }
            set
            {
                // XOR flips this option's bits and leaves the others; the value assigned is
                // ignored, so a setter called with the current state still toggles it.
                _libModel.ItemDisplayOptions ^= _option;
                OnPropertyChanged("IsChecked");
            }
        }
    }
} // end namespace
