// Stand-in for the native media engine, which is outside this code: its asset type registry.
// It holds the engine's own types (the media file types and the effect types the code looks up by
// name) and the types the extenders register, in memory; ids start at 1, 0 is the invalid id.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class AssetTypeRegistry : IAssetTypeRegistry
    {
        private class AssetType
        {
            public uint Id;
            public string Name;
            public AssetTypeOption Options;
            public Predicate<string> MatchFileName;
            public string Label;
        }

        private readonly List<AssetType> _types = new List<AssetType>();

        public AssetTypeRegistry()
        {
            Reset();
        }

        /// <summary>
        /// The engine's own types only, as at its start.
        /// </summary>
        internal void Reset()
        {
            lock (_types)
                _types.Clear();
            foreach (string name in new[] { "Video", "Audio", "Picture" })
                RegisterAssetType(name, AssetTypeOption.FileAsset | AssetTypeOption.Playable);
            foreach (string name in new[] { "Filter", "Transition", "Title", "DVDMenu", "Montage", "TitleLook", "TitleMotion", "MenuButton", "SmartMovie", "SoundStage", "SoundStageExtUi" })
                RegisterAssetType(name, AssetTypeOption.FxAsset);
            RegisterAssetType(EffectCompositionDocument.AssetType, AssetTypeOption.FileAsset, f => f.EndsWith(".EffectComposition.AXP", StringComparison.OrdinalIgnoreCase));
        }

        public string Description
        {
            get { return "AssetTypeRegistry"; }
        }

        public uint RegisterAssetType(string assetTypeName, AssetTypeOption option)
        {
            return RegisterAssetType(assetTypeName, option, null);
        }

        /// <summary>
        /// A name that is registered already keeps its id and gets the new options and match function.
        /// </summary>
        public uint RegisterAssetType(string assetTypeName, AssetTypeOption option, Predicate<string> matchFileName)
        {
            lock (_types)
            {
                AssetType type = Find(t => t.Name == assetTypeName);
                if (type == null)
                {
                    type = new AssetType { Id = (uint)_types.Count + 1, Name = assetTypeName };
                    _types.Add(type);
                }
                type.Options = option;
                type.MatchFileName = matchFileName;
                return type.Id;
            }
        }

        public uint GetTypeIdByName(string assetTypeName)
        {
            AssetType type = Find(t => t.Name == assetTypeName);
            return type == null ? 0 : type.Id;
        }

        public string GetTypeNameById(uint typeId)
        {
            AssetType type = Find(t => t.Id == typeId);
            return type == null ? null : type.Name;
        }

        public void SetTypeLabel(uint typeId, string label)
        {
            AssetType type = Find(t => t.Id == typeId);
            if (type != null)
                type.Label = label;
        }

        public string GetTypeLabelById(uint typeId)
        {
            AssetType type = Find(t => t.Id == typeId);
            return type == null ? null : type.Label;
        }

        public bool IsFileAsset(uint typeId)
        {
            return Has(typeId, AssetTypeOption.FileAsset);
        }

        public bool IsFxAsset(uint typeId)
        {
            return Has(typeId, AssetTypeOption.FxAsset);
        }

        public bool IsProjectAsset(uint typeId)
        {
            return Has(typeId, AssetTypeOption.ProjectAsset);
        }

        public AssetTypeOption GetAssetTypeOptions(uint typeId)
        {
            AssetType type = Find(t => t.Id == typeId);
            return type == null ? AssetTypeOption.None : type.Options;
        }

        public IEnumerable<uint> AllAssetTypeIds
        {
            get { return Ids(t => true); }
        }

        public IEnumerable<uint> FileAssetTypeIds
        {
            get { return Ids(t => Has(t.Id, AssetTypeOption.FileAsset)); }
        }

        public IEnumerable<uint> FxAssetTypeIds
        {
            get { return Ids(t => Has(t.Id, AssetTypeOption.FxAsset)); }
        }

        public IEnumerable<uint> ProjectAssetTypeIds
        {
            get { return Ids(t => Has(t.Id, AssetTypeOption.ProjectAsset)); }
        }

        public bool IsDocumentAsset(uint typeId)
        {
            return Has(typeId, AssetTypeOption.DocumentAsset);
        }

        public IEnumerable<uint> DocumentAssetTypeIds
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The first type whose match function accepts the file name; 0 when none does.
        /// </summary>
        public uint MatchFileName(string fileName)
        {
            AssetType type = Find(t => t.MatchFileName != null && t.MatchFileName(fileName));
            return type == null ? 0 : type.Id;
        }

        /// <summary>
        /// Whether every bit of the option is set for the type (DocumentAsset holds the FileAsset bit).
        /// </summary>
        private bool Has(uint typeId, AssetTypeOption option)
        {
            return (GetAssetTypeOptions(typeId) & option) == option;
        }

        private AssetType Find(Func<AssetType, bool> match)
        {
            lock (_types)
                return _types.FirstOrDefault(match);
        }

        private List<uint> Ids(Func<AssetType, bool> match)
        {
            lock (_types)
                return _types.Where(match).Select(t => t.Id).ToList();
        }
    }
}
