/*
 * Checks that a first start with no saved data shows zeroed notes, a 15-diamond header and the
 * first numbered song, and logs no errors.
 */
using Xunit;

namespace Tests
{
    public class LaunchTests : HostTest
    {
        [Fact]
        public void FirstStartShowsTheSeededSongList()
        {
            var screen = Start().Run("show");
            Assert.Contains("Menu/Canvas/Header/Notes: 0", screen);
            Assert.Contains("Menu/Canvas/Header/Diamonds: 15", screen);
            Assert.Contains("Menu/Canvas/PanelHome/List/SongItem[0]/ItemListPrefab/Number: 1", screen);
            Assert.DoesNotContain("error:", screen);
        }
    }
}
