/*
 * Checks that a file record in the asset database takes its display name from its file and is
 * marked offline once that file is deleted. Each test instance starts the engine's extenders, gets
 * the database and type registry from PublicInterface, and shuts the host down in Dispose.
 */
namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Braveren.AppFramework;
    using Braveren.TaltaNia.AssetDb;
    using Xunit;

    /// <summary>
    /// The tests that start the engine's extender: each start opens the one engine's database
    /// empty, so they don't run beside other tests.
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    [Collection("Engine")]
    public class AssetDbTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly IAssetDb _db;
        private readonly IAssetTypeRegistry _types;

        public AssetDbTests()
        {
            // Start must come first, because the two PublicInterface.Get lookups below come after
            // it.
            _host.Start(TestSetup.ExtendersOf(TestSetup.Engine));
            _db = PublicInterface.Get<IAssetDb>();
            _types = PublicInterface.Get<IAssetTypeRegistry>();
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
        }

        [Fact]
        public void FileRecordShowsItsFileNameAndGoesOfflineWhenItsFileGoes()
        {
            // A new, uniquely named directory means deleting it removes only this test's file.
            string dir = Path.Combine(Path.GetTempPath(), "assetdb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "clip.mp4");
            // The contents are not real video; this test only asserts on the file's name and
            // offline status.
            File.WriteAllText(path, "frames");
            DbFileRecord record = new DbFileRecord(_types.GetTypeIdByName("Video"), path);
            Assert.True(_db.AddRecord(record));
            Assert.Equal("clip.mp4", record.DisplayName);

            Directory.Delete(dir, true);
            // The test calls this after the deletion and before checking the Offline flag.
            record.UpdateOfflineStatus();
            Assert.Equal(DbRecordStatusFlags.Offline, record.StatusFlags & DbRecordStatusFlags.Offline);
        }
    }
}
