/*
 * A popup window that hosts a media-library browser showing only transition assets as small
 * thumbnails. It closes as soon as the browser's selection changes or the close button is clicked.
 * On load it centers itself on the point given by ShowLeft and ShowTop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.MediaBrowser;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaction logic for TransitionSelectionWindow.xaml
	/// </summary>
	public partial class TransitionSelectionWindow : Window
	{
		private double _showLeft;
		private double _showTop;

		public TransitionSelectionWindow()
		{
		  this.InitializeComponent();

		  // If no library model can be created, the block is skipped and the view still receives a
		  // null model.
		  IMediaLibraryModel browserViewModel = ClassTypeImplementingInterface.CreateInstance<IMediaLibraryModel>();
		  if ( browserViewModel != null )
		  {
			  browserViewModel.ItemDisplay = ItemDisplayStyle.Thumbnail;
			  browserViewModel.ItemDisplaySize = 32;
			  browserViewModel.IsItemPlayEnabled = false;
			  // The media type mask holds the single type id for "Transition".
			  browserViewModel.CurrentViewFilter.MediaTypeMask = new AssetTypeSet( new uint [] { AssetDbHelper.GetTypeId ( "Transition" )});
              browserViewModel.BrowserSelectionChanged += new EventHandler<BrowserSelectionChangedEventArgs>(OnBrowserSelectionChanged);
		  }
			Braveren.AppFramework.WPF.IView browserView = new HorizontalNavigatorView();
			browserView.Model = browserViewModel;

			FrameworkElement browserElement = browserView .UIElement;
			browserGrid.Children.Add( browserElement );
		}

	    private void OnBrowserSelectionChanged(object sender, BrowserSelectionChangedEventArgs e)
	    {
	        this.Close();
	    }

		public double ShowLeft
		{
			get { return _showLeft; }
			set { _showLeft = value; }
		}

		public double ShowTop
		{
			get { return _showTop; }
			set { _showTop = value; }
		}




		private void closeButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Centers on the requested point: with ShowLeft 500 and ActualWidth 300, Left becomes
			// 350. ShowLeft and ShowTop must be set before the window loads.
			Left = ShowLeft - this.ActualWidth / 2;
			Top = ShowTop - this.ActualHeight / 2;
		}
	}
}
