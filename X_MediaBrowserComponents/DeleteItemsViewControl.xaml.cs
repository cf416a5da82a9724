/*
 * Sets up a delete confirmation view from a DeleteItemsModel held in DataContext, and writes the
 * user's radio choice back to the model's DeleteFiles flag. On load, the radios are first set from
 * the current DeleteFiles value. Then a non-null Folders list selects the folder layout, and
 * otherwise the record layout is used. Each layout swaps the list template, the items source and
 * the prompt strings taken from resources.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public partial class DeleteItemsViewControl : UserControl
	{
		public DeleteItemsViewControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Without a DeleteItemsModel as context nothing is configured, and the view keeps its XAML
		/// defaults.
		/// </summary>
		public void OnLoaded( object sender, RoutedEventArgs e )
		{
			DeleteItemsModel Model = DataContext as DeleteItemsModel;
			if ( Model == null )
				return;

			if ( Model.DeleteFiles )
				deleteFileRadio.IsChecked = true;
			else
				removeFromAppRadio.IsChecked = true;

			// Folders takes precedence: when it is non-null, record names are not shown even if
			// the model has them.
			if ( Model.Folders != null )
				ConfigureForGroups();
			else
				ConfigureForItems();
		}

		private void ConfigureForItems()
		{
			DeleteItemsModel Model = DataContext as DeleteItemsModel;

			// set list box item tempate
			itemListBox.ItemTemplate = FindResource( "recordTemplate" ) as DataTemplate;
			itemListBox.ItemsSource = Model.RecordNames;

			// configure based on whether there are files or not
			if ( Model.HasFiles )
			{
				reallyDeleteQuestion.Text = FindResource( "ReallyDeleteFilesString" ) as string;
				removeFromAppRadioText.Text = FindResource( "RemoveFilesFromAppRadioString" ) as string;
				deleteFileRadioText.Text = FindResource( "DeleteFileRadioString" ) as string;
				removeFromAppRadio.Visibility = Visibility.Visible;
				deleteFileRadio.Visibility = Visibility.Visible;
			}
			else
			{
				reallyDeleteQuestion.Text = FindResource( "ReallyRemoveItemsString" ) as string;
				removeFromAppRadio.Visibility = Visibility.Collapsed;
				deleteFileRadio.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Unlike the record layout, the folder layout does not change radio visibility, so both
		/// radios keep whatever visibility they already have.
		/// </summary>
		private void ConfigureForGroups()
		{
			DeleteItemsModel Model = DataContext as DeleteItemsModel;

			// set list box item tempate
			itemListBox.ItemTemplate = FindResource( "folderTemplate" ) as DataTemplate;
			itemListBox.ItemsSource = Model.Folders;

			reallyDeleteQuestion.Text = FindResource( "ReallyDeleteFoldersString" ) as string;
			removeFromAppRadioText.Text = FindResource( "RemoveFoldersFromAppRadioString" ) as string;
			deleteFileRadioText.Text = FindResource( "DeleteFoldersRadioString" ) as string;
		}

		/// <summary>
		/// Each handler reads DataContext again on every click instead of caching the model.
		/// </summary>
		public void OnRemoveFromAppRadioButtonClicked( object sender, RoutedEventArgs e )
		{
			DeleteItemsModel Model = DataContext as DeleteItemsModel;
			Model.DeleteFiles = false;
		}

		public void OnDeleteRadioButtonClicked( object sender, RoutedEventArgs e )
		{
			DeleteItemsModel Model = DataContext as DeleteItemsModel;
			Model.DeleteFiles = true;
		}
	}
}
