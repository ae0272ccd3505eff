/*
 * Drives the battle mode through the Host's text commands ("click", "wait", "touch", "show") and
 * checks two things: the rendered screen text, and the room records read back from the Firebase
 * database under "Battle". Each test starts a fresh host and enters the lobby through the settings
 * tab. It then either lets the bots arrive and plays a round, or first writes seats and hostIndex
 * straight to the server to set up a case. Room, Seat and Put read and write rooms and their four
 * seats, while Play taps tiles it finds in the screen text. All of them run on the shared host
 * field, so Start must come first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.PianoTiles.Scripts.Model;
using Example;
using Firebase.Database;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The battle lobby and the battle round (FirebaseController, RectangleControllerMultiplayer, ResultController).</summary>
    public class BattleTests : HostTest
    {
        /// <summary>
        /// Both prefixes end in "/" so a child name such as "LetsPlay" or "User1/Score" can be
        /// appended directly.
        /// </summary>
        const string Lobby = "Battle/Canvas/Waiting/", Result = "Battle/Canvas/Result/";

        /// <summary>
        /// Set by each test through Start or Round; Enter, Room and Play all run their commands on
        /// it, so it must be assigned before any of them.
        /// </summary>
        Host host;

        string Enter()
        {
            // The battle button sits on the settings panel, so that tab is opened first; the
            // returned screen is the one after the Battle click.
            host.Run("click Menu/Canvas/Tabs/Setting");
            return host.Run("click Menu/Canvas/PanelSetting/Battle");
        }

        /// <summary>The room with this id (1..20) as the server holds it, with its reference.</summary>
        (RoomInfo room, DatabaseReference at) Room(int id)
        {
            // The read is only started here; the "wait 0" that follows lets the host advance so
            // the task can complete before Result is read.
            var task = FirebaseDatabase.DefaultInstance.GetReference("Battle").GetValueAsync();
            host.Run("wait 0");
            // Matches the text "\"id\":N," in each room's raw JSON; the trailing comma keeps id 1
            // from also matching ids 10 to 19. First throws if no room carries that id.
            var found = task.Result.Children.First(c => c.GetRawJsonValue().Contains("\"id\":" + id + ","));
            return (JsonUtility.FromJson<RoomInfo>(found.GetRawJsonValue()), found.Reference);
        }

        /// <summary>
        /// Seats are numbered 1 to 4, so seat 1 maps to User1 at index 0 and seat 5 would throw.
        /// </summary>
        static UserBattle Seat(RoomInfo room, int seat) => new[] { room.User1, room.User2, room.User3, room.User4 }[seat - 1];

        /// <summary>
        /// Replaces the whole seat node "User1".."User4" with the user's JSON; the write is not
        /// awaited, so callers run the host before reading it back.
        /// </summary>
        static void Put(DatabaseReference room, int seat, UserBattle user) => room.Child("User" + seat).SetRawJsonValueAsync(JsonUtility.ToJson(user));

        /// <summary>A player: taps the lowest unhit tile on screen (holding long ones), for that much game time.</summary>
        string Play(float seconds)
        {
            // Each step adds 0.05 to t whatever command it ran, so seconds counts steps rather
            // than measured time. The loop also stops early once the result panel's Continue
            // button is on screen.
            string screen = host.Run("show");
            for (float t = 0; t < seconds && !screen.Contains(Result + "Continue"); t += 0.05f)
            {
                // Each match gives the tile kind, lane 0..3 and its low and high y. Tiles whose
                // top is at or below 0.05 are treated as gone, and FirstOrDefault yields a tuple
                // with a null kind when none is left.
                var tile = Regex.Matches(screen, @"tile (short|long) lane (\d) y (-?[\d.]+)\.\.(-?[\d.]+)")
                    .Select(m => (kind: m.Groups[1].Value, lane: int.Parse(m.Groups[2].Value), low: Num(m.Groups[3].Value), high: Num(m.Groups[4].Value)))
                    .Where(x => x.high > 0.05f).OrderBy(x => x.low).FirstOrDefault();
                // Waits when no tile is found or the lowest one starts above 0.45. Otherwise it
                // touches the lane centre, e.g. lane 2 gives x = 2.5/4 = 0.625, just above the
                // tile's bottom but never below 0.02. Long tiles are held for high minus low,
                // short ones for 0. Invariant formatting keeps dots as the decimal separator.
                screen = tile.kind == null || tile.low > 0.45f ? host.Run("wait 0.05")
                    : host.Run(FormattableString.Invariant($"touch {(tile.lane + 0.5f) / 4} {Math.Max(tile.low + 0.03f, 0.02f)} {(tile.kind == "long" ? tile.high - tile.low : 0)}"));
            }
            // When the loop ended on Continue, this is the result panel's screen.
            return screen;
        }

        /// <summary>A new start: the lobby, the bots' arrival, Let's play, then the round for that much game time.</summary>
        RectangleControllerMultiplayer Round(float seconds)
        {
            // Round assigns the shared host, so the returned controller and any later command in
            // the test belong to this start. The 12-second wait is the same pause the other tests
            // give the bots before LetsPlay is used.
            host = Start();
            Enter();
            host.Run("wait 12");
            host.Run("click " + Lobby + "LetsPlay");
            host.Run(FormattableString.Invariant($"wait {seconds}"));
            // Host.Find is static and looks the object up in the running scene by its path.
            return Host.Find("Battle/PlayMultiplayer").GetComponent<RectangleControllerMultiplayer>();
        }

        /// <summary>
        /// Invariant culture keeps "0.45" parsing the same whatever the machine's locale.
        /// </summary>
        static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads the digits shown after "path: ". If the path is not on screen the group is empty
        /// and int.Parse throws.
        /// </summary>
        static int Score(string screen, string path) => int.Parse(Regex.Match(screen, Regex.Escape(path) + @": (\d+)").Groups[1].Value);

        [Fact]
        public void LobbySeatsThePlayerAsHostBotsArriveReadyAnotherRoomAndBack()
        {
            host = Start();
            // Enter's screen is joined with one more second so the seat listing has time to show.
            var screen = Enter() + host.Run("wait 1");
            Assert.Contains(Lobby + "Seat1/User/UserName: You", screen);
            var me = GameStats.getUserInfo();   // the new player, also stored on the server
            var stored = FirebaseDatabase.DefaultInstance.GetReference("Users/" + me.userId).GetValueAsync();
            host.Run("wait 0");
            Assert.Equal(me.username, JsonUtility.FromJson<UserInfo>(stored.Result.GetRawJsonValue()).username);
            // The new player is seated first in room 1 and becomes its host, hostIndex 1.
            var (room, _) = Room(1);
            Assert.Equal(me.userId, room.User1.userId);
            Assert.True(room.User1.isOnline);
            Assert.Equal(1, room.hostIndex);

            // After twelve seconds seat 2 holds a bot that is online and ready. LetsPlay is listed
            // with a newline straight after its bracket, meaning it is not disabled.
            screen = host.Run("wait 12");
            (room, _) = Room(1);
            Assert.True(room.User2.isBot() && room.User2.isOnline && room.User2.isUserReady());
            Assert.Contains(Lobby + "Seat2/User/UserName: " + room.User2.userName, screen);
            Assert.Contains("[" + Lobby + "LetsPlay]\n", screen);

            // Ready is clicked twice. After the second click the button reads disabled and the
            // server holds STATE_READY for seat 1.
            host.Run("click " + Lobby + "Ready");
            screen = host.Run("click " + Lobby + "Ready");
            Assert.Contains("[" + Lobby + "Ready] (disabled)", screen);
            Assert.Equal(UserBattle.STATE_READY, Room(1).room.User1.gameState);

            // AnotherRoom seats the player first in room 2. The button stays disabled during the
            // move and is enabled again six seconds later.
            screen = host.Run("click " + Lobby + "AnotherRoom") + host.Run("wait 1");
            Assert.Contains("[" + Lobby + "AnotherRoom] (disabled)", screen);
            Assert.Equal(me.userId, Room(2).room.User1.userId);
            Assert.Contains("[" + Lobby + "AnotherRoom]\n", host.Run("wait 6"));

            // Back returns to MenuScene and leaves room 2 with no host (-1) and every seat
            // offline.
            screen = host.Run("click " + Lobby + "Back") + host.Run("wait 1");
            Assert.Contains("scene MenuScene", screen);
            (room, _) = Room(2);
            Assert.Equal(-1, room.hostIndex);
            Assert.All(new[] { 1, 2, 3, 4 }, seat => Assert.False(Seat(room, seat).isOnline));
        }

        [Fact]
        public void RoundFromLetsPlayThroughCountdownLiveScoresAndResultsToContinue()
        {
            host = Start();
            Enter();
            host.Run("wait 12");
            var screen = host.Run("click " + Lobby + "LetsPlay");
            var (room, _) = Room(1);
            // LetsPlay puts the room into STATE_START and marks both the player's seat and the
            // bot's seat as started.
            Assert.Equal(FirebaseController.STATE_START, room.roomState);
            Assert.All(new[] { 1, 2 }, seat => Assert.True(Seat(room, seat).isUserStart()));
            // The four waits, about 3.2 seconds in all, are joined so the countdown steps 3, 2, 1
            // and Go each appear in the collected text.
            screen = host.Run("wait 0.2") + host.Run("wait 1") + host.Run("wait 1") + host.Run("wait 1");
            foreach (var count in new[] { "3: 3", "2: 2", "1: 1", "Go: Go" }) Assert.Contains("Battle/PlayMultiplayer/Canvas/Countdown" + count, screen);

            screen = Play(6);   // the in-game cards show every seat's score; this player's is pushed, the bots' paced by it
            Assert.True(Score(screen, "Battle/PlayMultiplayer/Canvas/User1/UserScore") > 0);
            Assert.True(Score(screen, "Battle/PlayMultiplayer/Canvas/User2/UserScore") > 0);
            (room, _) = Room(1);
            Assert.True(room.User1.score > 0 && room.User2.score > 0);

            host.Run("touch 0.01 0.99");   // beside the tiles: the round ends for this player
            screen = host.Run("wait 2");
            (room, _) = Room(1);
            // The best score among seats 2 to 4, including seats that stayed empty.
            int best = new[] { 2, 3, 4 }.Select(seat => Seat(room, seat).score).Max();
            bool won = room.User1.score >= best;   // only a loser may go on before the reveal
            Assert.Contains(Result + "User1/Username: You", screen);
            Assert.Contains("[" + Result + "Continue]" + (won ? " (disabled)" : "\n"), screen);
            // The header already shows 13, the 15 a new player starts with less the 2-diamond
            // stake.
            Assert.Contains("Battle/Canvas/Header/Diamonds: 13", screen);
            screen = host.Run("wait 10");
            // After the reveal, a winner's reward starts with "+" and a loser's reads -2. Only the
            // winner gets the crown, and Continue is enabled for both.
            Assert.Contains(Result + "User1/Reward/NumberDiamonds: " + (won ? "+" : "-2"), screen);
            Assert.Equal(won, screen.Contains(Result + "User1/Crown: crown"));
            Assert.Contains("[" + Result + "Continue]\n", screen);

            // Continue takes the player back to the lobby, now seated first in room 2.
            screen = host.Run("click " + Result + "Continue") + host.Run("wait 1");
            Assert.Contains(Lobby + "Seat1/User/UserName: You", screen);
            Assert.Equal(GameStats.getUserInfo().userId, Room(2).room.User1.userId);
        }

        /// <summary>Room 1's seats before entering: 0 free, 1 another player online, 2 another player already in a round.</summary>
        [Theory]
        [InlineData("1111", 1, 2, 1, 1)]   // full: the next room, first seat, host
        [InlineData("1000", 1, 1, 2, 1)]   // the first free seat; the host stays
        [InlineData("0100", -1, 1, 1, 1)]  // no host: this player becomes host
        [InlineData("0200", 2, 2, 1, 1)]   // a round has begun there: skipped
        public void SeatIsClaimedInTheFirstRoomWithAFreeSeatAndTheHostElected(string seats, int hostIndex, int room, int seat, int host)
        {
            // this.host is needed because the parameter named host shadows the field.
            this.host = Start();
            var (_, at) = Room(1);
            // The seat codes work as follows: '1' writes an online player who is not ready, and
            // '2' an online player already in STATE_START. Example "0200": room 1 has a round
            // under way, so the player lands in room 2, seat 1, as host.
            at.Child("hostIndex").SetValueAsync(hostIndex);
            for (int i = 0; i < 4; i++)
                if (seats[i] != '0') Put(at, i + 1, new UserBattle("other" + i, "Other" + i, 0, true, seats[i] == '2' ? UserBattle.STATE_START : UserBattle.STATE_NOT_READY));
            Enter();
            // Half a second lets the seat claim and host election reach the server before reading
            // back.
            this.host.Run("wait 0.5");
            var found = Room(room).room;
            Assert.Equal(GameStats.getUserInfo().userId, Seat(found, seat).userId);
            Assert.Equal(host, found.hostIndex);
        }

        /// <summary>Leaving a room frees its seat and host role, and leaves no on-disconnect write on them for the player who sits there next.</summary>
        [Theory]
        [InlineData("AnotherRoom")]
        [InlineData("Back")]
        public void LeavingARoomReleasesTheSeatAndTheHostRole(string button)
        {
            host = Start();
            Enter();
            host.Run("wait 1");
            host.Run("click " + Lobby + button);
            host.Run("wait 1");
            // Leaving clears seat 1's online flag and resets hostIndex to -1.
            var (room, at) = Room(1);
            Assert.False(room.User1.isOnline);
            Assert.Equal(-1, room.hostIndex);

            Put(at, 1, new UserBattle("other", "Other", 0, true, UserBattle.STATE_NOT_READY));   // another player sits there and hosts
            at.Child("hostIndex").SetValueAsync(1);
            host.Run("wait 0");
            // Dropping the connection would fire any on-disconnect writes still registered for the
            // old seat. The asserts then check that seat 1 and hostIndex still hold the other
            // player's values.
            FirebaseDatabase.DefaultInstance.GoOffline();   // this player's connection drops
            (room, _) = Room(1);
            Assert.True(room.User1.isOnline);
            Assert.Equal(UserBattle.STATE_NOT_READY, room.User1.gameState);
            Assert.Equal(1, room.hostIndex);
        }

        [Fact]
        public void WhenTheHostLeavesTheSeatedPlayerBecomesHostAndSeatsBots()
        {
            host = Start();
            var (_, at) = Room(1);
            // Another player already hosts from seat 1, so this player is seated second.
            at.Child("hostIndex").SetValueAsync(1);
            Put(at, 1, new UserBattle("other", "Other", 0, true, UserBattle.STATE_NOT_READY));
            Enter();
            host.Run("wait 8");
            Assert.False(Room(1).room.User3.isOnline);   // only the host seats bots

            // Simulates the host leaving by marking seat 1 offline and clearing hostIndex. After
            // eight seconds this player, in seat 2, has become host and filled seat 1 with an
            // online bot.
            at.Child("User1/isOnline").SetValueAsync(false);
            at.Child("hostIndex").SetValueAsync(-1);
            host.Run("wait 8");
            var room = Room(1).room;
            Assert.Equal(2, room.hostIndex);
            Assert.True(room.User1.isBot() && room.User1.isOnline);
        }

        [Fact]
        public void BotsPastTheirTargetsLeaveThePlayerLastWhoGetsTwentyMoreAndTheRoomLocks()
        {
            host = Start();
            Enter();
            host.Run("wait 12");
            var (room, at) = Room(1);
            // Only bot seats that are online count; the test needs at least one.
            var bots = new[] { 2, 3, 4 }.Where(s => Seat(room, s).isBot() && Seat(room, s).isOnline).ToList();
            Assert.NotEmpty(bots);
            foreach (int seat in bots)
            {
                // Each seated bot's target lies in 80..699 and its slotIndex equals its seat
                // number.
                Assert.InRange(Seat(room, seat).desireBotScore, 80, 699);
                Assert.Equal(seat, Seat(room, seat).slotIndex);
                at.Child("User" + seat + "/desireBotScore").SetValueAsync(2);   // a bot with a low target
            }
            host.Run("click " + Lobby + "LetsPlay");
            // Four seconds cover the countdown before the player starts tapping.
            host.Run("wait 4");
            var screen = Play(12);
            (room, _) = Room(1);
            // Once every bot has passed its lowered target and the player has finished last, the
            // room is locked and every counted seat is game over.
            Assert.Equal(FirebaseController.STATE_LOCKED, room.roomState);
            Assert.All(bots, seat => Assert.True(Seat(room, seat).isGameOver()));
            Assert.True(room.User1.isGameOver());
            // The player's stored score is the score on the result panel plus 20.
            Assert.Equal(Score(screen, Result + "User1/Score") + 20, room.User1.score);
        }

        [Fact]
        public void PassCompletedInABattleLeavesTheStoredSongsAlone()
        {
            // Four seconds of round time pass before the song list is snapshotted.
            var play = Round(4);
            // Each song becomes "id name unlock" text so any change to a stored song shows up in
            // the comparison.
            var before = DatabaseHelper.getInstance().getAllSongs().Select(s => s.songId + " " + s.songName + " " + s.isUnlock).ToList();
            play.reset();   // the chart has scrolled past its end
            Assert.Equal(before, DatabaseHelper.getInstance().getAllSongs().Select(s => s.songId + " " + s.songName + " " + s.isUnlock));
        }

        /// <summary>The pot (2 diamonds a player) is split among the best scores, rest dropped; the others show -2.</summary>
        [Theory]
        [InlineData(new[] { 9, 5, 3 }, 9, "+6 -2 -2", 21)]
        [InlineData(new[] { 7, 7, 3 }, 7, "+3 +3 -2", 18)]
        [InlineData(new[] { 4, 8, 8, 8 }, 4, "-2 +2 +2 +2", 15)]
        public void PotIsSplitAmongTheBestScores(int[] scores, int myScore, string rewards, int diamonds)
        {
            host = Start();
            Enter();
            host.Run("wait 0.5");
            // The room is built in memory and handed straight to the result view; nothing here is
            // read from the server.
            var room = new RoomInfo();
            var seats = new Dictionary<int, bool>();
            var users = new UserBattle[4];
            for (int i = 0; i < 4; i++)
            {
                // Seats past the given scores are left offline with score 0 and state 0.
                users[i] = new UserBattle("u" + i, "P" + i, i < scores.Length ? scores[i] : 0, i < scores.Length, i < scores.Length ? UserBattle.STATE_GAMEOVER : 0);
                // The seats dictionary is keyed 1 to 4 and holds only the playing seats.
                if (i < scores.Length) seats[i + 1] = true;
            }
            (room.User1, room.User2, room.User3, room.User4) = (users[0], users[1], users[2], users[3]);
            // TrimEnd drops the trailing slash so Find receives the panel's own path.
            var result = Host.Find(Result.TrimEnd('/'));
            // The result panel is switched on by hand because no round ran to open it.
            result.SetActive(true);
            // No avatar textures are given, and myScore tells the view which score is the
            // player's. Example {4, 8, 8, 8}: a pot of 8 split among three best gives +2 each, and
            // the remaining 2 is dropped.
            result.GetComponent<ResultController>().renderView(room, new Dictionary<string, Texture>(), scores.Length, seats, myScore);
            var screen = host.Run("wait 0.5");
            // Collects the shown rewards in seat order, joined by spaces, to compare with the
            // expected text.
            var shown = string.Join(" ", scores.Select((_, i) => Regex.Match(screen, "User" + (i + 1) + @"/Reward/NumberDiamonds: (\S+)").Groups[1].Value));
            Assert.Equal(rewards, shown);
            Assert.Contains("Battle/Canvas/Header/Diamonds: " + diamonds, screen);
        }

        /// <summary>The battle's charts are the catalogue's short ones, so a long segment goes to the round's parser itself.</summary>
        [Fact]
        public void ALongChartSegmentParsesIntoOneRowPerNoteOnEitherSide()
        {
            var play = Round(1);
            // Reads the private rectangleList field by reflection, since the rows built by
            // parseData are not exposed.
            var rows = (List<RectangleSound>)typeof(RectangleControllerMultiplayer).GetField("rectangleList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(play);
            int before = rows.Count;
            // Sixty long notes are passed on one side and "U" on the other, then the sides are
            // swapped in the second call.
            var notes = Enumerable.Repeat("c1[L]", 60).ToArray();
            // Runs on a task with a 20-second limit, so a parser that never ends fails the test
            // instead of hanging it.
            Assert.True(System.Threading.Tasks.Task.Run(() => { play.parseData(notes, new[] { "U" }, "", ""); play.parseData(new[] { "U" }, notes, "", ""); }).Wait(TimeSpan.FromSeconds(20)), "parsing did not end");
            // Each call adds one row per note, so 60 + 60 = 120.
            Assert.Equal(before + 120, rows.Count);
        }
    }
}
