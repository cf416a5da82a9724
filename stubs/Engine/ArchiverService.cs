// Stand-in for the native media engine, which is outside this code: its archiver, which packs a
// project document and its media into a bundle and restores one. The engine's bundle format is not
// in this code: the stand-in's bundle is a zip of the saved project (Project/, as the document
// manager saves it, under the bundle's name) and the files of the library records its clips use
// (Media/), with a list of those records (media.xml). Restoring unpacks the project and the media
// into their folders, asking before it overwrites a file, and gives each record that the library
// lacks (a bundle of another machine) back to it, at its restored file. Progress is reported for
// each file, and a handler may cancel; a failure's description begins with "_" (an internal error).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class ArchiverService : IArchiverService
    {
        private const string ProjectFolder = "Project/";
        private const string MediaFolder = "Media/";
        private const string MediaList = "media.xml";
        private const string ProjectExtension = ".axp";

        private string _errorDescription = "";

        public string Description
        {
            get { return "ArchiverService"; }
        }

        public event EventHandler ProgressStart;
        public event EventHandler<ArchiverProgressEventArgs> ProgressInfo;
        public event EventHandler ProgressEnd;
        public event EventHandler<FileOverwriteEventArgs> Overwrite;

        /// <summary>
        /// The movie of a document: itself, or a disc project's.
        /// </summary>
        private static SequenceDocument MovieOf(uint docId)
        {
            IDocument document = PublicInterface.Get<IDocumentManager>().GetDocument(docId);
            DVDProjectDocument disc = document as DVDProjectDocument;
            return disc != null ? disc.Movie : document as SequenceDocument;
        }

        /// <summary>
        /// The library records of the media that the movie's clips use.
        /// </summary>
        private static IEnumerable<Guid> MediaOf(SequenceDocument movie)
        {
            IEnumerable<StandInClip> clips = movie.Sequence.Tracks.SelectMany(t => t.Clips);
            return clips.Select(c => c.MediaGuid).Concat(clips.OfType<ContentClip>().SelectMany(c => c.Content.Media)).Where(g => g != Guid.Empty).Distinct();
        }

        /// <summary>
        /// Media are missing where a clip's record is gone or its file is.
        /// </summary>
        public bool HasMissingMedia(uint docID)
        {
            SequenceDocument movie = MovieOf(docID);
            return movie != null && MediaOf(movie).Select(MediaInfo.RecordOf)
                .Any(r => r == null || (MediaInfo.FileOf(r) != null && !File.Exists(MediaInfo.FileOf(r).FullPath)));
        }

        /// <summary>
        /// Tells the handlers of the file and how far the work is; false when one cancels.
        /// </summary>
        private bool Report(string fileName, int done, int count)
        {
            ArchiverProgressEventArgs e = new ArchiverProgressEventArgs(fileName, 100.0 * done / count);
            if (ProgressInfo != null)
                ProgressInfo(this, e);
            if (e.Cancel)
                _errorDescription = "_Cancelled";
            return !e.Cancel;
        }

        /// <summary>
        /// False when the file is there and the handlers keep it.
        /// </summary>
        private bool MayWrite(string fileName)
        {
            FileOverwriteEventArgs e = new FileOverwriteEventArgs(fileName);
            if (File.Exists(fileName) && Overwrite != null)
                Overwrite(this, e);
            return !File.Exists(fileName) || e.Overwrite;
        }

        private bool Run(Func<bool> work)
        {
            _errorDescription = "";
            if (ProgressStart != null)
                ProgressStart(this, EventArgs.Empty);
            try
            {
                return work();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException || e is XmlException)
            {
                _errorDescription = "_" + e.Message;
                return false;
            }
            finally
            {
                if (ProgressEnd != null)
                    ProgressEnd(this, EventArgs.Empty);
            }
        }

        public bool ArchiveProject(uint docId, string archivePath)
        {
            return Run(() =>
            {
                SequenceDocument movie = MovieOf(docId);
                string folder = Path.Combine(Path.GetTempPath(), "bundle-" + Guid.NewGuid().ToString("N"));
                string project = Path.Combine(folder, Path.GetFileNameWithoutExtension(archivePath) + ProjectExtension);
                Directory.CreateDirectory(folder);
                try
                {
                    if (movie == null || !PublicInterface.Get<IDocumentManager>().SaveDocument(docId, project, false, true, true))
                    {
                        _errorDescription = "_The document is no movie or disc project";
                        return false;
                    }
                    if (!MayWrite(archivePath))
                    {
                        _errorDescription = "_The bundle is there already";
                        return false;
                    }
                    File.Delete(archivePath);
                    List<DbFileRecord> files = MediaOf(movie).Select(MediaInfo.RecordOf).Where(r => r != null).Select(MediaInfo.FileOf)
                        .Where(f => f != null && File.Exists(f.FullPath)).GroupBy(f => f.Guid).Select(g => g.First()).ToList();
                    bool packed = Pack(archivePath, project, files);
                    if (!packed)
                        File.Delete(archivePath);
                    return packed;
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            });
        }

        private bool Pack(string archivePath, string project, List<DbFileRecord> files)
        {
            XmlDocument list = new XmlDocument();
            list.AppendChild(list.CreateElement("Media"));
            using (ZipArchive zip = ZipFile.Open(archivePath, ZipArchiveMode.Create))
            {
                if (!Report(project, 0, files.Count + 1))
                    return false;
                zip.CreateEntryFromFile(project, ProjectFolder + Path.GetFileName(project));
                HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < files.Count; i++)
                {
                    if (!Report(files[i].FullPath, i + 1, files.Count + 1))
                        return false;
                    string name = Path.GetFileName(files[i].FullPath);
                    for (int n = 2; !names.Add(name); n++)
                        name = Path.GetFileNameWithoutExtension(files[i].FullPath) + " (" + n + ")" + Path.GetExtension(files[i].FullPath);
                    zip.CreateEntryFromFile(files[i].FullPath, MediaFolder + name);
                    XmlElement file = list.CreateElement("File");
                    file.SetAttribute("guid", files[i].Guid.ToString());
                    file.SetAttribute("type", PublicInterface.Get<IAssetTypeRegistry>().GetTypeNameById(files[i].AssetType));
                    file.SetAttribute("name", name);
                    if (files[i].Duration.IsAssigned)
                        file.SetAttribute("duration", ((double)files[i].Duration).ToString("R", CultureInfo.InvariantCulture));
                    if (files[i].FrameLength.IsAssigned)
                        file.SetAttribute("frameLength", ((double)files[i].FrameLength).ToString("R", CultureInfo.InvariantCulture));
                    list.DocumentElement.AppendChild(file);
                }
                using (Stream stream = zip.CreateEntry(MediaList).Open())
                {
                    list.Save(stream);
                }
            }
            return true;
        }

        public bool ArchiveProject(string projectPath, string archivePath) { throw new NotSupportedException(); }

        /// <summary>
        /// Unpacks the project into its folder and the media into theirs; reports each file as it
        /// is unpacked (or kept).
        /// </summary>
        public bool RestoreProject(string archivePath, string projectPath, string mediaPath)
        {
            return Run(() =>
            {
                using (ZipArchive zip = ZipFile.OpenRead(archivePath))
                {
                    List<ZipArchiveEntry> entries = zip.Entries.Where(e => e.FullName.StartsWith(ProjectFolder) || e.FullName.StartsWith(MediaFolder)).ToList();
                    if (!entries.Any(e => e.FullName.StartsWith(ProjectFolder)))
                    {
                        _errorDescription = "_The bundle holds no project";
                        return false;
                    }
                    // The media first: the project is reported last, when what it uses is there.
                    entries = entries.OrderBy(e => e.FullName.StartsWith(ProjectFolder)).ToList();
                    for (int i = 0; i < entries.Count; i++)
                    {
                        bool project = entries[i].FullName.StartsWith(ProjectFolder);
                        string target = Path.Combine(project ? projectPath : mediaPath, Path.GetFileName(entries[i].FullName));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        if (MayWrite(target))
                            entries[i].ExtractToFile(target, true);
                        if (!Report(target, i + 1, entries.Count))
                            return false;
                    }
                    ZipArchiveEntry list = zip.GetEntry(MediaList);
                    if (list != null)
                        AddMissingRecords(list, mediaPath);
                }
                return true;
            });
        }

        /// <summary>
        /// Gives the library the records of the bundle's media that it lacks, at the restored
        /// files, under their own guids, so that the project's clips find them.
        /// </summary>
        private static void AddMissingRecords(ZipArchiveEntry entry, string mediaPath)
        {
            XmlDocument list = new XmlDocument();
            using (Stream stream = entry.Open())
            {
                list.Load(stream);
            }
            foreach (XmlElement file in list.DocumentElement.GetElementsByTagName("File"))
            {
                Guid guid = new Guid(file.GetAttribute("guid"));
                if (MediaInfo.RecordOf(guid) != null)
                    continue;
                DbFileRecord record = new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(file.GetAttribute("type")), Path.Combine(mediaPath, file.GetAttribute("name")));
                record.Guid = guid;
                if (file.HasAttribute("duration"))
                    record.Duration = new MTime(double.Parse(file.GetAttribute("duration"), CultureInfo.InvariantCulture));
                if (file.HasAttribute("frameLength"))
                    record.FrameLength = new MTime(double.Parse(file.GetAttribute("frameLength"), CultureInfo.InvariantCulture));
                PublicInterface.Get<IAssetDb>().AddRecord(record);
            }
        }

        public string ErrorDescription
        {
            get { return _errorDescription; }
        }
    }
}
