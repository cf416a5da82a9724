namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetWatcherService;
    using Xunit;

    /// <summary>
    /// The framework core that the extenders share: the registry of implementing classes, and the
    /// program's settings.
    /// </summary>
    public class FrameworkCoreTests
    {
        interface INeverPublishedModel { }

        /// <summary>
        /// An extender publishes its model class (here the editors' player, as the program's start
        /// joins BasePlayerRegistration); every editor then gets a model of its own.
        /// </summary>
        [Fact]
        public void PublishedClassGivesANewInstanceEachTime()
        {
            ExtenderHost host = new ExtenderHost();
            host.Start(TestSetup.ExtendersOf("Braveren.NGStudio.EditorComponents.Util.BasePlayerRegistration,"));
            TestSetup.ShutDown(host);

            Type found;
            Assert.True(ClassTypeImplementingInterface.Find<IBasePlayerModel>(out found));
            Assert.Equal(typeof(BasePlayerModel), found);
            var first = ClassTypeImplementingInterface.CreateInstance<IBasePlayerModel>();
            var second = ClassTypeImplementingInterface.CreateInstance<IBasePlayerModel>();
            Assert.IsType<BasePlayerModel>(first);
            Assert.NotSame(first, second);
        }

        [Fact]
        public void UnpublishedInterfaceIsNotFoundAndCreatesNothing()
        {
            Type found;
            Assert.False(ClassTypeImplementingInterface.Find<INeverPublishedModel>(out found));
            Assert.Null(found);
            Assert.Null(ClassTypeImplementingInterface.CreateInstance<INeverPublishedModel>());
        }

        /// <summary>
        /// The engine's standard rates count the frames of its standard frame lengths per second:
        /// NTSC about 29.97, PAL 25.
        /// </summary>
        [Fact]
        public void StandardRatesGiveOneFramePerFrameLength()
        {
            Assert.Equal(29.97, Rate.NTSC.Frequency, 2);
            Assert.Equal(1.0, Rate.NTSC.Frequency * FrameLength.GetFrameLength(FrameLength.FrameLengthType.NTSC), 9);
            Assert.Equal(1.0, Rate.PAL.Frequency * FrameLength.GetFrameLength(FrameLength.FrameLengthType.PAL), 9);
        }

        /// <summary>
        /// Video formats that are equal (their pixel aspects within the tolerance, or one aspect not
        /// given) are one key of a hashed set.
        /// </summary>
        [Fact]
        public void EqualVideoFormatsAreOneKeyOfAHashedSet()
        {
            MTime frame = 0.04;
            var formats = new HashSet<VideoFormat>();
            foreach (double? aspect in new double?[] { 1.0, 1.000005, null })
                formats.Add(new VideoFormat { PixelX = 720, PixelY = 576, PixelAspect = aspect, FrameLength = frame });
            Assert.Single(formats);
        }

        /// <summary>
        /// A stored object that the settings hold as no text of this build's object (here a plain
        /// path, as another build wrote the watch folders) reads back as its default: the asset
        /// watchers start with no watch folders.
        /// </summary>
        [Fact]
        public void AStoredObjectThatCannotBeReadGivesItsDefault()
        {
            // The dictionary of the settings file as the settings read it (with WPF's XAML reader,
            // which does not load here).
            Settings settings = new Settings(null, null);
            typeof(Settings).GetField("m_UserDictionary", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, new SettingsDictionary { { "watchfolders.folders", @"D:\Video" } });
            PublicInterface.Publish<IStatistics>(new DesktopNS.Statistics());
            PublicInterface.Publish<ISettings>(settings);
            ExtenderHost host = new ExtenderHost();
            try
            {
                host.Start(TestSetup.ExtendersOf(TestSetup.Engine, TestSetup.AssetWatcher));
                Assert.Empty(((IFolderWatcher)PublicInterface.Get<IAssetWatcherService>().GetWatcherByName("watchfolders")).Folders);
            }
            finally
            {
                TestSetup.ShutDown(host);
                PublicInterface.Revoke(settings);
            }
        }
    }
}
