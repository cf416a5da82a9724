using System;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// A record was added to a group tree, in the group at GroupPath.
    /// </summary>
    public class GroupTreeItemAddedEventArgs : EventArgs
    {
        public GroupTreeItemAddedEventArgs(GroupTreeModel treeModel, DbRecord record, string groupPath)
        {
            TreeModel = treeModel;
            Record = record;
            GroupPath = groupPath;
        }

        public GroupTreeModel TreeModel { get; private set; }
        public DbRecord Record { get; private set; }
        public string GroupPath { get; private set; }
    }

    /// <summary>
    /// The group at GroupPath was removed from a group tree; IsGroupSelected tells whether it was
    /// selected.
    /// </summary>
    public class GroupTreeGroupDeletedEventArgs : EventArgs
    {
        public GroupTreeGroupDeletedEventArgs(GroupTreeModel treeModel, string groupPath, bool isGroupSelected)
        {
            TreeModel = treeModel;
            GroupPath = groupPath;
            IsGroupSelected = isGroupSelected;
        }

        public GroupTreeModel TreeModel { get; private set; }
        public string GroupPath { get; private set; }
        public bool IsGroupSelected { get; private set; }
    }
}
