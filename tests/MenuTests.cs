/*
 * Drives the main menu through the Host's text commands. It checks the screen text, the textures
 * and animator triggers found through Host.Find, and what survives a new Start, which keeps the
 * data folder. Rows counts song rows in a list panel, Icon and Trigger read one component's state,
 * and LoseAndGoHome ends a round at once and returns to the menu. The update theory starts the
 * game once at a stored version code and again at 50, then compares row counts.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The menu's jobs: song list, tabs, unlock, sticky song, sound, rate us, video, purchases, update.</summary>
    public class MenuTests : HostTest
    {
        const string Home = "Menu/Canvas/PanelHome/List/";

        static int Rows(string screen, string panel = "PanelHome")
        {
            // Item\w+ matches both ItemListPrefab and ItemLockedListPrefab, so playable and locked
            // rows both count; panel picks the home or music list.
            return Regex.Matches(screen, panel + @"/List/SongItem\[\d+\]/Item\w+/Number:").Count;
        }

        static string Icon(string path)
        {
            // The name of the texture on the object's RawImage, such as "star_normal" or
            // "sound_on".
            return Host.Find(path).GetComponent<RawImage>().texture.name;
        }

        static string Trigger(string tab)
        {
            // The animator's last trigger, read as "Normal" or "Pressed" for a tab.
            return Host.Find("Menu/Canvas/Tabs/" + tab).GetComponent<Animator>().lastTrigger;
        }

        /// <summary>On the play screen: touches the start tile, then an empty lane; after game over presses Home.</summary>
        static string LoseAndGoHome(Host host)
        {
            // A fifth of a second lets the start tile appear before its lane is read.
            var screen = host.Run("wait 0.2");
            int lane = int.Parse(Regex.Match(screen, @"tile start lane (\d)").Groups[1].Value);
            // Touches the start tile at its lane's centre, at y 0.37.
            host.Run(string.Format(CultureInfo.InvariantCulture, "touch {0} 0.37", (lane + 0.5f) / 4));
            // Touches two lanes over, e.g. lane 3 then lane 1, where the test expects no tile, so
            // the round ends.
            host.Run(string.Format(CultureInfo.InvariantCulture, "touch {0} 0.1", ((lane + 2) % 4 + 0.5f) / 4));
            // Four seconds let game over show before Home is clicked.
            return host.Run("wait 4") + host.Run("click Menu/PlayScreen/GameOver/Home");
        }

        [Fact]
        public void FirstStartListsEverySongNumberedPlayableOrLockedWithItsPrice()
        {
            var screen = Start().Run("show");
            var catalogue = CanvasController.getListSong();
            // One row for each catalogue song.
            Assert.Equal(catalogue.Count, Rows(screen));
            Assert.Contains("Menu/Canvas/Header/Notes: 0", screen);
            Assert.Contains("Menu/Canvas/Header/Diamonds: 15", screen);
            Assert.Contains(Home + "SongItem[0]/ItemListPrefab/TitlePanel/TitleText: Jingle Bell", screen);
            Assert.Contains(Home + "SongItem[0]/ItemListPrefab/Score: 0", screen);
            Assert.Equal("star_normal", Icon(Home + "SongItem[0]/ItemListPrefab/Stars/Star1"));
            // Row 68 is locked and priced at 1000 notes, while row 80 is priced at 10 diamonds.
            Assert.Contains(Home + "SongItem[68]/ItemLockedListPrefab/Number: 69", screen);
            Assert.Contains(Home + "SongItem[68]/ItemLockedListPrefab/ButtonWrapper/Buy/Text: 1000", screen);
            Assert.Equal("notes", Icon(Home + "SongItem[68]/ItemLockedListPrefab/ButtonWrapper/Buy/ImgNotes"));
            Assert.Contains(Home + "SongItem[80]/ItemLockedListPrefab/ButtonWrapper/Buy/Text: 10", screen);
            Assert.Equal("diamond", Icon(Home + "SongItem[80]/ItemLockedListPrefab/ButtonWrapper/Buy/ImgNotes"));
            // On a first start the sticky song shows the catalogue's last song.
            Assert.Contains(Home + "StickySong/Title: " + catalogue.Last().songName, screen);
            Assert.DoesNotContain("error:", screen);
        }

        [Fact]
        public void TabsShowAllSongsOnlyUnlockedOnesOrSettingsWithOneTogglePressed()
        {
            var host = Start();
            // The 10-diamond song is bought first, so the music tab lists one more row than the
            // catalogue's own unlock flags count.
            host.Run("click " + Home + "SongItem[80]/ItemLockedListPrefab/ButtonWrapper/Buy");
            var music = host.Run("click Menu/Canvas/Tabs/Music");
            Assert.Equal(CanvasController.getListSong().Count(s => s.isUnlock) + 1, Rows(music, "PanelMusic"));
            Assert.DoesNotContain("PanelMusic/List/SongItem[0]/ItemLocked", music);
            Assert.Contains("TitleText: The Day You Went Away", music);
            // Showing the music tab empties the home list.
            Assert.Equal(0, Rows(music));
            Assert.Equal(new[] { "Normal", "Pressed", "Normal" }, new[] { Trigger("Home"), Trigger("Music"), Trigger("Setting") });

            var settings = host.Run("click Menu/Canvas/Tabs/Setting");
            Assert.Equal(0, Rows(settings) + Rows(settings, "PanelMusic"));
            Assert.Contains("[Menu/Canvas/PanelSetting/Sound]", settings);
            // The scrollbar is hidden on settings and shown again on home.
            Assert.False(Host.Find("Menu/Canvas/Scrollbar").activeSelf);
            Assert.Equal(new[] { "Normal", "Normal", "Pressed" }, new[] { Trigger("Home"), Trigger("Music"), Trigger("Setting") });

            var home = host.Run("click Menu/Canvas/Tabs/Home");
            Assert.Equal(CanvasController.getListSong().Count, Rows(home));
            Assert.True(Host.Find("Menu/Canvas/Scrollbar").activeSelf);
            Assert.Equal(new[] { "Pressed", "Normal", "Normal" }, new[] { Trigger("Home"), Trigger("Music"), Trigger("Setting") });
        }

        [Fact]
        public void BuyingUnlocksWithEnoughAndOpensTheDialogWithout()
        {
            var host = Start();
            // With 0 notes the 1000-note price opens the dialog and the song stays locked.
            var screen = host.Run("click " + Home + "SongItem[68]/ItemLockedListPrefab/ButtonWrapper/Buy");
            Assert.Contains("Menu/Canvas/Dialog/Box/Message:", screen);
            Assert.Contains(Home + "SongItem[68]/ItemLockedListPrefab/Number: 69", screen);
            host.Run("click Menu/Canvas/Dialog/Box/Close");
            Assert.DoesNotContain("Menu/Canvas/Dialog", host.Run("wait 0.5"));

            // The 10-diamond purchase takes the header from 15 to 5 and turns the row into a
            // playable item.
            screen = host.Run("click " + Home + "SongItem[80]/ItemLockedListPrefab/ButtonWrapper/Buy");
            Assert.Contains("Menu/Canvas/Header/Diamonds: 5", screen);
            Assert.Contains(Home + "SongItem[80]/ItemListPrefab/Number: 81", screen);
            Assert.Contains("Menu/Canvas/Dialog/Box/Message:", host.Run("click " + Home + "SongItem[107]/ItemLockedListPrefab/ButtonWrapper/Buy"));
            host.Run("click " + Home + "SongItem[80]/ItemListPrefab/ButtonWrapper/PlayButton");
            // The bought song is still unlocked after playing it and returning home.
            Assert.Contains(Home + "SongItem[80]/ItemListPrefab/Number: 81", LoseAndGoHome(host));

            // A new start keeps both the spent diamonds and the unlock.
            screen = Start().Run("show");
            Assert.Contains("Menu/Canvas/Header/Diamonds: 5", screen);
            Assert.Contains(Home + "SongItem[80]/ItemListPrefab/Number: 81", screen);
            Assert.Contains(Home + "SongItem[107]/ItemLockedListPrefab/Number: 108", screen);
        }

        [Fact]
        public void PurchasesDeliverTheirGoodsAndEqualAmountsUnlock()
        {
            var host = Start();
            var canvas = Host.Find("Menu/Canvas");
            // SendMessage calls the canvas's purchase handlers by name, with no store involved.
            canvas.SendMessage("receive1000Score");
            Assert.Contains("Menu/Canvas/Header/Notes: 1000", host.Run("show"));
            // Exactly 1000 notes pays the 1000 price, leaving 0.
            var screen = host.Run("click " + Home + "SongItem[68]/ItemLockedListPrefab/ButtonWrapper/Buy");
            Assert.Contains("Menu/Canvas/Header/Notes: 0", screen);
            Assert.Contains(Home + "SongItem[68]/ItemListPrefab/Number: 69", screen);

            canvas.SendMessage("receive2000Score");
            canvas.SendMessage("receive20Diamonds");
            canvas.SendMessage("receiveIAPRemoveAds");
            screen = host.Run("show");
            Assert.Contains("Menu/Canvas/Header/Notes: 2000", screen);
            // 15 diamonds plus the 20 bought make 35.
            Assert.Contains("Menu/Canvas/Header/Diamonds: 35", screen);
            Assert.DoesNotContain("RemoveAds", screen);

            host = Start();
            screen = host.Run("click " + Home + "SongItem[0]/ItemListPrefab/ButtonWrapper/PlayButton");
            Assert.Contains("Menu/Canvas/Header/Diamonds: 35", screen);
            Assert.DoesNotContain("Remove ads", screen);
            // After the remove-ads purchase, losing a round shows no interstitial ad.
            Assert.DoesNotContain("ad: interstitial", LoseAndGoHome(host));
        }

        [Fact]
        public void StickySongPlaysTheLastChosenSongAndHomeRebuildsTheList()
        {
            var host = Start();
            host.Run("click " + Home + "StickySong/Play");
            // On a first start the sticky button plays Country Dances.
            Assert.Contains("Footer/Title: Country Dances", host.Run("wait 0.2"));
            var screen = LoseAndGoHome(host);
            Assert.Equal(CanvasController.getListSong().Count, Rows(screen));
            Assert.DoesNotContain("error:", screen);

            host.Run("click " + Home + "SongItem[3]/ItemListPrefab/ButtonWrapper/PlayButton");
            // Playing row 3 makes Happy New Year the sticky song, and a new start keeps it.
            Assert.Contains(Home + "StickySong/Title: Happy New Year", LoseAndGoHome(host));
            host = Start();
            host.Run("click " + Home + "StickySong/Play");
            Assert.Contains("Footer/Title: Happy New Year", host.Run("wait 0.2"));
        }

        [Fact]
        public void SoundToggleSwitchesItsIconIsKeptAndMenuNotesPlayOnlyWhileOn()
        {
            var host = Start();
            var notes = SongController.getInstance().notes;
            // Opening a tab plays the first menu note, with its file extension cut off at the
            // first dot.
            Assert.Contains("sound: event:/Sound/MainNotes/" + notes[0].Split('.')[0], host.Run("click Menu/Canvas/Tabs/Setting"));
            Assert.Equal("sound_on", Icon("Menu/Canvas/PanelSetting/Sound"));
            // Turning the sound off silences the next tab switch.
            Assert.DoesNotContain("sound:", host.Run("click Menu/Canvas/PanelSetting/Sound"));
            Assert.Equal("sound_off", Icon("Menu/Canvas/PanelSetting/Sound"));
            Assert.DoesNotContain("sound:", host.Run("click Menu/Canvas/Tabs/Home"));

            host = Start();
            notes = SongController.getInstance().notes;
            // The off state is kept across a new start.
            Assert.Equal("sound_off", Icon("Menu/Canvas/PanelSetting/Sound"));
            host.Run("click Menu/Canvas/Tabs/Setting");
            Assert.Contains("sound: event:/Sound/MainNotes/" + notes[0].Split('.')[0], host.Run("click Menu/Canvas/PanelSetting/Sound"));
            Assert.Equal("sound_on", Icon("Menu/Canvas/PanelSetting/Sound"));
            // The following menu sound is notes[1], so each sound played moves on to the next
            // note.
            Assert.Contains("sound: event:/Sound/MainNotes/" + notes[1].Split('.')[0], host.Run("click Menu/Canvas/Tabs/Home"));
        }

        [Fact]
        public void RateUsOpensTheStorePage()
        {
            var host = Start();
            host.Run("click Menu/Canvas/Tabs/Setting");
            Assert.Contains("url: market://details?id=" + GameStats.packageName, host.Run("click Menu/Canvas/PanelSetting/RateUs"));
        }

        [Fact]
        public void RewardedVideoAddsFiftyAlsoAfterTheMenuIsReloaded()
        {
            var host = Start();
            host.Run("wait 0.1");
            host.Run("click " + Home + "WatchAds/Watch");
            // Each watched video adds 50 notes.
            Assert.Contains("Menu/Canvas/Header/Notes: 50", host.Run("wait 1"));
            // Loading another scene and back rebuilds the menu; the second watch still reaches
            // 100.
            host.Run("load ScrollScene");
            host.Run("wait 0.5");
            host.Run("load MenuScene");
            host.Run("wait 0.5");
            host.Run("click " + Home + "WatchAds/Watch");
            var screen = host.Run("wait 1");
            Assert.Contains("Menu/Canvas/Header/Notes: 100", screen);
            Assert.DoesNotContain("error:", screen);
        }

        [Theory]
        [InlineData(10, 147, false)] // before 21: the whole catalogue is seeded again
        [InlineData(21, 34, true)] // every batch from the stored code's on: 8 + 5 + 7 + 9 + 5
        [InlineData(22, 26, true)]
        [InlineData(24, 26, true)]
        [InlineData(30, 21, true)]
        [InlineData(37, 21, true)]
        [InlineData(41, 5, true)]
        [InlineData(43, 5, true)]
        [InlineData(47, 5, true)]
        [InlineData(50, 0, false)]
        public void UpdateRunsTheBatchesNewerThanTheStoredVersionAndStoresTheNewOne(int stored, int added, bool changelog)
        {
            // The first start seeds the data at the stored version code, and its row count is the
            // baseline.
            int before = Rows(Start(stored).Run("show"));
            var host = Start(50);
            var screen = host.Run("show");
            Assert.Equal(before + added, Rows(screen));
            // The changelog shows only for the stored codes marked true.
            Assert.Equal(changelog, screen.Contains("[Menu/Canvas/Changelog/Close]"));
            // After the update the stored version code is 50.
            Assert.Equal(50, GameStats.getCurrentVersionCode());
            if (changelog) Assert.DoesNotContain("Changelog", host.Run("click Menu/Canvas/Changelog/Close"));
            // A further start at the same version shows no changelog.
            Assert.DoesNotContain("Changelog", Start(50).Run("show"));
        }
    }
}
