/*
 * Defines browser filtering data: AssetTypeSet, a named set of unsigned asset type IDs that can
 * round-trip through binary serialization or an AF.DictionaryString, and CustomFilterDescription,
 * which pairs such a set with CustomFilterUiHints and record status flags. Alongside these are
 * string constants for filter preset and pattern group names, the ItemAction menu entry record and
 * a TagList holder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BraverenAssetDb = Braveren.TaltaNia.AssetDb;
using AF = Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Duplicate IDs collapse because the base is a HashSet: new AssetTypeSet(3, 3, 7) holds two
    /// IDs.
    /// </summary>
    [Serializable]
    public class AssetTypeSet : HashSet<UInt32>
    {
        /// <summary>
        /// Deserialization constructor; the base restores the IDs, then Name is read separately.
        /// </summary>
        public AssetTypeSet(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Any failure reading Name, such as data written without that entry, is swallowed and
            // leaves Name null.
            try
            {
                Name = info.GetString("Name");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads the same "Name" and "Ids" keys that ToDictionaryString writes; a missing name
        /// becomes an empty string and missing IDs an empty set.
        /// </summary>
        public static AssetTypeSet FromDictionaryString(AF.DictionaryString dictString)
        {
            IList<UInt32> ids = dictString.GetUIntList("Ids", new List<UInt32>());
            AssetTypeSet newSet = new AssetTypeSet(dictString.GetString("Name", ""), ids);

            return newSet;
        }

        /// <summary>
        /// With no arguments this yields an empty set whose Name is null.
        /// </summary>
        public AssetTypeSet(params uint[] ids)
        {
            foreach (UInt32 id in ids)
            {
                Add(id);
            }
        }

        public AssetTypeSet(IEnumerable<UInt32> ids)
        {
            foreach (UInt32 id in ids)
            {
                Add(id);
            }
        }

        public AssetTypeSet(string name, params uint[] ids)
            : this(ids)
        {
            Name = name;
        }

        public AssetTypeSet(string name, IEnumerable<UInt32> ids)
            : this(ids)
        {
            Name = name;
        }

        public AssetTypeSet(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Adds Name after the base data so the deserialization constructor can read it back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Name", Name);
        }

		public string Name { get; private set; }

        /// <summary>
        /// Writes into the caller's dictionary rather than returning a new one; the set itself is
        /// passed as the ID list.
        /// </summary>
        public void ToDictionaryString(AF.DictionaryString dictString)
        {
            dictString.AddString("Name", Name);
            dictString.AddList("Ids", this);
        }
    }

    public class ViewFilterPresetNames
    {
        public const string Default = "Default";
        public const string Collections = "Collections";
        public const string Folders = "Folders";
    }

    /// <summary>
    /// Every value ends with a colon; Folders is singular "folder:", while the collection groups
    /// are plural.
    /// </summary>
    public class ViewFilterPatternGroupNames
    {
        public const string Tags = "tags:";
        public const string Collections = "collections:";
        public const string Folders = "folder:";
        public const string FileExtensions = "ext:";
        public const string EffectGroup = "effectgroup:";
        public const string SystemCollections = "systemcollections:";
    }    

    public class ItemAction
    {
        public object Tag;
        public string Label;
        /// <summary>
        /// The only member with a non-default initial value; every other field starts false, zero
        /// or null.
        /// </summary>
        public bool IsEnabled = true;
        public bool IsAvailableInScenesView;
        public bool IsChecked;
        public ItemActionFlags Flags;
        public double Position;
        public bool IsSeparator;
        public ItemActionCallback ActionCallback;
        public CreateItemActionsCallback CreateActionsCallback;
        public AssetTypeSet AppliedAssetTypes;
        public ILinkedToolTip LinkedTooltipInfoHolder;
    }

    public class TagList
    {
        public string SystemTagClassId;
        public List<string> Tags;
    }

    public class CustomFilterUiHints
    {
        public enum MainGroup
        {
            Projects,
            CreativeElements,
            AllMedia,
        }

        /// <summary>
        /// Shorthand that files the filter under MainGroup.CreativeElements with no linked tooltip
        /// holder.
        /// </summary>
        public CustomFilterUiHints(string label, string iconGeometryResourceKey, string tooltipCaption, string tooltipContent)
            : this(label, iconGeometryResourceKey, tooltipCaption, tooltipContent, MainGroup.CreativeElements)
        {
        }

        public CustomFilterUiHints(string label, string iconGeometryResourceKey, string tooltipCaption, string tooltipContent, MainGroup parent = MainGroup.CreativeElements, ILinkedToolTip linkedTooltipHolder = null)
        {
            Label = label;
            IconGeometryResourceKey = iconGeometryResourceKey;
            TooltipCaption = tooltipCaption;
            TooltipContent = tooltipContent;
            ParentGroup = parent;

            // A given holder is changed in place: an empty or null caption or content is filled
            // from this filter's tooltip text, while non-empty values are kept. Without a holder,
            // LinkedTooltipHolder stays null.
            if (linkedTooltipHolder != null)
            {
                if (string.IsNullOrEmpty(linkedTooltipHolder.LinkedTooltipCaption))
                {
                    linkedTooltipHolder.LinkedTooltipCaption = tooltipCaption;
                }

                if (string.IsNullOrEmpty(linkedTooltipHolder.LinkedTooltipContent))
                {
                    linkedTooltipHolder.LinkedTooltipContent = tooltipContent;
                }

                LinkedTooltipHolder = linkedTooltipHolder;
            }
        }

		public string Label { get; private set; }

		public string TooltipCaption { get; private set; }

		public string TooltipContent { get; private set; }

		public ILinkedToolTip LinkedTooltipHolder { get; private set; }

		public string IconGeometryResourceKey { get; private set; }

        public MainGroup ParentGroup { get; private set; }
    }

    public class CustomFilterDescription
    {
        public CustomFilterDescription(AssetTypeSet assetTypes, CustomFilterUiHints uiHints)
        {
            AssetTypes = assetTypes;
            UiHints = uiHints;
        }

        public CustomFilterDescription(AssetTypeSet assetTypes, BraverenAssetDb.DbRecordStatusFlags recordFlags, CustomFilterUiHints uiHints) : this(assetTypes, uiHints)
        {
            RecordFlags = recordFlags;
        }

        /// <summary>
        /// A null left operand equals only a null right operand; otherwise the comparison is
        /// delegated to Equals.
        /// </summary>
        public static bool operator ==(CustomFilterDescription desc1, CustomFilterDescription desc2)
        {
            if (ReferenceEquals(desc1, null))
                return ReferenceEquals(desc2, null);
            return desc1.Equals(desc2);
        }
        public static bool operator !=(CustomFilterDescription desc1, CustomFilterDescription desc2)
        {
            if (ReferenceEquals(desc1, null))
                return !ReferenceEquals(desc2, null);
            return !desc1.Equals(desc2);
        }

        public override bool Equals(object obj)
        {
            CustomFilterDescription desc = obj as CustomFilterDescription;
            if (ReferenceEquals(desc, null))
                return false;

            // Compares AssetTypes and UiHints with ==, which neither type overloads. Two
            // descriptions are therefore equal only when they share the same set and hints
            // instances. Record flags, excluded flags and the per-type dictionaries are ignored.
            return (AssetTypes == desc.AssetTypes) && (UiHints == desc.UiHints);
        }
        public override int GetHashCode()
        {
            return AssetTypes.GetHashCode() ^ UiHints.GetHashCode();
        }

		public AssetTypeSet AssetTypes { get; private set; }
		public CustomFilterUiHints UiHints { get; private set; }
		public BraverenAssetDb.DbRecordStatusFlags RecordFlags { get; private set; }
        /// <summary>
        /// Unlike RecordFlags, these flags and the two per-type dictionaries below have public
        /// setters and no initial value, so the dictionaries may be null.
        /// </summary>
        public BraverenAssetDb.DbRecordStatusFlags ExcludedRecordFlags { get; set; }

        public System.Collections.Generic.Dictionary<uint, BraverenAssetDb.DbRecordStatusFlags> AssetTypeRequiredStatusFlags { get; set; }
        public System.Collections.Generic.Dictionary<uint, BraverenAssetDb.DbRecordStatusFlags> AssetTypeExcludedStatusFlags { get; set; }
    }
}
