namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Braveren.AppFramework;
    using Braveren.TaltaNia.AssetDb;
    using EngineStandIn;
    using Xunit;

    /// <summary>
    /// The tests that start the engine's extender: each publishes a fresh engine, so they don't
    /// run beside other tests.
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    [Collection("Engine")]
    public class AssetDbTests
    {
        private readonly IAssetDb _db;
        private readonly IAssetDbQuery _query;
        private readonly IAssetTypeRegistry _types;

        public AssetDbTests()
        {
            Assert.Equal(ExtenderRegistration.Error.NoError, new EngineRegistration().Init());
            _db = PublicInterface.Get<IAssetDb>();
            _query = PublicInterface.Get<IAssetDbQuery>();
            _types = PublicInterface.Get<IAssetTypeRegistry>();
        }

        private static string Select(string field, string condition, object value)
        {
            return "<SELECT FIELD=\"" + field + "\" CONDITION=\"" + condition + "\">" + value + "</SELECT>";
        }

        [Fact]
        public void File_record_is_found_goes_offline_when_its_file_goes_and_its_sub_record_finds_it()
        {
            List<AssetDbChangedAction> changes = new List<AssetDbChangedAction>();
            _query.AssetDbChanged += (sender, e) => changes.Add(e.Action);
            string dir = Path.Combine(Path.GetTempPath(), "assetdb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "clip.mp4");
            File.WriteAllText(path, "frames");

            DbFileRecord record = new DbFileRecord(_types.GetTypeIdByName("Video"), path);
            Assert.True(_query.IsRunning);
            Assert.True(_db.AddRecord(record));
            DbSubRecord scene = new DbSubRecord(record.AssetType, record.Guid, new[] { 1 });
            Assert.True(_db.AddRecord(scene));

            uint id;
            Assert.True(_query.FindRecord(new DbFileRecordKeyPattern(path), out id));
            Assert.Equal(record.Id, id);
            Assert.Equal(new List<uint> { scene.Id }, _query.FindSubRecords(id));
            DbFileRecord stored = (DbFileRecord)((DbSubRecord)_query.GetDbObject(scene.Id).Record).SuperRecord;
            Assert.Equal("clip.mp4", stored.DisplayName);

            Directory.Delete(dir, true);
            stored.UpdateOfflineStatus();
            Assert.Equal(new List<uint> { id }, _query.Query(Select("Status", "TST", 1)));
            Assert.True(_db.RemoveRecord(id));
            Assert.Null(_query.GetDbObject(id));
            Assert.False(_query.FindRecord(new DbFileRecordKeyPattern(path), out id));
            Assert.Equal(new List<AssetDbChangedAction> { AssetDbChangedAction.RecordAdded, AssetDbChangedAction.RecordAdded, AssetDbChangedAction.RecordChanged, AssetDbChangedAction.Offline, AssetDbChangedAction.RecordDeleted }, changes);
        }
    }
}
