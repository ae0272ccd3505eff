/*
 * Drives the game through a text host and reads each returned screen dump. Player keeps the latest
 * screen in a shared field, which Tiles, TouchStart, Play, Miss, TouchBeside and Shows all read,
 * and it appends every screen to a running log. Asserts can therefore check text that has already
 * scrolled away. A test starts the host and calls Open, which also touches the start tile. It then
 * plays a number of tiles and ends the game with Miss or TouchBeside. Finally it checks the
 * overlay, sounds, ads and the stored song record.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AssemblyCSharp;
using Example;
using Xunit;

namespace Tests
{
    /// <summary>A player who reads the tiles the host prints and touches them as they come.</summary>
    public abstract class Player : HostTest
    {
        /// <summary>
        /// Path prefix of the first song row on the home list; buttons and labels in that row are
        /// addressed by appending their names.
        /// </summary>
        protected const string Row = "Menu/Canvas/PanelHome/List/SongItem[0]/ItemListPrefab/";
        protected const string Over = "Menu/PlayScreen/GameOver/";
        protected Host host;
        protected string screen;
        protected StringBuilder log = new StringBuilder();
        /// <summary>
        /// Because lastLow starts as NaN, the first frame of Play never counts as a fall step: any
        /// comparison with NaN is false.
        /// </summary>
        double moved, took, lastLow = double.NaN, lastTime; // how far and how long the lowest tile was seen to fall

        /// <summary>
        /// Every command goes through here, so the log keeps all screens in order; asserts on
        /// log.ToString() can see text that has since left the screen.
        /// </summary>
        protected string Run(string command)
        {
            screen = host.Run(command);
            log.Append(screen);
            return screen;
        }

        /// <summary>
        /// The invariant culture keeps a dot as the decimal point whatever the machine locale; with
        /// "0.###", 0.3889 prints as 0.389 and 1.0 prints as 1.
        /// </summary>
        protected static string F(double v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }

        /// <summary>
        /// low and high are the tile's bottom and top edges in screen heights, and they shrink as
        /// the tile falls; lane runs from 0 to 3 across the width.
        /// </summary>
        protected record Tile(string kind, int lane, double low, double high);

        /// <summary>The unhit tiles on screen, lowest first.</summary>
        protected Tile[] Tiles()
        {
            // Group 2 catches the hit marker, so hit tiles are dropped. Sorting by low puts the
            // tile nearest the bottom, the next one to play, first. Numbers are parsed with the
            // invariant culture to match the printed dot.
            return Regex.Matches(screen, @"tile (\w+)( hit)? lane (\d) y (-?[\d.]+)\.\.(-?[\d.]+)").Where(m => !m.Groups[2].Success)
                .Select(m => new Tile(m.Groups[1].Value, int.Parse(m.Groups[3].Value), double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture),
                    double.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture)))
                .OrderBy(t => t.low).ToArray();
        }

        /// <summary>A song of the first row changed in the song table, then the game started again.</summary>
        protected void StartWithSong(Action<SongInfo> change)
        {
            // The first start seeds the song table. The edited first song is written back, and the
            // second start makes the game read the change.
            host = Start();
            var db = DatabaseHelper.getInstance();
            var song = db.getAllSongs()[0];
            change(song);
            db.updateSongInfo(song);
            host = Start();
        }

        /// <summary>Opens the first row's song with the given play button and touches the start tile.</summary>
        protected void Open(string button = "PlayButton")
        {
            Run("click " + Row + "ButtonWrapper/" + button);
            // The short wait lets the play screen come up before the start tile is looked for.
            Run("wait 0.2");
            TouchStart();
        }

        protected void TouchStart()
        {
            // Single throws unless exactly one start tile is shown. The touch lands 0.1 into the
            // 0.25-wide lane and 0.1 above the tile's bottom; for example, lane 2 with low 0.2
            // touches 0.6 0.3.
            var start = Tiles().Single(t => t.kind == "start");
            Run($"touch {F(start.lane * .25 + .1)} {F(start.low + .1)}");
        }

        /// <summary>Touches the next <paramref name="count"/> tiles as they come down, holding long tiles to their top;
        /// returns the speed the tiles fell at (screen heights a second).</summary>
        protected double Play(int count)
        {
            // Each call measures its own speed, so the sums restart. The frames counter stops a
            // game that never brings enough tiles.
            moved = took = 0;
            for (int frames = 0; count > 0; frames++)
            {
                Assert.True(frames < 2000 && !screen.Contains(Over), "the game ended: " + screen);
                var next = Tiles().FirstOrDefault(t => t.kind == "short" || t.kind == "long");
                double now = UnityEngine.Time.time;
                // A fall step counts only when the tracked tile dropped by more than 0 and less
                // than 0.05 since the last frame. A bigger change means another tile became the
                // lowest or time jumped, so it is left out.
                if (next != null && lastLow - next.low > 0 && lastLow - next.low < .05) { moved += lastLow - next.low; took += now - lastTime; }
                (lastLow, lastTime) = (next?.low ?? double.NaN, now);
                // Tiles still above 0.45 are left to fall; show lets one frame pass.
                if (next == null || next.low > .45) { Run("show"); continue; }
                // Lanes are 0.25 wide, so adding .125 gives the lane's centre.
                double x = next.lane * .25 + .125;
                // A short tile is touched in the middle of its visible part, clamped to the
                // screen: low -0.1 and high 0.15 give y 0.075.
                if (next.kind == "short") Run($"touch {F(x)} {F((Math.Max(next.low, 0) + Math.Min(next.high, 1)) / 2)}");
                else
                {
                    Run("wait 0.1");
                    var now2 = Tiles().First(t => t.kind == "long" && t.lane == next.lane);
                    // The speed comes from how far the same long tile fell during the 0.1 s wait.
                    // The finger goes 0.05 above the tile's visible bottom.
                    double speed = (next.low - now2.low) / (UnityEngine.Time.time - now), y = Math.Max(now2.low, 0) + .05;
                    // The hold lasts until the tile's bottom falls to y minus its height plus 0.1,
                    // which puts its top 0.1 above the finger. For example, low 0.3, high 0.8 and
                    // speed 0.9 give y 0.35 and a target low of -0.05, so the hold is 0.35 / 0.9,
                    // about 0.389 s.
                    Run($"touch {F(x)} {F(y)} {F((now2.low - (y - (now2.high - now2.low) + .1)) / speed)}");
                }
                // The touch and any wait fall between this frame and the next, so the next drop
                // must not count as a fall step.
                lastLow = double.NaN;
                count--;
            }
            // The result is screen heights per second over the counted steps; with no counted step
            // it is 0/0, which is NaN.
            return moved / took;
        }

        /// <summary>Lets the next tile leave the screen unhit: the game ends and the overlay opens.</summary>
        protected void Miss()
        {
            // Waits up to 20 half-second steps, ten seconds in all, for the overlay; a Replay
            // button on screen shows it opened.
            for (int i = 0; i < 20 && !screen.Contains(Over); i++) Run("wait 0.5");
            Assert.Contains(Over + "Replay", screen);
        }

        /// <summary>Touches the row of the next tile beside it: the game ends and the overlay opens.</summary>
        protected void TouchBeside()
        {
            Tile next;
            while ((next = Tiles().FirstOrDefault(t => t.kind == "short" || t.kind == "long")) == null) Run("show");
            // Two lanes over, wrapping within 0 to 3 (lane 3 touches lane 1), and at the tile's
            // height, so the touch hits an empty spot. The wait afterwards lets the overlay follow
            // the error.
            Run($"touch {F((next.lane + 2) % 4 * .25 + .1)} {F(Math.Max(next.low, 0) + .05)}");
            Assert.Contains("tile error", screen);
            Run("wait 1");
        }

        protected void Shows(params string[] lines)
        {
            foreach (var line in lines) Assert.Contains(line, screen);
        }

        /// <summary>
        /// Reads the first song from the table again, so asserts see what the game stored rather
        /// than a copy held by the test.
        /// </summary>
        protected static SongInfo Stored() { return DatabaseHelper.getInstance().getAllSongs()[0]; }
    }

    public class PlayTests : Player
    {
        [Fact]
        public void PlayingTouchesTilesAndAWrongTouchEndsTheGame()
        {
            host = Start();
            Open();
            Assert.Contains("Menu/PlayScreen/Canvas/Footer/Title: Jingle Bell", log.ToString());
            Assert.Contains("Menu/PlayScreen/Canvas/Footer/BestScore: Best score: 0", log.ToString());
            // Play eight tiles; the score and note sound are checked in the log because those
            // screens have already passed.
            Play(8);
            Assert.Contains("Menu/PlayScreen/Canvas/Score: 8", log.ToString()); // 6 short tiles, a long tile of 2
            Assert.Contains("sound: event:/Sound/MainNotes/g1", log.ToString());
            // The wrong touch must bring the game-over sound and an interstitial ad.
            TouchBeside();
            Assert.Contains("sound: event:/Sound/MainNotes/gameover", log.ToString());
            Assert.Contains("ad: interstitial", screen);
            Assert.Contains(Over + "Score: 9", screen);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ATileLeavingUnhitEndsTheGameWithAnAdUnlessAdsAreRemoved(bool removed)
        {
            host = Start();
            // The message is sent before Open, so the whole game runs with ads removed.
            if (removed) Host.Find("Menu/Canvas").SendMessage("receiveIAPRemoveAds"); // the store's message
            Open();
            // Nothing is touched after the start tile, so within 1.5 s the first tile leaves the
            // screen unhit.
            Run("wait 1.5");
            Assert.Contains("tile error", screen);
            Assert.Contains("sound: event:/Sound/MainNotes/gameover", log.ToString());
            Run("wait 1");
            Assert.Contains(Over + "Score: 0", screen);
            // The ad appears exactly when ads were not removed.
            Assert.Equal(!removed, log.ToString().Contains("ad: interstitial"));
        }

        [Fact]
        public void EndlessPassesSpeedUpAndBringThreeStarsThenACrownEach()
        {
            host = Start();
            Open();
            // Six passes of 18 tiles each; every Play returns that pass's fall speed.
            var speeds = Enumerable.Range(0, 6).Select(_ => Play(18)).ToArray();
            Assert.Contains("Menu/PlayScreen/Canvas/EndlessText: Endless challenge", log.ToString());
            Assert.DoesNotContain("error:", log.ToString());
            // Each pass must fall between 1.17 and 1.23 times as fast as the one before.
            for (int i = 1; i < 6; i++) Assert.InRange(speeds[i] / speeds[i - 1], 1.17, 1.23);
            var passSounds = Regex.Matches(log.ToString(), @"MainNotes/PassPage(\w+)").Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "Three", "One", "Two", "Three", "One" }, passSounds); // 3 stars, then crowns 1..4, no more
            Assert.Equal(9 * 1.3f, Stored().speed);
            Assert.Equal(22, Stored().scoreAtSpeed);
            Miss();
            Assert.Contains("sound: event:/Sound/MainNotes/OneCrown", screen); // seven: the sound cycles by three
            Assert.Equal(7, Stored().numberStarsReach);
            Assert.Contains(Over + "Diamonds: 15", screen); // crowns in a normal game bring no diamond
        }

        [Fact]
        public void GameOverShowsTheResultAddsTheRewardStoresItAndOffersReplayHomeAndShare()
        {
            host = Start();
            Open();
            Play(18);
            Miss();
            // One pass of 18 tiles gives a score of 22, 22 notes and three stars.
            Shows(Over + "Title: Jingle Bell", Over + "Score: 22", Over + "BestScore: Best Score: 0", Over + "Notes: 22",
                Over + "Diamonds: 16", "sound: event:/Sound/MainNotes/ThreeCrown"); // a diamond for three stars
            Assert.Equal((22, 3), (Stored().bestScore, Stored().numberStarsReach));
            Run("click " + Over + "Share");
            Assert.Contains("share: https://play.google.com/store/apps/details?id=piano.music.tiles.challenge", screen);
            // Replay restarts in place: the overlay goes away, a new start tile appears and the
            // score is back to 0.
            Run("click " + Over + "Replay");
            Assert.DoesNotContain(Over, screen);
            Shows("tile start", "Menu/PlayScreen/Canvas/Score: 0", "analytics: screen PlayScene");
            TouchStart();
            // Two tiles then a miss: the best score stays 22, the note total becomes 24 (22 + 2),
            // and the diamond count does not change.
            Play(2);
            Miss();
            Shows(Over + "BestScore: Best Score: 22", Over + "Notes: 24", Over + "Diamonds: 16");
            Run("click " + Over + "Home");
            // The home screen then shows the note total in the header and the best score in the
            // row, and lists the custom-speed button.
            Shows("Menu/Canvas/Header/Notes: 24", Row + "Score: 22", "[" + Row + "ButtonWrapper/PlayButtonCustomSpeed]");
            Assert.Equal((22, 3), (Stored().bestScore, Stored().numberStarsReach));
        }

        [Fact]
        public void CustomSpeedStartsAtTheStoredSpeedAndScoreWithThreeStars()
        {
            host = Start();
            Open();
            Play(18);
            Miss();
            Run("click " + Over + "Home");
            // After one full pass, the custom-speed button starts at the stored score of 22 in
            // endless mode.
            Open("PlayButtonCustomSpeed");
            Assert.Contains("Menu/PlayScreen/Canvas/Score: 22", log.ToString());
            Assert.Contains("Menu/PlayScreen/Canvas/EndlessText: Endless challenge", screen);
            // 0.9 is the first pass's speed in a normal game; the first custom pass runs about 1.3
            // times faster.
            Assert.InRange(Play(18) / 0.9, 1.27, 1.33); // 1.3 times the first pass
            Assert.InRange(Play(18) / 0.9, 1.27 * 1.2, 1.33 * 1.2);
            Play(18);
            Miss();
            // The first "Three" comes from the first game; the custom game adds "One", "Two" and
            // "Three" for its crowns.
            Assert.Equal(new[] { "Three", "One", "Two", "Three" }, Regex.Matches(log.ToString(), @"MainNotes/PassPage(\w+)").Select(m => m.Groups[1].Value));
            // totals: 22, then what this game gained over the stored 22; diamonds: one for three stars, one for three crowns
            Shows(Over + "Score: 88", Over + "Notes: 88", Over + "Diamonds: 17");
            Assert.Equal((88, 6), (Stored().bestScore, Stored().numberStarsReach));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PlaySceneLoadsWithItsProgressCircleAndItsStartButtonStartsTheGame(bool afterAGame)
        {
            host = Start();
            if (afterAGame) { Open(); Miss(); Run("click " + Over + "Home"); }
            Run("click Menu/Canvas/Tabs/Setting");
            Run("click Menu/Canvas/PanelSetting/PlayScene");
            // Allow up to 30 frames for the scene load; the progress label shown along the way is
            // checked in the log.
            for (int i = 0; i < 30 && !screen.Contains("scene PlayScene"); i++) Run("show");
            Assert.Contains("Menu/Canvas/Progress/Center/Progress: 66%", log.ToString());
            Assert.Contains("scene PlayScene", screen);
            Assert.Contains("PlayScreen/Canvas/Footer/Title: Jingle Bell", screen);
            var start = Tiles().Single(t => t.kind == "start");
            Run("click Canvas/StartButton");
            Run("wait 0.5");
            // Within 0.5 s the start tile must fall more than 0.3 screen heights, and the start
            // button must no longer be listed.
            Assert.True(Tiles().Single(t => t.kind == "start").low < start.low - .3, screen);
            Assert.DoesNotContain("[Canvas/StartButton]", screen);
            Assert.DoesNotContain("error:", log.ToString());
        }
    }
}
