/*
 * Data passed through a media import: a job summary, per-file metadata before and after import, an
 * exception type with a message, and a cancel event argument with no data. The summary's
 * constructor queries IMediaImportAccess, so a new summary starts with the service's latest import
 * collection name.
 */
using System;
using System.Collections.Generic;
using AF = Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    public class MediaImportJobSummary
    {
        bool _switchToLatestImport;
        bool _newLatestImportCollection;

        public MediaImportJobSummary()
        {
            // If the lookup gives null, LatestImportCollectionName keeps its default of null.
            IMediaImportAccess access = AF.PublicInterface.Get<IMediaImportAccess>();
            if (access != null)
            {
                LatestImportCollectionName = access.LatestImportCollectionName;
            }

            SwitchToLatestImportCollection = true;
            NewLatestImportCollection = true;
        }

		public Int64 TotalByteCount { get; set; }

		public int TotalFileCount { get; set; }

		public bool IsCapture { get; set; }

		public bool IsCanceled { get; set; }

		public bool KeepLatestImportCollection { get; set; }

        public bool AddToLatestImportCollection { get; set; }

		public bool SwitchToLatestImportCollection 
        { 
            get
            {
                // Both flags must hold. The constructor stores true, but
                // AddToLatestImportCollection starts false, so a fresh summary reports false until
                // that property is set.
                return AddToLatestImportCollection && _switchToLatestImport;
            }
            set
            {
                _switchToLatestImport = value;
            }
        }

		public string LatestImportCollectionName { get; set; }
		public bool NewLatestImportCollection 
        { 
            get
            {
                return _newLatestImportCollection;
            }
            set
            {
                _newLatestImportCollection = value;
            }
        }
    }

    public class MediaImportFileMetaData
    {
		public bool DetectScenes { get; set; }
        public bool IsSequenceStart { get; set; }
        public bool IsSequenceEnd { get; set; }
		public Int64 FileSize { get; set; }
        public FileImportImageBuffer Thumbnail { get; set; }
    }

    public class MediaImportFilePostMetaData
    {
        private IList<string> _tags;

        /// <summary>
        /// Lazily creates an empty list, so the getter never returns null; assigning null just
        /// makes the next read create a fresh list.
        /// </summary>
        public IList<string> Tags
        {
            get
            {
                if(_tags == null)
                {
                    _tags = new List<string>();
                }

                return _tags;
            }
            set
            {
                _tags = value;
            }
        }

        /// <summary>
        /// There is no such default here: Collections is null until assigned.
        /// </summary>
        public IList<string> Collections { get; set; }
    }

    public class MediaImportException : Exception
    {
        public MediaImportException(string message)
            : base(message)
        {
        }
    }

    public class MediaImportCancelEventArgs : EventArgs
    {
        public MediaImportCancelEventArgs()
        {
        }
    }
}
