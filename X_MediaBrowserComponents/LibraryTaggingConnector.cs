using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Joins the tag editor to the media library, as LibraryCollectionsConnector does for the
    /// collections: the tags picked in the tag editor's filter become the library's "tags:"
    /// filter (matching any, all or none of them, as the editor's FilterMode says); a new tag is
    /// applied to the selected items; and the tag editor shows which tags the selected items
    /// carry (TagMatchClass).
    /// </summary>
    public class LibraryTaggingConnector
    {
        private readonly TagEditorModel _tagEditorModel;
        private readonly IMediaLibraryModel _libraryModel;
        private readonly string _systemTagClassId;

        public LibraryTaggingConnector(TagEditorModel taggingModel, IMediaLibraryModel libraryModel, string systemTagClassId)
        {
            _tagEditorModel = taggingModel;
            _libraryModel = libraryModel;
            _systemTagClassId = systemTagClassId;

            _tagEditorModel.Filter = _libraryModel.CurrentViewFilter;
            _tagEditorModel.Initialize();
            _tagEditorModel.LibraryModel = _libraryModel;

            _tagEditorModel.FilterSelectionModel.SelectionChanged += OnTagEditorSelectionChanged;
            _tagEditorModel.AddTagExecuted += OnAddTagExecuted;
            _libraryModel.BrowserSelectionChanged += OnBrowserSelectionChanged;
        }

        public void Shutdown()
        {
            _tagEditorModel.FilterSelectionModel.SelectionChanged -= OnTagEditorSelectionChanged;
            _tagEditorModel.AddTagExecuted -= OnAddTagExecuted;
            _libraryModel.BrowserSelectionChanged -= OnBrowserSelectionChanged;
        }

        /// <summary>
        /// Drops the tag filter: no tag stays picked, and the library shows all items again.
        /// </summary>
        public void ClearTagEditorFilterSelection()
        {
            _tagEditorModel.FilterSelectionModel.SelectedItems.Clear();
            UpdateViewFilter();
        }

        private void OnTagEditorSelectionChanged(object sender, EventArgs e)
        {
            UpdateViewFilter();
            _libraryModel.SaveOptions(LibraryOptionsBlock.CurrentPreset);
        }

        private void UpdateViewFilter()
        {
            List<string> tags = _tagEditorModel.FilterSelectionModel.SelectedItems.Select(t => t.Label).ToList();
            _libraryModel.CurrentViewFilter.SetTags(tags, _tagEditorModel.FilterMode);
            _libraryModel.CurrentViewFilter.SetNamedPatternEnabled("tags:", tags.Count > 0);
        }

        private void OnAddTagExecuted(object sender, AddTagEventArgs e)
        {
            _libraryModel.AddTagsToSelectedItems(_systemTagClassId, new List<string> { e.TagName });
        }

        private void OnBrowserSelectionChanged(object sender, BrowserSelectionChangedEventArgs e)
        {
            _tagEditorModel.UpdateRealTagMatchStats(_libraryModel.SelectedDbObjects);
        }
    }
}
