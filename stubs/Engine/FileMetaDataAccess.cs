// Stand-in for the native media engine, which is outside this code: its access to the metadata
// inside media files (rating, date taken). It reads no file formats: a file that is there has the
// metadata written to it through this stand-in, kept in memory, and none before that.
using System;
using System.Collections.Generic;
using System.IO;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class FileMetaDataAccess : IFileMetaDataAccess
    {
        /// <summary>
        /// The metadata of one file.
        /// </summary>
        private class MetaData : IFileMetaData
        {
            public double Rating { get; set; }
            public DateTime? DateTaken;

            public string Title
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public string Comment
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public DateTime GetDateTaken(out bool success)
            {
                success = DateTaken.HasValue;
                return DateTaken.GetValueOrDefault();
            }

            public void SetDateTaken(DateTime dateTaken)
            {
                DateTaken = dateTaken;
            }

            public void Dispose()
            {
            }
        }

        private readonly Dictionary<string, MetaData> _files = new Dictionary<string, MetaData>(StringComparer.OrdinalIgnoreCase);

        public string Description
        {
            get { return "FileMetaDataAccess"; }
        }

        public IReadOnlyFileMetaData GetReadOnlyMetaData(string filename)
        {
            return GetWritableMetaData(filename);
        }

        /// <summary>
        /// The file's metadata, which the caller changes in place; null when the file isn't there.
        /// </summary>
        public IFileMetaData GetWritableMetaData(string filename)
        {
            if (!File.Exists(filename))
                return null;
            lock (_files)
            {
                MetaData metaData;
                if (!_files.TryGetValue(Path.GetFullPath(filename), out metaData))
                    _files[Path.GetFullPath(filename)] = metaData = new MetaData();
                return metaData;
            }
        }

        public IFileMetaData GetWritableMetaData(string filename, FileMetaDataWriteMode mode)
        {
            throw new NotSupportedException();
        }
    }
}
