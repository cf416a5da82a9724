/*
 * Code-behind for the media library search box, which reads its MediaLibraryModel from DataContext
 * on every access. Clicking a keyword or qualifier splices it into the text at the caret by
 * setting the filter's SearchPattern and then moving the caret. Clicking a history item replaces
 * the whole text. The current pattern is added to the history when the box loses focus with
 * non-empty text. Changing the match mode refreshes the library view without keeping the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	partial class SearchBox : UserControl
	{
		MediaLibraryModel LibModel { get { return DataContext as MediaLibraryModel; } }

		public SearchBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The check marks are synced from the model each time the submenu opens, not bound. Any
		/// other conjunction value leaves both items as they were. After the two match items the
		/// menu lists, anew each time, the filter's keywords and qualifiers and the recent
		/// searches, each under a separator.
		/// </summary>
		void OnAnyAllMenuOpened( object sender, RoutedEventArgs e )
		{
			MenuItem menu = (MenuItem)sender;
			while ( menu.Items.Count > 2 )
			{
				menu.Items.RemoveAt( 2 );
			}
			AddMenuItems( menu, LibModel.CurrentViewFilter.Keywords, OnKeywordItemClicked );
			AddMenuItems( menu, LibModel.CurrentViewFilter.Qualifiers, OnQualifierItemClicked );
			AddMenuItems( menu, LibModel.SearchPatternHistory, OnHistoryItemClicked );

			switch ( LibModel.SearchPatternKeywordConjunction )
			{
				case Api.BoolConjunction.And:
					matchAnyMenuItem.IsChecked = false;
					matchAllMenuItem.IsChecked = true;
					break;

				case Api.BoolConjunction.Or:
					matchAnyMenuItem.IsChecked = true;
					matchAllMenuItem.IsChecked = false;
					break;
			}
		}

		void OnMatchAnyWordsClicked( object sender, RoutedEventArgs e )
		{
			LibModel.SearchPatternKeywordConjunction = Api.BoolConjunction.Or;
			UpdateView();
		}

		void OnMatchAllWordsClicked( object sender, RoutedEventArgs e )
		{
			LibModel.SearchPatternKeywordConjunction = Api.BoolConjunction.And;
			UpdateView();
		}

		void OnSearchBoxLostFocus( object sender, KeyboardFocusChangedEventArgs e )
		{
			// The null check covers a DataContext that is not a MediaLibraryModel.
			if ( LibModel != null && searchBox.Text.Length > 0 )
			{
				LibModel.AddCurrentSearchPatternToHistory();
			}
		}

		void OnKeywordItemClicked( object sender, RoutedEventArgs e )
		{
			MenuItem menu = sender as MenuItem;
			// For example, with text "redcar", caret 3 and header "tag": pre is "red", post is
			// "car", and the insert is " tag ". The result is "red tag car", with the caret at 3 +
			// 5 = 8, just before "car".
			int caretIdx = searchBox.CaretIndex;
			String preString = searchBox.Text.Substring( 0, searchBox.CaretIndex );
			String postString = searchBox.Text.Substring( caretIdx );
			String insString = "";
			if ( preString.Length > 0 && !preString.EndsWith( " " ) )
			{
				insString = " ";
			}

			insString += menu.Header as string;
			if ( postString.Length > 0 && !postString.StartsWith( " " ) )
			{
				insString += " ";
			}

			LibModel.CurrentViewFilter.SearchPattern = preString + insString + postString;
			searchBox.CaretIndex = caretIdx + insString.Length;
		}

		void OnQualifierItemClicked( object sender, RoutedEventArgs e )
		{
			MenuItem menu = sender as MenuItem;
			int caretIdx = searchBox.CaretIndex;
			String preString = searchBox.Text.Substring( 0, searchBox.CaretIndex );
			String postString = searchBox.Text.Substring( caretIdx );
			String insString = "";
			// A qualifier gets a leading space unless the text before the caret ends in a space or
			// a colon, and it never gets a trailing space. For example, with text "cat", caret 3
			// and header "ext:", the result is "cat ext:", with the caret at 3 + 5 = 8, directly
			// after the colon.
			if ( preString.Length > 0 && !preString.EndsWith( " " ) && !preString.EndsWith( ":" ) )
			{
				insString = " ";
			}
			insString += menu.Header as string;

			LibModel.CurrentViewFilter.SearchPattern = preString + insString + postString;
			searchBox.CaretIndex = caretIdx + insString.Length;
		}

		void OnHistoryItemClicked( object sender, RoutedEventArgs e )
		{
			MenuItem menu = sender as MenuItem;
			LibModel.CurrentViewFilter.SearchPattern = menu.Header as string;

			// set the focus to the end of the keyword/qualifier
			searchBox.CaretIndex = searchBox.Text.Length;
		}

		void OnKillSearchTextButtonClicked( object sender, RoutedEventArgs e )
		{
			LibModel.CurrentViewFilter.SearchPattern = "";
		}

		MenuItem CreateMenuItem( String header, RoutedEventHandler handler )
		{
			MenuItem item = new MenuItem();
			item.Header = header;
			// A null handler is allowed and gives an item that does nothing when clicked.
			if ( handler != null )
			{
				item.Click += handler;
			}

			return item;
		}

		void AddMenuItems( MenuItem menu, IList<String> headers, RoutedEventHandler handler )
		{
			// The separator is added only for a non-empty list, so an empty keyword, qualifier or
			// history list adds nothing to the menu.
			if ( headers.Count > 0 )
			{
				menu.Items.Add( new Separator() );
			}
			foreach ( String header in headers )
			{
				menu.Items.Add( CreateMenuItem( header, handler ) );
			}
		}

		void UpdateView()
		{
			if ( LibModel != null )
				LibModel.UpdateView( false /*keepSelection*/ );
		}
	}
}
