using System;
using System.Diagnostics.CodeAnalysis;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// Specific record pattern match set for records of type DbFileRecord. Matches can
	/// be on CRC (content id) or candidate file name.
	/// </summary>
	/// <design id="DbMediaFileRecordKeyPatternOp"></design>
	/// <status>inprogress</status>
	public class DbFileRecordKeyPattern : DbRecordKeyPattern
		{
		#region Members

		// Members
		string	_pattern;
		/// <summary>
		/// A pattern carries a name or a CRC, never both; the field that was not given stays null
		/// or Guid.Empty.
		/// </summary>
		Guid	_crc;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs a pattern matching a candidate file name
		/// </summary>
		/// <param name="filePattern">Candidate file name pattern</param>
		/// <design id="ConstructorDbMediaFileRecordKeyPattern"/>
		public DbFileRecordKeyPattern(string filePattern)
			{
			_pattern = filePattern;
			}
		/// <summary>
		/// Constructs a pattern matching a CRC
		/// </summary>
		/// <param name="crc">The guid</param>
		/// <design id="ConstructorDbMediaFileRecordKeyPattern"/>
		public DbFileRecordKeyPattern(Guid crc)
			{
			_crc = crc;
			}
		#endregion

		#region Properties
		/// <summary>Gets a copy of the file pattern member</summary>
		/// <returns>string file pattern</returns>
		/// <design id="2642"/>
		public string Pattern
			{
			get { return this._pattern; }
			}

		/// <summary>Gets a copy of the crc member</summary>
		/// <returns>Guid crc</returns>
		/// <design id="2643"/>
		public Guid Crc
			{
			get { return this._crc; }
			}
		#endregion
		}
	}
