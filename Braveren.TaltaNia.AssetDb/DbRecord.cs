using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Braveren.TaltaNia.AssetDb
{
/// <summary>
/// Base class for all records in the asset db. 
/// It provides generic information that every asset needs such as display name, creation/modification date and so on.
/// </summary>
/// <design id="AssetDbRecordBase">
/// Base class for all records in the asset db. It provides generic information
/// that every asset needs such as display name, creation/modification date and so on.
/// </design>
[Serializable]
public abstract class DbRecord
	{
	// Invalid Database ID constant
	public static readonly uint InvalidId = UInt32.MaxValue;

	/// <summary>
	/// Fields the copy constructor copies must stay in step with this list; any field added here
	/// and left out there is silently lost on copy.
	/// </summary>
	private uint _assetType;
	private string _displayName = "undefined";
	private DateTime _modificationTime;
	private DateTime _creationTime;
	private int _rating;
	// this must always be unique across all instances
	private Guid _guid;
	private uint _id;
    List<string> _tags;
	private DbRecordStatusFlags _statusFlags;
	/// <summary>
	/// New records start dirty so that they count as unsaved until MarkClean is called after a load
	/// or save.
	/// </summary>
	private bool _isDirty = true;
    private Dictionary<string, IList<string> > _systemTags;
	private MTime _duration = MTime.Unassigned;
	private MTime _frameLength = MTime.Unassigned;
	private Guid _crc;
	private string _comment = "";

	/// <summary>
	/// Resolved once, when the type is first used, and shared by every record, so the registry has
	/// to be reachable before any record is built.
	/// </summary>
	static IAssetTypeRegistry _assetTypeRegistry = Braveren.AppFramework.PublicInterface.Get<IAssetTypeRegistry>();

	#region abstract Properties

	// Gets/Sets the group name
	public abstract string DisplayGroupName { get; set; }

	// Gets the service that manges AssetTypes
	protected IAssetTypeRegistry AssetTypeRegistry
		{
		get { return _assetTypeRegistry; }
		}
	#endregion

	#region protected 'ctors

	/// <summary>
	/// Construct a new DbRecord object with only the Asset Type identfier filled in.
	/// </summary>
	/// <param name="assetTypeId">The identifier for the specific type of asset</param>
	/// <design id="AssetDbRecordBaseConstruct"></design>
	public DbRecord(uint assetTypeId)
		{
		_assetType = assetTypeId;
		}
	/// <summary>
	/// The hash code comes only from the Guid, so records whose Guid is still unassigned all share
	/// one hash and land in one bucket. Changing Guid while a record sits in a hash set or
	/// dictionary key loses it there.
	/// </summary>
	public override int GetHashCode()
		{
		return this._guid.GetHashCode();
		}
	/// <summary>
	/// Copy ctor
	/// </summary>
	public DbRecord(DbRecord srcRecord)
		{
		_assetType  = srcRecord._assetType;
		_displayName = srcRecord._displayName;
		_modificationTime = srcRecord._modificationTime;
		_creationTime = srcRecord._creationTime;
		_rating = srcRecord._rating;
		_guid = srcRecord._guid;
		_id = srcRecord._id;
		_statusFlags = srcRecord._statusFlags;
		_isDirty = srcRecord._isDirty;
		_duration = srcRecord._duration;
		_frameLength = srcRecord._frameLength;
		_crc = srcRecord._crc;
		_comment = srcRecord._comment;
		
		// The tag list is deep-copied so that editing the copy's tags never changes the source
		// record. A null list stays null, which keeps HasTags false on the copy.
		if (srcRecord._tags != null)
			{
			_tags = new List<string>(srcRecord._tags);
			}

		// Each system tag list is copied by value as well. Sharing the inner lists would let
		// TagList-style edits on one record leak into the other.
		if (srcRecord._systemTags != null)
			{
			_systemTags = new Dictionary<string, IList<string>>();

			foreach (KeyValuePair<string, IList<string> > pair in srcRecord._systemTags)
				{
				_systemTags.Add(pair.Key, new List<string>(pair.Value));
				}
			}
		}
	#endregion

	/// <summary>
	/// Query if the the state of this record has changed since it was originally
	/// loaded or last saved.
	/// </summary>
	/// <value>If this record is different then what is stored in the database</value>
	/// <status>inprogress</status>
	public bool IsDirty
		{
		get { return _isDirty; }
		}																				  
	/// <summary>
	/// Identifies the type of data represented in this record. For example,
	/// original media, offline media, etc.
	/// </summary>
	public uint AssetType
		{
		get { return _assetType; }
		// Every setter marks the record dirty before it assigns, even when the value does not
		// change, so IsDirty means "touched", not "different".
		set
			{
			MarkDirty();
			_assetType = value;
			}
		}
	/// <summary>
	/// Concrete DB Identifier. This property has logic in the setter that set DbId equal
	/// to the value specified.
	/// </summary>
	/// <value>Database Identifier</value>
	/// <design id="resolveInternalIds"></design>
	public uint Id
		{
		get { return _id; }
		set
			{
			MarkDirty();
			_id = value; 
			}
		}
	/// <summary>
	/// A unique ID for the record
	/// </summary>
	public Guid Guid
		{
		get { return _guid; }
		set
			{
			MarkDirty();
			_guid = value; 
			}
		}
	/// <summary>
	/// This record's display name. If not set, display defaults to a formatted
	/// representation of the fully qualified file name.
	/// </summary>
	public virtual string DisplayName
		{
		get { return _displayName; }
		set
			{
			MarkDirty();
			_displayName = value;
			}
		}
	/// <summary>
	/// When this record was created.
	/// </summary>
	public DateTime CreationTime
		{
		get { return _creationTime; }
		set
			{
			MarkDirty();
			_creationTime = value;
			}
		}
	/// <summary>
	/// When this record was last modified. Appropriate for filter buckets, etc.
	/// </summary>
	public DateTime ModificationTime
		{
		get { return _modificationTime; }
		set
			{
			MarkDirty();
			_modificationTime = value;
			}
		}
	/// <summary>
	/// Arbitrary user comments
	/// </summary>
	public string Comment
		{
		get { return _comment; }
		set
			{
			MarkDirty();
			_comment = value;
			}
		}
	/// <summary>
	/// Duration
	/// </summary>
	/// <value>The duration expressed in MTime units.</value>
	/// <design id="mtime"></design>
	/// <design id="Valuesmtime"></design>
	public MTime Duration
		{
		get { return _duration; }
		set
			{
			MarkDirty();
			_duration = value;
			}
		}
	/// <summary>
	/// FrameLength
	/// </summary>
	/// <value>The length of one frame as expressed in MTime units.</value>
	/// <design id="mtime"></design>
	public MTime FrameLength
		{
		get { return _frameLength; }
		set
			{
			MarkDirty();
			_frameLength = value;
			}
		}
	/// <summary>
	/// User rating of the record
	/// </summary>
	public int Rating
		{
		get { return _rating; }
		set { MarkDirty(); _rating = value; }
		}

    /// <summary>
    /// Gets the list of filter tags for the record.
    /// </summary>
    public IList<string> TagList
        {
        get
            {
            // Handing out the live, mutable list counts as a change. Reading through this property
            // marks the record dirty, so use Tags to read without doing that.
            GetTagList(); // assigns the tags if null
            MarkDirty();
            return _tags;
            }
        }
	/// <summary>
	/// Gets the filter tags for the record.
	/// </summary>
	public IEnumerable<string> Tags
		{
		// Reading through Tags still creates an empty list when none exists, after which HasTags
		// reports true.
		get { return GetTagList(); }
		}

    /// <summary>
    /// Gets the list of filter tags associated with the asset, creating it if needed.
    /// </summary>
    private List<string> GetTagList()
        {
        if (_tags == null)
            {
            _tags = new List<string>();
            }
        return _tags;
        }

    /// <summary>
    /// Check if the record has any tags
    /// </summary>
	public bool HasTags
		{
		// This is true once any list exists, even an empty one, so it means "a list was ever
		// created" rather than "at least one tag".
		get { return null != _tags; }
		}

	/// <summary>
	/// Updates the offline status of this record.
	/// </summary>
	/// <design id="check"></design>
	/// <design id="checkStateChange"></design>
	/// <status>inprogress</status>
	public virtual void UpdateOfflineStatus()
		{
		}

	/// <summary>
	/// Gets/sets custom conditions for this record. The actual data value
	/// are defined by the assorted DbControl class(es).
	/// </summary>
	/// <design id="DbControl"></design>
	/// <status>ready</status>
	public DbRecordStatusFlags StatusFlags
		{
		get { return _statusFlags; }
		set { MarkDirty(); _statusFlags = value; }
		}

	/// <summary>
	/// Gets/sets the internal system tag management data.
	/// </summary>
	///<param name="systemTagClassId">Represents the unique identifier that groups a set of identifiers together</param>
	///<returns>The list of string identifiers for this tag</returns>
	public IList<string> GetSystemTagList(string systemTagClassId)
		{
		// The returned list is live and can be edited, so this marks the record dirty.
		// GetSystemTags reads the same list without marking it.
		MarkDirty();
		return GetSystemTagsInternal(systemTagClassId);
		}

	/// <summary>
	/// Gets/sets the internal system tag management data.
	/// </summary>
	///<param name="systemTagClassId">Represents the unique identifier that groups a set of identifiers together</param>
	///<returns>The list of string identifiers for this tag</returns>
	public IEnumerable<string> GetSystemTags(string systemTagClassId)
		{
		return GetSystemTagsInternal(systemTagClassId);
		}

	/// <summary>
	/// Gets the system tag list for the given class, creating it if it does not exist yet.
	/// </summary>
	private IList<string> GetSystemTagsInternal(string systemTagClassId)
		{
		if (_systemTags == null)
			{
			_systemTags = new Dictionary<string, IList<string> >();
			}

		IList<string> systemTags;
		// An unknown class id adds an empty entry on the spot. A plain read therefore adds keys to
		// SystemTagClassIds, and a null id throws from the dictionary.
		if (!_systemTags.TryGetValue(systemTagClassId, out systemTags))
			{
			systemTags = new List<string> ();
			_systemTags[systemTagClassId] = systemTags;
			}
		return systemTags;
		}

	/// <summary>
	/// Property to get the collection of system tag classes from the record. System tag classes are logical groupings
	/// of system tags. The tag class context disambiguates the user defined tag and the system tag which otherwise it
	/// could be confused with. 
	/// For example, the asset could be tagged with a generic tag of 'budapest' but also have a system tag of 'city:budapest'	
	/// </summary>
	/// <value>A potentially empty list of system tags</value>
	/// <design id="DbRecordSystemTags"></design>
	public IEnumerable<string> SystemTagClassIds
		{
		get
			{
			// This getter creates the dictionary, so reading it turns HasSystemTags true even when
			// no tag exists.
			if (_systemTags == null)
				{
				_systemTags = new Dictionary<string, IList<string>>();
				}
			return _systemTags.Keys;
			}
		}
            

	/// <summary>
	/// Check if the record has any system tags 
	/// </summary>
	/// <value>True, if the record has system tags defined for it</value>
	public bool HasSystemTags
		{
		get { return null != _systemTags; }
		}
	/// <summary>
	/// Mark the record dirty by setting _isDirty to TRUE. Allows subclasses to call MarkDirty
	/// without having to be friend classes.
	/// </summary>
	protected void MarkDirty()
		{
		_isDirty = true;
		}
	/// <summary>
	/// Mark this record as not dirty by clearing flag.
	/// </summary>
	public void MarkClean()
		{
		_isDirty = false;
		}

	/// <summary>Get/Set property for CRC</summary>
	/// <returns>Guid</returns>
	public Guid Crc
		{
		get { return _crc; }
		set 
			{
			MarkDirty();
			_crc = value; 
			}
		}
	}
}
