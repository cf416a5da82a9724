/*
 * Event arguments for media import. ImportJobEndedEventArgs reports a finished job with its
 * imported record IDs. ImportStatusEventArgs reports progress, deriving file and job percentages
 * from byte counts measured against the file's metadata size and the job summary's total.
 */
using System;
using System.Collections.Generic;

namespace Braveren.NGStudio.Api
{
    public class ImportJobEndedEventArgs : EventArgs
    {
        /// <summary>
        /// All three values are stored by reference, so changes to the list or summary after the
        /// event is raised show through the properties.
        /// </summary>
        public ImportJobEndedEventArgs(IList<uint> importedRecordIds, MediaImportJobSummary s, MediaImportFilePostMetaData md)
        {
            ImportedRecordIds = importedRecordIds;
            JobSummary = s;
            FilePostMetaData = md;
        }

        public IList<uint> ImportedRecordIds { get; private set; }

        public MediaImportFilePostMetaData FilePostMetaData { get; private set; }

        public MediaImportJobSummary JobSummary { get; private set; }
    }

    public class ImportStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Job-level constructor: current file, metadata, counts, status and item number keep their
        /// defaults, so both percentages read 0.
        /// </summary>
        public ImportStatusEventArgs(MediaImportJobSummary s)
        {
            _summary = s;
        }

        public ImportStatusEventArgs(MediaImportJobSummary s, string currentFile, MediaImportFileMetaData fileMetaData, MediaImportFilePostMetaData filePostMetaData, long currentFileByteCount, long currentJobByteCount, FileImportStatus status, int jobItemNumber)
        {
            _summary = s;
            _currentFile = currentFile;
            _fileMetaData = fileMetaData;
            _filePostMetaData = filePostMetaData;
            _fileByteCount = currentFileByteCount;
            _jobByteCount = currentJobByteCount;
            _jobItemNumber = jobItemNumber;
            _status = status;
        }

        public MediaImportJobSummary JobSummary
        {
            get
            {
                return _summary;
            }
        }

        public MediaImportFileMetaData FileMetaData
        {
            get
            {
                return _fileMetaData;
            }
        }

        public MediaImportFilePostMetaData FilePostMetaData
        {
            get
            {
                return _filePostMetaData;
            }
        }

        public string CurrentFile
        {
            get
            {
                return _currentFile;
            }
        }

        public int JobItemNumber
        {
            get
            {
                return _jobItemNumber;
            }
        }

        public long CurrentFileByteCount
        {
            get
            {
                return _fileByteCount;
            }
        }

        public long CurrentJobByteCount
        {
            get
            {
                return _jobByteCount;
            }
        }

        public float CurrentFilePercentageCompleted
        {
            get
            {
                // Guards against a missing metadata object and a zero size, returning 0 instead of
                // dividing by zero.
                if(_fileMetaData == null || _fileMetaData.FileSize == 0)
                {
                    return 0.0f;
                }

                // Floating-point ratio scaled to percent: 50,000,000 of 200,000,000 bytes gives
                // 25. No clamp is applied, so counts beyond the size give more than 100.
                return ((float)_fileByteCount / (float)_fileMetaData.FileSize) * 100.0f;
            }
        }
        
        public float CurrentJobPercentageCompleted
        {
            get
            {
                // Same guard as for the file: no summary or a zero total byte count yields 0.
                if( _summary == null || _summary.TotalByteCount == 0)
                {
                    return 0.0f;
                }

                // Uses the job-wide byte count passed to the constructor; 1.5 GB done of 6 GB
                // gives 25.
                return ((float)_jobByteCount / (float)_summary.TotalByteCount) * 100.0f;
            }
        }

        public FileImportStatus Status
        {
            get
            {
                return _status;
            }
        }

        private MediaImportJobSummary _summary;
        private MediaImportFileMetaData _fileMetaData;
        private MediaImportFilePostMetaData _filePostMetaData;
        private long _fileByteCount;
        private long _jobByteCount;
        private string _currentFile;
        private FileImportStatus _status;
        private int _jobItemNumber;
    }
}
