/*
 * Reads and writes a file's title, comment, rating and date taken. GetReadOnlyMetaData returns a
 * view that can only be read, while the writable view redeclares the same properties with setters.
 * An overload takes a write mode, Merge or Overwrite. Both views are IDisposable, so callers must
 * dispose them. GetDateTaken reports through an out flag whether a date was found.
 */
using System;

namespace Braveren.TaltaNia
{
    public enum FileMetaDataWriteMode
    {
        Merge,
        Overwrite
    }

	public enum FileMetaDataWriteOptions
	{
		KeepTrying,
	}

    public interface IReadOnlyFileMetaData : IDisposable
	{
		string Comment { get; }
		string Title { get; }
        double Rating { get; }
        DateTime GetDateTaken (out bool success);
    }

    public interface IFileMetaData : IReadOnlyFileMetaData
	{
        new string Title { get; set; }
        new string Comment { get; set; }
        new double Rating { get; set; }
        void SetDateTaken (DateTime dateTaken);
	}

    public interface IFileMetaDataAccess : Braveren.AppFramework.IPublicInterface
	{
        IReadOnlyFileMetaData GetReadOnlyMetaData (string filename);
        IFileMetaData GetWritableMetaData (string filename);
        IFileMetaData GetWritableMetaData (string filename, FileMetaDataWriteMode mode);
	}
}
