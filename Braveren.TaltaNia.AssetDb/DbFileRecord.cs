using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace Braveren.TaltaNia.AssetDb
{
	/// <summary>
	/// Specific record that represents a traditional media file such as MXF,
	/// DV, etc. This class stores the canonical path for the media file and
	/// provides methods for the client to determine specific file system attributes
	/// such as file: does the file exist?
	/// </summary>
	[Serializable]
	public class DbFileRecord : DbRecord
		{
		#region Members

		//
		// Variables
		//
		private string _assetPath;
		private string _fileName;
		private string _directoryName;
		private string _fileExtension;
		private Int64  _fileSize;

		#endregion

		#region Constructors
		/// <summary>
		/// Construct a record containing all necessary information to identify
		/// this record and locate the fully qualified media file.
		/// </summary>
		/// <param name="type">Asset type</param>
		/// <param name="path">Media file path</param>
		public DbFileRecord(uint type,string path) : base(type)
		{
			_assetPath = path;
			this.DisplayName = this.FileName;
		}
		/// <summary>
		/// Copy ctor
		/// </summary>
		public DbFileRecord(DbFileRecord srcRecord) : base(srcRecord)
			{
			_assetPath = srcRecord._assetPath;
			_fileName = srcRecord._fileName;
			_directoryName = srcRecord._directoryName;
			_fileExtension = srcRecord._fileExtension;
			_fileSize = srcRecord._fileSize;
			}
		#endregion

		#region Properties

		/// <summary>Get/Set property for display name.</summary>
		/// <returns>string</returns>
		/// <design id="AssetFile.displayName">
		/// If a display name is defined for this record this property
		/// will return it. Otherwise, a default display name will be generated
		/// </design>
		public override string DisplayName
			{
			get
				{
				// The base field starts as "undefined", not null, so this fallback applies only
				// after a caller assigns null explicitly.
				if (base.DisplayName == null)
					return this.FileName;
				else
					return base.DisplayName;
				}
			set
				{
				base.DisplayName = value;
				}
			}
		/// <summary>Return the file name name for the DbFileRecord asset</summary>
        /// <value> A string containing the file name of the record </value>
        /// <remarks>
        /// Retrieves the file name and extension portion of the full Asset Path.
        /// e.g.: movieabc.mxf
        /// </remarks>
		public string FileName
			{
			get
				{
				// The path parts are cached lazily. FullPath's setter clears these caches, which
				// must happen before they are read again.
				if (this._fileName == null)
					this._fileName = Path.GetFileName(this._assetPath);

				return this._fileName;
				}
			}
		/// <summary>Return the file extension for the DbFileRecord asset</summary>
		/// <returns>File extenstion string.</returns>
		/// <design id="1041"/>
		public string FileExtension
			{
			get
				{
				if (this._fileExtension == null)
					this._fileExtension = Path.GetExtension(this._assetPath);

				return this._fileExtension;
				}
			}
		/// <summary>Gets/Sets the full, canonical pathname</summary>
        /// <value> The full asset path - canonicalized </value>
        /// <remarks>
        /// If the full path of the DbFileRecord file changes the clients
        /// should use this property to update the path.
        /// </remarks>
        /// <design id="1041"/>
		public string FullPath
			{
			get
				{
				return this._assetPath;
				}
			set
				{
				// The comparison runs against the old path before the change, ignoring case. A
				// name that still equals the old file name follows the new file name, and a custom
				// name is kept. For example, "a.mxf" renamed to C:\x\b.mxf gives the display name
				// "b.mxf".
				bool updateDisplayName = string.Compare(DisplayName, FileName, true) == 0;
				this._assetPath = value;
				this._fileName = null;
				this._directoryName = null;
				this._fileExtension = null;
				if (updateDisplayName)
					DisplayName = FileName;
				MarkDirty();
				}
			}
		///<summary>Gets only the directory name (path dirname) for this file record</summary>
		/// <returns>A string containing the full directory pathname.</returns>
		public string DirectoryName
            {
            get
                {
                if (this._directoryName == null)
                    this._directoryName = Path.GetDirectoryName(this._assetPath);

                return this._directoryName;
                }
            }

		///<summary>Gets/Sets the group name, for DbFileRecord this is the directory name (this.DirectoryName)</summary>
		///<returns>A string containing the DirectoryName</returns>
		public override string DisplayGroupName
			{
			get { return this.DirectoryName; } 
			// The group is always derived from the path, so assignments are ignored.
			set { } // do nothing
			}

		/// <summary>Gets/Sets the file size in bytes</summary>
		/// <returns>Int64</returns>
		/// <design id="2354"/>
		public Int64 FileSize
			{
			get { return this._fileSize;  }
			set { this._fileSize = value; MarkDirty(); }
			}
		/// <summary>
		/// Updates the offline status of this record.
		/// </summary>
		/// <design id="check"></design>
		/// <design id="checkStateChange"></design>
		/// <status>inprogress</status>
		public override void UpdateOfflineStatus()
			{
			DbRecordStatusFlags origStatus = this.StatusFlags;
			// Only the Offline bit is toggled; every other status flag is kept as it is.
			if (File.Exists(this._assetPath))
				{
				this.StatusFlags &= ~DbRecordStatusFlags.Offline;
				}
			else
				{
				this.StatusFlags |= DbRecordStatusFlags.Offline;
				}
			// The database is written only when the offline state actually flips, and
			// ModificationTime is bumped only when the file comes back online.
			if (origStatus != this.StatusFlags)
				{
				if ((this.StatusFlags & DbRecordStatusFlags.Offline) == 0)
					{
					this.ModificationTime = DateTime.Now;
					}
				IAssetDb assetDb = Braveren.AppFramework.PublicInterface.Get<IAssetDb>();
				assetDb.UpdateRecord(this);
				}
			}
		#endregion
		}
}
