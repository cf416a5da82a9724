// Stand-in for the native media engine, which is outside this code: its effect compositions (FX
// collection documents). A composition is a list of effects copied from a source's (their settings,
// SourceEffects.cs) whose root object is that list. The document manager makes one of the effects
// the editor chose, saves it into a file of its own (the stand-in writes the list as it holds it),
// and opens it again from the file of its library record (an "EffectComposition" record, which the
// library imports); the effect commands add its effects to a clip (EffectCommands.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class EffectCompositionDocument : EngineDocument
    {
        public const string AssetType = "EffectComposition";

        private readonly string _file;
        private readonly EffectList _effects;

        public EffectCompositionDocument(uint documentId, string file, EffectList effects)
            : base(documentId)
        {
            _file = file;
            _effects = effects;
            RootObject = new StandInEffects(new ObjectIdentifier(documentId, 1), effects);
        }

        public override string Name { get { return _file == null ? "Effects" : Path.GetFileName(_file); } }
        public override string FileName { get { return _file; } }

        /// <summary>
        /// A list of copies of the effects (their settings for the kinds of media they work on).
        /// </summary>
        internal static EffectList Of(IEnumerable<IEffect> effects)
        {
            EffectList list = new EffectList();
            foreach (IEffect effect in effects)
            {
                SourceCategories categories = effect.Categories;
                IOperatorProperty property = effect.GetProperty((categories & SourceCategories.Video) != 0 ? SourceCategories.Video : SourceCategories.Audio);
                if (property != null)
                    list.Items.Add(new EffectState { Number = Parts.EffectNumber((uint)list.Items.Count + 1), Categories = categories, Property = EffectProperty.Of(property) });
            }
            return list;
        }

        /// <summary>
        /// Writes the effects into the file (over one that is there only when asked to).
        /// </summary>
        internal bool Save(string filePath, bool overwrite)
        {
            if (File.Exists(filePath) && !overwrite)
                return false;
            using (FileStream stream = File.Create(filePath))
                new BinaryFormatter().Serialize(stream, _effects);
            return true;
        }

        /// <summary>
        /// The effects of the composition that the library record names; null for a record that
        /// is no composition, or whose file holds none.
        /// </summary>
        internal static EffectList Read(Guid dbRecord)
        {
            IDbObject item = PublicInterface.Get<IAssetDbQuery>().GetDbObject(dbRecord);
            DbFileRecord record = item == null ? null : item.Record as DbFileRecord;
            if (record == null || record.AssetType != PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(AssetType))
                return null;
            try
            {
                using (FileStream stream = File.OpenRead(record.FullPath))
                    return new BinaryFormatter().Deserialize(stream) as EffectList;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is SerializationException)
            {
                return null;
            }
        }

        /// <summary>
        /// The id of a new document of the composition of the record; uint.MaxValue when the
        /// record opens none.
        /// </summary>
        internal static uint Open(Guid dbRecord)
        {
            EffectList effects = Read(dbRecord);
            IDbObject item = effects == null ? null : PublicInterface.Get<IAssetDbQuery>().GetDbObject(dbRecord);
            return item == null ? uint.MaxValue : DocumentManager.Add(id => new EffectCompositionDocument(id, ((DbFileRecord)item.Record).FullPath, effects)).DocumentId;
        }
    }
}
