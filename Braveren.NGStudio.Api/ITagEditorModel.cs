using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using System.Windows.Threading;
using System.ComponentModel;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;

using Braveren.AppFramework.WPF.Controls.FloatingWindow;


namespace Braveren.NGStudio.Api
{
	/// <summary>
    /// Interface for Tag Editor
	/// </summary>
	public interface ITagEditorModel : IFeatureService, IFloatingWindowPanelModel
	{
        /// <summary> 
        /// Generated when Load for Web or Modifier list is completed
        /// </summary>
        event EventHandler TagCountsUpdated;

        /// <summary>
        /// Indicates Tageditor is activated
        /// </summary>
        bool IsTagEditorPanelActivated { get; set; }

        /// <summary>
        /// Indicates Filter is active
        /// </summary>
        bool IsFilterActive { get; set; }

        /// <summary>
        /// True, when view wants to get also look-ahead tag match stats per tag.
        /// </summary>
        bool WantSimulatedMatchStats { get; set; }

        /// <summary>
        /// Extension to simulate the target tag list when Drag&Drop in Timeline.
        /// </summary>
        bool IsSystemTagConfigured { get; }

        /// <summary>
        /// Simulate Adding by Drag&Drop to target.
        /// </summary>
        bool IsApplyTag { get; set; }

        /// <summary>
        /// Enables or disables the apply to timeline media functions.
        /// </summary>
        /// <example>
        /// The given functionality involves
        /// - Appply At Data-Source
        /// - Filter Tag by source selection
        /// - Update Tag-Match-Statistic for Getting Dropped Object
        /// </example>
        bool IsApplyToMediaEnabled { get; set; }

        /// <summary>
        /// Indicates target is TimelineView or MediaManagerView
        /// </summary>
        bool HasSelectedMedia { get; }

        /// <summary>
        /// Id of the system tag class that the three-argument ApplyTagToDbObjects and
        /// ReplaceTagOnDbObjects overloads take as their first argument.
        /// </summary>
        string SystemTagClassId { get; }
        /// <summary>
        /// Sets the Filter instance to be used
        /// </summary>
        IAssetFilter Filter { set; }

        /// <summary>
        /// Dispatcher for the UI thread
        /// </summary>
        Dispatcher UiDispatcher { get; set; }

        /// <summary>
        /// Current highlighted tags
        /// </summary>
        IEnumerable<string> HighlightedTags { get; } 

        /// <summary>
        /// Register function to retrieve currently filtered dbobjects
        /// </summary>
        IEnumerable<IDbObject> FilteredDbObjects { get; set; }

        /// <summary>
        /// Dependence property to update TagMatchStatistic with active objects on library.
        /// </summary>
        IList<IDbObject> SelectedDbObjects { get; set; }

        /// <summary>
        /// Returns the current CheckMode
        /// </summary>
        TagCheckMode CheckMode { get; set; }

        /// <summary>
        /// Returns the current filter mode
        /// </summary>
        TagFilterMode FilterMode { get; set; }

        /// <summary>
        /// Current sorting order
        /// </summary>
        TagListSortOrder ActiveSortOrder { get; set; }

        /// <summary>
        /// Indicates if custom user sorting is present, otherwise filter-collection sorting is used.
        /// </summary>
        bool HasCustomTagSortPositions { get; set; }

        /// <summary>
        /// Indicates if update action are given or not.
        /// </summary>
        bool InUpdateSelectionFromMatches { get; }

        /// <summary>
        /// Media Manager view model instance
        /// </summary>
        IMediaLibraryModel LibraryModel { get; set; }

        /// <summary>
        /// Toggles the filter on and off
        /// </summary>
        ICommand ToggleIsFilterActive { get; }

        /// <summary>
        /// Sets the highlighted item
        /// </summary>
        ICommand HighlightTag { get; }

        /// <summary>
        /// Resets the highlighted item
        /// </summary>
        ICommand UnhighlightTag { get; }

        /// <summary>
        /// Applies the selected tags
        /// </summary>
        ICommand ApplySelectedTags { get; }

        /// <summary>
        /// Deletes a tag
        /// </summary>
        ICommand DeleteTag { get; }

        /// <summary>
        /// Deletes the selected tags
        /// </summary>
        ICommand DeleteSelectedTags { get; }

        /// <summary>
        /// Adds a new tag
        /// </summary>
        ICommand AddTag { get; }

        /// <summary>
        /// Deletes all tags from database
        /// </summary>
        ICommand DeleteAllTags { get; }

        /// <summary>
        /// Activates the model
        /// </summary>
        void Activate();

        /// <summary>
        /// Updates all settings 
        /// </summary>
        void UpdateSettings();

        /// <summary>
        /// Deactivates the model
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Rename a given tag.
        /// </summary>
        /// <param name="srcTagName"></param>
        /// <param name="targetTagName"></param>
        void RenameTag(string srcTagName, string targetTagName);

        /// <summary>
        /// Rename all tags starting with given srcTagPrefix.
        /// </summary>
        /// <param name="srcTagPrefix"></param>
        /// <param name="replacement"></param>
        void RenameTags(string srcTagPrefix, string replacement);

        /// <summary>
        /// Apply edited tag values back to DbRecord.
        /// </summary>
        /// <param name="dbRecord"></param>
        void CommitRecordChanges(DbRecord dbRecord);

        /// <summary>
        /// Commits the tag values back to the given db objects
        /// </summary>
        /// <param name="tagName"></param>
        /// <param name="dbObjects"></param>
        void ApplyTagToDbObjects(string tagName, IList<IDbObject> dbObjects);

        /// <summary>
        /// Commits the tag values back to the given db objects
        /// </summary>
        
        /// <param name="sysTagClassId"></param>
        /// <param name="tagName"></param>
        /// <param name="dbObjects"></param>
        void ApplyTagToDbObjects(string sysTagClassId, string tagName, IList<IDbObject> dbObjects);

        /// <summary>
        /// Commits the tag values back to the given db objects
        /// </summary>
        /// <param name="sysTagClassId"> The id of the system tag class to be considered </param>
        /// <param name="oldTagName"> The name of the existing system tag class to be considered </param>
        /// <param name="newTagName"> The name of the new system tag class to be considered </param>
        /// <param name="dbObjects"></param>
        void ReplaceTagOnDbObjects(string sysTagClassId, string oldTagName, string newTagName, IList<IDbObject> dbObjects);

        /// <summary>
        /// Update tag match stat for all dbObjects
        /// </summary>
        void UpdateTagMatchStats(IEnumerable<IDbObject> dbObjects);

        /// <summary>
        /// Update real tag match stat for all dbObjects
        /// </summary>
        /// <param name="dbObjects"></param>
        void UpdateRealTagMatchStats(IEnumerable<IDbObject> dbObjects);

        /// <summary>
        /// Returns, if the dubbed 'Only Media with Tags' flag is set 
        /// correspondingto either filter mode (any, not not any)				
        /// </summary>
        /// <returns></returns>
        bool IsLibraryFilteringByTagsEnabled();

        /// <summary>
        /// Explicit edit tag in taglist.
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns></returns>
        bool FilterSelectTag(string tagName );

        /// <summary>
        /// Handler shape matches an AssetDb change event, so implementations can subscribe this
        /// method directly to keep tag counts in step with database edits.
        /// </summary>
        void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e);

        /// <summary>
        /// Gets the amount of tagitems that are selected.
        /// </summary>
        int GetSelectedTagsItemCount();
	}
}
