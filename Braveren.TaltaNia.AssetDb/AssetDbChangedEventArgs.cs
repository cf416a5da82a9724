using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia.AssetDb
{
	public abstract class AssetDbChangedEventArgs : EventArgs
		{
		#region members
		private IList<uint> _recordIds;
		private AssetDbChangedAction _action;
		private string _tagName;
		private string _oldTagName;
		private string _tagSysClassId;
		private string _oldTagSysClassId;
		#endregion
		#region constructors

		public AssetDbChangedEventArgs( AssetDbChangedAction action )
			{
			this._action = action;
			// RecordIds is never null, so handlers can iterate without checking.
			_recordIds = new List<uint> (0);
			}

		public AssetDbChangedEventArgs( AssetDbChangedAction action, IList<uint> recordIds) 
			{
			_action = action;
			// A null list is replaced with an empty one; a list that is passed in is stored as
			// given, not copied.
			_recordIds = (null != recordIds) ? recordIds : new List<uint>(0);
			}

		public AssetDbChangedEventArgs( AssetDbChangedAction action, IList<uint> recordIds, string tagName, string oldTagName)
			: this(action, recordIds)
			{
			this._tagName = tagName;
			this._oldTagName = oldTagName;
			}

		public AssetDbChangedEventArgs(AssetDbChangedAction action, IList<uint> recordIds, string tagName, string tagSysClassId, string oldTagName, string oldTagSysClassId)
			: this(action, recordIds)
			{
			this._tagName = tagName;
			this._tagSysClassId = tagSysClassId;
			this._oldTagName = oldTagName;
			this._oldTagSysClassId = oldTagSysClassId;
			}
		#endregion
		#region Properties

		public AssetDbChangedAction Action
			{
			get { return _action; }
			set { _action = value; }
			}

		public IList<uint> RecordIds
			{
			get {return _recordIds;}
			private set {_recordIds = value;}
			}

		public string TagName
			{
			get { return _tagName; }
			set { _tagName = value; }
			}

		public string TagSysClassId
			{
			get { return _tagSysClassId; }
			set { _tagSysClassId = value; }
			}

		public string OldTagName
			{
			get { return _oldTagName; }
			set { _oldTagName = value; }
			}

		public string OldTagSysClassId
			{
			get { return _oldTagSysClassId; }
			set { _oldTagSysClassId = value; }
			}
		#endregion
		#region public methods
		/// <summary>
		/// Returns true if the two events are similar, false otherwise.
		///
		/// For example:
		///  - 2 RecordAdded are similar if the have the same records ids
		///  - 2 TagAdded are similar if yhey have the same tag
		/// </summary>
		///<param name="other">The object to compare this object with</param>
		///<returns>a boolean set to true if the objects match, false otherwise</returns>
		public virtual bool Match (AssetDbChangedEventArgs other)
			{
			// RecordIds are not compared, so two events with the same action and tags but
			// different records still match. A null argument throws.
			return (   this._action == other._action
				    && this._tagName == other._tagName
					&& this._oldTagName == other._oldTagName
					&& this._tagSysClassId == other._tagSysClassId
					&& this._oldTagSysClassId == other._oldTagSysClassId
					);
			}

		#endregion
		}
}
