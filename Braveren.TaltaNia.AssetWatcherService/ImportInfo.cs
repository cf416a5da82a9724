/*
 * Gathers optional metadata for an import: free tags, system tags grouped by class id, an asset
 * type id, display names and two flags. Both tag collections are created only on first access.
 */
using System.Collections.Generic;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.TaltaNia.AssetWatcherService
{
  public class ImportInfo
  {
    private IList<string> _tags;
    public IList<string> Tags
    {
      get
      {
        if (_tags == null)
        {
          _tags = new List<string>();
        }
        return _tags;
      }
      set
      {
        _tags = value;
      }
    }

    private Dictionary<string,IList<string>> _systemTags;
    /// <summary>
    /// Returns the list for the given class id, creating and registering an empty list if none
    /// exists. Callers can add to the returned list directly. A null id throws inside the
    /// dictionary.
    /// </summary>
    public IList<string> GetSystemTags(string sysTagClassId)
    {
      if (_systemTags == null)
      {
        _systemTags = new Dictionary<string, IList<string>>();
      }
      IList<string> list = null;
      if (!_systemTags.TryGetValue(sysTagClassId, out list))
      {
        list = new List<string>();
        _systemTags.Add(sysTagClassId, list);
      }
      return list;
    }

    /// <summary>
    /// Returns null rather than an empty collection until GetSystemTags has been called at least
    /// once.
    /// </summary>
    public ICollection<string> DefinedSystemTagClassIds
    {
      get
      {
        if (_systemTags == null)
        {
          return null;
        }
        return _systemTags.Keys;
      }
    }

    private uint _assetTypeId;
    public uint AssetTypeId
    {
      get { return _assetTypeId; }
      set { _assetTypeId = value; }
    }

    public string DisplayGroupName
    {
      get;
      set;
    }

    public string DisplayName
    {
      get;
      set;
    }

    public bool IsFactoryAsset
    {
      get;
      set;
    }

    public bool MergeDuplicates
    {
      get;
      set;
    }
  }
}
