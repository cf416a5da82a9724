/*
 * Exercises the media import access and tracker against a running engine and asset watcher host.
 * Each test gets a fresh host and folder, plus the pair of interfaces published in the constructor
 * and revoked in Dispose. Jobs are driven through BeginJob, PrepareFileImport, ReportProgress or
 * ImportFile, and EndJob, and their outcome is read through the tracker's events, the asset
 * database queries and the access's own checks. That order is required: file steps or EndJob
 * outside a job, or a second BeginJob, throw MediaImportException. Other tests cover
 * checksum-based duplicate checks, a codec lock, supported extensions and how watch folder paths
 * match.
 */
namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.AssetWatcherService;
    using Xunit;

    /// <summary>
    /// Media import access (part 033), the object that MediaImportRegistration publishes as
    /// IMediaImportAccess and IMediaImportTracker, on the asset watcher service and the engine
    /// stand-in as the program's start joins them. (The desktop, which publishes the statistics
    /// the folder watchers read, needs WPF.)
    /// </summary>
    [Collection("Engine")]
    public class MediaImportTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        /// <summary>
        /// Dispose deletes this folder recursively, so files the tests write or move here need no
        /// cleanup of their own.
        /// </summary>
        private readonly string _folder = TestSetup.NewFolder("import");
        private readonly IMediaImportAccess _access;
        private readonly IMediaImportTracker _tracker;

        public MediaImportTests()
        {
            // Statistics are published before the host starts, so IStatistics is already available
            // while the extenders start.
            PublicInterface.Publish<IStatistics>(new DesktopNS.Statistics());
            _host.Start(TestSetup.ExtendersOf(TestSetup.Engine, TestSetup.AssetWatcher));
            // What MediaImportRegistration.Init publishes (the rest of its Init needs WPF).
            _tracker = Braveren.NGStudio.MediaImportRegistration.PublishAccess();
            // Fetched from PublicInterface rather than taken from PublishAccess's return, so the
            // tests use the object exactly as it is published under IMediaImportAccess.
            _access = PublicInterface.Get<IMediaImportAccess>();
        }

        public void Dispose()
        {
            // Both interfaces are revoked before the host shuts down, so nothing this test
            // published is left for the next test in the shared Engine collection.
            PublicInterface.Revoke(_access);
            PublicInterface.Revoke(_tracker);
            TestSetup.ShutDown(_host);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TheImportCommandImportsTheFileIntoTheLatestImportCollectionThatTheLibrarySwitchesTo()
        {
            // Set by the ImportJobEnded handler; the assertions below dereference it directly, so
            // the job must have ended by the time Execute returns.
            ImportJobEndedEventArgs ended = null;
            _tracker.ImportJobEnded += (sender, e) => ended = e;
            string beach = Path.Combine(_folder, "beach.jpg");
            File.WriteAllText(beach, "beach");
            // The command that the library names PoeImportCommands.Import (ImportCommands.xaml).
            Assert.True(Braveren.NGStudio.ImportCommands.ImportFile.CanExecute(beach));
            Braveren.NGStudio.ImportCommands.ImportFile.Execute(beach);

            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            // Single() requires that the job imported exactly one record.
            DbFileRecord record = (DbFileRecord)query.GetDbObject(ended.ImportedRecordIds.Single()).Record;
            Assert.Equal("beach.jpg", record.FileName);
            // The record carries exactly one collection tag, and it is the latest import
            // collection's name.
            Assert.Equal(new[] { _access.LatestImportCollectionName }, record.GetSystemTags(SystemTagsClass.Collection).ToArray());
            Assert.True(ended.JobSummary.SwitchToLatestImportCollection);
            // The same name heads the recently added collection tags.
            Assert.Equal(_access.LatestImportCollectionName, query.GetRecentlyAddedSystemTags(SystemTagsClass.Collection).First());
            Assert.False(_tracker.IsImportActive);
        }

        [Fact]
        public void AnImportJobReportsItsProgressFileByFileUntilItEnds()
        {
            List<ImportStatusEventArgs> progress = new List<ImportStatusEventArgs>();
            ImportJobEndedEventArgs ended = null;
            _tracker.ImportProgressChanged += (sender, e) => progress.Add(e);
            _tracker.ImportJobEnded += (sender, e) => ended = e;
            // The job totals are 400 bytes over 2 files, which the percentages below are measured
            // against.
            MediaImportJobSummary summary = new MediaImportJobSummary { TotalByteCount = 400, TotalFileCount = 2 };

            _access.BeginJob(summary);
            Assert.True(_tracker.IsImportActive);
            _access.PrepareFileImport(@"D:\Import\beach.jpg", new MediaImportFileMetaData { FileSize = 300 });
            _access.ReportProgress(300);
            // The forward slashes and doubled separator come back normalised, as
            // D:\Import\dive.mp4 in CurrentFile.
            _access.PrepareFileImport("D:/Import//dive.mp4", new MediaImportFileMetaData { FileSize = 100 });
            _access.ReportProgress(50);
            _access.EndJob();

            // Each PrepareFileImport raises Started and each ReportProgress raises Running; EndJob
            // adds no progress event, so there are exactly four.
            Assert.Equal(new[] { FileImportStatus.Started, FileImportStatus.Running, FileImportStatus.Started, FileImportStatus.Running }, progress.Select(p => p.Status).ToArray());
            ImportStatusEventArgs last = progress.Last();
            Assert.Equal(@"D:\Import\dive.mp4", last.CurrentFile);
            Assert.Equal(2, last.JobItemNumber);
            // Job bytes are cumulative: 300 from the first file plus 50 of the second gives 350.
            Assert.Equal(350, last.CurrentJobByteCount);
            // 350 of the summary's 400 total bytes is 87.5 percent.
            Assert.Equal(87.5f, last.CurrentJobPercentageCompleted);
            // 50 of the second file's 100 bytes is 50 percent.
            Assert.Equal(50f, last.CurrentFilePercentageCompleted);
            Assert.False(_tracker.IsImportActive);
            // The event hands back the very summary object that was given to BeginJob.
            Assert.Same(summary, ended.JobSummary);
        }

        [Fact]
        public void FileStepsOutsideAJobAndASecondJobAreRefusedAndCancelNeedsAListener()
        {
            // With no job begun, each file step and EndJob throws.
            Assert.Throws<MediaImportException>(() => _access.PrepareFileImport(@"D:\Import\beach.jpg", null));
            Assert.Throws<MediaImportException>(() => _access.ReportProgress(1));
            Assert.Throws<MediaImportException>(() => _access.EndJob());
            MediaImportJobSummary summary = new MediaImportJobSummary();
            _access.BeginJob(summary);
            // A second BeginJob while a job is open throws as well.
            Assert.Throws<MediaImportException>(() => _access.BeginJob(new MediaImportJobSummary()));

            // With no handler attached to _access.Cancel, the tracker's Cancel does not mark the
            // summary as canceled.
            _tracker.Cancel();
            Assert.False(summary.IsCanceled);
            int cancels = 0;
            _access.Cancel += (sender, e) => cancels++;
            // Once a handler is attached, Cancel raises the event once and also sets IsCanceled on
            // the open job's summary.
            _tracker.Cancel();
            Assert.True(summary.IsCanceled);
            Assert.Equal(1, cancels);
            // EndJob succeeds here, so the refused second BeginJob neither closed nor replaced the
            // first job.
            _access.EndJob();
        }

        [Fact]
        public void ImportedMediaIsKnownByItsChecksumsAndWithoutItsFileOnlyAsADuplicate()
        {
            string beach = Path.Combine(_folder, "beach.jpg");
            File.WriteAllText(beach, "beach");
            IMediaManager mediaManager = PublicInterface.Get<IMediaManager>();
            IMediaObject media = mediaManager.GetMediaObject(beach, SourceCategories.Video);
            // Before any import, no record matches the file's checksum.
            Assert.False(_access.IsMediaImportedFullCrcCheck(media));
            Assert.Equal(FileImportCheckResult.NotImported, _access.IsMediaImportedFullCrcAndFileCheck(media));

            DbFileRecord record = null;
            // The file is imported directly through the asset database, outside any job, and the
            // access's checks still find it.
            Assert.True(PublicInterface.Get<IAssetDbImport>().ImportFile(beach, false, ref record));
            Assert.True(_access.IsMediaImportedQuickCrcCheck(media));
            Assert.True(_access.IsMediaImportedFullCrcCheck(media));
            // While the file is still at its path, the check reports both that the file exists and
            // that a record with the same checksum exists.
            Assert.Equal(FileImportCheckResult.FileExists | FileImportCheckResult.DuplicateExists, _access.IsMediaImportedFullCrcAndFileCheck(media));

            string moved = Path.Combine(_folder, "moved.jpg");
            File.Move(beach, moved);
            // The moved file has the same content at a new path; the result drops FileExists and
            // keeps only DuplicateExists.
            Assert.Equal(FileImportCheckResult.DuplicateExists, _access.IsMediaImportedFullCrcAndFileCheck(mediaManager.GetMediaObject(moved, SourceCategories.Video)));
        }

        /// <summary>
        /// An MPEG-2 program stream (its pack header, and the video's sequence header and
        /// extension) imported behind the licence handler as PixieHandlerRegistration starts it (the
        /// rest of its Init needs WPF), whose licence (the stand-in) has not activated the codec: the
        /// record and the import's check say it is locked.
        /// </summary>
        [Fact]
        public void AnMpeg2VideoIsLockedWhileTheLicenceHasNotActivatedItsCodec()
        {
            string holiday = Path.Combine(_folder, "holiday.mpg");
            // Hex text with two characters per byte, joined from five pieces; for example, the
            // first piece's 28 characters give 14 bytes.
            string bytes = "000001BA4400040004010189C3F8" + "000001E0001E8180052100010001" + "000001B32D01E024FFFFE018" + "000001B5148A00010000" + "000001B9";
            // Byte i is parsed in base 16 from the two characters at 2*i, so the file holds
            // bytes.Length / 2 bytes.
            File.WriteAllBytes(holiday, Enumerable.Range(0, bytes.Length / 2).Select(i => Convert.ToByte(bytes.Substring(2 * i, 2), 16)).ToArray());
            PixieHandlerRegistration.StartHandler();
            try
            {
                DbFileRecord record = null;
                Assert.True(PublicInterface.Get<IAssetDbImport>().ImportFile(holiday, false, ref record));
                // The mask isolates ContentLocked, so other status flags on the record do not
                // affect the comparison.
                Assert.Equal(DbRecordStatusFlags.ContentLocked, record.StatusFlags & DbRecordStatusFlags.ContentLocked);
                Assert.True(_access.IsMediaFileFeatureLocked(holiday));
            }
            finally
            {
                // Revoked in finally so that a failed assertion does not leave the handler and
                // helper published for later tests.
                PublicInterface.Revoke<IPixieHandler>(PixieHandler.Instance);
                PublicInterface.Revoke<IPixieHelper>(PixieHelper.Instance);
            }
        }

        [Fact]
        public void SupportedExtensionsAreThoseOfTheKindsAskedFor()
        {
            // The kinds are flags: Audio | Project yields the audio extensions plus the project
            // extension.
            IEnumerable<string> audio = _access.GetSupportedFileExtensions(AssetImportFileType.Audio | AssetImportFileType.Project);
            IEnumerable<string> video = _access.GetSupportedFileExtensions(AssetImportFileType.Video);
            IEnumerable<string> pictures = _access.GetSupportedFileExtensions(AssetImportFileType.Picture);

            Assert.Contains(".wav", audio);
            Assert.Contains(ProjectFileTypes.ProjectExt, audio);
            // Each set holds only the kinds asked for: no video in audio, no pictures in video,
            // and no audio in either.
            Assert.DoesNotContain(".mp4", audio);
            Assert.Contains(".mp4", video);
            Assert.DoesNotContain(".jpg", video);
            Assert.Contains(".jpg", pictures);
            Assert.DoesNotContain(".wav", pictures.Concat(video));
        }

        [Fact]
        public void AWatchFolderCoversItsSubfoldersWhateverTheSeparators()
        {
            // Added with a trailing backslash; the checks below use forward slashes, doubled
            // separators and a trailing separator.
            _access.AddWatchFolder(@"D:\Media\");

            Assert.True(_access.IsWatchFolder("D:/Media"));
            // A subfolder of the watched folder counts as watched.
            Assert.True(_access.IsWatchFolder(@"D:\\Media\Clips\"));
            // Sharing the leading letters is not enough: D:\Mediathek is a different folder, not a
            // subfolder.
            Assert.False(_access.IsWatchFolder(@"D:\Mediathek"));
        }

        [Fact]
        public void AWatchFolderOnANetworkShareKeepsItsLeadingDoubleBackslash()
        {
            _access.AddWatchFolder(@"\\nas\media\");

            // The watcher named watchfolders holds the folders that AddWatchFolder adds.
            IFolderWatcher watcher = (IFolderWatcher)PublicInterface.Get<IAssetWatcherService>().GetWatcherByName("watchfolders");
            // The leading \\ survives normalisation and only the trailing separator is dropped.
            Assert.Contains(@"\\nas\media", watcher.Folders.Select(w => w.Path));
        }

        [Fact]
        public void AnImportThatKeepsNoLatestImportLeavesOnlyItsOwnFilesInTheCollection()
        {
            List<uint> imported = new List<uint>();
            // Record ids from both jobs are collected in the order the jobs end.
            _tracker.ImportJobEnded += (sender, e) => imported.AddRange(e.ImportedRecordIds);
            foreach (string name in new[] { "beach.jpg", "dive.jpg" })
            {
                string file = Path.Combine(_folder, name);
                File.WriteAllText(file, name);
                // As the editors import a snapshot (CreateSnapshot): a job that starts the collection anew.
                _access.BeginJob(new MediaImportJobSummary { TotalFileCount = 1, AddToLatestImportCollection = true, KeepLatestImportCollection = false });
                _access.PrepareFileImport(file, null);
                // Imports the file prepared just above; null metadata is accepted both here and in
                // PrepareFileImport.
                _access.ImportFile(null);
                _access.EndJob();
            }

            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            // After the second job, only the second file's record still carries the collection
            // tag, which gives false, true.
            Assert.Equal(new[] { false, true }, imported.Select(id => query.GetDbObject(id).Record.GetSystemTags(SystemTagsClass.Collection).Contains(_access.LatestImportCollectionName)).ToArray());
        }
    }
}
