namespace NGStudio.Tests
{
    using System;
    using System.IO;
    using Braveren.AppFramework;
    using Xunit;

    /// <summary>
    /// The framework core that the extenders share: the registry of implementing classes.
    /// </summary>
    public class FrameworkCoreTests
    {
        interface IPublishedModel { }
        class PublishedModel : IPublishedModel { }
        interface INeverPublishedModel { }

        /// <summary>
        /// An extender publishes its model class; every editor then gets a model of its own.
        /// </summary>
        [Fact]
        public void PublishedClassGivesANewInstanceEachTime()
        {
            ClassTypeImplementingInterface.Publish<IPublishedModel>(typeof(PublishedModel));

            Type found;
            Assert.True(ClassTypeImplementingInterface.Find<IPublishedModel>(out found));
            Assert.Equal(typeof(PublishedModel), found);
            var first = ClassTypeImplementingInterface.CreateInstance<IPublishedModel>();
            var second = ClassTypeImplementingInterface.CreateInstance<IPublishedModel>();
            Assert.IsType<PublishedModel>(first);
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
