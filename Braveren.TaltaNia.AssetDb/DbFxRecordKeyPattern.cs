using System;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// Specific record pattern match set for records of type DbFxRecord. Matches can
	/// be on engine id, operator id, and/or ui id.
	/// </summary>
	public class DbFxRecordKeyPattern : DbRecordKeyPattern
	{
		#region Members
		/// <summary>Unique identifier for the specific media engine operator.</summary>
		private Guid _engineId;

		/// <summary>Unique identifier for the specific AME operator (for third parties)</summary>
		private Guid _effectId;

		/// <summary>Unique identifier for the operator user interface</summary>
		private Guid _uiId;
		#endregion

		#region Constructors

		#region DbFxRecordKeyPattern.DbFxRecordKeyPattern - ctors
		/// <summary>
		/// Constructs a pattern matching a DbFxRecord
		/// </summary>
		/// <param name="engineId">Media engine plug-in identifier</param>
		/// <param name="operatorId">Specific operator identifier</param>
		/// <param name="uiId">Operator UI identifier</param>
		/// <design id="1021"/>
		public DbFxRecordKeyPattern(Guid engineId, Guid operatorId, Guid uiId)
			{
			// The operator id is stored as the effect id, so OperatorId matches a record's
			// EffectGuid.
			_engineId = engineId;
			_effectId = operatorId;
			_uiId = uiId;
			}

		/// <summary> Default ctor </summary>
		public DbFxRecordKeyPattern()
			{
			}
		#endregion

		#endregion

		#region Properties
		#region DbFxRecordKeyPattern.GetEngineId - Accessor
		/// <summary>Gets the media engine identifier</summary>
		/// <returns>GUID.</returns>
		/// <design id="1024"/>
		public Guid EngineId
			{
			get { return _engineId;			}
			}

		#endregion

		#region DbFxRecordKeyPattern.GetOperatorId - Accessor
		/// <summary>
		/// Gets the specific DbFxRecord operator's identifier -this is the media engine's Operator ID
		/// </summary>
		/// <returns>GUID</returns>
		/// <design id="1025"/>
		public Guid OperatorId
			{
			get { return _effectId;			}
			}

		#endregion
		#region DbFxRecordKeyPattern.GetUIId - Accessor
		/// <summary>
		/// Gets the specific DbFxRecord operator's UI identifier.
		/// </summary>
		/// <returns>GUID</returns>
		/// <design id="1026"/>
		public Guid UIId
			{
			get { return _uiId;			}
			}
		#endregion
		#endregion
		}
}
