// Stand-in for the native media engine, which is outside this code: its media manager. It knows
// the media files by their extension (pictures: Video, still; video files: Video and Audio,
// stream; sound files: Audio, stream) and opens a media object of a file that is there, whose
// checksums it reads from the file's bytes (Crc: all of them; QuickCrc: the length and the first
// 64 KiB). It decodes no media: the package TagLib# reads the media's length, the video's frame
// length (MPEG video, AVI) and the author from the file's headers; of a file that TagLib# can't
// read, they are unknown. A medium is locked while its codec needs the licence's activation and
// the licence handler (IPixieHandler) does not say it is activated: MPEG-2 video and Dolby Digital
// sound, found in the headers of an MPEG-2 program stream. It also answers for media known by their
// asset DB record.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Braveren.AppFramework;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class MediaManager : IMediaManager
    {
        /// <summary>
        /// A file's stream of one category.
        /// </summary>
        private class MediaObject : IMediaObject, IMediaMetaData
        {
            private readonly string _path;
            private readonly SourceCategories _category;
            private FileProperties _properties;

            public MediaObject(string path, SourceCategories category)
            {
                _path = path;
                _category = category;
            }

            public string TargetPath { get { return _path; } }
            public string CodecName { get { throw new NotSupportedException(); } }
            public SourceCategories Category { get { return _category; } }
            public uint Stream { get { throw new NotSupportedException(); } }
            public MTime Duration { get { return Properties.Duration; } }
            public uint Streams { get { throw new NotSupportedException(); } }
            public Guid Crc { get { return Checksum(_path, long.MaxValue); } }
            public Guid QuickCrc { get { return MediaManager.QuickCrc(_path); } }

            private FileProperties Properties
            {
                get { return _properties ?? (_properties = FileProperties.Read(_path)); }
            }

            /// <summary>
            /// Resolution: the video's frame length in seconds (Framelen), where the file names
            /// it; Asset: the file's author.
            /// </summary>
            public string GetInfo(MediaMetaDataCategory category)
            {
                if (category == MediaMetaDataCategory.Resolution)
                    return new XElement("Resolution", _category != SourceCategories.Video || !Properties.FrameLength.IsAssigned ? null
                        : new XElement("Video", new XAttribute("Framelen", ((double)Properties.FrameLength).ToString("R", CultureInfo.InvariantCulture)))).ToString();
                if (category == MediaMetaDataCategory.Asset)
                    return new XElement("Asset", new XElement("Meta", string.IsNullOrEmpty(Properties.Author) ? null : new XAttribute("Author", Properties.Author))).ToString();
                throw new NotSupportedException();
            }

            public bool QuerySplit(MediaSplitType splitType)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Whether the stream's codec needs an activation that the licence handler does not
            /// report (asked with its dialog when showDialog); without a licence handler, nothing
            /// reports it.
            /// </summary>
            public bool IsLocked(bool showDialog)
            {
                PixieFeatureenum codec;
                IPixieHandler licence = PublicInterface.Get<IPixieHandler>();
                return Properties.Codecs.TryGetValue(_category, out codec) && (licence == null || !licence.IsCodecEnabled(codec, !showDialog));
            }

            public T As<T>()
            {
                return this is T ? (T)(object)this : default(T);
            }

            public bool Is<T>()
            {
                return this is T;
            }
        }

        /// <summary>
        /// What TagLib# reads from a media file's headers; unassigned (null) what the file doesn't
        /// name or TagLib# can't read.
        /// </summary>
        private class FileProperties
        {
            public MTime Duration = MTime.Unassigned;
            public MTime FrameLength = MTime.Unassigned;
            public string Author;
            public readonly Dictionary<SourceCategories, PixieFeatureenum> Codecs = new Dictionary<SourceCategories, PixieFeatureenum>();

            public static FileProperties Read(string path)
            {
                FileProperties read = new FileProperties();
                try
                {
                    ReadLicensedCodecs(path, read.Codecs);
                    using (TagLib.File file = TagLib.File.Create(path))
                    {
                        if (file.Properties.Duration > TimeSpan.Zero)
                            read.Duration = file.Properties.Duration.TotalSeconds;
                        double frameLength = FrameLengthOf(file);
                        if (frameLength > 0)
                            read.FrameLength = frameLength;
                        read.Author = file.Tag.JoinedPerformers;
                    }
                }
                catch (Exception)
                {
                    // TagLib# refuses a file it can't read with exceptions of several kinds
                    // (Matroska's is a plain Exception): nothing of the file is known.
                }
                return read;
            }

            /// <summary>
            /// The codecs that need the licence's activation, from the start of an MPEG-2 program
            /// stream (a pack header of MPEG-2): MPEG-2 video (its extension start code, B5) and
            /// Dolby Digital sound (AC-3 in the private stream, BD; more than two channels: 5.1).
            /// </summary>
            private static void ReadLicensedCodecs(string path, Dictionary<SourceCategories, PixieFeatureenum> codecs)
            {
                byte[] buffer = new byte[1 << 20];
                TagLib.ByteVector head;
                using (FileStream file = File.OpenRead(path))
                    head = new TagLib.ByteVector(buffer, file.Read(buffer, 0, buffer.Length));
                if (head.Count < 5 || !head.StartsWith(new TagLib.ByteVector(0, 0, 1, 0xBA)) || (head[4] & 0xC0) != 0x40)
                    return;
                if (head.Find(new TagLib.ByteVector(0, 0, 1, 0xB5)) >= 0)
                    codecs[SourceCategories.Video] = PixieFeatureenum.Pixie_Mpeg2Activated;
                int sound = head.Find(new TagLib.ByteVector(0, 0, 1, 0xBD));
                int frame = sound < 0 || sound + 8 >= head.Count ? -1 : sound + 9 + head[sound + 8];
                if (frame >= 0 && frame + 10 < head.Count && (head[frame] & 0xF8) == 0x80 && head[frame + 4] == 0x0B && head[frame + 5] == 0x77)
                    codecs[SourceCategories.Audio] = head[frame + 10] >> 5 > 2 ? PixieFeatureenum.Pixie_IsDolby5Activated : PixieFeatureenum.Pixie_IsDolby2Activated;
            }

            /// <summary>
            /// The frame length in seconds that MPEG video names, or that an AVI file's main header
            /// (its first list, "hdrl") does; 0 for other files.
            /// </summary>
            private static double FrameLengthOf(TagLib.File file)
            {
                TagLib.Mpeg.VideoHeader mpeg = file.Properties.Codecs.OfType<TagLib.Mpeg.VideoHeader>().FirstOrDefault();
                if (mpeg.VideoFrameRate > 0)
                    return 1 / mpeg.VideoFrameRate;
                if (!(file is TagLib.Riff.File))
                    return 0;
                file.Mode = TagLib.File.AccessMode.Read;
                file.Seek(12);
                TagLib.ByteVector list = file.ReadBlock(12);
                if (!list.StartsWith("LIST") || list.Mid(8) != "hdrl")
                    return 0;
                return new TagLib.Riff.AviHeaderList(file, 24, (int)list.Mid(4, 4).ToUInt(false) - 4).Header.MicrosecondsPerFrame / 1e6;
            }
        }

        private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };
        private static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".mov", ".avi", ".wmv", ".mpg", ".mpeg", ".m2ts", ".mts", ".vob", ".dv", ".mkv" };
        private static readonly string[] SoundExtensions = { ".wav", ".mp3", ".wma", ".m4a", ".aac", ".ogg", ".flac", ".aif", ".aiff" };

        public string Description
        {
            get { return "MediaManager"; }
        }

        public SourceCategories QueryFilename(string filename)
        {
            string extension = Path.GetExtension(filename).ToLowerInvariant();
            if (PictureExtensions.Contains(extension))
                return SourceCategories.Video;
            if (VideoExtensions.Contains(extension))
                return SourceCategories.AV;
            if (SoundExtensions.Contains(extension))
                return SourceCategories.Audio;
            return SourceCategories.None;
        }

        public bool QueryMediaObject(string filename, SourceCategories category) { throw new NotSupportedException(); }
        public bool QueryMediaObject(string filename, SourceCategories category, uint stream) { throw new NotSupportedException(); }
        public bool QueryMediaObject(string filename, SourceCategories category, uint stream, uint index) { throw new NotSupportedException(); }
        public bool QueryMediaObject(Guid mediaGuid, SourceCategories category, uint stream) { throw new NotSupportedException(); }
        public bool QueryMediaObject(Guid mediaGuid, SourceCategories category, uint stream, uint index) { throw new NotSupportedException(); }

        /// <summary>
        /// The file's stream of the category; null when the file isn't there or has no such stream.
        /// </summary>
        public IMediaObject GetMediaObject(string filename, SourceCategories category)
        {
            if (!File.Exists(filename) || (QueryFilename(filename) & category) != category)
                return null;
            return new MediaObject(filename, category);
        }

        public IMediaObject GetMediaObject(string filename, SourceCategories category, uint stream) { throw new NotSupportedException(); }
        public IMediaObject GetMediaObject(string filename, SourceCategories category, uint stream, uint index) { throw new NotSupportedException(); }
        public IMediaObject GetMediaObject(Guid mediaGuid, SourceCategories category) { throw new NotSupportedException(); }
        public IMediaObject GetMediaObject(Guid mediaGuid, SourceCategories category, uint stream) { throw new NotSupportedException(); }
        public IMediaObject GetMediaObject(Guid mediaGuid, SourceCategories category, uint stream, uint index) { throw new NotSupportedException(); }

        public IImageSource GetImageSource(Guid dbRecordGuid)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The extensions (with their dot) of the category's files of the kinds asked for.
        /// </summary>
        public IList<string> GetExtensions(SourceCategories category, FileSupportTypes fileSupportTypes)
        {
            List<string> extensions = new List<string>();
            if ((category & SourceCategories.Video) != 0 && (fileSupportTypes & FileSupportTypes.Still) != 0)
                extensions.AddRange(PictureExtensions);
            if ((category & SourceCategories.Video) != 0 && (fileSupportTypes & FileSupportTypes.Stream) != 0)
                extensions.AddRange(VideoExtensions);
            if ((category & SourceCategories.Audio) != 0 && (fileSupportTypes & FileSupportTypes.Stream) != 0)
                extensions.AddRange(SoundExtensions);
            return extensions;
        }

        public void ResetNextDisplayUIRequest()
        {
            throw new NotSupportedException();
        }

        public bool ActivateFeature(uint featureId, bool active)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Never raised: the stand-in has no media feature to activate.
        /// </summary>
        public event EventHandler<MediaFeatureActivationEventArgs> FeatureActivation;

        /// <summary>
        /// Never raised (no code handles it): a stream of a locked codec (MPEG-2, AC-3) tells it by
        /// IsLocked when asked.
        /// </summary>
        public event EventHandler<LockedMediaUsageEventArgs> LockedMediaUsage;

        /// <summary>
        /// Never raised: the stand-in has no auxiliary initialisation.
        /// </summary>
        public event EventHandler<MediaAuxInitUpdateEventArgs> MediaAuxInitUpdate;

        /// <summary>
        /// The quick checksum of a file: its length and its first 64 KiB.
        /// </summary>
        internal static Guid QuickCrc(string path)
        {
            return Checksum(path, 64 * 1024);
        }

        /// <summary>
        /// The MD5 of the file's length and of its first bytes, as a Guid.
        /// </summary>
        private static Guid Checksum(string path, long byteCount)
        {
            using (FileStream file = File.OpenRead(path))
            using (MD5 md5 = MD5.Create())
            {
                byte[] length = BitConverter.GetBytes(file.Length);
                md5.TransformBlock(length, 0, length.Length, null, 0);
                byte[] buffer = new byte[64 * 1024];
                int read;
                while (byteCount > 0 && (read = file.Read(buffer, 0, (int)Math.Min(buffer.Length, byteCount))) > 0)
                {
                    md5.TransformBlock(buffer, 0, read, null, 0);
                    byteCount -= read;
                }
                md5.TransformFinalBlock(buffer, 0, 0);
                return new Guid(md5.Hash);
            }
        }

        /// <summary>
        /// Whether the record's file (its super record's, for a sub-record) holds a stream of the
        /// category.
        /// </summary>
        public bool QueryMediaObject(Guid mediaGuid, SourceCategories category)
        {
            IDbObject dbObject = PublicInterface.Get<IAssetDbQuery>().GetDbObject(mediaGuid);
            DbRecord record = dbObject == null ? null : dbObject.Record;
            DbSubRecord sub = record as DbSubRecord;
            DbFileRecord file = (sub != null ? sub.SuperRecord : record) as DbFileRecord;
            return file != null && GetMediaObject(file.FullPath, category) != null;
        }
    }
}
