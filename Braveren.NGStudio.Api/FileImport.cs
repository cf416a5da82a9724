/*
 * Types used by file import: flags for importable file kinds, flags for the outcome of checking a
 * file, an import status and a buffer describing an image's pixels.
 */
using System;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// There is no zero member, so an empty combination has no name.
    /// </summary>
    [Flags]
    public enum AssetImportFileType
    {
        Video = 0x01,
        Audio = 0x02,
        Picture = 0x04,
        Project = 0x08
    }

    [Flags]
    public enum FileImportCheckResult
    {
        /// <summary>
        /// Zero means neither flag is set; FileExists and DuplicateExists can be set together as
        /// 0x03.
        /// </summary>
        NotImported = 0,
        FileExists = 0x01,
        DuplicateExists = 0x02
    }

    public enum FileImportStatus
    {
        Started = 0,
        Running = 1,
        Finished = 2,
        JobFinished = 3
    }

    public struct FileImportImageBuffer
    {
        public IntPtr UnmanagedPixelData;
        public byte[] PixelData;
        public int PixelWidth;
        public int PixelHeight;
        public int BitsPerPixel;
        public int BufferSize;
        /// <summary>
        /// Stride is the byte length of one pixel row, which can exceed width times bytes per pixel
        /// when rows are padded.
        /// </summary>
        public int Stride;
    }
}
