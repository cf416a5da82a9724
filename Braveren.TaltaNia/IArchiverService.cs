using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Archive service features.
    /// Like copying media files from original location to a new location.
    /// </summary>
    public interface IArchiverService : IPublicInterface
    {
        /// <summary>
        /// ProgressStart, ProgressInfo and ProgressEnd bracket one archive or restore run;
        /// Overwrite lets the handler decide about existing target files.
        /// </summary>
        event EventHandler ProgressStart;
        event EventHandler<ArchiverProgressEventArgs> ProgressInfo;
        event EventHandler ProgressEnd;
        event EventHandler<FileOverwriteEventArgs> Overwrite;

        /// <summary>
        /// Checks, if a document is complete, i.e. all necessary media files are existent.
        /// This function is supposed to be called before archiving or rendering the document,
        /// so that processes that are going to take some time can be aborted earlier.
        /// </summary>
        bool HasMissingMedia(uint docID);

        /// <summary>
        /// Archives the project and the media files the project refers to.
        /// </summary>
        /// <param name="docId">The unique, in memory ID, of the project's document</param>
        /// <param name="archivePath">The project will be archived to this folder.</param>
        /// <returns>True, if the project was successfully archived, else false is returned.
        /// In case of false, ErrorDescription contains a human readable error description.</returns>
        bool ArchiveProject(uint docId, string archivePath);

        /// <summary>
        /// Archives the project and the media files the project refers to.
        /// </summary>
        /// <param name="projectPath">Absolute path of the project file to archive.</param>
        /// <param name="archivePath">The project will be archived to this folder.</param>
        /// <returns>True, if the project was successfully archived, else false is returned.
        /// In case of false, ErrorDescription contains a human readable error description.</returns>
        bool ArchiveProject(string projectPath, string archivePath);

        /// <summary>
        /// Restores a project previously created with ArchiveProject().
        /// </summary>
        /// <param name="archivePath">Path to the project that was previously archived.</param>
        /// <param name="projectPath">New location, where the restored project will be stored.</param>
        /// <param name="mediaPath">New location, where the project's media files will be stored.</param>
        /// <returns>True, if the project was successfully restored, else false is returned.
        /// In case of false, ErrorDescription contains a human readable error description.</returns>
        bool RestoreProject(string archivePath, string projectPath, string mediaPath);

        /// <summary>
        /// In case of error result x of an Archive/Restore call,
        /// call ErrorDescription afterwards
        /// to query a user readable string with the error cause.
        /// </summary>
        string ErrorDescription { get; }
    }
}
