using System;

namespace Braveren.TaltaNia.AssetDb
{
	/// <summary>
	/// Specific record that represents a fx transition, filter, etc.
	/// </summary>
	[Serializable]
	public class DbFxRecord : DbRecord
		{

		private Guid _engineGuid;
		private Guid _effectGuid;
        private Guid _uiGuid;
		private string _groupName;
		private DbEffectTypeFlags _typeFlags;
		private int _displayOrder;
		
		/// <summary>
		/// Construct a record containing all necessary information to identify
		/// this effect record.
		/// </summary>
		/// <design id="2762"></design>
		public DbFxRecord(uint assetType, Guid engineGuid, Guid effectGuid, Guid uiGuid, string displayName) : base( assetType )
			{
			this._engineGuid = engineGuid;
			this._effectGuid = effectGuid;
			this._uiGuid = uiGuid;
			// Type flags start cleared; they are filled later through SetTypeFlags.
			this._typeFlags = 0;
			this.DisplayName = displayName;
			}
		/// <summary>
		/// Copy ctor
		/// </summary>
		/// <param name="srcRecord">Source record to copy</param>
		/// <design id="2764"></design>
		public DbFxRecord(DbFxRecord srcRecord) : base (srcRecord)
			{
			this._engineGuid = srcRecord._engineGuid;
			this._effectGuid = srcRecord._effectGuid;
			this._uiGuid     = srcRecord._uiGuid;
			this._groupName = srcRecord._groupName;
			this._typeFlags = srcRecord._typeFlags;
			this._displayOrder = srcRecord._displayOrder;
			}

		#region Properties

		///<summary>Gets/Sets the effect type flags (video,audio,source,filter,transition)</summary>
		/// <returns>DbEffectTypeFlags</returns>
		/// <design id="2698"/>
		public DbEffectTypeFlags TypeFlags
			{
			get { return this._typeFlags; }
			set { this._typeFlags = value; MarkDirty(); }
			}

		///<summary>Sets the match flag bits provided</summary>
		/// <param name="flags"></param>
		/// <design id="DbEffectTypeFlagsOperators"></design>
		/// <status>ready</status>
		public void SetTypeFlags(DbEffectTypeFlags flags)
			{
			// The given bits are ORed in and existing bits are kept. For example, Video |
			// UseAsFilter ORed with Audio gives all three.
			this._typeFlags = this._typeFlags | flags;
			MarkDirty();
			}
		///<summary>Clears the match flag bits provided</summary>
		/// <param name="flags"></param>
		/// <design id="DbEffectTypeFlagsOperators"></design>
		/// <status>ready</status>
		public void ClearTypeFlags(DbEffectTypeFlags flags)
			{
			// Only the given bits are masked out; the rest stay as they were.
			this._typeFlags = this._typeFlags & ~flags;
			MarkDirty();
			}

        ///<summary>Gets the Engine-facing effect plugin GUID</summary>
        /// <returns>The GUID that represents the FX engine plugin. This is what Engine is expecting to see</returns>
        public Guid EngineGuid { get { return this._engineGuid; } }

		///<summary>Gets the Absolute Media Effect (QE) operator GUID</summary>
		/// <returns>GUID</returns>
		/// <design id="2693"/>
		public Guid EffectGuid { get { return this._effectGuid; } }

        ///<summary>Gets the Absolute Media Effect (QE) UI GUID</summary>
        /// <returns>GUID</returns>
        /// <design id="2693"/>
        public Guid UIGuid { get { return this._uiGuid; } }
                 
		///<summary>Gets/Sets the group name, for DbFxRecords this is the effect Category</summary>
		///<returns>A string containing the DbFxRecord.Category</returns>
		public override string DisplayGroupName { get { return this._groupName; } set { this._groupName = value; MarkDirty(); } }

		///<summary>Gets/Sets the display order for this FxRecord.</summary>
		///<returns>The display order</returns>
		public int DisplayOrder { get { return this._displayOrder; } set { this._displayOrder = value; MarkDirty(); } }
		#endregion
		}
}
