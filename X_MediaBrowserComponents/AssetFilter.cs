/*
 * Holds the settings of one media-browser asset filter (type mask, rating, status flags, date
 * range, free search text and named pattern groups) and turns them into an XML query string of
 * nested AND, OR, NOT and SELECT elements for the asset database. Property setters write their
 * field under _queryLock and raise PropertyChanged after releasing it, while XmlQuery builds the
 * whole query under the same lock, so a build sees the values those setters wrote. Free text and
 * stored patterns go through SearchExpressionParser, and each literal of the parse tree is split
 * into qualifiers and a keyword and expanded into field selects. ReadFromSettings and
 * WriteToSettings persist the state as a DictionaryString through a process-wide ISettings, and
 * CopyFrom moves it between instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Listeners receive, through PropertyChanged, the name of each filter field that actually
    /// changed, and can read XmlQuery to get the query for the new state.
    /// </summary>
    public class AssetFilter : IAssetFilter, INotifyPropertyChanged
    {
        /// <summary>
        /// Resets the instance fields to their defaults and, on the first construction only, builds
        /// the shared exclusion set that the 3D pattern group uses.
        /// </summary>
        public AssetFilter()
        {

            _mediaTypeMask = new AssetTypeSet();
            _rating = 0;
            _ratingMode = RatingMode.GreaterOrEqual;
            _isRatingModifiable = true;
            _effectFlags = DbEffectTypeFlags.None;
            _isDateRangeApplied = false;
            // _excludeMediaTypeMask is static, so the registry lookups run once per process and
            // later instances reuse the same set.
            if (_excludeMediaTypeMask == null)
            {
                // Type ids are resolved by name through the asset type registry; the two types
                // collected here are the ones ExcludeFrom3DByMediaTypeMask later adds to the
                // stereoscopic pattern group.
                IAssetTypeRegistry registry = PublicInterface.Get<IAssetTypeRegistry>();
                uint audioAssetId = registry.GetTypeIdByName("Audio");
                uint soundStageAssetId = registry.GetTypeIdByName("SoundStage");
                AssetTypeSet excludeSet = new AssetTypeSet("Exclusion_for_3D");
                excludeSet.Add(audioAssetId);
                excludeSet.Add(soundStageAssetId);
                _excludeMediaTypeMask = excludeSet;
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Raised only through RaisePropertyChanged, which drops events while NotifyChanges is
        /// false.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region IAssetFilter implementation

        /// <summary>
        /// Operator words offered for the search field; the array is created on first read and the
        /// same instance is returned on every later read of this filter.
        /// </summary>
        public string[] Keywords
        {
            get
            {
                if (_keywords == null)
                {
                    _keywords = new string[] { "AND", "OR", "NOT" };
                }
                return _keywords;
            }
        }

        /// <summary>
        /// Builds a fresh array on each read from the static qualifier map, one entry per visible
        /// qualifier with a trailing colon, for example "tag:". Entries carrying Hidden are left
        /// out, which here is only effectgroup, so nine of the ten map entries appear.
        /// </summary>
        public string[] Qualifiers
        {
            get
            {
                List<string> qualifiers = new List<string>();
                // List only basic file qualifiers
                foreach (var qual in _qualifierMap)
                {
                    // Tested by integer AND because the effectgroup entry is the combination
                    // EffectGroup | Hidden, not Hidden alone.
                    if (((int)qual.Value & (int)SearchQualifierFlags.Hidden) == 0)
                    {
                        qualifiers.Add(qual.Key + ":");
                    }
                }
                return qualifiers.ToArray();
            }
        }

        /// <summary>
        /// When false, BuildXmlQuery leaves the asset-type term out entirely, even if MediaTypeMask
        /// has entries.
        /// </summary>
        public bool IsMediaTypeMaskEnabled
        {
            get { return _isMediaTypeMaskEnabled; }
            set
            {
                // The setters share one pattern: compare first so an unchanged value raises no
                // event, write the field inside _queryLock so a concurrent XmlQuery build waits,
                // then raise PropertyChanged after the lock is released so handlers run without it
                // held.
                if (_isMediaTypeMaskEnabled != value)
                {
                    lock (_queryLock)
                    {
                        _isMediaTypeMaskEnabled = value;
                    }
                    RaisePropertyChanged("IsMediaTypeMaskEnabled");
                }
            }
        }

        /// <summary>
        /// Change is detected by set contents through SetEquals, not by reference, and the passed
        /// set is then stored as given.
        /// </summary>
        public AssetTypeSet MediaTypeMask
        {
            get { return _mediaTypeMask; }
            set
            {
                if (!_mediaTypeMask.SetEquals(value))
                {
                    lock (_queryLock)
                    {
                        _mediaTypeMask = value;
                    }
                    RaisePropertyChanged("MediaTypeMask");
                }
            }
        }

        /// <summary>
        /// While false, the Rating and RatingMode setters ignore writes; ClearGroupFilters and
        /// CopyFrom switch it on before they change the rating.
        /// </summary>
        public bool IsRatingModifiable
        {
            get { return _isRatingModifiable; }
            set
            {
                if (_isRatingModifiable != value)
                {
                    lock (_queryLock)
                    {
                        _isRatingModifiable = value;
                    }
                    RaisePropertyChanged("IsRatingModifiable");
                }
            }
        }

        /// <summary>
        /// Besides the flag, toggling it rewrites the "systemcollections:" named group: true puts
        /// the single pattern syscollection:exact:"Stereoscopic" in it and false leaves it empty,
        /// so the 3D restriction is applied through the named-pattern part of the query.
        /// </summary>
        public bool IsS3DContent
        {
            get { return _isS3DContent; }
            set
            {
                if (_isS3DContent != value)
                {
                    lock (_queryLock)
                    {
                        _isS3DContent = value;
                    }
                    // The pattern goes through SetNamedPatternGroup, which keeps its case;
                    // BuildNamedPatternGroupsQuery relies on that when it tests for "Stereoscopic"
                    // case-sensitively.
                    SetSysCollectionsTag(_isS3DContent ? new List<string> { "Stereoscopic" }: new List<string>());
                    RaisePropertyChanged("IsS3DContent");
                }
            }
        }

        /// <summary>
        /// Writes are dropped without any signal while IsRatingModifiable is false; reading Rating
        /// afterwards still shows the old value.
        /// </summary>
        public int Rating
        {
            get { return _rating; }
            set
            {
                if (_isRatingModifiable && _rating != value)
                {
                    lock (_queryLock)
                    {
                        _rating = value;
                    }
                    RaisePropertyChanged("Rating");
                }
            }
        }

        /// <summary>
        /// Same gate as Rating: the comparison mode changes only while the rating is modifiable.
        /// </summary>
        public RatingMode RatingMode
        {
            get { return _ratingMode; }
            set
            {
                if (_isRatingModifiable && _ratingMode != value)
                {
                    lock (_queryLock)
                    {
                        _ratingMode = value;
                    }
                    RaisePropertyChanged("RatingMode");
                }
            }
        }

        /// <summary>
        /// A non-None value, together with the Filter type in an enabled mask, narrows the type
        /// term to Filter records whose FX.TypeFlags equal this value.
        /// </summary>
        public DbEffectTypeFlags EffectFlags
        {
            get { return _effectFlags; }
            set
            {
                if (_effectFlags != value)
                {
                    lock (_queryLock)
                    {
                        _effectFlags = value;
                    }
                    RaisePropertyChanged("EffectFlags");
                }
            }
        }

        /// <summary>
        /// Combined with Hidden into the single Status TNT term that BuildXmlQuery adds to every
        /// query outside Scenes View mode.
        /// </summary>
        public DbRecordStatusFlags ExcludedStatusFlags
        {
            get { return _excludedStatusFlags; }
            set
            {
                if (_excludedStatusFlags != value)
                {
                    lock (_queryLock)
                    {
                        _excludedStatusFlags = value;
                    }
                    RaisePropertyChanged("ExcludedStatusFlags");
                }
            }
        }

        /// <summary>
        /// Written as a Status TST term only when not None; None adds no term.
        /// </summary>
        public DbRecordStatusFlags RequiredStatusFlags
        {
            get { return _requiredStatusFlags; }
            set
            {
                if (_requiredStatusFlags != value)
                {
                    lock (_queryLock)
                    {
                        _requiredStatusFlags = value;
                    }
                    RaisePropertyChanged("RequiredStatusFlags");
                }
            }
        }

        /// <summary>
        /// The getter hands out a copy, or null, so callers cannot change the stored map through
        /// it; the setter compares by reference, so assigning a new dictionary with equal contents
        /// still raises an event. Keys are asset type ids, and entries equal to None count as unset
        /// when the query is built.
        /// </summary>
        public Dictionary<uint, DbRecordStatusFlags> AssetTypeRequiredStatusFlags
        {
            get
            {
                if (_AssetTypeRequiredStatusFlags == null) return null;
                return new Dictionary<uint, DbRecordStatusFlags>(_AssetTypeRequiredStatusFlags);
            }
            set
            {
                if (_AssetTypeRequiredStatusFlags != value)
                {
                    lock (_queryLock)
                    {
                        _AssetTypeRequiredStatusFlags = value;
                    }
                    RaisePropertyChanged("AssetTypeRequiredStatusFlags");
                }
            }
        }

        /// <summary>
        /// Same copy-out and reference-compare behaviour as AssetTypeRequiredStatusFlags, for
        /// per-type status bits written as a Status TNT select.
        /// </summary>
        public Dictionary<uint, DbRecordStatusFlags> AssetTypeExcludedStatusFlags
        {
            get
            {
                if (_AssetTypeExcludedStatusFlags == null) return null;
                return new Dictionary<uint, DbRecordStatusFlags>(_AssetTypeExcludedStatusFlags);
            }
            set
            {
                if (_AssetTypeExcludedStatusFlags != value)
                {
                    lock (_queryLock)
                    {
                        _AssetTypeExcludedStatusFlags = value;
                    }
                    RaisePropertyChanged("AssetTypeExcludedStatusFlags");
                }
            }
        }

        /// <summary>
        /// Returns true and the stored flags only for a present, non-None entry; a null or empty
        /// map, a missing key or a None value all give false with flag set to None, so callers may
        /// test flag directly without checking the result.
        /// </summary>
        private bool IsDictionarySetForAssetType(Dictionary<uint, DbRecordStatusFlags> dict, uint assetType, out DbRecordStatusFlags flag)
        {
            flag = DbRecordStatusFlags.None;
            if (dict == null || dict.Count == 0) return false;
            DbRecordStatusFlags f;
            if (dict.TryGetValue(assetType, out f) && f != DbRecordStatusFlags.None)
            {
                flag = f;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the text as typed for reading back and a lower-cased invariant copy that
        /// BuildXmlQuery parses; null clears both.
        /// </summary>
        public string SearchPattern
        {
            get { return _searchPattern; }
            set
            {
                if (_searchPattern != value)
                {
                    lock (_queryLock)
                    {
                        _searchPattern = value;
                        if (_searchPattern != null)
                        {
                            // Lower-casing matters because ParseToken looks qualifiers up in a map
                            // with lower-case keys, so typed "TAG:red" is read as a tag qualifier
                            // only after this step.
                            _lcSearchPattern = _searchPattern.ToLowerInvariant();
                        }
                        else
                        {
                            _lcSearchPattern = null;
                        }
                    }
                    RaisePropertyChanged("SearchPattern");
                }
            }
        }

        /// <summary>
        /// Private wrapper used by ReadFromSettings and WriteToSettings; unlike the public setters
        /// it raises an event on every assignment, with no equality check.
        /// </summary>
        private Dictionary<string, PatternGroup> NamedPatterns
        {
            get { return _namedPatterns; }
            set
            {
                lock (_queryLock)
                {
                    _namedPatterns = value;
                }
                RaisePropertyChanged("NamedPatterns");
            }
        }

        /// <summary>
        /// Default operator for the words of SearchPattern that have no explicit operator between
        /// them: Or makes the parser join them with OR, any other value with AND.
        /// </summary>
        public BoolConjunction SearchPatternFlags
        {
            get { return _searchPatternFlags; }
            set
            {
                if (_searchPatternFlags != value)
                {
                    lock (_queryLock)
                    {
                        _searchPatternFlags = value;
                    }
                    RaisePropertyChanged("SearchPatternFlags");
                }
            }
        }

        /// <summary>
        /// Target fields a keyword searches when its token names no target qualifier; None is
        /// refused silently, so BuildTokenQuery always has at least one default field to fall back
        /// on.
        /// </summary>
        public SearchQualifierFlags KeywordQualifierFlags
        {
            get { return _defaultKeywordQualifierFlags; }
            set
            {
                if (_defaultKeywordQualifierFlags != value && value != SearchQualifierFlags.None)
                {
                    lock (_queryLock)
                    {
                        _defaultKeywordQualifierFlags = value;
                    }
                    RaisePropertyChanged("KeywordQualifierFlags");
                }
            }
        }

        /// <summary>
        /// Stored, persisted and copied, while BuildXmlQuery reads only IsDateRangeApplied when
        /// deciding on a date term.
        /// </summary>
        public bool IsDateRangeEnabled
        {
            get { return _isDateRangeEnabled; }
            set
            {
                if (_isDateRangeEnabled != value)
                {
                    lock (_queryLock)
                    {
                        _isDateRangeEnabled = value;
                    }
                    RaisePropertyChanged("IsDateRangeEnabled");
                }
            }
        }

        /// <summary>
        /// Turns the date term on; which bounds it contains depends on whether StartDate and
        /// EndDate hold non-zero ticks.
        /// </summary>
        public bool IsDateRangeApplied
        {
            get { return _isDateRangeApplied; }
            set
            {
                if (_isDateRangeApplied != value)
                {
                    lock (_queryLock)
                    {
                        _isDateRangeApplied = value;
                    }
                    RaisePropertyChanged("IsDateRangeApplied");
                }
            }
        }

        /// <summary>
        /// Chooses the Created or Modified field for the date term; any value other than Created
        /// means Modified. It has neither a change event nor a lock.
        /// </summary>
        public DateRangeFilterMode DateRangeMode { get; set; }

        /// <summary>
        /// A value with zero ticks, such as default(DateTime) or FromBinary(0) from settings, marks
        /// the lower bound as unset, so no lower-bound select is emitted.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (_startDate != value)
                {
                    lock (_queryLock)
                    {
                        _startDate = value;
                        // The set flag is recomputed only when the date differs from the current
                        // one; CopyFrom also copies the flag directly after assigning the date.
                        _isStartDateSet = _startDate.Ticks > 0;
                    }
                    RaisePropertyChanged("StartDate");
                }
            }
        }

        /// <summary>
        /// Mirrors StartDate for the upper bound: zero ticks leaves the upper bound open.
        /// </summary>
        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                if (_endDate != value)
                {
                    lock (_queryLock)
                    {
                        _endDate = value;
                        _isEndDateSet = _endDate.Ticks > 0;
                    }
                    RaisePropertyChanged("EndDate");
                }
            }
        }

        /// <summary>
        /// Transient filters are skipped by WriteToSettings; setting this raises no event.
        /// </summary>
        public bool IsTransient
        {
            get { return _isTransient; }
            set
            {
                _isTransient = value;
            }
        }

        /// <summary>
        /// Any value other than DbRecord.InvalidId makes BuildXmlQuery ignore every other field and
        /// return only the VSELECT subclip query for this master id. The field is written without
        /// taking _queryLock.
        /// </summary>
        public uint ScenesViewMasterRecordId
        {
            get { return _scenesViewMasterId; }
            set
            {
                if (_scenesViewMasterId != value)
                {
                    _scenesViewMasterId = value;
                    RaisePropertyChanged("ScenesViewMasterRecordId");
                }
            }
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Builds the folder pattern that UnwrapFolderPattern reverses: "clips" becomes
        /// folder:"clips/", with a slash added before the closing quote.
        /// </summary>
        public static string WrapFolderIntoPattern(string folder)
        {
            return "folder:\"" + folder + "/\"";
        }
        /// <summary>
        /// Expects exactly the output of WrapFolderIntoPattern: it drops the 8 leading characters
        /// folder:" and the final 2 characters /". Example: folder:"clips/" has 15 characters, so
        /// Substring(8, 5) yields clips. Input shorter than 10 characters makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string UnwrapFolderPattern(string folderPattern)
        {
            // Cut off ' folder:"' at the beginning and '/"' at the end
            return folderPattern.Substring("folder:".Length + 1, folderPattern.Length - 10);
        }
        /// <summary>
        /// Builds qualifier:exact:"pattern", for example tag:exact:"red" for Tag. The qualifier
        /// must equal a key of the reverse map exactly; the effect group's key is EffectGroup |
        /// Hidden, and a value not in the map throws KeyNotFoundException.
        /// </summary>
        public static string MakeExactPattern(SearchQualifierFlags qualifier, string pattern)
        {
            string q = _revQualifierMap[qualifier];
            return q + ":exact:\"" + pattern + "\"";
        }
        /// <summary>
        /// Returns the text between the first two double quotes with trailing slashes removed, for
        /// example collection:exact:"clips/" gives clips; a pattern without any quote makes the
        /// index 1 lookup throw IndexOutOfRangeException.
        /// </summary>
        public static string ExtractExactPattern(SearchQualifierFlags qualifier, string pattern)
        {
            // [qualifier]:[match mode]:"[pattern]"
            // Get back the pattern between the double-quotes (and remove trailing slash, if any)
            return pattern.Split('"')[1].TrimEnd('/');
        }

        /// <summary>
        /// Creates the group first if it does not exist, so naming an unknown group leaves an empty
        /// group behind; an event is raised only when the flag actually flips, and a new group is
        /// already enabled.
        /// </summary>
        public void SetNamedPatternEnabled(string groupName, bool enabled)
        {
            PatternGroup g = GetSafeNamedPatternGroup(groupName);
            if (g.IsEnabled != enabled)
            {
                lock (_queryLock)
                {
                    g.IsEnabled = enabled;
                }
                RaisePropertyChanged("NamedPatternEnabled");
            }
        }

        /// <summary>
        /// A missing map or group reads as enabled, matching the IsEnabled default of a new
        /// PatternGroup; unlike GetSafeNamedPatternGroup this creates nothing.
        /// </summary>
        public bool GetNamedPatternEnabled(string groupName)
        {
            PatternGroup g;
            if (_namedPatterns == null || !_namedPatterns.TryGetValue(groupName, out g)) return true;
            return g.IsEnabled;
        }

        /// <summary>
        /// Only another AssetFilter is copied; any other IAssetFilter implementation, or null, is
        /// ignored without error. Scalar fields go through the public setters, so each differing
        /// value raises its own event, and named groups are compared and deep-cloned only when they
        /// differ.
        /// </summary>
        public void CopyFrom(IAssetFilter srcIFilter)
        {
            AssetFilter source = srcIFilter as AssetFilter;
            if (source == null)
            {
                return;
            }
            // IsTransient has no event, so this copy never notifies.
            IsTransient = source.IsTransient;
            IsMediaTypeMaskEnabled = source.IsMediaTypeMaskEnabled;
            MediaTypeMask = source.MediaTypeMask;

            // The rating setters ignore writes while not modifiable, so the flag is forced on just
            // long enough to copy Rating and RatingMode, put back, and only then copied from the
            // source through its setter so a real change of the flag still raises an event.
            bool oldModifiable = _isRatingModifiable;
            _isRatingModifiable = true;
            Rating = source.Rating;
            RatingMode = source.RatingMode;
            _isRatingModifiable = oldModifiable;
            IsRatingModifiable = source.IsRatingModifiable;

            IsS3DContent = source.IsS3DContent;
            EffectFlags = source.EffectFlags;
            ExcludedStatusFlags = source.ExcludedStatusFlags;
            RequiredStatusFlags = source.RequiredStatusFlags;
            AssetTypeExcludedStatusFlags = source.AssetTypeExcludedStatusFlags;
            AssetTypeRequiredStatusFlags = source.AssetTypeRequiredStatusFlags;

            SearchPattern = source.SearchPattern;
            SearchPatternFlags = source.SearchPatternFlags;

            KeywordQualifierFlags = source.KeywordQualifierFlags;

            IsDateRangeEnabled = source.IsDateRangeEnabled;
            StartDate = source.StartDate;
            // The date setters recompute the set flags only when the date changes, so the flags
            // are also copied directly to stay in step with the source.
            _isStartDateSet = source._isStartDateSet;
            EndDate = source.EndDate;
            _isEndDateSet = source._isEndDateSet;
            IsDateRangeApplied = source.IsDateRangeApplied;
            ScenesViewMasterRecordId = source.ScenesViewMasterRecordId;

            // Named groups are compared under the lock by count, key presence, conjunction,
            // enabled flag and pattern membership; any difference sets sendNotify, which also
            // selects the full clone below.
            bool sendNotify = false;

            lock (_queryLock)
            {
                if (source._namedPatterns != null)
                {
                    // A missing map here or a different group count decides at once; the per-group
                    // comparison runs only when both maps have the same count.
                    if (_namedPatterns == null || source._namedPatterns.Count != _namedPatterns.Count)
                    {
                        sendNotify = true;
                    }
                    else
                    {
                        // If we get here both dictionaries have the same count
                        // Compare contents for any difference
                        foreach (KeyValuePair<string, PatternGroup> kp in source._namedPatterns)
                        {
                            PatternGroup pg = null;
                            if (!_namedPatterns.TryGetValue(kp.Key, out pg))
                            {
                                sendNotify = true;
                            }
                            else
                            {
                                // Pattern lists of equal length are compared by membership from
                                // this side into the source's list; order is not compared.
                                if (pg.Patterns.Count != kp.Value.Patterns.Count ||
                                    pg.Conjunction != kp.Value.Conjunction ||
                                    pg.IsEnabled != kp.Value.IsEnabled)
                                {
                                    sendNotify = true;
                                }
                                else
                                {
                                    foreach (string p in pg.Patterns)
                                    {
                                        if (!kp.Value.Patterns.Contains(p))
                                        {
                                            sendNotify = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Each PatternGroup is rebuilt with the copy constructor, giving it its own
                    // pattern list, so later edits to either filter's groups stay within that
                    // filter.
                    if (sendNotify)
                    {
                        // Do a full clone of all pattern dictionaries
                        _namedPatterns = new Dictionary<string, PatternGroup>();
                        foreach (KeyValuePair<string, PatternGroup> kp in source._namedPatterns)
                        {
                            _namedPatterns.Add(kp.Key, new PatternGroup(kp.Value));
                        }
                    }
                }
                else
                {
                    // A source without named groups clears this filter's groups; an event is
                    // raised only if there were groups to drop.
                    if (_namedPatterns != null)
                    {
                        sendNotify = true;
                    }
                    _namedPatterns = null;
                }
            }

            // A single NamedPatterns event covers the whole group change and is raised after the
            // lock is released.
            if (sendNotify)
            {
                RaisePropertyChanged("NamedPatterns");
            }
        }

        /// <summary>
        /// Loads the filter from the string stored under filterName + "_filter" in the given
        /// category; with no ISettings service it does nothing. Missing keys fall back to the
        /// default given with each read, so an empty stored string resets most fields, while Rating
        /// keeps its current value.
        /// </summary>
        public void ReadFromSettings(string categoryName, string filterName)
        {
            if (_settings == null)
            {
                return;
            }
            string s = _settings.ReadSettingString(categoryName, filterName + "_filter", "");
            DictionaryString d = new DictionaryString(s);

            SearchPattern = d.GetString("SearchPattern", "");
            SearchPatternFlags = (BoolConjunction)d.GetInt("SearchPatternFlags", (int)BoolConjunction.And);

            string mediaTypeMaskStr = d.GetString("MediaTypeSet", "");
            // The type set is stored as a nested DictionaryString built with the same second
            // argument, 1, that WriteToSettings uses when writing it, so the nested string parses
            // back.
            DictionaryString us = new DictionaryString(mediaTypeMaskStr, 1);
            MediaTypeMask = AssetTypeSet.FromDictionaryString(us);
            IsMediaTypeMaskEnabled = d.GetBool("TypesEnabled", true);

            // Rating and RatingMode are assigned before RatingModifiable is read, so they take
            // effect only if this instance is modifiable at that moment.
            Rating = d.GetInt("Rating", Rating);
            RatingMode = (RatingMode)d.GetInt("RatingMode", (int)RatingMode.GreaterOrEqual);
            IsRatingModifiable = d.GetBool("RatingModifiable", true);
            IsS3DContent = d.GetBool("S3DContent", false);

            // FromBinary reverses the ToBinary used by WriteToSettings; the default 0 gives a date
            // with zero ticks, which the date setters treat as no bound.
            StartDate = DateTime.FromBinary(d.GetInt64("StartDate", 0));
            EndDate = DateTime.FromBinary(d.GetInt64("EndDate", 0));
            IsDateRangeApplied = d.GetBool("DateRangeApplied", false);
            IsDateRangeEnabled = d.GetBool("DateRangeEnabled", true);
            DateRangeMode = (DateRangeFilterMode)d.GetInt("DateRangeMode", (int)DateRangeFilterMode.Modified);

            ExcludedStatusFlags = (DbRecordStatusFlags)d.GetInt("ExcludedFlags", (int)DbRecordStatusFlags.None);
            RequiredStatusFlags = (DbRecordStatusFlags)d.GetInt("RequiredFlags", (int)DbRecordStatusFlags.None);

            // Per-type flags are read only for type ids in the mask loaded above, so this loop
            // must stay after MediaTypeMask is assigned; keys for types outside the mask are never
            // read.
            Dictionary<uint, DbRecordStatusFlags> assetTypeRequiredStatusFlags = new Dictionary<uint, DbRecordStatusFlags>();
            Dictionary<uint, DbRecordStatusFlags> assetTypeExcludedStatusFlags = new Dictionary<uint, DbRecordStatusFlags>();
            DbRecordStatusFlags tmpValue;
            foreach (uint id in _mediaTypeMask)
            {
                tmpValue = (DbRecordStatusFlags)d.GetInt("AssetRequiredFlag_" + id.ToString(), (int)DbRecordStatusFlags.None);
                // None values are not stored, matching WriteToSettings, which writes only non-None
                // entries.
                if (tmpValue != DbRecordStatusFlags.None) assetTypeRequiredStatusFlags.Add(id, tmpValue);
                tmpValue = (DbRecordStatusFlags)d.GetInt("AssetExcludedFlag_" + id.ToString(), (int)DbRecordStatusFlags.None);
                if (tmpValue != DbRecordStatusFlags.None) assetTypeExcludedStatusFlags.Add(id, tmpValue);
            }
            // An empty map is stored as null, which IsDictionarySetForAssetType treats the same as
            // a map with no entries.
            AssetTypeRequiredStatusFlags = assetTypeRequiredStatusFlags.Count > 0 ? assetTypeRequiredStatusFlags : null;
            AssetTypeExcludedStatusFlags = assetTypeExcludedStatusFlags.Count > 0 ? assetTypeExcludedStatusFlags : null;

            // Each name listed under PatternNames has its own nested string under "P_" plus the
            // name; the groups are rebuilt through the PatternGroup DictionaryString constructor
            // and replace the whole map in one assignment, with an empty list giving an empty map.
            IList<string> patternNames = d.GetStringList("PatternNames", new List<string>());
            Dictionary<string, PatternGroup> namedPatterns = new Dictionary<string, PatternGroup>();
            foreach (string name in patternNames)
            {
                string patternStr = d.GetString("P_" + name, "");
                DictionaryString ds = new DictionaryString(patternStr, 1);
                PatternGroup pg = new PatternGroup(ds);
                namedPatterns.Add(name, pg);
            }
            NamedPatterns = namedPatterns;

            // A missing key gives DbRecord.InvalidId, which keeps the filter out of Scenes View
            // mode.
            ScenesViewMasterRecordId = d.GetUInt("SceneMaster", DbRecord.InvalidId);
        }

        /// <summary>
        /// Counterpart of ReadFromSettings under the same category and key; transient filters and a
        /// missing ISettings service write nothing. The whole filter becomes one DictionaryString,
        /// with the type set and each named group stored as nested strings.
        /// </summary>
        public void WriteToSettings(string categoryName, string filterName)
        {
            if (_settings == null || IsTransient)
            {
                return;
            }

            DictionaryString d = new DictionaryString();

            d.AddString("SearchPattern", SearchPattern);
            d.AddInt("SearchPatternFlags", (int)SearchPatternFlags);

            d.AddBool("TypesEnabled", IsMediaTypeMaskEnabled);

            d.AddInt("Rating", Rating);
            d.AddInt("RatingMode", (int)RatingMode);
            d.AddBool("RatingModifiable", IsRatingModifiable);
            d.AddBool("S3DContent", IsS3DContent);

            d.AddBool("DateRangeApplied", IsDateRangeApplied);
            d.AddBool("DateRangeEnabled", IsDateRangeEnabled);
            d.AddInt("DateRangeMode", (int)DateRangeMode);

            d.AddInt("ExcludedFlags", (int)ExcludedStatusFlags);
            d.AddInt("RequiredFlags", (int)RequiredStatusFlags);
            // Per-type entries use keys AssetRequiredFlag_ or AssetExcludedFlag_ followed by the
            // type id, for example AssetRequiredFlag_7; ReadFromSettings looks them up only for
            // ids in the saved type mask.
            if (_AssetTypeRequiredStatusFlags != null)
            {
                foreach (KeyValuePair<uint, DbRecordStatusFlags> kv in _AssetTypeRequiredStatusFlags)
                {
                    if (kv.Value != DbRecordStatusFlags.None) d.AddInt("AssetRequiredFlag_" + kv.Key.ToString(), (int)kv.Value);
                }
            }
            if (_AssetTypeExcludedStatusFlags != null)
            {
                foreach (KeyValuePair<uint, DbRecordStatusFlags> kv in _AssetTypeExcludedStatusFlags)
                {
                    if (kv.Value != DbRecordStatusFlags.None) d.AddInt("AssetExcludedFlag_" + kv.Key.ToString(), (int)kv.Value);
                }
            }

            d.AddUInt("SceneMaster", ScenesViewMasterRecordId);

            // ToBinary keeps the DateTimeKind together with the ticks, so FromBinary in
            // ReadFromSettings restores the same value.
            d.AddInt64("StartDate", StartDate.ToBinary());
            d.AddInt64("EndDate", EndDate.ToBinary());

            {
                DictionaryString us = new DictionaryString(1);
                MediaTypeMask.ToDictionaryString(us);
                d.AddString("MediaTypeSet", us.ToString());

                // The group name list is written only when groups exist; on reading, a missing
                // list yields an empty map rather than null.
                if (NamedPatterns != null)
                {
                    d.AddStringList("PatternNames", NamedPatterns.Keys);
                    foreach (var kp in NamedPatterns)
                    {
                        DictionaryString ds = new DictionaryString(1);
                        kp.Value.ToDictionaryString(ds);
                        d.AddString("P_" + kp.Key, ds.ToString());
                    }
                }

                _settings.WriteSettingString(categoryName, filterName + "_filter", d.ToString());
            }
        }

        /// <summary>
        /// Creates the group if it is missing and returns its live pattern list, not a copy.
        /// </summary>
        public IEnumerable<string> GetNamedPatterns(string groupName)
        {
            return GetSafeNamedPatternGroup(groupName).Patterns;
        }

        /// <summary>
        /// Read-only check: unlike GetNamedPatterns it never creates a group, and an existing but
        /// empty group counts as having none.
        /// </summary>
        public bool HasNamedPatterns(string groupName)
        {
            if (_namedPatterns == null)
            {
                return false;
            }
            PatternGroup pg;
            if (_namedPatterns.TryGetValue(groupName, out pg))
            {
                return (pg.Patterns.Count > 0);
            }
            return false;
        }

        /// <summary>
        /// Adds one pattern, lower-cased, creating the group if needed, and always raises
        /// NamedPatterns.
        /// </summary>
        public void AddToNamedPatternGroup(string name, string pattern)
        {
            AddToNamedPatternGroupNoNotify(name, pattern);
            RaisePropertyChanged("NamedPatterns");
        }

        /// <summary>
        /// Central accessor for named groups: it lazily creates the map and, for an unknown name, a
        /// default group that is enabled, uses OR and holds no patterns, so callers never get null.
        /// Names are matched case-sensitively as given.
        /// </summary>
        private PatternGroup GetSafeNamedPatternGroup(string groupName)
        {
            if (_namedPatterns == null)
            {
                _namedPatterns = new Dictionary<string, PatternGroup>();
            }
            PatternGroup pg;
            if (!_namedPatterns.TryGetValue(groupName, out pg))
            {
                lock (_queryLock)
                {
                    pg = new PatternGroup();
                    _namedPatterns.Add(groupName, pg);
                }
            }
            return pg;
        }

        private void AddToNamedPatternGroupNoNotify(string name, string pattern)
        {
            lock (_queryLock)
            {
                // The pattern is stored lower-cased, unlike SetNamedPatternGroup, which keeps
                // case. _queryLock is entered again inside GetSafeNamedPatternGroup, which Monitor
                // locks allow on the same thread.
                GetSafeNamedPatternGroup(name).Patterns.Add(pattern.ToLowerInvariant());
            }
        }

        /// <summary>
        /// Replaces the group's patterns with a copy of the given sequence and sets its
        /// conjunction, leaving the enabled flag as it was; patterns keep their case, and the event
        /// is raised even when nothing changed.
        /// </summary>
        public void SetNamedPatternGroup(string name, IEnumerable<string> patterns, BoolConjunction patternConjunction)
        {
            PatternGroup pg = GetSafeNamedPatternGroup(name);
            lock (_queryLock)
            {
                pg.Patterns = new List<string>(patterns);
                pg.Conjunction = patternConjunction;
            }
            RaisePropertyChanged("NamedPatterns");
        }

        /// <summary>
        /// Also creates the group if missing, so reading a conjunction for a new name returns Or
        /// and leaves an empty group.
        /// </summary>
        public BoolConjunction GetNamedPatternConjunction(string name)
        {
            return GetSafeNamedPatternGroup(name).Conjunction;
        }

        public void SetNamedPatternConjunction(string name, BoolConjunction c)
        {
            if (SetNamedPatternConjunctionNoNotify(name, c))
            {
                RaisePropertyChanged("NamedPatterns");
            }
        }

        /// <summary>
        /// Returns whether the value changed, which lets SetNamedPatternConjunction skip the event
        /// when it did not.
        /// </summary>
        private bool SetNamedPatternConjunctionNoNotify(string name, BoolConjunction c)
        {
            PatternGroup pg = GetSafeNamedPatternGroup(name);
            if (pg.Conjunction == c)
            {
                return false;
            }
            lock (_queryLock)
            {
                pg.Conjunction = c;
            }
            return true;
        }

        /// <summary>
        /// Raises NamedPatterns whenever a map exists, whether or not the name was present.
        /// </summary>
        public void RemoveNamedPatternGroup(string name)
        {
            if (_namedPatterns != null)
            {
                RemoveNamedPatternGroupNoNotify(name);
                RaisePropertyChanged("NamedPatterns");
            }
        }

        /// <summary>
        /// An unknown name is created as an empty group and the method returns at once; a cleared
        /// group stays in the map, and an event is raised only if it had patterns.
        /// </summary>
        public void ClearNamedPatternGroup(string name)
        {
            PatternGroup pg = GetSafeNamedPatternGroup(name);
            if (pg.Patterns.Count == 0)
            {
                return;
            }
            lock (_queryLock)
            {
                pg.Patterns.Clear();
            }
            RaisePropertyChanged("NamedPatterns");
        }

        /// <summary>
        /// The name is lower-cased before removal, so it matches only keys stored in lower case,
        /// such as the fixed group names used in this class.
        /// </summary>
        private void RemoveNamedPatternGroupNoNotify(string name)
        {
            lock (_queryLock)
            {
                _namedPatterns.Remove(name.ToLowerInvariant());
            }
        }

        /// <summary>
        /// Clears filters from the 'group panel' (tags, collection, folder, ext, effect and date range)
        /// </summary>
        public void ClearGroupFilters()
        {
            // Each group is emptied but kept, so its enabled flag and conjunction survive the
            // reset.
            ClearNamedPatternGroup("folder:");
            ClearNamedPatternGroup("ext:");
            ClearNamedPatternGroup("collections:");
            ClearNamedPatternGroup("effectgroup:");
            IsDateRangeApplied = false;
            // A locked rating is unlocked first, because the rating setters ignore writes while
            // locked, and only then reset to 0 with GreaterOrEqual.
            if (!IsRatingModifiable)
            {
                IsRatingModifiable = true;
                Rating = 0;
                RatingMode = RatingMode.GreaterOrEqual;
            }
            // Leaves Scenes View mode so the next query is built from the filter fields again.
            ScenesViewMasterRecordId = DbRecord.InvalidId;
        }

        /// <summary>
        /// Clears filters from the 'search panel' (tags and search text)
        /// </summary>
        public void ClearSearchFilters()
        {
            // A locked rating is left as it is; only a modifiable rating is reset here.
            if (IsRatingModifiable)
            {
                Rating = 0;
                RatingMode = RatingMode.GreaterOrEqual;
            }
            SearchPattern = "";
            ClearNamedPatternGroup("tags:");
        }

        #endregion

        #region Search strings

        /// <summary>
        /// The whole query is built while holding _queryLock, so locked setters on other threads
        /// wait until it is done; the lock also covers _prevPatternSubQuery and the shared parser
        /// used during the build.
        /// </summary>
        public string XmlQuery
        {
            get
            {
                string q;
                lock (_queryLock)
                {
                    q = BuildXmlQuery();
                }
                return q;
            }
        }

        /// <summary>
        /// Assembles the query as a flat list of terms (type mask, rating, date range, search text,
        /// named groups, status flags), counting each in and, and wraps them in one AND when there
        /// are several. Example with rating 3, GreaterOrEqual and nothing else set: an AND holding
        /// the Rating GTE 3 select and the Status TNT select.
        /// </summary>
        private string BuildXmlQuery()
        {
            // Special case: If this filter is in 'Scenes View' mode,
            // then we don't process any other fields, just compose
            // a quer that selects all subclips of the 'master'
            if (_scenesViewMasterId != DbRecord.InvalidId)
            {
                return BuildScenesQuery();
            }

            string xmlQuery = "";
            // The Filter type id is looked up once and cached in a static field, where 0 means not
            // yet looked up.
            if (_filterAssetType == 0)
            {
                _filterAssetType = AssetDbHelper.GetTypeId("Filter");
            }
            int and = 0;
            // Build list of allowed asset types
            if (_isMediaTypeMaskEnabled && _mediaTypeMask.Count > 0)
            {
                string assetTypes = "";
                int subSelectCount = 0;
                // With an effect filter active and the Filter type in the mask, the type term is
                // reduced to Filter records plus the FX.TypeFlags match; the other types in the
                // mask are not selected in this case.
                if (_effectFlags != DbEffectTypeFlags.None &&
                    _mediaTypeMask.Contains(_filterAssetType))
                {
                    // The media type includes the filter and
                    // we also have an effect flag: Filters can't have sub-folders!
                    DbRecordStatusFlags req, excl;
                    // The non-short-circuit | makes both lookups run, so req and excl are always
                    // assigned. Since _effectFlags is already known to be non-None here, the
                    // result is true in this branch and the selects are always wrapped in AND.
                    bool bStatusFlagsAreSet = (_effectFlags != DbEffectTypeFlags.None) |
                                              IsDictionarySetForAssetType(_AssetTypeRequiredStatusFlags, _filterAssetType, out req) |
                                              IsDictionarySetForAssetType(_AssetTypeExcludedStatusFlags, _filterAssetType, out excl);
                    if (bStatusFlagsAreSet)
                    {
                        assetTypes += StartAnd();
                    }

                    assetTypes += StartSelect("DataType", "EQU");
                    assetTypes += _filterAssetType;
                    assetTypes += EndSelect();
                    if (_effectFlags != DbEffectTypeFlags.None)
                    {
                        assetTypes += StartSelect("FX.TypeFlags", "EQU");
                        // Effect flags are written as an unpadded lower-case hex integer, for
                        // example 0x12 becomes 12.
                        assetTypes += ((int)_effectFlags).ToString("x");
                        assetTypes += EndSelect();
                    }

                    if (excl != DbRecordStatusFlags.None)
                    {
                        assetTypes += StartSelect("Status", "TNT");
                        assetTypes += excl.ToString("x");
                        assetTypes += EndSelect();
                    }
                    if (req != DbRecordStatusFlags.None)
                    {
                        assetTypes += StartSelect("Status", "TST");
                        assetTypes += req.ToString("x");
                        assetTypes += EndSelect();
                    }

                    if (bStatusFlagsAreSet)
                    {
                        assetTypes += EndAnd();
                    }
                    subSelectCount++;
                }
                else
                {
                    // Each type in the mask becomes a DataType select, wrapped in AND with its own
                    // Status selects when per-type flags exist. Example: types 3 and 5 without
                    // per-type flags give two bare selects, which the OR below joins.
                    foreach (uint id in _mediaTypeMask)
                    {
                        DbRecordStatusFlags req, excl;
                        bool bStatusFlagsAreSet = IsDictionarySetForAssetType(_AssetTypeRequiredStatusFlags, id, out req) |
                                                  IsDictionarySetForAssetType(_AssetTypeExcludedStatusFlags, id, out excl);
                        if (bStatusFlagsAreSet)
                        {
                            assetTypes += StartAnd();
                        }
                        assetTypes += StartSelect("DataType", "EQU");
                        assetTypes += id;
                        assetTypes += EndSelect();
                        if (excl != DbRecordStatusFlags.None)
                        {
                            assetTypes += StartSelect("Status", "TNT");
                            assetTypes += excl.ToString("x");
                            assetTypes += EndSelect();
                        }
                        if (req != DbRecordStatusFlags.None)
                        {
                            assetTypes += StartSelect("Status", "TST");
                            assetTypes += req.ToString("x");
                            assetTypes += EndSelect();
                        }
                        if (bStatusFlagsAreSet)
                        {
                            assetTypes += EndAnd();
                        }
                        subSelectCount++;
                    }
                }
                // A single type stands alone; several are alternatives, so they are joined with
                // OR.
                if (subSelectCount > 1)
                {
                    xmlQuery += StartOr() + assetTypes + EndOr();
                }
                else
                {
                    xmlQuery += assetTypes;
                }
                and++;
            }

            // Build rating query
            {
                // The rating term is added to every query outside Scenes View mode. Example:
                // Rating 3 with LessOrEqual gives a Rating select with condition LSE and value 3.
                string ratingQuery = "";
                switch (_ratingMode)
                {
                    case RatingMode.LessOrEqual:
                        ratingQuery += StartSelect("Rating", "LSE");
                        break;
                    case RatingMode.GreaterOrEqual:
                        ratingQuery += StartSelect("Rating", "GTE");
                        break;
                    case RatingMode.Equal:
                        ratingQuery += StartSelect("Rating", "EQU");
                        break;
                }
                ratingQuery += _rating;
                ratingQuery += EndSelect();
                xmlQuery += ratingQuery;
                and++;
            }

            // Date Range (We always need to wrap this in an 'AND' operator, as we need a < and a > test
            {
                if (_isDateRangeApplied)
                {
                    string s = "";
                    // Only Created selects the creation date; every other DateRangeMode value
                    // filters on Modified.
                    string dateType = (DateRangeMode == DateRangeFilterMode.Created) ? "Created" : "Modified";
                    try
                    {
                        // With both bounds set, the two selects must both hold, so they are
                        // wrapped in AND; a single bound stands alone.
                        if (_isStartDateSet && _isEndDateSet)
                        {
                            s += StartAnd();
                        }
                        if (_isStartDateSet)
                        {

                            s += StartSelect(dateType, "GTE");
                            // Bounds are sent as Windows file times in hex; ToFileTime throws
                            // ArgumentOutOfRangeException for dates before the file-time epoch in
                            // 1601, which sends control to the catch below.
                            s += _startDate.ToFileTime().ToString("x");
                            s += EndSelect();
                        }

                        if (_isEndDateSet)
                        {
                            s += StartSelect(dateType, "LSE");
                            s += _endDate.ToFileTime().ToString("x");
                            s += EndSelect();
                        }
                        if (_isStartDateSet && _isEndDateSet)
                        {
                            s += EndAnd();
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // When we hit this exception, we know that the date range is including 0
                        s = StartSelect(dateType, "EQU") + "0" + EndSelect();
                    }
                    // If neither bound is set, s stays empty and no date term is counted even
                    // though the range is applied.
                    if (!string.IsNullOrEmpty(s))
                    {
                        xmlQuery += s;
                        ++and;
                    }
                }
            }

            // Build keyword query
            {
                // The lower-cased copy is what gets parsed; a null or empty pattern adds no
                // keyword term.
                if (_lcSearchPattern != null && _lcSearchPattern != "")
                {
                    // The search text is parsed with SearchPatternFlags as the default operator,
                    // and each literal is read for qualifiers and a keyword.
                    string s1 = BuildFileNameAndTagQuery(_lcSearchPattern, _defaultKeywordQualifierFlags, _searchPatternFlags, SplitMode.SplitWords);
                    // If parser yielded nothing, reuse prev sub-query
                    // (this is an optimization for the search field that is supposed to handle
                    // incomplete expression, such as "on pat" instead of requiring the user
                    // to enter "on|pat")
                    if (string.IsNullOrEmpty(s1)) s1 = _prevPatternSubQuery;
                    else _prevPatternSubQuery = s1;
                    if (!string.IsNullOrEmpty(s1))
                    {
                        xmlQuery += s1;
                        ++and;
                    }
                }
            }

            // Build named pattern groups query (after keywords are added
            // so they take a lead in sorting)
            {
                // Several non-empty groups are joined with each other by AND at the top level.
                string s2 = BuildNamedPatternGroupsQuery(BoolConjunction.And);
                if (!string.IsNullOrEmpty(s2))
                {
                    xmlQuery += s2;
                    ++and;
                }
            }
            // Hide filters & temp collections
            { 
                // Hidden is always OR-ed into the excluded status bits, so this TNT term is
                // present in every non-scenes query even when ExcludedStatusFlags is None.
                DbRecordStatusFlags statusFlags = DbRecordStatusFlags.Hidden | _excludedStatusFlags;

                xmlQuery += StartSelect("Status", "TNT");
                xmlQuery += ((Enum)statusFlags).ToString("x");
                xmlQuery += EndSelect();
                ++and;
            }

            if (_requiredStatusFlags != DbRecordStatusFlags.None)
            {
                xmlQuery += StartSelect("Status", "TST");
                xmlQuery += _requiredStatusFlags.ToString("x");
                xmlQuery += EndSelect();
                ++and;
            }

            // Each counted term is a sibling at the top level; with more than one they are wrapped
            // in a single AND so all must hold.
            if (and > 1)
            {
                xmlQuery = StartAnd() + xmlQuery + EndAnd();
            }
            else if (and == 0)
            {
                // Prevent returning ALL assets, if there is no meaningful SQL Statement
                xmlQuery = "<SELECT />";
            }

            return xmlQuery;
        }

        /// <summary>
        /// Example: master id 42 gives &lt;VSELECT SUBCLIPS&gt;42&lt;/VSELECT&gt;; nothing else
        /// from the filter is included.
        /// </summary>
        private string BuildScenesQuery()
        {
            // Virtual Folder Selection Syntax:
            // Start the search string with the 'VSELECT <topic>' statement. Following the
            // statement is the filter's typical search string (options, search text, ...).
            // The value for VSELECT <topic> is the solution-specific topic. In NG it is 'SUBCLIPS'
            // followed by our 'scenes' asset's master record id.
            return string.Format("<VSELECT SUBCLIPS>{0}</VSELECT>", _scenesViewMasterId);
        }

        /// <summary>
        /// Builds one sub-query per enabled group from its stored patterns, wrapping a group's
        /// fields in its own AND or OR when there are several, and wraps several non-empty groups
        /// in outerConjunction. Each pattern is parsed on its own with OR as the default operator.
        /// Example: an AND group with two tags and an OR group with one extension give an outer AND
        /// holding an inner AND of two tag queries and the extension query.
        /// </summary>
        private string BuildNamedPatternGroupsQuery(BoolConjunction outerConjunction)
        {
            string q = "";
            if (_namedPatterns == null)
            {
                return q;
            }
            var groups = _namedPatterns.Values;
            int noOfGroups = 0;
            // The dictionary's enumeration order sets the order of the group sub-queries in the
            // output.
            foreach (PatternGroup pg in groups)
            {
                string s = "";
                int groupFields = 0;
                if (pg.IsEnabled)
                {
                    foreach (string p in pg.Patterns)
                    {
                        // String has already been put through decode and parser
                        // so we just check for keywords '+' and '|' and covert to mode
                        string s1 = BuildFileNameAndTagQuery(p, _defaultKeywordQualifierFlags,
                                                             BoolConjunction.Or, SplitMode.DontSplit);
                        // A pattern that fails to parse or yields no XML is skipped and does not
                        // count toward groupFields.
                        if (s1 != null && s1.Length > 0)
                        {
                            s += s1;
                            groupFields++;

                            // If we're in 3D Mode, we need to exclude certain asset types as well
                            if (_isS3DContent && p.Contains("Stereoscopic"))
                            {
                                // The DataType selects are appended inside the same group as the
                                // Stereoscopic pattern; SetSysCollectionsTag gives that group OR,
                                // so records of the listed types match alongside the stereoscopic
                                // ones.
                                s += ExcludeFrom3DByMediaTypeMask(ref groupFields);
                            }
                        }
                    }
                }
                // Disabled or empty groups add nothing and are not counted, so they never force
                // the outer wrapper; a group's fields are wrapped only when there are two or more.
                if (groupFields > 0)
                {
                    ++noOfGroups;
                }
                if (groupFields > 1)
                {
                    if (pg.Conjunction == BoolConjunction.And)
                    {
                        s = StartAnd() + s + EndAnd();
                    }
                    else
                    {
                        s = StartOr() + s + EndOr();
                    }
                }
                q += s;
            }
            if (noOfGroups > 1)
            {
                if (outerConjunction == BoolConjunction.And)
                {
                    q = StartAnd() + q + EndAnd();
                }
                else
                {
                    q = StartOr() + q + EndOr();
                }
            }
            return q;
        }

        /// <summary>
        /// Emits one DataType select per type in the static exclusion set, each wrapped in AND with
        /// its per-type Status selects when configured, and adds one to numSelects per type so the
        /// caller wraps the group as needed. A missing or empty set returns an empty string and
        /// leaves the count unchanged.
        /// </summary>
        string ExcludeFrom3DByMediaTypeMask(ref int numSelects)
        {
            string assetTypes = "";
            if (_excludeMediaTypeMask == null || _excludeMediaTypeMask.Count == 0)
            {
                return assetTypes;
            }
            foreach (uint id in _excludeMediaTypeMask)
            {
                DbRecordStatusFlags req, excl;
                bool bStatusFlagsAreSet = IsDictionarySetForAssetType(_AssetTypeRequiredStatusFlags, id, out req) |
                                          IsDictionarySetForAssetType(_AssetTypeExcludedStatusFlags, id, out excl);
                if (bStatusFlagsAreSet)
                {
                    assetTypes += StartAnd();
                }
                assetTypes += StartSelect("DataType", "EQU");
                assetTypes += id;
                assetTypes += EndSelect();
                if (excl != DbRecordStatusFlags.None)
                {
                    assetTypes += StartSelect("Status", "TNT");
                    assetTypes += excl.ToString("x");
                    assetTypes += EndSelect();
                }
                if (req != DbRecordStatusFlags.None)
                {
                    assetTypes += StartSelect("Status", "TST");
                    assetTypes += req.ToString("x");
                    assetTypes += EndSelect();
                }
                if (bStatusFlagsAreSet)
                {
                    assetTypes += EndAnd();
                }
                numSelects++;
            }
            return assetTypes;
        }

        /// <summary>
        /// Parses one pattern with the shared parser and turns the tree into XML; a parse error or
        /// null tree returns null, which callers treat as no sub-query.
        /// </summary>
        private string BuildFileNameAndTagQuery(string pattern, SearchQualifierFlags targets, BoolConjunction conjunction, SplitMode split)
        {
            string xmlQuery = "";
            ExpressionNode parseTree = null;
            // DefaultOperator is state on the shared parser, so each call sets it before parsing;
            // only Or maps to ExpressionOp.Or, every other conjunction to And.
            _parser.DefaultOperator = conjunction == BoolConjunction.Or ? ExpressionOp.Or : ExpressionOp.And;
            try
            {
                parseTree = _parser.Parse(pattern);
            }
            catch (ExpressionParserException)
            {
                // Expression incomplete, just do nothing
            }
            if (parseTree == null)
            {
                // Expression has not changed and is incomplete
                return null;
            }

            xmlQuery = BuildXmlFromParseTreeRec(parseTree);

            return xmlQuery;
        }

        /// <summary>
        /// Maps the parse tree to XML recursively: a literal leaf becomes its token query and an
        /// operator node becomes NOT, AND or OR tags around its children. If any child yields null
        /// or an empty string, the node returns null, and this climbs to the root so the whole
        /// expression gives null. Example: OR(red, blue) gives an OR element holding the query for
        /// red followed by the query for blue.
        /// </summary>
        private string BuildXmlFromParseTreeRec(ExpressionNode exprNode)
        {
            // Leaf node
            if (exprNode.Children.Count == 0)
            {
                LiteralExpressionNode n = exprNode as LiteralExpressionNode;
                if (n == null)
                {
                    // Should not happen
                    return "";
                }
                // A token without a keyword, such as "tag:", yields an empty string here, which
                // makes its parent operator node return null.
                return BuildTokenQuery(n.Literal);
            }

            // Inner node, but no operator?
            StringBuilder s = new StringBuilder();
            OpExpressionNode o = exprNode as OpExpressionNode;
            if (o == null)
            {
                // Should not happen
                return "";
            }

            string op = "";
            switch (o.Operator)
            {
                case ExpressionOp.Not:
                    op = "NOT";
                    break;
                case ExpressionOp.And:
                    op = "AND";
                    break;
                case ExpressionOp.Or:
                    op = "OR";
                    break;
            }
            s.Append('<');
            s.Append(op);
            s.Append('>');
            foreach (ExpressionNode n in exprNode.Children)
            {
                string q = BuildXmlFromParseTreeRec(n);
                if (!string.IsNullOrEmpty(q))
                {
                    s.Append(q);
                }
                else
                {
                    // Expression incomplete
                    return null;
                }
            }
            s.Append("</");
            s.Append(op);
            s.Append('>');

            return s.ToString();
        }

        /// <summary>
        /// Turns one literal into selects: each target qualifier in the token, or each default
        /// target when it names none, produces one keyword select, and several are joined with OR.
        /// Example: "red" with the default targets Tag, FileName, FolderName and Collection in
        /// Partial mode yields four selects inside one OR.
        /// </summary>
        private string BuildTokenQuery(string token)
        {
            SearchQualifierFlags qualifierFlags;
            string keyword;
            KeywordMatchMode matchMode = KeywordMatchMode.Partial;
            // A token that yields no keyword returns an empty string.
            if (ParseToken(token, out keyword, out qualifierFlags))
            {
                // Check if we have a match mode override
                if ((qualifierFlags & SearchQualifierFlags.Exact) != 0)
                {
                    // Exact wins over StartsWith when both appear; only the chosen match-mode bit
                    // is removed, and the remaining bits are the target fields.
                    matchMode = KeywordMatchMode.Exact;
                    qualifierFlags &= ~SearchQualifierFlags.Exact;
                }
                else if ((qualifierFlags & SearchQualifierFlags.StartsWith) != 0)
                {
                    matchMode = KeywordMatchMode.StartsWith;
                    qualifierFlags &= ~SearchQualifierFlags.StartsWith;
                }

                // A token with only match-mode qualifiers, such as exact:red, searches the default
                // targets.
                if (qualifierFlags == SearchQualifierFlags.None)
                {
                    qualifierFlags = _defaultKeywordQualifierFlags;
                }

                string keywordQuery = "";
                int queries = 0;
                // Every defined flag value is tried in turn, skipping None and Hidden, so one
                // token can fan out to several fields.
                foreach (SearchQualifierFlags f in Enum.GetValues(typeof(SearchQualifierFlags)))
                {
                    switch (f)
                    {
                        case SearchQualifierFlags.None:
                            // Skip 'none' enum item
                            break;
                        case SearchQualifierFlags.Hidden:
                            // Skip 'InternalOnly' enum item
                            break;
                        default:
                            if ((qualifierFlags & f) != 0)
                            {
                                keywordQuery += BuildKeywordQuery(keyword, f, matchMode);
                                queries++;
                            }
                            break;
                    }
                }
                if (queries > 1)
                {
                    keywordQuery = StartOr() + keywordQuery + EndOr();
                }
                return keywordQuery;
            }
            return "";
        }

        /// <summary>
        /// Splits a token on ':' and reads leading parts as qualifiers, OR-ing their flags; the
        /// first part that is not a known qualifier starts the keyword, and it and everything after
        /// it are joined back with ':'. The last part is always keyword. Examples: "tag:exact:red"
        /// gives Tag | Exact and red; "file:c:temp" gives FileName and c:temp; "tag:" gives an
        /// empty keyword and false.
        /// </summary>
        private bool ParseToken(string token, out string keyword, out SearchQualifierFlags combinedQualifiers)
        {
            string[] parts = token.Split(':');
            combinedQualifiers = SearchQualifierFlags.None;
            keyword = "";

            // The loop stops as soon as a keyword is found, so later parts are never checked as
            // qualifiers.
            for (int i = 0; string.IsNullOrEmpty(keyword) && i < parts.Length; ++i)
            {
                string s = parts[i];
                if (i == parts.Length - 1)
                {
                    // Last part can contain everything and is never a qualifier
                    keyword = s;
                }
                else
                {
                    SearchQualifierFlags sqf = GetQualifier(s);
                    if (sqf == SearchQualifierFlags.None)
                    {
                        // No qualifier -> Keyword detected,
                        // rest is pasted together
                        keyword = string.Join(":", parts, i, parts.Length - i);
                    }
                    else
                    {
                        combinedQualifiers |= sqf;
                    }
                }
            }

            return !string.IsNullOrEmpty(keyword);
        }

        /// <summary>
        /// Lookup is case-sensitive against lower-case keys; unknown text gives None, which
        /// ParseToken reads as the start of the keyword.
        /// </summary>
        private SearchQualifierFlags GetQualifier(string qualifier)
        {
            SearchQualifierFlags sqf;
            if (!_qualifierMap.TryGetValue(qualifier, out sqf))
            {
                return SearchQualifierFlags.None;
            }
            return sqf;
        }

        /// <summary>
        /// Builds the select for one target field; the keyword is XML-escaped and the match mode
        /// picks EQU, CNT or PEQ. Example: keyword ab, FileExtension and StartsWith give a
        /// File.Extension select with condition PEQ and value ab. A target without a case below
        /// yields an empty string.
        /// </summary>
        private string BuildKeywordQuery(string keyword, SearchQualifierFlags match, KeywordMatchMode matchMode)
        {
            string keywordEscaped = AssetDbHelper.XmlEscape(keyword);
            string query = "";
            bool exactMatch = (matchMode == KeywordMatchMode.Exact);

            string dbOp = "";
            switch (matchMode)
            {
                case KeywordMatchMode.Exact:
                    dbOp = "EQU";
                    break;
                case KeywordMatchMode.Partial:
                    dbOp = "CNT";
                    break;
                case KeywordMatchMode.StartsWith:
                    dbOp = "PEQ";
                    break;
            }

            switch (match)
            {
                case SearchQualifierFlags.Tag:
                    // Non-exact tag searches are combined in AND with an NPEQ test against the
                    // Collection system-tag prefix; an exact tag search has no such extra test.
                    if (!exactMatch)
                    {
                        query += StartAnd();
                    }
                    query += StartSelect("Tag", dbOp);
                    query += keywordEscaped;
                    query += EndSelect();
                    if (!exactMatch)
                    {
                        query += StartSelect("Tag", "NPEQ");
                        query += AssetDbHelper.XmlEscape("systag:" + SystemTagsClass.Collection + ":*");
                        query += EndSelect();
                        query += EndAnd();
                    }
                    break;
                case SearchQualifierFlags.Collection:
                    query += StartSelect("Tag", dbOp);
                    // Collection searches query the Tag field for the keyword behind the systag
                    // prefix of the Collection class; prefix and keyword are escaped together.
                    query += AssetDbHelper.XmlEscape("systag:" + SystemTagsClass.Collection + ":" + keyword);
                    query += EndSelect();
                    break;
                case SearchQualifierFlags.SysCollection:
                    query += StartSelect("Tag", dbOp);
                    query += AssetDbHelper.XmlEscape("systag:" + SystemTagsClass.SysCollection + ":" + keyword);
                    query += EndSelect();
                    break;
                case SearchQualifierFlags.FolderName:
                    query += StartSelect("File.Path", dbOp);
                    query += keywordEscaped;
                    query += EndSelect();
                    break;
                case SearchQualifierFlags.FileName:
                    // A file-name search also matches the extension field, with the two selects
                    // joined by OR.
                    query += StartOr();
                    query += StartSelect("Name", dbOp);
                    query += keywordEscaped;
                    query += EndSelect();
                    query += StartSelect("File.Extension", dbOp);
                    query += keywordEscaped;
                    query += EndSelect();
                    query += EndOr();
                    break;
                case SearchQualifierFlags.FileExtension:
                    query += StartSelect("File.Extension", dbOp);
                    query += keywordEscaped;
                    query += EndSelect();
                    break;
                // Rating ignores the match mode and always compares for equality.
                case SearchQualifierFlags.Rating:
                    query += StartSelect("Rating", "EQU");
                    query += keywordEscaped;
                    query += EndSelect();
                    break;
                case SearchQualifierFlags.EffectGroup:
                    query += StartSelect("FX.Path", dbOp);
                    query += keywordEscaped;
                    query += EndSelect();
                    break;
            }
            return query;
        }

        #region XML Helpers

        private string StartAnd()
        {
            return "<AND>";
        }

        private string EndAnd()
        {
            return "</AND>";
        }

        private string StartOr()
        {
            return "<OR>";
        }

        private string EndOr()
        {
            return "</OR>";
        }

        private string StartNot()
        {
            return "<NOT>";
        }

        private string EndNot()
        {
            return "</NOT>";
        }

        /// <summary>
        /// Field and condition are inserted without escaping; every caller in this class passes
        /// fixed names.
        /// </summary>
        private string StartSelect(string field, string condition)
        {
            return "<SELECT FIELD=\"" + field + "\" CONDITION=\"" + condition + "\">";
        }

        private string EndSelect()
        {
            return "</SELECT>";
        }
        #endregion

        #endregion

        #region Private Helpers

        /// <summary>
        /// While false, RaisePropertyChanged raises nothing though setters still update their
        /// fields, and no catch-up event follows when it is set back to true.
        /// </summary>
        public bool NotifyChanges
        {
            get { return _notifyChanges; }
            set { _notifyChanges = value; }
        }

        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null && _notifyChanges)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Replaces the "systemcollections:" group: names ending in '/' become
        /// syscollection:starts: patterns and others syscollection:exact:, joined with OR and
        /// enabled. An empty list leaves the group cleared with its previous enabled flag.
        /// </summary>
        private void SetSysCollectionsTag(IList<string> collectionNames)
        {
            ClearNamedPatternGroup("systemcollections:");
            List<string> patterns = collectionNames.Select(c => c.EndsWith("/") ? "syscollection:starts:\"" + c + "\"" : "syscollection:exact:\"" + c + "\"").ToList();
            if (patterns.Count > 0)
            {
                SetNamedPatternGroup("systemcollections:", patterns, BoolConjunction.Or);
                SetNamedPatternEnabled("systemcollections:", true);
            }
        }

        /// <summary>
        /// Same pattern form for the "collections:" group, but the group is set and enabled even
        /// for an empty list. Example: "Projects/" gives collection:starts:"Projects/" and "Clips"
        /// gives collection:exact:"Clips".
        /// </summary>
        public void SetCollections(IList<string> collectionNames)
        {
            ClearNamedPatternGroup("collections:");
            List<string> patterns = collectionNames.Select(c => c.EndsWith("/") ? "collection:starts:\"" + c + "\"" : "collection:exact:\"" + c + "\"").ToList();
            SetNamedPatternGroup("collections:", patterns, BoolConjunction.Or);
            SetNamedPatternEnabled("collections:", true);
        }

        /// <summary>
        /// Returns the name inside the quotes of the first collection pattern that has one, with
        /// trailing slashes removed, for example collection:starts:"Projects/" gives Projects, or
        /// null when there is none; the read creates an empty "collections:" group if missing.
        /// </summary>
        public string GetFirstCollectionName()
        {
            IEnumerable<string> colls = GetNamedPatterns("collections:");
            foreach (string c in colls)
            {
                string[] parts = c.Split('"');
                if (parts.Length >= 2 && !String.IsNullOrEmpty(parts[1]))
                {
                    return parts[1].TrimEnd('/');
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the "tags:" group from tag names as tag:exact patterns. Any joins them with OR;
        /// NotAny prefixes each with not and keeps AND, so a match must lack every listed tag;
        /// other modes keep AND. NotAny with no names stores the single pattern not tag:* instead.
        /// </summary>
        public void SetTags(IList<string> tagNames, TagFilterMode filterMode)
        {
            BoolConjunction conjunction = BoolConjunction.And;
            List<string> patterns = new List<string>();
            bool not = false;

            switch (filterMode)
            {
                case TagFilterMode.Any:
                    conjunction = BoolConjunction.Or;
                    break;
                case TagFilterMode.NotAny:
                    if (tagNames.Count > 0)
                    {
                        not = true;
                    }
                    else // MatchNone & empty => match all untagged
                    {
                        patterns.Add("not tag:*");
                    }
                    break;
            }

            foreach (string t in tagNames)
            {
                patterns.Add((not ? "not " : "") + "tag:exact:\"" + t + "\"");
            }

            // Only patterns and conjunction change; the group's enabled flag is left as it was.
            SetNamedPatternGroup("tags:", patterns, conjunction);
        }

        #endregion

        #region Member Variables
        // Filter values
        private AssetTypeSet _mediaTypeMask = new AssetTypeSet();
        private bool _isMediaTypeMaskEnabled = true;
        private int _rating = 0;
        private RatingMode _ratingMode = RatingMode.GreaterOrEqual;
        private bool _isRatingModifiable = true;
        private bool _isS3DContent;
        private DbEffectTypeFlags _effectFlags = DbEffectTypeFlags.None;

        private string _searchPattern;
        /// <summary>
        /// Lower-cased copy kept in step by the SearchPattern setter; BuildXmlQuery reads only this
        /// one.
        /// </summary>
        private string _lcSearchPattern;
        private BoolConjunction _searchPatternFlags = BoolConjunction.And;
        /// <summary>
        /// Default targets for keywords whose token names no target qualifier;
        /// KeywordQualifierFlags never sets it to None.
        /// </summary>
        private SearchQualifierFlags _defaultKeywordQualifierFlags = SearchQualifierFlags.Tag | SearchQualifierFlags.FileName | SearchQualifierFlags.FolderName | SearchQualifierFlags.Collection;

        private DateTime _startDate;
        private DateTime _endDate;
        private bool _isDateRangeEnabled = true;
        /// <summary>
        /// True when the matching date has non-zero ticks; set by the date setters and copied
        /// directly by CopyFrom.
        /// </summary>
        private bool _isStartDateSet;
        private bool _isEndDateSet;
        private bool _isDateRangeApplied;

        private DbRecordStatusFlags _excludedStatusFlags;
        private DbRecordStatusFlags _requiredStatusFlags;
        private Dictionary<uint, DbRecordStatusFlags> _AssetTypeRequiredStatusFlags;
        private Dictionary<uint, DbRecordStatusFlags> _AssetTypeExcludedStatusFlags;

        private Dictionary<string, PatternGroup> _namedPatterns;
        /// <summary>
        /// Last non-empty search-text sub-query, reused when the current text fails to parse; read
        /// and written only inside BuildXmlQuery under _queryLock.
        /// </summary>
        private string _prevPatternSubQuery;
        /// <summary>
        /// One parser per filter; its DefaultOperator is changed on each BuildFileNameAndTagQuery
        /// call, which runs during the locked query build.
        /// </summary>
        private SearchExpressionParser _parser = new SearchExpressionParser();
        private bool _notifyChanges = true;

        /// <summary>
        /// Guards filter fields and named groups against a concurrent XmlQuery build.
        /// </summary>
        private object _queryLock = new object();

        private string[] _keywords;

        // When true, the filter will not store its content in persistent settings
        // (and therefor in FilterNode, so cannot be stored as filter in the DB)
        private bool _isTransient;

        // This is the record id of the parent 'Scenes' filter. It's non-zero
        // if this filter is going to be used to show the subclips of the translated
        // scene ('Scenes View' mode)
        private uint _scenesViewMasterId = DbRecord.InvalidId;

        /// <summary>
        /// Set once by the static constructor and shared by all filters; when null,
        /// ReadFromSettings and WriteToSettings return at once.
        /// </summary>
        private static ISettings _settings;
        /// <summary>
        /// Cached id of the Filter asset type, shared by all instances; 0 means not yet looked up.
        /// </summary>
        private static uint _filterAssetType;
        /// <summary>
        /// Built by the first constructor call from the registry and shared by all instances
        /// afterwards.
        /// </summary>
        private static AssetTypeSet _excludeMediaTypeMask;
        #endregion

        #region Qualifier support
        // Mapping from query string qualifiers to flags
        private static readonly Dictionary<string, SearchQualifierFlags> _qualifierMap;

        // Build reverse mapping flags -> strings
        private static readonly Dictionary<SearchQualifierFlags, string> _revQualifierMap;

        // Build mapping qualifier strings -> enums
        static AssetFilter()
        {
            // Keys are lower case to match the lower-cased search text they are compared with.
            _qualifierMap = new Dictionary<string, SearchQualifierFlags>();
            _qualifierMap["file"] = SearchQualifierFlags.FileName;
            _qualifierMap["ext"] = SearchQualifierFlags.FileExtension;
            _qualifierMap["folder"] = SearchQualifierFlags.FolderName;
            _qualifierMap["tag"] = SearchQualifierFlags.Tag;
            _qualifierMap["collection"] = SearchQualifierFlags.Collection;
            _qualifierMap["rating"] = SearchQualifierFlags.Rating;
            // effectgroup also carries Hidden, which keeps it out of the Qualifiers list while it
            // still parses as a qualifier.
            _qualifierMap["effectgroup"] = SearchQualifierFlags.EffectGroup | SearchQualifierFlags.Hidden;
            _qualifierMap["exact"] = SearchQualifierFlags.Exact;
            _qualifierMap["starts"] = SearchQualifierFlags.StartsWith;
            _qualifierMap["syscollection"] = SearchQualifierFlags.SysCollection;

            // The reverse map is keyed by each entry's full flag value, so effectgroup is found
            // only under EffectGroup | Hidden; all values differ, so no entry overwrites another.
            _revQualifierMap = new Dictionary<SearchQualifierFlags, string>();
            foreach (KeyValuePair<string, SearchQualifierFlags> kp in _qualifierMap)
            {
                _revQualifierMap[kp.Value] = kp.Key;
            }

            // If this yields null, every ReadFromSettings and WriteToSettings call returns without
            // doing anything.
            _settings = PublicInterface.Get<ISettings>();
        }

        #endregion

        #region SplitMode enum

        /// <summary>
        /// Passed by callers to tell search text (SplitWords) from stored patterns (DontSplit).
        /// </summary>
        private enum SplitMode
        {
            DontSplit,
            SplitWords
        }

        #endregion SplitMode enum

        #region PatternGroup class

        // Helper class which holds a number of patterns with a common conjunction
        [Serializable]
        private class PatternGroup
        {
            /// <summary>
            /// Patterns of one group, joined by Conjunction when the group yields several non-empty
            /// sub-queries; a disabled group contributes nothing to the query.
            /// </summary>
            public IList<string> Patterns;
            public BoolConjunction Conjunction;
            public bool IsEnabled;

            /// <summary>
            /// Reads the keys written by ToDictionaryString; missing keys give an empty list, Or
            /// and enabled, the same defaults as the parameterless constructor.
            /// </summary>
            public PatternGroup(DictionaryString dictString)
            {
                Patterns = dictString.GetStringList("Patterns", new List<string>());
                Conjunction = (BoolConjunction)dictString.GetInt("Conjunction", (int)BoolConjunction.Or);
                IsEnabled = dictString.GetBool("Enabled", true);
            }

            public PatternGroup()
            {
                Patterns = new List<string>();
                Conjunction = BoolConjunction.Or;
                IsEnabled = true;
            }

            /// <summary>
            /// Copies the list, so the clone's patterns can change without touching the original;
            /// CopyFrom relies on this for its deep clone.
            /// </summary>
            public PatternGroup(PatternGroup other)
            {
                Patterns = new List<string>(other.Patterns);
                Conjunction = other.Conjunction;
                IsEnabled = other.IsEnabled;
            }

            /// <summary>
            /// Writes the three keys the DictionaryString constructor reads back, so a group
            /// round-trips through settings unchanged.
            /// </summary>
            public void ToDictionaryString(DictionaryString dictString)
            {
                dictString.AddStringList("Patterns", Patterns);
                dictString.AddInt("Conjunction", (int)Conjunction);
                dictString.AddBool("Enabled", IsEnabled);
            }
        }
        #endregion
    }
}
