/*
 * Code-behind for a tag editor control that passes user actions to the TagEditorModel in its
 * DataContext. Accepted text runs the model's AddTag command. The delete-all button runs
 * DeleteAllTags, but first asks for confirmation if any tag is still applied to items. Another
 * view can start a new tag through AddNewTag, which clears and focuses the edit box. The control
 * asks its host to close it by raising CloseUserControlView.
 */
using Braveren.AppFramework.WPF;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// Interaction logic for ElasticTagEditorView.xaml
	/// </summary>

	public partial class ElasticTagEditorView : IAddNewTag, ICloseUserControlView
	{
		//
		// Dependency Properties
		//
		public static DependencyProperty IsHeaderVisibleProperty = DependencyProperty.Register("IsHeaderVisible", typeof(bool), typeof(ElasticTagEditorView), new PropertyMetadata(false));

		public override string ViewName
		{
			get { return "TagEditor"; }
		}

		public ElasticTagEditorView()
		{
			InitializeComponent();
		}

		public bool IsHeaderVisible
		{
			get
			{
				return (bool)GetValue(IsHeaderVisibleProperty);
			}
			set
			{
				SetValue(IsHeaderVisibleProperty, value);
			}
		}

		// operations that can be called by antoher view
		public void AddNewTag()
		{
			// Clears the edit box and then focuses it with a blink cue.
			this.newTagName.FocusInEditor(isClearAndBlink: true);
		}
		// Close this User Control
		public event Action CloseUserControlView;

		#region UICommands
		private void OnCreateNewTagClicked(object sender, RoutedEventArgs e)
		{
			// press the enter key first,
			// so that the the IME control can have a chance to fire the event.
			this.newTagName.AcceptEnteredText();
			// After accepting, the box is refocused without clearing or blinking, so the user can
			// type the next tag.
			this.newTagName.FocusInEditor(isClearAndBlink: false);
		}
		private void OnTaggingCloseButtonClicked(object sender, RoutedEventArgs e)
		{
			// With no subscriber attached, the close click does nothing.
			if (CloseUserControlView != null)
				CloseUserControlView();
            
		}
        
		private void delAlTagsButton_Click(object sender, RoutedEventArgs e)
		{
			var tagModel = this.DataContext as TagEditorModel;
			if (tagModel != null)
			{
				// Adds up the item counts over all tags. For example, counts of 3 and 0 give 3, so
				// the dialog appears; if every count is 0, the tags are deleted without asking.
				int taggedItemsCount = tagModel.Tags.Select(tag => tag.TaggedItemsCount).Sum();
				if (taggedItemsCount > 0)
				{
                    
					var result =
						BraverenMessageBox.Show(
                            Window.GetWindow(this),
							StringTranslator.GetString("reallyDeleteAllTagsString"),
							StringTranslator.GetString("reallyDeleteAllTagsCaptionString"),
							MessageBoxButton.OKCancel,
							MessageBoxImage.Question,
							MessageBoxResult.Cancel);
					// Any answer other than OK aborts the delete, including closing the dialog,
					// which defaults to Cancel.
					if (result != MessageBoxResult.OK)
						return;
				}
                
				tagModel.DeleteAllTags.Execute(null);
			}
		}
		private void OnTagTextAccepted(object sender, RoutedEventArgs e)
		{
			// The text goes to AddTag as it is; nothing here checks it for being empty or valid.
			var tag = this.newTagName.Text;
			var model = this.DataContext as TagEditorModel;
			if (model == null)
				return;

			model.AddTag.Execute(tag);
		}
		#endregion UICommands
	}
}
