/*
 * Tests three things: the scrolling list adapter in its own scene, the scene loader's hooks as
 * they appear frame by frame in the log file, and a Storehouse used as a box recycler. Lists keeps
 * only the lines that report what each list shows. LoaderFrames advances the host one frame at a
 * time and collects the loader's newly written log lines. The Storehouse test fills a database of
 * its own, changes it, ships the kept changes to a second database and compares the two.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using Example;
using iBoxDB.LocalServer;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>The scroll buttons, the scene loader and Storehouse.</summary>
    public class ToolsTests : HostTest
    {
        static string Lists(string screen)
        {
            // Keeps only the "Shown" status lines of the two lists, in screen order, joined by
            // newlines so one assert covers both lists.
            return string.Join("\n", screen.Split('\n').Where(l => l.StartsWith("Canvas/") && l.Contains("List/Shown")));
        }

        [Fact]
        public void ScrollButtonsScrollBothListsThenExpandAfterTheScroll()
        {
            var host = Start();
            host.Run("load ScrollScene");
            // At first both lists show from item 0.
            Assert.Contains("from Item 0", Lists(host.Run("wait 0.3")));
            host.Run("click Canvas/Scroll");
            // Scroll takes both lists to item 10 within 1.1 s.
            Assert.Equal("Canvas/VerticalList/Shown: from Item 10\nCanvas/HorizontalList/Shown: from Item 10", Lists(host.Run("wait 1.1")));
            host.Run("click Canvas/ScrollAndExpand");
            Assert.DoesNotContain("expanded", host.Run("wait 0.9") + host.Run("show")); // item 6 on screen, scroll not done
            // ScrollAndExpand moves only the vertical list, to item 6, and expands that item once
            // the scroll ends; the horizontal list stays at item 10.
            Assert.Equal("Canvas/VerticalList/Shown: from Item 6, expanded Item 6\nCanvas/HorizontalList/Shown: from Item 10", Lists(host.Run("wait 0.2")));
        }

        [Fact]
        public void ScrollLeavesAListTooShortForTheLocation()
        {
            var host = Start();
            host.Run("load ScrollScene");
            host.Run("wait 0.3");
            // RemoveRange(8, 12) drops items 8 through 19. With no item 10, the horizontal list
            // stays at item 0 while the vertical one still scrolls.
            Host.Find("Canvas/HorizontalList").GetComponent<ScrollRectItemsAdapterExample>().Data.RemoveRange(8, 12);
            host.Run("click Canvas/Scroll");
            Assert.Equal("Canvas/VerticalList/Shown: from Item 10\nCanvas/HorizontalList/Shown: from Item 0", Lists(host.Run("wait 1.1")));
        }

        /// <summary>The loader's lines in the log, one entry per frame that wrote any.</summary>
        List<string> LoaderFrames(Host host, int frames)
        {
            var log = Path.Combine(dataDir, "log.txt");
            var result = new List<string>();
            // Lines already in the log are skipped, so only lines written during these frames
            // count.
            int seen = File.ReadAllLines(log).Length;
            for (int i = 0; i < frames; i++)
            {
                host.Run("show");
                var lines = File.ReadAllLines(log);
                var mine = lines.Skip(seen).Where(l => l.Contains("SceneLoader")).ToList();
                seen = lines.Length;
                // 12 is the length of "SceneLoader " including its space, so each entry keeps only
                // what follows it. Several lines written in one frame are joined with " + ", and
                // frames that wrote none are left out.
                if (mine.Count > 0) result.Add(string.Join(" + ", mine.Select(l => l.Substring(l.IndexOf("SceneLoader ") + 12))));
            }
            return result;
        }

        [Fact]
        public void LoadRunsTheLoaderHooksInOrderOneStatePerFrame()
        {
            var host = Start();
            host.Run("load ScrollScene");
            // Each hook state must appear in its own frame and in this order; a joined entry or a
            // missing state breaks the list.
            Assert.Equal(new[] { "close MenuScene", "preload ScrollScene", "load ScrollScene 0.3", "load ScrollScene 0.6",
                "load ScrollScene 0.90000004", "unload MenuScene", "postload ScrollScene", "running ScrollScene" }, LoaderFrames(host, 15));
            Assert.StartsWith("scene ScrollScene", host.Run("show"));
        }

        [Fact]
        public void ARepeatedRequestForThePendingSceneIsIgnored()
        {
            var host = Start();
            host.Run("load ScrollScene");
            host.Run("load ScrollScene");
            var loader = UnityEngine.EngineHost.Roots.Single(g => g.name == "SceneLoader").GetComponent<SceneLoader>();
            // A third request, made directly with a parameter, is dropped too, so no parameters
            // are taken.
            loader.SwitchScene("ScrollScene", "again");
            Assert.Empty(loader.CurrentSceneParams);
            var frames = LoaderFrames(host, 15);
            // A single preload shows the load ran only once.
            Assert.Single(frames, f => f.StartsWith("preload"));
            Assert.Equal("running ScrollScene", frames.Last());
            host.Run("load ScrollScene");
            // Once the scene is running, a request for it writes nothing.
            Assert.Empty(LoaderFrames(host, 5));
        }

        [Fact]
        public void ASwitchMadeWhileAnotherSceneLoadsFollowsIt()
        {
            var host = Start();
            host.Run("load ScrollScene");
            LoaderFrames(host, 3);
            host.Run("load MenuScene");
            var frames = LoaderFrames(host, 30);
            // The later request makes the loader close the scene it was bringing in and end up
            // running MenuScene.
            Assert.Contains("close ScrollScene", frames);
            Assert.Equal("running MenuScene", frames.Last());
            Assert.StartsWith("scene MenuScene", host.Run("show"));
        }

        static List<SongInfo> Songs(DB db)
        {
            // Ordering by songId makes both databases list their rows alike for the JSON
            // comparison.
            using (var c = db.Open().Cube())
                return c.Select<SongInfo>("from SongInfo order by songId asc").ToList();
        }

        [Fact]
        public void StorehouseShipsTheSongTableChangesToASecondDatabase()
        {
            Start(); // the first start seeds the song table through DatabaseHelper
            var helper = DatabaseHelper.getInstance();
            var unlocked = helper.getUnlockSongs();
            Assert.NotEmpty(unlocked);
            Assert.All(unlocked, s => Assert.True(s.isUnlock));
            // Unlocking a locked song through the helper must move it into the unlocked list.
            var locked = helper.getAllSongs().First(s => !s.isUnlock);
            locked.isUnlock = true;
            helper.updateSongInfo(locked);
            Assert.Contains(helper.getUnlockSongs(), s => s.songId == locked.songId);

            // A song table of our own, filled with the catalogue through a Storehouse kept here (DatabaseHelper's
            // own Storehouses go with each call), then changed, shipped and compared.
            var store = new Storehouse();
            var master = new DB(3);
            // As the box recycler, the Storehouse keeps each committed change so it can ship them
            // later.
            master.SetBoxRecycler(store);
            master.GetConfig().EnsureTable<SongInfo>("SongInfo", "songId");
            var box = master.Open();
            // Each song is inserted and committed in its own cube, giving one change per song.
            foreach (var s in helper.getAllSongs())
                using (var c = box.Cube())
                {
                    c["SongInfo"].Insert(s);
                    c.Commit().Assert();
                }
            var song = box.SelectKey<SongInfo>("SongInfo", unlocked[0].songId);
            song.bestScore = 42;
            Assert.True(box.Update("SongInfo", song));
            Assert.True(box.Delete("SongInfo", locked.songId));
            // One change per inserted song, plus the update and the delete.
            int changes = helper.getAllSongs().Count + 2;
            var slave = new DB(4);
            // ShipTo applies the kept changes to the second database and returns how many it
            // applied.
            Assert.Equal(changes, store.ShipTo(slave));
            Assert.Equal(JsonConvert.SerializeObject(Songs(master)), JsonConvert.SerializeObject(Songs(slave)));
            Assert.Equal(42, Songs(slave).Single(s => s.songId == song.songId).bestScore);

            song.bestScore = 7;
            box.Update("SongInfo", song);
            // Removing the shipped changes leaves only the later update to ship.
            store.Remove(changes);
            Assert.Equal(1, store.ShipTo(slave)); // only the change made after the shipped ones
            Assert.Equal(7, Songs(slave).Single(s => s.songId == song.songId).bestScore);
            store.Remove(1);
            Assert.Equal(0, store.ShipTo(slave)); // nothing to ship
            Assert.Equal(JsonConvert.SerializeObject(Songs(master)), JsonConvert.SerializeObject(Songs(slave)));
            master.Dispose();
            // deleteAllSongData must leave the helper's song table empty.
            helper.deleteAllSongData();
            Assert.Empty(helper.getAllSongs());
        }
    }
}
