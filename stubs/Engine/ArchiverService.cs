// Stand-in for the native media engine, which is outside this code: its archiver, which packs a
// project document and its media into a bundle and restores one. The bundle format is the
// engine's and not in this code: the stand-in lists no missing media, and archiving or restoring
// fails with an internal error description ("_..."), which the archive/restore dialog shows as such.
using System;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class ArchiverService : IArchiverService
    {
        private string _errorDescription = "";

        public string Description
        {
            get { return "ArchiverService"; }
        }

        public event EventHandler ProgressStart;
        public event EventHandler<ArchiverProgressEventArgs> ProgressInfo;
        public event EventHandler ProgressEnd;
        public event EventHandler<FileOverwriteEventArgs> Overwrite;

        public bool HasMissingMedia(uint docID)
        {
            return false;
        }

        public bool ArchiveProject(uint docId, string archivePath)
        {
            _errorDescription = "_The engine stand-in writes no project bundles";
            return false;
        }

        public bool ArchiveProject(string projectPath, string archivePath) { throw new NotSupportedException(); }

        public bool RestoreProject(string archivePath, string projectPath, string mediaPath)
        {
            _errorDescription = "_The engine stand-in reads no project bundles";
            return false;
        }

        public string ErrorDescription
        {
            get { return _errorDescription; }
        }
    }
}
