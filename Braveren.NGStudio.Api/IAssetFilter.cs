/*
 * Describes the state of an asset filter. It holds keyword and qualifier lists, media-type,
 * rating, effect and status-flag criteria, a search pattern with its conjunction, a date range,
 * named pattern groups, collections and tags. A filter can be read from and written to settings,
 * copied from another filter, and rendered as an XML query string. It raises PropertyChanged for
 * observers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{

    /// <summary>
    /// Takes only the changed property's name: the shape of a PropertyChanged notification without
    /// sender or event arguments.
    /// </summary>
    public delegate void NotifyPropertyChanged(string propertyName);

    /// <summary>
    /// Or is zero, so it is the default conjunction.
    /// </summary>
    public enum BoolConjunction
    {
        Or = 0,
        And = 1
    }

    /// <summary>
    /// Modified and Created take 0 and 1 in order, so Modified is the default.
    /// </summary>
    public enum DateRangeFilterMode
    {
        Modified,
        Created
    }

    public interface IAssetFilter : INotifyPropertyChanged
    {
        string[] Keywords { get; }
        string[] Qualifiers { get; }

        /// <summary>
        /// The mask and its enabled switch are separate properties, so a mask can stay set while
        /// disabled.
        /// </summary>
        bool IsMediaTypeMaskEnabled { get; set; }
        AssetTypeSet MediaTypeMask { get; set; }

        bool IsRatingModifiable { get; set; }
        int Rating { get; set; }
        RatingMode RatingMode { get; set; }

        bool IsS3DContent { get; set; }

        DbEffectTypeFlags EffectFlags { get; set; }

        DbRecordStatusFlags ExcludedStatusFlags { get; set; }
        DbRecordStatusFlags RequiredStatusFlags { get; set; }

        /// <summary>
        /// Status flags per uint key; as settable dictionaries they can be replaced whole rather
        /// than edited entry by entry.
        /// </summary>
        Dictionary<uint, DbRecordStatusFlags> AssetTypeRequiredStatusFlags { get; set; }
        Dictionary<uint, DbRecordStatusFlags> AssetTypeExcludedStatusFlags { get; set; }

        string SearchPattern { get; set; }
        BoolConjunction SearchPatternFlags { get; set; }

        SearchQualifierFlags KeywordQualifierFlags { get; set; }

        /// <summary>
        /// IsDateRangeEnabled and IsDateRangeApplied are separate flags, and DateRangeMode picks
        /// whether StartDate and EndDate apply to modified or created dates.
        /// </summary>
        bool IsDateRangeEnabled { get; set; }
        bool IsDateRangeApplied { get; set; }
        DateRangeFilterMode DateRangeMode { get; set; }
        System.DateTime StartDate { get; set; }
        System.DateTime EndDate { get; set; }

        bool NotifyChanges { get; set; }

        bool IsTransient { get; set; }

        uint ScenesViewMasterRecordId { get; set; }
        /// <summary>
        /// Settings are addressed by a category name plus a filter name, so one category can hold
        /// several filters.
        /// </summary>
        void ReadFromSettings(string categoryName, string filterName);
        void WriteToSettings(string categoryName, string filterName);

        void CopyFrom(IAssetFilter srcFilter);

        /// <summary>
        /// Named pattern groups are keyed by name, and each has its own patterns, conjunction and
        /// enabled state, apart from SearchPattern.
        /// </summary>
        void AddToNamedPatternGroup(string name, string pattern);
        BoolConjunction GetNamedPatternConjunction(string name);
        void SetNamedPatternConjunction(string name, BoolConjunction c);
        void RemoveNamedPatternGroup(string name);
        void ClearNamedPatternGroup(string name);
        bool HasNamedPatterns(string groupName);
        IEnumerable<string> GetNamedPatterns(string groupName);
        /// <summary>
        /// Sets a group's patterns and conjunction in one call, instead of AddToNamedPatternGroup
        /// followed by SetNamedPatternConjunction.
        /// </summary>
        void SetNamedPatternGroup(string name, IEnumerable<string> patterns, BoolConjunction patternConjunction);
        void SetNamedPatternEnabled(string name, bool enabled);
        bool GetNamedPatternEnabled(string name);

        void ClearGroupFilters();
        void ClearSearchFilters();
        string XmlQuery { get; }


        void SetCollections(IList<string> collectionNames);
        string GetFirstCollectionName();

        /// <summary>
        /// The TagFilterMode argument sets how the listed tags are matched.
        /// </summary>
        void SetTags(IList<string> tagNames, TagFilterMode filterMode);
    }
}
