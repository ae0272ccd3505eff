/*
 * Plays hand-written charts through the play screen and checks several things: tile shapes, sounds
 * logged under MainNotes, the timing of delayed notes, and the score and diamonds on the game-over
 * panel. StartWithChart wraps a notes string and a beats string into a one-music json and opens
 * the song, clearing the log so later assertions see only what the test's own actions produce. The
 * last test turns the built-in chart into json with NoteInfos and plays it the same way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AssemblyCSharp;
using Xunit;

namespace Tests
{
    /// <summary>Charts as the play screen reads them (a song's json), played from the menu; and the built-in chart.</summary>
    public class ChartTests : Player
    {
        void StartWithChart(string notes, string beats)
        {
            // The two comma-separated strings become the music's two score tracks, under baseBpm
            // 116 and baseBeats 0.25.
            StartWithSong(s => s.json = "{\"baseBpm\":116,\"musics\":[{\"id\":1,\"baseBeats\":0.25,\"scores\":[\"" + notes + "\",\"" + beats + "\"]}]}");
            Open();
            // Cleared after Open so sounds from opening the screen do not count.
            log.Clear();
        }

        /// <summary>
        /// The note names in MainNotes paths on the latest screen only.
        /// </summary>
        string[] Sounds() { return Regex.Matches(screen, @"MainNotes/(\S+)").Select(m => m.Groups[1].Value).ToArray(); }

        [Fact]
        public void RowsBecomeShortAndLongTilesAndChordsPlayTogether()
        {
            StartWithChart("c1[L],(d1.e1)[L],f1[K],g1[J],a1[L],b1[L]", "U,U,c[L],e[L],U,U");
            // Forty "show" frames are joined so every tile that scrolls through is captured. Each
            // tile's height is high minus low, rounded to one decimal, and deduplicated.
            var heights = Regex.Matches(string.Concat(Enumerable.Range(0, 40).Select(_ => Run("show"))), @"tile (short|long) lane \d y (-?[\d.]+)\.\.(-?[\d.]+)")
                .Select(m => m.Groups[1].Value + " " + (double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) - double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)).ToString("0.0", CultureInfo.InvariantCulture))
                .Distinct().OrderBy(h => h);
            Assert.Equal(new[] { "long 0.5", "long 1.0", "short 0.3" }, heights);
            Play(1);
            // Each tapped row plays only its own notes; the chord (d1.e1) plays both at once.
            Assert.Equal(new[] { "c1" }, Sounds());
            Play(1);
            Assert.Equal(new[] { "d1", "e1" }, Sounds());
            Play(4);
            TouchBeside(); // the last six rows of a pass are not checked for a miss
            Assert.Contains(Over + "Score: 7", screen); // 1 + 1, the two-row tile 2 (f1 with c, then e), the four-row tile 1, 1 + 1
            Assert.Equal(new[] { "c1", "d1", "e1", "f1", "c", "e", "g1", "a1", "b1" }, Regex.Matches(log.ToString(), @"MainNotes/([a-g]\d?)\b").Select(m => m.Groups[1].Value));
        }

        [Theory]
        [InlineData("~", 0.5)]
        [InlineData("%", 0.3)]
        [InlineData("@", 0.6)]
        [InlineData("^", 0.8)]
        public void TimedNotesPlayTheirLaterNotesAfterTheMarksDelay(string mark, double delay)
        {
            // The chord's three notes are joined by the mark. e1 plays one delay after c1, and g1
            // another delay after that. Example "~", 0.5: nothing by 0.4, e1 by 0.55, g1 about 0.5
            // later.
            StartWithChart("(c1" + mark + "e1" + mark + "g1)[L],d1[L],d1[L],d1[L],d1[L],d1[L]", "U");
            Play(1);
            Assert.Equal(new[] { "c1" }, Sounds());
            Run("wait " + (delay - .1).ToString(CultureInfo.InvariantCulture));
            Assert.DoesNotContain("e1", log.ToString());
            Run("wait 0.15");
            Assert.Equal(new[] { "e1" }, Sounds());
            Run("wait " + delay.ToString(CultureInfo.InvariantCulture));
            Assert.Equal(new[] { "g1" }, Sounds());
        }

        [Fact]
        public void AnEmptyRowIsDroppedAndLeavesItsGap()
        {
            StartWithChart("c1[L],U,d1[L],e1[L],f1[L],g1[L],a1[L],b1[L],c2[L],d2[L],e2[L],f2[L],g2[L]", "U"); // the empty pair takes g2's place
            var first = Tiles().First(t => t.kind == "short");
            Run("wait 0.3");
            var two = Tiles().Where(t => t.kind == "short").Take(2).ToArray();
            Assert.InRange(two[1].low - two[0].low, .51, .53); // two rows apart, nothing between
            // Eleven rows are tapped and then a miss ends the game; the empty row adds nothing to
            // the score of 11.
            Play(11);
            Miss();
            Assert.Contains(Over + "Score: 11", screen);
            Assert.DoesNotContain("error:", log.ToString());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ALongSegmentLoadsAsOneTilePerNoteAndPlaysEveryNote(bool onTheBeatSide)
        {
            // Sixty notes cycling c1, d1, ... b1.
            var notes = Enumerable.Range(0, 60).Select(i => "cdefgab"[i % 7] + "1").ToArray();
            var chart = string.Join(",", notes.Select(n => n + "[L]"));
            // The long chart goes on one side and "U" on the other, as the parameter chooses.
            // Opening runs on a task with a 20-second limit so a stuck parser fails the test.
            var open = Task.Run(() => StartWithChart(onTheBeatSide ? "U" : chart, onTheBeatSide ? chart : "U"));
            Assert.True(open.Wait(TimeSpan.FromSeconds(20)), "the play screen did not open");
            Play(60);
            // Every one of the sixty notes is logged once, in chart order.
            Assert.Equal(notes, Regex.Matches(log.ToString(), @"MainNotes/([a-g]\d)\b").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void StarsComeByThirdsOfTheFullPassScore()
        {
            // A full-pass score of 9 puts the star thresholds at thirds, which twelve played rows
            // pass one by one.
            StartWithSong(s => s.maxScore = 9);
            Open();
            Play(12);
            Assert.Equal(new[] { "One", "Two", "Three" }, Regex.Matches(log.ToString(), @"MainNotes/PassPage(\w+)").Select(m => m.Groups[1].Value));
            Miss();
            Assert.Contains(Over + "Diamonds: 16", screen);
        }

        [Fact]
        public void TheBuiltInChartIsASongInTheGamesFormatAndPlays()
        {
            // parseJson builds the built-in chart's json. The asserts check the start of its notes
            // track, a chord followed by a later note, and a beats track of "U" rows.
            var json = new NoteInfos().parseJson();
            Assert.StartsWith("{\"baseBpm\":116,\"musics\":[{\"id\":1,\"baseBeats\":0.20,\"scores\":[\"g2[L],g2[L],g2[L],g2[L],(g.d1.b1)[L],f2[L];g[L],", json);
            Assert.Contains("(a.f1.a2~c3)[L]", json); // "22,30,46-49": a chord, then a note a moment later
            Assert.Contains("\",\"U,U,U,U,U,U;U,", json);
            StartWithSong(s => s.json = json);
            Open();
            Play(5);
            // The fifth row is the chord g, d1, b1, and all three sound together.
            Assert.Equal(new[] { "g", "d1", "b1" }, Sounds());
            Play(3);
            Miss();
            Assert.Contains(Over + "Score: 8", screen);
            Assert.DoesNotContain("error:", log.ToString());
        }
    }
}
