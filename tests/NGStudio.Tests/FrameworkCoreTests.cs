namespace NGStudio.Tests
{
    using System;
    using System.IO;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.Util;
    using Xunit;

    /// <summary>
    /// The framework core that the extenders share: the registry of implementing classes.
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
            host.ShutDown();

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
    }
}
