using System;
using Braveren.TaltaNia;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This class holds information to notify the user if there were any files
	/// which were not removed from the disk after a remove record command was executed.
	/// For example, if you cancel the command during removing the command info holds the
	/// name of currently removing file and all files which weren't deleted.
	/// </summary>
	/// <design id="AssetDbRemove"/>
	public interface IAssetDbRemoveRecordCommandInfo : ICommandInfo
		{
		/// <summary>
		/// Property to geth all file names of files which weren't deleted after cancelling
		/// the execute method.
		/// </summary>
		String[] NotDeletedFiles
			{
			// This can hold files left over after a cancel partway through.
			get;
			}

		/// <summary>
		/// Property to get the name of the file which is currently docing deletion.
		/// </summary>
		String CurrentRecordName
			{
			get;
			}
        /// <summary>
        /// Gets or sets whether the removal was canceled.
        /// </summary>
		bool IsCanceled
            {
            get;
            // This is settable so that the removal can be flagged as canceled while it runs.
            set;
            }
		}
	}
