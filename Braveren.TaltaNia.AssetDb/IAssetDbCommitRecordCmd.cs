using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This command updates a record in the record DB. If the record with the 
	/// DB ID exists, the record is replaced by this record.
	/// </summary>
	/// <exception cref="ArgumentException">invalid record being passed in</exception>
	/// <exception cref="ArgumentNullException">record has null</exception>
	/// <exception cref="SqlException">on sql db exceptions</exception>

	/// <design id="AssetDbFillCommands"/>
	public interface IAssetDbCommitRecordCmd : ICommand
		{
		/// <summary>Put the relevant information about the file assset by this object
		/// into the database.
		/// </summary>
		DbRecord Record
			{
			// The record is both input and output of the command.
			get;
			set;
			}
		}
	}
