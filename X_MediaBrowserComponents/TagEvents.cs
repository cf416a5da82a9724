/*
 * Event argument types for tag operations: one carries a single tag name to add, the other a list
 * of tag names to delete, optionally with database records.
 */
using System.Collections.Generic;
using System;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class AddTagEventArgs : EventArgs
    {
        public AddTagEventArgs(string tagName)
        {
            _tagName = tagName;
        }

        private string _tagName;
        public string TagName
        {
            get { return _tagName; }
        }
    }

    public class DeleteTagsEventArgs : EventArgs
    {
        public DeleteTagsEventArgs(IList<string>tagNames)
        {
            // Stores the caller's list reference, so later changes to that list show through
            // TagNames.
            _tagNames = tagNames;
        }

        // Added to support scenario where some tags might have contained nested child tags
        //
        public DeleteTagsEventArgs(IList<string> tagNames, IList<IDbObject> dbRecords)
            : this(tagNames)
        {
            // Chains to the names-only constructor first, so TagNames is set before DbRecords.
            _dbRecords = dbRecords;
        }

        private IList<string> _tagNames;
        public IList<string> TagNames
        {
            get { return _tagNames; }
        }

        /// <summary>
        /// Stays null when the names-only constructor is used.
        /// </summary>
        private IList<IDbObject> _dbRecords;
        public IList<IDbObject> DbRecords
        {
            get { return _dbRecords; }
        }
    }
}
