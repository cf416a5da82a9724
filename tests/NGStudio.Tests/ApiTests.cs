namespace NGStudio.Tests
{
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Xunit;

    /// <summary>
    /// The rules of the studio API's own logic: an asset type set kept in the settings string of
    /// a library filter.
    /// </summary>
    public class ApiTests
    {
        /// <summary>
        /// The filter writes the set into a level 1 DictionaryString and stores that string as one
        /// value of its own; the set must come back whole, separators in its name included.
        /// </summary>
        [Fact]
        public void AssetTypeSetSurvivesTheFilterSettingsString()
        {
            var set = new AssetTypeSet("Photos; video=1,2", 3u, 17u, 42u);
            var inner = new DictionaryString(1);
            set.ToDictionaryString(inner);
            var outer = new DictionaryString();
            outer.AddString("MediaTypeSet", inner.ToString());
            outer.AddInt("Rating", 4);

            var read = new DictionaryString(outer.ToString());
            var back = AssetTypeSet.FromDictionaryString(new DictionaryString(read.GetString("MediaTypeSet", ""), 1));

            Assert.Equal("Photos; video=1,2", back.Name);
            Assert.True(back.SetEquals(new uint[] { 3, 17, 42 }));
            Assert.Equal(4, read.GetInt("Rating", 0));
        }

        [Fact]
        public void AssetTypeSetFromMissingOrBrokenSettingsIsEmpty()
        {
            var empty = AssetTypeSet.FromDictionaryString(new DictionaryString("", 1));
            Assert.Equal("", empty.Name);
            Assert.Empty(empty);

            var broken = new DictionaryString(1);
            broken.AddString("Ids", "3+x");
            Assert.Empty(AssetTypeSet.FromDictionaryString(new DictionaryString(broken.ToString(), 1)));
        }
    }
}
