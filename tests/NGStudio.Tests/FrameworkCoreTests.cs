namespace NGStudio.Tests
{
    using System;
    using System.IO;
    using Braveren.AppFramework;
    using Xunit;

    /// <summary>
    /// The framework core that the extenders share: the registry of implementing classes and the
    /// unique file names of new documents.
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

        [Fact]
        public void AutonameFileNumbersTakenNamesAndRemembersUsedOnes()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string movie = Path.Combine(folder, "Movie.axp");
                Assert.Equal(movie, FileUtil.AutonameFile(movie));

                File.WriteAllText(movie, "");
                Assert.Equal(Path.Combine(folder, "Movie(1).axp"), FileUtil.AutonameFile(movie));
                Assert.Equal(Path.Combine(folder, "Movie_1.axp"), FileUtil.AutonameFile(movie, "_{0}"));

                // A name handed out as used counts as taken before its file exists.
                Assert.Equal(Path.Combine(folder, "Movie(1).axp"), FileUtil.AutonameFile(movie, true));
                Assert.Equal(Path.Combine(folder, "Movie(2).axp"), FileUtil.AutonameFile(movie));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void EmptyOrRelativeFolderIsNoValidDrivePath()
        {
            Assert.False(FileUtil.IsDrivePathValid(""));
            Assert.False(FileUtil.IsDrivePathValid(null));
            Assert.False(FileUtil.IsDrivePathValid("Videos"));
        }
    }
}
