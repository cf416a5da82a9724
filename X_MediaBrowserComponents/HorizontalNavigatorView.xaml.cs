/*
 * Shows a media library's file list and can keep the active item centred horizontally. A
 * ModelChangeTracker on the MediaLibraryModel held in DataContext reports when a model handler is
 * installed or released. On install the view subscribes to the model's selection model, hands the
 * model its dispatcher and forces an immediate view update; on release it unsubscribes. Centring
 * runs once per load, and on every ActiveItem change while IsCenteringSelectedItem is true.
 */
using System;
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.Api;
namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// Interaction logic for HorizontalNavigatorView.xaml
	/// </summary>
	public partial class HorizontalNavigatorView : UserControlView, IModelChangeTrackerTarget<HorizontalNavigatorView>, IHorizontalNavigatorView 
	{
		#region Public properties

		/// <summary>
		/// Null whenever DataContext is not a MediaLibraryModel.
		/// </summary>
		private MediaLibraryModel LibModel => DataContext as MediaLibraryModel;
		public override string ViewName => "HorizontalNavigatorView";

        /// <summary>
        /// Set to false in the constructor; when true, each ActiveItem change scrolls the list to
        /// centre that item.
        /// </summary>
        public bool IsCenteringSelectedItem { get; set; }

        private SelectionModel<uint>	_selectionModel;
		private bool					_isLoaded;
		private ModelChangeTracker<HorizontalNavigatorView> _libModelTracker;
		private bool					_supportDragAndDrop;
		
		static HorizontalNavigatorView()
		{
			// Runs the tracker's type-level Init for this view type once, before the first
			// instance is created.
			ModelChangeTracker<HorizontalNavigatorView>.Init();
		}

		public ModelChangeTracker<HorizontalNavigatorView> ChangeTracker => _libModelTracker;
        public bool SupportDragAndDrop
        {
            get { return _supportDragAndDrop; }
            set
            {
                if (_supportDragAndDrop != value)
                {
                    _supportDragAndDrop = value;
                    OnPropertyChanged(nameof(SupportDragAndDrop));
                }
            }
        }

        #region Ctor
        /// <summary>
        /// Standard Ctor
        /// </summary>
        public HorizontalNavigatorView()
		{
			InitializeComponent();
			// The installed and released events drive the selection-model subscription in the two
			// handlers below.
			_libModelTracker = new ModelChangeTracker<HorizontalNavigatorView>(this, OnModelPropertyChanged);
			_libModelTracker.ModelHandlerInstalled += OnModelHandlerInstalled;
			_libModelTracker.ModelHandlerReleased += OnModelHandlerReleased;
		    IsCenteringSelectedItem = false;
            SupportDragAndDrop = true;
        }

		private void OnModelHandlerInstalled(object sender, EventArgs e)
		{
			// The selection model is cached so the release handler unsubscribes from the same
			// instance; LibModel is used unchecked here, so DataContext must be a
			// MediaLibraryModel when a handler is installed.
			_selectionModel = LibModel.SelectionModel;
			if (_selectionModel != null)
			{
				_selectionModel.PropertyChanged += OnSelectionModelPropertyChanged;
			}

			// Dispatcher and update flag are set before the immediate update so that refresh runs
			// with view updates enabled.
			LibModel.UiDispatcher = Dispatcher;
			LibModel.IsUpdateViewEnabled = true;
			LibModel.UpdateViewImmediate(false);
		}

		private void OnModelHandlerReleased(object sender, EventArgs e)
		{
			if (_selectionModel != null)
			{
				_selectionModel.PropertyChanged -= OnSelectionModelPropertyChanged;
			}
		}


		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		private void OnLoaded(object sender, RoutedEventArgs args)
		{
		    // The flag limits centring to once per load; OnUnloaded clears it so the next load
		    // centres again.
		    if (_isLoaded)
                return;

		    _isLoaded = true;
            CenterSelectedItem();
		}

	    
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			_isLoaded = false;
		}
#endregion 
		#endregion // Public properties

		#region Public methods

		public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
		}


		#endregion // Public methods

		#region Private methods

		private void OnSelectionModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		    if (e.PropertyName == "ActiveItem" && IsCenteringSelectedItem)
		    {
	            CenterSelectedItem();
		    }
		}

		private void CenterSelectedItem()
		{
			// Nothing is centred when there is no selection model or its current item is not
			// active.
			if (_selectionModel != null && _selectionModel.IsCurrentItemActive)
			{
				mediaFileListBox.CenterItemHorizontally(_selectionModel.ActiveItem);
			}
		}


#endregion
    }
}
