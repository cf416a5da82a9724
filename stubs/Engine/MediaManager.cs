// Stand-in for the native media engine, which is outside this code: its media manager. It decodes
// no media: it knows the media files by their extension (pictures: Video, still; video files:
// Video and Audio, stream; sound files: Audio, stream) and opens a media object of a file that is
// there, whose checksums it reads from the file's bytes (Crc: all of them; QuickCrc: the length
// and the first 64 KiB). The length of the media is unknown to it, and it needs no codec that
// could be locked. It also answers for media known by their asset DB record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class MediaManager : IMediaManager
    {
        /// <summary>
        /// A file's stream of one category.
        /// </summary>
        private class MediaObject : IMediaObject
        {
            private readonly string _path;
            private readonly SourceCategories _category;

            public MediaObject(string path, SourceCategories category)
            {
                _path = path;
                _category = category;
            }

            public string TargetPath { get { return _path; } }
            public string CodecName { get { throw new NotSupportedException(); } }
            public SourceCategories Category { get { return _category; } }
            public uint Stream { get { throw new NotSupportedException(); } }
            public MTime Duration { get { return MTime.Unassigned; } }
            public uint Streams { get { throw new NotSupportedException(); } }
            public Guid Crc { get { return Checksum(_path, long.MaxValue); } }
            public Guid QuickCrc { get { return MediaManager.QuickCrc(_path); } }

            public bool QuerySplit(MediaSplitType splitType)
            {
                throw new NotSupportedException();
            }

            public bool IsLocked(bool showDialog)
            {
                return false;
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

        public event EventHandler<MediaFeatureActivationEventArgs> FeatureActivation
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        public event EventHandler<LockedMediaUsageEventArgs> LockedMediaUsage
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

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
