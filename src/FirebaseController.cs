/*
 * Runs the lobby and match flow for four-seat multiplayer rooms stored in Firebase Realtime
 * Database under "Battle". On start it makes sure a local user exists. It then scans rooms in id
 * order, starting after the last saved room, and claims a free seat with a transaction. Once a
 * seat is claimed, that room node becomes mDbRef, and HandleValueChanged drives the waiting UI,
 * the game start and the result screen from each snapshot. The client holding hostIndex also seats
 * bots, marks them ready and advances their scores through the same reference. Shared state lives
 * in mDbRef, slotIndex, mSavedRoomInfo and bots, and most writes need mDbRef to be set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.PianoTiles.Scripts.Model;
using Firebase;
using Firebase.Database;
using Firebase.Extensions;
using Firebase.Storage;
using Firebase.Unity.Editor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FirebaseController : MonoBehaviour {

    public Button buttonReady;
    public Button buttonLetsPlay;
    public Button buttonJoinRoom;

    public Texture defaultTextureAvartar;

    /// <summary>
    /// Values of a room's roomState. joinRoom writes 1 to rooms with a free seat, setAllUserReady
    /// writes 4, and resetToGameOver moves a started room to 2. generateBot treats 2, 3 and 4 as
    /// closed to new bots.
    /// </summary>
    public static int STATE_UNLOCKED = 1, STATE_LOCKED = 2, STATE_SHOULD_START = 3, STATE_START = 4, STATE_STOP = 5;
    /// <summary>
    /// States for shouldDeleteBots. deleteBots draws a random value from 1 to 3, so bot removal is
    /// attempted with a one-in-three chance.
    /// </summary>
    private static int STATE_NORMAL = 1, STATE_SHOULD_DELETEBOTS = 2, STATE_DONT_DELETEBOTS = 3;

    /// <summary>
    /// Last snapshot of the joined room. joinRoom uses its id to begin the next scan at the
    /// following room, and the host checks compare its hostIndex with slotIndex.
    /// </summary>
    public RoomInfo mSavedRoomInfo;
    /// <summary>
    /// The room node this client holds a seat in, or null while unseated. It is set only after
    /// toggleOnline's claim commits and is cleared by unregisterListener.
    /// </summary>
    private DatabaseReference mDbRef;

    public GameObject playPrefab;
    public GameObject canvasObj;
    public GameObject waitingScreen;
    public GameObject resultScreen;

    /// <summary>
    /// Non-null only while a match is on screen. showGameScene and detachPrefabMultiplayer use this
    /// to run their work once per match.
    /// </summary>
    private GameObject instantiedPrefabMultiplayer;
    private StorageReference storage_ref;

    private UserInfo userInfo;

    public HeaderController scriptHeader;

    /// <summary>
    /// User id written into each bot seat that generateBot creates.
    /// </summary>
    private string defaultBotId = "123456";

    /// <summary>
    /// Root list of all rooms, queried by joinRoom's scan.
    /// </summary>
    private DatabaseReference mRefBattle;
    /// <summary>
    /// Seat UI slots indexed 0 to 3. Seat User n uses index n - 1.
    /// </summary>
    public GameObject[] userInfoGameObj = new GameObject[4];
    public GameObject[] waitingStatusGameObj = new GameObject[4];

    /// <summary>
    /// slotIndex is the claimed seat number, 1 to 4, or -1 while no seat is held. Seat paths are
    /// built as "User" + slotIndex.
    /// </summary>
    private int slotIndex = -1, botIndex = -1;

    private bool having1RealUser;
    /// <summary>
    /// Key of the room most recently left, recorded by unregisterListener.
    /// </summary>
    private string roomKey = string.Empty;
    /// <summary>
    /// Host-side list of bot seats. addBots fills it once per game, and coroutinePushScore,
    /// deleteBots and clearAllBots read and shrink it.
    /// </summary>
    private List<UserBattle> bots = new List<UserBattle> ();

    /// <summary>
    /// Downloaded avatar textures keyed by user id. toggleViewUserInfo reuses them instead of
    /// downloading again, and the map is also passed to the result screen.
    /// </summary>
    private Dictionary<string, Texture> mapAvatar = new Dictionary<string, Texture> ();

    /// <summary>
    /// Display-name suffixes for bots. One is picked at random and prefixed with "Guest_".
    /// </summary>
    private string[] botName = new string[] { "2ljwm", "94hdj", "40emgp", "04pwmmg", "55pdim",
        "05pwgl", "11pdmnf", "091dfmf", "0172mfnw", "93282", "091835", "020381"
    };

    /// <summary>
    /// Becomes true on the first STATE_START snapshot and false again in showWaitingScreen. It
    /// separates the one-time game setup from the in-game handling of later snapshots.
    /// </summary>
    private bool isPrepareForPlaying;
    /// <summary>
    /// Last score passed to pushScore. Subtracting it gives the increment that bots receive, and
    /// detachPrefabMultiplayer resets it to 0 for the next match.
    /// </summary>
    private int deltaScore = 0;
    /// <summary>
    /// numberUserPlaying stays -1 until the first in-game snapshot counts the seats taking part.
    /// myScore holds the latest local score shown on the result screen.
    /// </summary>
    private int numberUserPlaying = -1, myScore;
    /// <summary>
    /// Seat numbers counted as taking part in the current game. It is cleared at game start, before
    /// countUserAvailableInRoom adds to it.
    /// </summary>
    private Dictionary<int, bool> mapUserAvailable = new Dictionary<int, bool> ();
    private int shouldDeleteBots = STATE_NORMAL;
    /// <summary>
    /// Handle to the pending generateBot run. Each lobby snapshot stops it before starting a new
    /// one, so at most one bot check is pending.
    /// </summary>
    private Coroutine botCoroutine;

    // Use this for initialization
    void Start () {
        // Points the database at the project URL and prepares the storage root that avatar
        // downloads are resolved from.
        FirebaseEditorExtensions.SetEditorDatabaseUrl (FirebaseApp.DefaultInstance, MultiplayerConstant.FIREBASE_URL);
        FirebaseStorage storage = FirebaseStorage.DefaultInstance;
        storage_ref = storage.GetReferenceFromUrl (MultiplayerConstant.FIREBASE_STORAGE_URL);

        // On first launch, createUser stores a new user through GameStats.saveUser, which the
        // following read relies on.
        if (GameStats.getUserInfo () == null) {
            createUser ();
            userInfo = GameStats.getUserInfo ();
        } else {
            userInfo = GameStats.getUserInfo ();
        }

        mRefBattle = FirebaseDatabase.DefaultInstance.GetReference ("Battle");
        // The scan must run only after userInfo and mRefBattle are set, because joinRoom's
        // callback reads the user and queries that root.
        joinRoom ();
    }

    /// <summary>
    /// Keys of rooms the scan must skip. findAnotherRoom adds the room being left, and joinRoom
    /// clears the map when a scan ends without a seat.
    /// </summary>
    private Dictionary<string, bool> mapKeyIgnoreRoom = new Dictionary<string, bool> ();

    // use this in case first time create game
    private void createTableBattle () {
        // Seeds 20 rooms under push keys with ids 1 to 20, named "Room 1" to "Room 20". Each
        // starts unlocked with no host and no song and has four empty, offline, not-ready seats.
        // The ids match joinRoom's wrap from 20 back to 1.
        DatabaseReference tableBattle = FirebaseDatabase.DefaultInstance.GetReference ("Battle");
        Dictionary<string, object> item = new Dictionary<string, object> ();

        UserBattle notReadyUser = new UserBattle (string.Empty, string.Empty, 0, false,
            UserBattle.STATE_NOT_READY);
        string notReadyUserJson = JsonUtility.ToJson (notReadyUser);

        item["roomState"] = STATE_UNLOCKED;
        item["hostIndex"] = -1;
        item["songIndex"] = -1;

        for (int i = 0; i < 20; i++) {
            string generatedKey = tableBattle.Push ().Key;
            item["RoomName"] = "Room " + (i + 1);
            item["id"] = (i + 1);
            tableBattle.Child (generatedKey).SetValueAsync (item);
            tableBattle.Child (generatedKey).Child ("User1").SetRawJsonValueAsync (notReadyUserJson);
            tableBattle.Child (generatedKey).Child ("User2").SetRawJsonValueAsync (notReadyUserJson);
            tableBattle.Child (generatedKey).Child ("User3").SetRawJsonValueAsync (notReadyUserJson);
            tableBattle.Child (generatedKey).Child ("User4").SetRawJsonValueAsync (notReadyUserJson);
        }
    }

    /// <summary>
    /// Drops any current room listener, then asks for rooms whose id is at least roomId and tries
    /// to sit in the first eligible one. The claim itself finishes asynchronously in toggleOnline,
    /// which sets slotIndex and mDbRef.
    /// </summary>
    private void joinRoom () {
        slotIndex = -1;
        unregisterListener ();
        Debug.Log ("FirebaseController request join room");

        // Worked example: with a saved room of id 7 the scan starts at 8, with id 20 it wraps to
        // 1, and with no saved room it starts at 1.
        long roomId = 1;
        if (mSavedRoomInfo != null) {
            if (mSavedRoomInfo.id < 20) {
                roomId = mSavedRoomInfo.id + 1;
            } else {
                roomId = 1;
            }
        }

        // The continuation runs on Unity's main thread, so it can touch fields and start
        // transactions that later update the UI.
        mRefBattle.OrderByChild ("id").StartAt (roomId).GetValueAsync ().ContinueWithOnMainThread (task => {
            if (task.IsFaulted) {
                Debug.Log ("Error " + task.Exception.StackTrace);
            } else if (task.IsCompleted) {
                DataSnapshot snapshot = task.Result;
                UserInfo user = GameStats.getUserInfo ();
                // Seat record this client writes into the chosen seat: online, score 0 and not
                // ready, with its avatar URL.
                UserBattle saveUser = new UserBattle (user.userId, user.username, 0, true,
                    UserBattle.STATE_NOT_READY, user.avatarUrl);
                foreach (var childSnapshot in snapshot.Children) {
                    string childData = childSnapshot.GetRawJsonValue ();
                    RoomInfo roomInfo = JsonUtility.FromJson<RoomInfo> (childData);

                    // Rooms with any seat in game are skipped, so a running match is never joined.
                    bool otherPlaying = roomInfo.User1.isUserStart () || roomInfo.User2.isUserStart () ||
                        roomInfo.User3.isUserStart () || roomInfo.User4.isUserStart ();

                    if (otherPlaying) {
                        continue;
                    }

                    if (mapKeyIgnoreRoom.ContainsKey (childSnapshot.Key)) {
                        continue;
                    }

                    // Only rooms with at least one offline seat are considered. Each such room
                    // gets roomState set back to unlocked with a plain update, not a transaction.
                    if (!roomInfo.User1.isUserOnline () || !roomInfo.User2.isUserOnline () ||
                        !roomInfo.User3.isUserOnline () || !roomInfo.User4.isUserOnline ()) {
                        Dictionary<string, object> item = new Dictionary<string, object> ();
                        item["roomState"] = STATE_UNLOCKED;

                        childSnapshot.Reference.UpdateChildrenAsync (item);

                        // A seat still marked online under this same user id, for example left
                        // over from an earlier session, is taken offline both remotely and in the
                        // local copy. The seat choice below can then see it as free.
                        if (roomInfo.User1.isUserOnline () && roomInfo.User1.userId.Equals (user.userId)) {
                            toggleOffline (childSnapshot.Reference.Child ("User1"), roomInfo.User1.userId);
                            roomInfo.User1.toggleOffline ();
                        }

                        if (roomInfo.User2.isUserOnline () && roomInfo.User2.userId.Equals (user.userId)) {
                            toggleOffline (childSnapshot.Reference.Child ("User2"), roomInfo.User2.userId);
                            roomInfo.User2.toggleOffline ();
                        }

                        if (roomInfo.User3.isUserOnline () && roomInfo.User3.userId.Equals (user.userId)) {
                            toggleOffline (childSnapshot.Reference.Child ("User3"), roomInfo.User3.userId);
                            roomInfo.User3.toggleOffline ();
                        }

                        if (roomInfo.User4.isUserOnline () && roomInfo.User4.userId.Equals (user.userId)) {
                            toggleOffline (childSnapshot.Reference.Child ("User4"), roomInfo.User4.userId);
                            roomInfo.User4.toggleOffline ();
                        }

                        // Picks the lowest seat that is offline or already this user's. For
                        // example, if User1 is another online player and User2 is offline, seat 2
                        // is claimed. The break ends the scan at the first room tried, and
                        // toggleOnline rescans if the claim loses.
                        if (!roomInfo.User1.isUserOnline () ||
                            roomInfo.User1.isUserOnline () && roomInfo.User1.userId.Equals (user.userId)) {
                            toggleOnline (childSnapshot.Reference, childSnapshot.Reference.Child ("User1"), saveUser, 1);
                            break;
                        } else if (!roomInfo.User2.isUserOnline () ||
                            roomInfo.User2.isUserOnline () && roomInfo.User2.userId.Equals (user.userId)) {
                            toggleOnline (childSnapshot.Reference, childSnapshot.Reference.Child ("User2"), saveUser, 2);
                            break;
                        } else if (!roomInfo.User3.isUserOnline () ||
                            roomInfo.User3.isUserOnline () && roomInfo.User3.userId.Equals (user.userId)) {
                            toggleOnline (childSnapshot.Reference, childSnapshot.Reference.Child ("User3"), saveUser, 3);
                            break;
                        } else if (!roomInfo.User4.isUserOnline () ||
                            roomInfo.User4.isUserOnline () && roomInfo.User4.userId.Equals (user.userId)) {
                            toggleOnline (childSnapshot.Reference, childSnapshot.Reference.Child ("User4"), saveUser, 4);
                            break;
                        }
                    }

                    // slotIndex is set once the toggleOnline transaction commits, so it can still
                    // be -1 here; in that case the ignore list is cleared so that later scans can
                    // consider those rooms again.
                    if (slotIndex == -1) {
                        mapKeyIgnoreRoom.Clear ();
                    }
                }

                // Diagnostic output only; the logged values do not affect the flow.
                Debug.Log ("FirebaseController join room is null22 " + (mDbRef == null) +
                    " children count " + snapshot.ChildrenCount + " slot index " + snapshot.GetRawJsonValue ());
            }
        });
    }

    /// <summary>
    /// Host-side bot check. It waits 1 to 5 whole seconds, reads the room once, and stops if the
    /// room is starting, started or locked. Otherwise it marks each online bot ready and may seat
    /// one new bot.
    /// </summary>
    private IEnumerator generateBot () {
        yield return new WaitForSeconds (UnityEngine.Random.Range (1, 6));
        mDbRef.GetValueAsync ().ContinueWithOnMainThread (task => {
            Debug.Log ("FirebaseController join room generate bot");
            // The open-room test reads mSavedRoomInfo, the latest snapshot from the listener, not
            // the data just fetched.
            if (mSavedRoomInfo.roomState == STATE_START ||
                mSavedRoomInfo.roomState == STATE_LOCKED ||
                mSavedRoomInfo.roomState == STATE_SHOULD_START) {
                return;
            }

            if (task.IsFaulted) { } else if (task.IsCompleted) {
                DataSnapshot snapshot = task.Result;
                string childData = snapshot.GetRawJsonValue ();
                RoomInfo roomInfo = JsonUtility.FromJson<RoomInfo> (childData);

                // Each online bot gets a delayed ready write, so bots appear to press ready on
                // their own.
                bool foundBot = detectBotsAndSetReady (roomInfo);

                int roomCount = 0;
                roomCount += roomInfo.User1.isUserOnline () ? 1 : 0;
                roomCount += roomInfo.User2.isUserOnline () ? 1 : 0;
                roomCount += roomInfo.User3.isUserOnline () ? 1 : 0;
                roomCount += roomInfo.User4.isUserOnline () ? 1 : 0;

                // A bot is added when fewer than two seats are online and no bot is present, or by
                // chance when a seat is free. Random.Range with ints excludes its maximum. With 2
                // seats online it draws 1 to 5, giving 3 one time in five; with 3 online it draws
                // 1 to 7, one in seven; with 1 online it can only return 1.
                if ((roomCount < 2 && !foundBot) ||
                    (roomCount < 4 && UnityEngine.Random.Range (1, roomCount * 3) == 3)) {
                    int slotIndexEmpty = findSlotEmpty (roomInfo);

                    Debug.Log ("empty slot " + slotIndexEmpty);

                    if (slotIndexEmpty != -1) {
                        // The bot gets a random "Guest_" name and a target score from 80 to 699.
                        // It also records its own seat number, so later writes can address it from
                        // the bots list.
                        string userName = "Guest_" + botName[UnityEngine.Random.Range (0, botName.Length)];
                        UserBattle saveUser = new UserBattle (defaultBotId, userName, 0, true,
                            UserBattle.STATE_NOT_READY, null);
                        saveUser.desireBotScore = UnityEngine.Random.Range (80, 700);
                        saveUser.slotIndex = slotIndexEmpty;

                        Debug.Log ("back empty slot " + slotIndexEmpty);
                        // The seat is claimed by transaction, so a real user who takes the seat
                        // first is not overwritten.
                        toggleOnlineBot (mDbRef.Child ("User" + slotIndexEmpty), saveUser, slotIndexEmpty);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Returns true when any seat holds an online bot, and starts one delayed ready write per such
    /// bot.
    /// </summary>
    private bool detectBotsAndSetReady (RoomInfo roomInfo) {
        bool foundBot = false;
        if (roomInfo.User1.isBot () && roomInfo.User1.isUserOnline ()) {
            StartCoroutine (setUserReadyState ("User1", roomInfo.User1));
            foundBot = true;
        }

        Debug.Log ("bot detect " + roomInfo.User2.isBot ());
        if (roomInfo.User2.isBot () && roomInfo.User2.isUserOnline ()) {
            StartCoroutine (setUserReadyState ("User2", roomInfo.User2));
            foundBot = true;
        }

        if (roomInfo.User3.isBot () && roomInfo.User3.isUserOnline ()) {
            StartCoroutine (setUserReadyState ("User3", roomInfo.User3));
            foundBot = true;
        }

        if (roomInfo.User4.isBot () && roomInfo.User4.isUserOnline ()) {
            StartCoroutine (setUserReadyState ("User4", roomInfo.User4));
            foundBot = true;
        }

        return foundBot;
    }

    /// <summary>
    /// Waits 1 or 2 seconds, then writes ready into the given seat of the current room and mirrors
    /// it on the local copy.
    /// </summary>
    private IEnumerator setUserReadyState (string whichUser, UserBattle user) {
        yield return new WaitForSeconds (UnityEngine.Random.Range (1, 3));
        mDbRef.Child (whichUser).Child ("gameState").SetValueAsync (UserBattle.STATE_READY);
        user.toggleReady ();
    }

    /// <summary>
    /// Returns the lowest offline seat number from 1 to 4, or -1 when all four are online.
    /// </summary>
    private int findSlotEmpty (RoomInfo info) {
        int slotIndexEmpty = -1;
        if (!info.User1.isUserOnline ()) {
            slotIndexEmpty = 1;
        } else if (!info.User2.isUserOnline ()) {
            slotIndexEmpty = 2;
        } else if (!info.User3.isUserOnline ()) {
            slotIndexEmpty = 3;
        } else if (!info.User4.isUserOnline ()) {
            slotIndexEmpty = 4;
        }
        return slotIndexEmpty;
    }

    /// <summary>
    /// Removing the handler before adding it keeps HandleValueChanged from being attached twice to
    /// the same reference.
    /// </summary>
    private void registerListener () {
        if (mDbRef != null) {
            mDbRef.ValueChanged -= HandleValueChanged;
            mDbRef.ValueChanged += HandleValueChanged;
        }
    }

    /// <summary>
    /// Records the key of the room being left, detaches the handler and clears mDbRef. Any write
    /// that still needs the room reference must happen before this call.
    /// </summary>
    public void unregisterListener () {
        if (mDbRef != null) {
            roomKey = mDbRef.Key;
            mDbRef.ValueChanged -= HandleValueChanged;
            mDbRef = null;
        }
    }

    /// <summary>
    /// True only when exactly one seat is in game and not a bot.
    /// </summary>
    private bool isHavingOneRealUser () {
        int count = 0;
        count += (!mSavedRoomInfo.User1.isBot () && mSavedRoomInfo.User1.isUserStart ()) ? 1 : 0;
        count += (!mSavedRoomInfo.User2.isBot () && mSavedRoomInfo.User2.isUserStart ()) ? 1 : 0;
        count += (!mSavedRoomInfo.User3.isBot () && mSavedRoomInfo.User3.isUserStart ()) ? 1 : 0;
        count += (!mSavedRoomInfo.User4.isBot () && mSavedRoomInfo.User4.isUserStart ()) ? 1 : 0;

        return count == 1;
    }

    // listener for firebase battle
    void HandleValueChanged (System.Object sender, ValueChangedEventArgs args) {
        if (args.DatabaseError != null) {
            Debug.LogError (args.DatabaseError.Message);
            return;
        }

        DataSnapshot snapshot = args.Snapshot;
        string childData = snapshot.GetRawJsonValue ();
        var roomInfo = JsonUtility.FromJson<RoomInfo> (childData);

        // One-time game setup: per-game counters are reset, the song chosen by the host is copied,
        // and the game prefab is shown before isPrepareForPlaying blocks this branch.
        if (!isPrepareForPlaying && roomInfo.roomState == STATE_START) {
            myScore = 0;
            numberUserPlaying = -1;
            mapUserAvailable.Clear ();
            scriptHeader.slideOutDiamonds ();
            Debug.Log ("state should start ");

            MultiplayerConstant.songIndex = roomInfo.songIndex;
            mSavedRoomInfo = roomInfo;

            showGameScene ();

            isPrepareForPlaying = true;
        } else if (roomInfo.roomState == STATE_START) {
            addBots ();
            mSavedRoomInfo = roomInfo;
            var countUser = countNumberUserAndDetachIfNeed ();
            if (numberUserPlaying == -1) {
                numberUserPlaying = countUserAvailableInRoom (roomInfo);
            }

            Debug.Log ("start 111 " + countUser);
            // While the result screen is up, it is re-rendered from each snapshot. Unless exactly
            // one seat is still in game, the host restarts increaseScoreBots; its writes to bot
            // seats produce the next snapshot, which schedules the next pass.
            if (resultScreen.activeSelf) {
                var resultScript = resultScreen.GetComponent<ResultController> ();
                resultScript.renderView (roomInfo, mapAvatar, numberUserPlaying, mapUserAvailable, myScore);

                Debug.Log ("start 222 " + countUser);
                if (countUser != 1 && mSavedRoomInfo.hostIndex == slotIndex) {
                    Debug.Log ("start 333 " + countUser);
                    StopAllCoroutines ();
                    StartCoroutine (increaseScoreBots (roomInfo));
                }
            }
        } else {
            // Lobby: each seat is rendered and counted, and Let's Play needs at least two online
            // seats.
            mSavedRoomInfo = roomInfo;
            int onlineCount = 0;
            onlineCount += toggleViewUserInfo (0, roomInfo.User1);
            onlineCount += toggleViewUserInfo (1, roomInfo.User2);
            onlineCount += toggleViewUserInfo (2, roomInfo.User3);
            onlineCount += toggleViewUserInfo (3, roomInfo.User4);

            buttonLetsPlay.interactable = onlineCount >= 2;

            // Only the host seats bots. The bot coroutine already running is stopped before a new
            // one starts.
            if (roomInfo.hostIndex == slotIndex) {
                if (botCoroutine != null) {
                    StopCoroutine (botCoroutine);
                }
                botCoroutine = StartCoroutine (generateBot ());
            }
        }

        // When no host is set, a seated client that is not on the result screen competes for the
        // role through updateHostIndex's transaction.
        if (roomInfo.hostIndex == -1 && slotIndex != -1 && !resultScreen.activeSelf) {
            updateHostIndex (mDbRef, slotIndex);
        }
    }

    /// <summary>
    /// Runs on the host only, and only while bots is empty, so it captures once per game. It
    /// collects the online bot seats and arms on-disconnect writes, so if the host drops those
    /// seats go offline and not ready.
    /// </summary>
    private void addBots () {
        bool isHost = mSavedRoomInfo.hostIndex == slotIndex;
        if (isHost && bots.Count == 0) {
            if (mSavedRoomInfo.User1.isUserOnline () && mSavedRoomInfo.User1.isBot ()) {
                bots.Add (mSavedRoomInfo.User1);
                mDbRef.Child ("User1").Child ("isOnline").OnDisconnect ().SetValue (false);
                mDbRef.Child ("User1").Child ("gameState").OnDisconnect ().SetValue (UserBattle.STATE_NOT_READY);
            }
            if (mSavedRoomInfo.User2.isUserOnline () && mSavedRoomInfo.User2.isBot ()) {
                bots.Add (mSavedRoomInfo.User2);
                mDbRef.Child ("User2").Child ("isOnline").OnDisconnect ().SetValue (false);
                mDbRef.Child ("User2").Child ("gameState").OnDisconnect ().SetValue (UserBattle.STATE_NOT_READY);
            }
            if (mSavedRoomInfo.User3.isUserOnline () && mSavedRoomInfo.User3.isBot ()) {
                bots.Add (mSavedRoomInfo.User3);
                mDbRef.Child ("User3").Child ("isOnline").OnDisconnect ().SetValue (false);
                mDbRef.Child ("User3").Child ("gameState").OnDisconnect ().SetValue (UserBattle.STATE_NOT_READY);
            }
            if (mSavedRoomInfo.User4.isUserOnline () && mSavedRoomInfo.User4.isBot ()) {
                bots.Add (mSavedRoomInfo.User4);
                mDbRef.Child ("User4").Child ("isOnline").OnDisconnect ().SetValue (false);
                mDbRef.Child ("User4").Child ("gameState").OnDisconnect ().SetValue (UserBattle.STATE_NOT_READY);
            }
        }
    }

    /// <summary>
    /// Counts seats that are online or already game over and records each seat number in
    /// mapUserAvailable. Add throws on a repeated key, so the map must be empty first. For example,
    /// User1 online, User2 game over and the rest offline give 2, with keys 1 and 2.
    /// </summary>
    private int countUserAvailableInRoom (RoomInfo room) {
        int count = 0;
        if (room.User1.isGameOver () || room.User1.isUserOnline ()) {
            mapUserAvailable.Add (1, true);
            count += 1;
        }
        if (room.User2.isGameOver () || room.User2.isUserOnline ()) {
            mapUserAvailable.Add (2, true);
            count += 1;
        }
        if (room.User3.isGameOver () || room.User3.isUserOnline ()) {
            mapUserAvailable.Add (3, true);
            count += 1;
        }
        if (room.User4.isGameOver () || room.User4.isUserOnline ()) {
            mapUserAvailable.Add (4, true);
            count += 1;
        }

        return count;
    }

    /// <summary>
    /// True when this client's seat is not ready. It is false when no seat is held.
    /// </summary>
    private bool shouldKickOut (RoomInfo roomInfo) {
        if (slotIndex == 1) {
            return !roomInfo.User1.isUserReady ();
        } else if (slotIndex == 2) {
            return !roomInfo.User2.isUserReady ();
        } else if (slotIndex == 3) {
            return !roomInfo.User3.isUserReady ();
        } else if (slotIndex == 4) {
            return !roomInfo.User4.isUserReady ();
        }
        return false;
    }

    /// <summary>
    /// True when this client's seat now holds a different user id. It is false when no seat is
    /// held.
    /// </summary>
    private bool isAnotherUserReplace (RoomInfo rooomInfo) {
        if (slotIndex == 1) {
            Debug.Log ("replace another user " + rooomInfo.User1.userId + " id 22 " + userInfo.userId);
            return !rooomInfo.User1.userId.Equals (userInfo.userId);
        } else if (slotIndex == 2) {
            Debug.Log ("replace another user " + rooomInfo.User1.userId + " id 22 " + userInfo.userId);
            return !rooomInfo.User2.userId.Equals (userInfo.userId);
        } else if (slotIndex == 3) {
            Debug.Log ("replace another user " + rooomInfo.User1.userId + " id 22 " + userInfo.userId);
            return !rooomInfo.User3.userId.Equals (userInfo.userId);
        } else if (slotIndex == 4) {
            Debug.Log ("replace another user " + rooomInfo.User1.userId + " id 22 " + userInfo.userId);
            return !rooomInfo.User4.userId.Equals (userInfo.userId);
        }
        return false;
    }

    /// <summary>
    /// Stops pending coroutines such as bot checks before scanning for a seat again.
    /// </summary>
    private void kickOut (RoomInfo roomInfo) {
        StopAllCoroutines ();
        joinRoom ();
    }

    private void rejoinRoom () {
        StopAllCoroutines ();
        joinRoom ();
    }

    /// <summary>
    /// After one second, each online bot under its target gains 1 to 4 points. Per pass, only one
    /// bot that reached its target is finished: the User1 check lacks the guard that the later
    /// seats have. Only the bots' seats are then written back, so the other players' seats are left
    /// alone.
    /// </summary>
    private IEnumerator increaseScoreBots (RoomInfo roomInfo) {
        yield return new WaitForSeconds (1f);

        bool isHavingBotGameOver = false;
        Debug.Log ("increase score bots");
        if (roomInfo.User1.isBot () && roomInfo.User1.isUserOnline ()) {
            Debug.Log ("increase score bots 11");
            if (!roomInfo.User1.isBiggerThanDesireScore ()) {
                roomInfo.User1.score = roomInfo.User1.score + UnityEngine.Random.Range (1, 5);
            } else {
                roomInfo.User1.gameState = UserBattle.STATE_GAMEOVER;
                roomInfo.User1.toggleOffline ();
                isHavingBotGameOver = true;
            }
        }

        if (roomInfo.User2.isBot () && roomInfo.User2.isUserOnline ()) {
            Debug.Log ("increase score bots 22");
            if (!roomInfo.User2.isBiggerThanDesireScore ()) {
                roomInfo.User2.score = roomInfo.User2.score + UnityEngine.Random.Range (1, 5);
            } else if (!isHavingBotGameOver) {
                roomInfo.User2.gameState = UserBattle.STATE_GAMEOVER;
                roomInfo.User2.toggleOffline ();
                isHavingBotGameOver = true;
            }
        }

        if (roomInfo.User3.isBot () && roomInfo.User3.isUserOnline ()) {
            Debug.Log ("increase score bots 33");
            if (!roomInfo.User3.isBiggerThanDesireScore ()) {
                roomInfo.User3.score = roomInfo.User3.score + UnityEngine.Random.Range (1, 5);
            } else if (!isHavingBotGameOver) {
                roomInfo.User3.gameState = UserBattle.STATE_GAMEOVER;
                roomInfo.User3.toggleOffline ();
                isHavingBotGameOver = true;
            }
        }

        if (roomInfo.User4.isBot () && roomInfo.User4.isUserOnline ()) {
            Debug.Log ("increase score bots 44");
            if (!roomInfo.User4.isBiggerThanDesireScore ()) {
                roomInfo.User4.score = roomInfo.User4.score + UnityEngine.Random.Range (1, 5);
            } else if (!isHavingBotGameOver) {
                roomInfo.User4.gameState = UserBattle.STATE_GAMEOVER;
                roomInfo.User4.toggleOffline ();
                isHavingBotGameOver = true;
            }
        }

        // Every bot seat is written back from the passed-in snapshot, whether online or not.
        // Values changed above therefore reach the database in one write per seat.
        UserBattle[] users = { roomInfo.User1, roomInfo.User2, roomInfo.User3, roomInfo.User4 };
        for (int i = 0; i < users.Length; i++) {
            if (users[i].isBot ()) {
                mDbRef.Child ("User" + (i + 1)).SetRawJsonValueAsync (JsonUtility.ToJson (users[i]));
            }
        }
    }

    /// <summary>
    /// whichUser is the 0-based UI slot. The slot shows the waiting placeholder when the seat is
    /// offline and the info panel when it is online, labelled "You" for this client's seat (slot 3
    /// maps to index 2). It returns 1 for an online seat so callers can sum the results.
    /// </summary>
    private int toggleViewUserInfo (int whichUser, UserBattle user) {
        waitingStatusGameObj[whichUser].SetActive (!user.isUserOnline ());
        GameObject userInfoObj = userInfoGameObj[whichUser];
        userInfoObj.SetActive (user.isUserOnline ());

        Text textName = userInfoObj.transform.FindChild ("UserName").GetComponent<Text> ();
        textName.text = whichUser == slotIndex - 1 ? "You" : user.userName;

        RawImage imgAvatarUser = userInfoObj.transform.FindChild ("CircularImg/Mask/AvatarImg").GetComponent<RawImage> ();
        // Bots and users without an avatar URL get the default texture. Others use the cached
        // texture, or fetch one from images/<userId>.png in storage.
        if (!user.isBot () && !string.IsNullOrEmpty (user.avatarUrl)) {
            if (mapAvatar.ContainsKey (user.userId)) {
                imgAvatarUser.texture = mapAvatar[user.userId];
            } else {
                // Until the first download fills the cache, each snapshot that reaches here asks
                // for the URL again.
                StorageReference storageRef = storage_ref.Child ("images/" + user.userId + ".png");
                // The continuation runs on Unity's main thread, where the coroutine can be started.
                storageRef.GetDownloadUrlAsync ().ContinueWithOnMainThread ((Task<Uri> task) => {
                    if (!task.IsFaulted && !task.IsCanceled) {
                        StartCoroutine (showAvatarImg (task.Result.ToString (), imgAvatarUser, user.userId));
                    }
                });
            }
        } else {
            imgAvatarUser.texture = defaultTextureAvartar;
        }

        return user.isUserOnline () ? 1 : 0;
    }

    private IEnumerator showAvatarImg (string url, RawImage img, string userId) {
        if (!string.IsNullOrEmpty (url)) {
            var www = new WWW (url);
            yield return www;

            if (string.IsNullOrEmpty (www.error)) {
                img.texture = www.texture;
                mapAvatar[userId] = www.texture;
            } else {
                img.texture = defaultTextureAvartar;
            }
        } else {
            img.texture = defaultTextureAvartar;
        }
    }

    /// <summary>
    /// The seat and the host role are released as back does, and the current room is put on the
    /// ignore list before rejoining, so the scan skips it. The join button is then disabled for 6
    /// seconds.
    /// </summary>
    public void findAnotherRoom () {
        // The seat and host writes come before kickOut because joinRoom clears mDbRef. With mDbRef
        // null until the next seat is claimed, further taps do nothing.
        if (mDbRef != null && !mapKeyIgnoreRoom.ContainsKey (mDbRef.Key)) {
            mapKeyIgnoreRoom.Add (mDbRef.Key, true);
            toggleOffline (mDbRef.Child ("User" + slotIndex), userInfo.userId);
            mDbRef.Child ("User" + slotIndex).OnDisconnect ().Cancel ();
            if (mSavedRoomInfo != null && mSavedRoomInfo.hostIndex == slotIndex) {
                mDbRef.Child ("hostIndex").SetValueAsync (-1);
                mDbRef.Child ("hostIndex").OnDisconnect ().Cancel ();
            }
            kickOut (mSavedRoomInfo);

            buttonJoinRoom.interactable = false;
            StartCoroutine (timeoutEnableJoinRoomButton ());
        }
    }

    /// <summary>
    /// Marks each tracked bot seat offline in the current room and empties the list.
    /// </summary>
    private void clearAllBots () {
        foreach (UserBattle bot in bots) {
            mDbRef.Child ("User" + bot.slotIndex).Child ("isOnline").SetValueAsync (false);
        }
        bots.Clear ();
    }

    /// <summary>
    /// Started after kickOut's StopAllCoroutines, so that call does not cancel it.
    /// </summary>
    private IEnumerator timeoutEnableJoinRoomButton () {
        yield return new WaitForSeconds (6f);
        buttonJoinRoom.interactable = true;
    }

    /// <summary>
    /// The order matters: the seat and the host role, with their on-disconnect writes, are
    /// released while mDbRef is still set, because unregisterListener clears it.
    /// </summary>
    public void back () {
        if (mDbRef != null) {
            if (slotIndex != -1) {
                toggleOffline (mDbRef.Child ("User" + slotIndex), userInfo.userId);
                mDbRef.Child ("User" + slotIndex).OnDisconnect ().Cancel ();
            }

            if (mSavedRoomInfo != null && mSavedRoomInfo.hostIndex == slotIndex) {
                mDbRef.Child ("hostIndex").SetValueAsync (-1);
                mDbRef.Child ("hostIndex").OnDisconnect ().Cancel ();
            }

            if (mDbRef != null) {
                // If no real user remains online, every seat is taken offline, so bots do not stay
                // seated in an empty room.
                resetAllbotsIfNeed (mDbRef);
            }
        }

        unregisterListener ();
        StopAllCoroutines ();
        SceneManager.LoadSceneAsync ("MenuScene");
    }

    /// <summary>
    /// Marks this client's seat ready. Disabling the button allows one press per round;
    /// detachPrefabMultiplayer enables it again.
    /// </summary>
    public void ready () {
        if (mDbRef != null) {
            mDbRef.Child ("User" + slotIndex).Child ("gameState").SetValueAsync (UserBattle.STATE_READY);
            buttonReady.interactable = false;
        }
    }

    /// <summary>
    /// Stops pending bot coroutines before the transaction starts the game. setAllUserReady does
    /// nothing if the room is already starting or started.
    /// </summary>
    public void letsplay () {
        StopAllCoroutines ();
        setAllUserReady (mDbRef);
        buttonLetsPlay.interactable = false;
    }

    /// <summary>
    /// Offline seats are reset to not ready and online seats are moved to started, the same rule
    /// setAllUserReady applies to the raw data.
    /// </summary>
    private void toggleUser (UserBattle user) {
        if (!user.isUserOnline ()) {
            user.toggleNotReady ();
        } else {
            user.toggleStart ();
        }
    }

    /// <summary>
    /// Instantiates the game prefab once as a child of this object and hides the lobby canvas.
    /// Calls while an instance exists do nothing.
    /// </summary>
    private void showGameScene () {
        if (instantiedPrefabMultiplayer == null) {
            instantiedPrefabMultiplayer = GameObject.Instantiate (playPrefab, transform.position, transform.rotation);
            instantiedPrefabMultiplayer.transform.SetParent (transform);
            canvasObj.gameObject.SetActive (false);
        }
    }

    /// <summary>
    /// Receives the cumulative score. The local deltaScore hides the field and holds the gain since
    /// the last push. For example, going from 12 to 15 gives 3, and the host then advances each bot
    /// by 0 to 6. A gain of zero writes nothing.
    /// </summary>
    public void pushScore (int score) {
        int deltaScore = score - this.deltaScore;
        myScore = score;

        if (deltaScore == 0) {
            return;
        }

        if (slotIndex != -1) {
            // The host test below reads mSavedRoomInfo, so it assumes a room snapshot has arrived.
            mDbRef.Child ("User" + slotIndex).Child ("score").SetValueAsync (score);
        }

        bool isHost = mSavedRoomInfo.hostIndex == slotIndex;
        if (isHost) {
            StartCoroutine (coroutinePushScore (deltaScore));
        }
        this.deltaScore = score;
    }

    /// <summary>
    /// Advances one bot per frame by a random amount from 0 to delta + 3. A bot still under its
    /// target gets its new score written; one that reached it is written as game over instead.
    /// </summary>
    private IEnumerator coroutinePushScore (int delta) {
        foreach (UserBattle bot in bots) {
            bot.score = bot.score + UnityEngine.Random.Range (0, delta + 4);

            if (!bot.isBiggerThanDesireScore ()) {
                mDbRef.Child ("User" + bot.slotIndex).Child ("score").SetValueAsync (bot.score);
            } else {
                mDbRef.Child ("User" + bot.slotIndex).Child ("gameState").SetValueAsync (UserBattle.STATE_GAMEOVER);
            }

            yield return null;
        }

    }

    /// <summary>
    /// Counts seats that are online and in game, using the latest snapshot. At one or zero, the
    /// match ends for this client: remaining players are marked game over and the room locked by
    /// transaction, then the local game is torn down.
    /// </summary>
    public int countNumberUserAndDetachIfNeed () {
        int count = 0;
        count += (mSavedRoomInfo.User1.isUserOnline () && mSavedRoomInfo.User1.isUserStart ()) ? 1 : 0;
        count += (mSavedRoomInfo.User2.isUserOnline () && mSavedRoomInfo.User2.isUserStart ()) ? 1 : 0;
        count += (mSavedRoomInfo.User3.isUserOnline () && mSavedRoomInfo.User3.isUserStart ()) ? 1 : 0;
        count += (mSavedRoomInfo.User4.isUserOnline () && mSavedRoomInfo.User4.isUserStart ()) ? 1 : 0;

        Debug.Log ("count user playing " + count);
        if (count <= 1) {
            Debug.Log ("count user playing 2222 " + count);
            resetToGameOver (mDbRef);
            detachPrefabMultiplayer (false);
        }

        return count;
    }

    /// <summary>
    /// Acts only while a game instance exists, so repeated calls do nothing. It restores the lobby
    /// UI and ends this client's seat locally and remotely, taking it offline and marking it game
    /// over. It then resets the score baseline and shows the results.
    /// </summary>
    public void detachPrefabMultiplayer (bool isLose) {
        if (instantiedPrefabMultiplayer != null) {
            GameObject.DestroyObject (instantiedPrefabMultiplayer);
            instantiedPrefabMultiplayer = null;
            canvasObj.SetActive (true);
            RectangleParent.reset ();

            buttonLetsPlay.interactable = false;
            buttonReady.interactable = true;

            foreach (var item in userInfoGameObj) {
                item.transform.FindChild ("UserStatusIndicator").gameObject.SetActive (false);
            }

            if (slotIndex == 1) {
                mSavedRoomInfo.User1.toggleGameover ();
                toggleOfflineAndSetGameOver (mDbRef.Child ("User1"), userInfo.userId);
            } else if (slotIndex == 2) {
                mSavedRoomInfo.User2.toggleGameover ();
                toggleOfflineAndSetGameOver (mDbRef.Child ("User2"), userInfo.userId);
            } else if (slotIndex == 3) {
                mSavedRoomInfo.User3.toggleGameover ();
                toggleOfflineAndSetGameOver (mDbRef.Child ("User3"), userInfo.userId);
            } else if (slotIndex == 4) {
                mSavedRoomInfo.User4.toggleGameover ();
                toggleOfflineAndSetGameOver (mDbRef.Child ("User4"), userInfo.userId);
            }

            // The seat was just released, so its on-disconnect writes are cancelled to keep a
            // later disconnect from touching it.
            mDbRef.Child ("User" + slotIndex).OnDisconnect ().Cancel ();
            StopAllCoroutines ();

            deltaScore = 0;
            showResultScreen ();
        }
    }

    /// <summary>
    /// Counts seats that are in game and not bots.
    /// </summary>
    private int countRealUsers () {
        int count = 0;
        count += (!mSavedRoomInfo.User1.isBot () && mSavedRoomInfo.User1.isUserStart ()) ? 1 : 0;
        count += (!mSavedRoomInfo.User2.isBot () && mSavedRoomInfo.User2.isUserStart ()) ? 1 : 0;
        count += (!mSavedRoomInfo.User3.isBot () && mSavedRoomInfo.User3.isUserStart ()) ? 1 : 0;
        count += (!mSavedRoomInfo.User4.isBot () && mSavedRoomInfo.User4.isUserStart ()) ? 1 : 0;

        return count;
    }

    /// <summary>
    /// Runs only when no real user is in game. A bot below its target is taken offline and hidden
    /// in the UI. A bot that reached its target is kept and reset to not ready with score 0. The
    /// coroutine at the end may then drop one tracked bot.
    /// </summary>
    private void resetBots () {
        int count = countRealUsers ();

        Debug.Log ("host index " + count);
        if (count == 0) {

            UserBattle saveUser = mSavedRoomInfo.User1;
            if (saveUser.isBot ()) {
                if (!saveUser.isBiggerThanDesireScore ()) {
                    mDbRef.Child ("User1").Child ("isOnline").SetValueAsync (false);
                    waitingStatusGameObj[0].SetActive (true);
                    userInfoGameObj[0].SetActive (false);
                } else {
                    saveUser.gameState = UserBattle.STATE_NOT_READY;
                    saveUser.score = 0;

                    mDbRef.Child ("User1").SetRawJsonValueAsync (JsonUtility.ToJson (saveUser));
                }
            }

            saveUser = mSavedRoomInfo.User2;
            if (saveUser.isBot ()) {
                if (!saveUser.isBiggerThanDesireScore ()) {
                    mDbRef.Child ("User2").Child ("isOnline").SetValueAsync (false);
                    waitingStatusGameObj[1].SetActive (true);
                    userInfoGameObj[1].SetActive (false);
                } else {
                    saveUser.gameState = UserBattle.STATE_NOT_READY;
                    saveUser.score = 0;

                    mDbRef.Child ("User2").SetRawJsonValueAsync (JsonUtility.ToJson (saveUser));
                }
            }

            saveUser = mSavedRoomInfo.User3;
            if (saveUser.isBot ()) {
                if (!saveUser.isBiggerThanDesireScore ()) {
                    mDbRef.Child ("User3").Child ("isOnline").SetValueAsync (false);
                    waitingStatusGameObj[2].SetActive (true);
                    userInfoGameObj[2].SetActive (false);
                } else {
                    saveUser.gameState = UserBattle.STATE_NOT_READY;
                    saveUser.score = 0;

                    mDbRef.Child ("User3").SetRawJsonValueAsync (JsonUtility.ToJson (saveUser));
                }
            }

            saveUser = mSavedRoomInfo.User4;
            if (saveUser.isBot ()) {
                if (!saveUser.isBiggerThanDesireScore ()) {
                    mDbRef.Child ("User4").Child ("isOnline").SetValueAsync (false);
                    waitingStatusGameObj[3].SetActive (true);
                    userInfoGameObj[3].SetActive (false);
                } else {
                    saveUser.gameState = UserBattle.STATE_NOT_READY;
                    saveUser.score = 0;

                    mDbRef.Child ("User4").SetRawJsonValueAsync (JsonUtility.ToJson (saveUser));
                }
            }

            StartCoroutine (deleteBots ());
        }
    }

    /// <summary>
    /// Swaps the waiting screen for the result screen. The host clears hostIndex with a plain
    /// write. The seat transaction aborts when the seat is already offline.
    /// </summary>
    private void showResultScreen () {
        StopAllCoroutines ();
        waitingScreen.gameObject.SetActive (false);
        resultScreen.gameObject.SetActive (true);

        if (mSavedRoomInfo.hostIndex == slotIndex) {
            mDbRef.Child ("hostIndex").SetValueAsync (-1);
        }

        toggleOffline (mDbRef.Child ("User" + slotIndex), userInfo.userId);
    }

    /// <summary>
    /// Resets the lobby UI and per-game flags, then rejoins. resetAllbotsIfNeed must run before
    /// unregisterListener, which clears mDbRef.
    /// </summary>
    public void showWaitingScreen () {
        for (int i = 0; i < 4; i++) {
            waitingStatusGameObj[i].SetActive (true);
            userInfoGameObj[i].SetActive (false);
        }

        buttonLetsPlay.interactable = false;
        isPrepareForPlaying = false;

        if (mDbRef != null) {
            resetAllbotsIfNeed (mDbRef);
        }

        bots.Clear ();
        unregisterListener ();
        waitingScreen.gameObject.SetActive (true);
        resultScreen.gameObject.SetActive (false);
        StopAllCoroutines ();
        joinRoom ();
    }

    /// <summary>
    /// Draws 1 to 3 and waits 1 or 2 seconds. On 2, with the room not started, it removes at most
    /// one bot: the index is drawn from 0 to the bot count, so drawing the count removes none (with
    /// 2 bots, 0, 1 or 2 may be drawn and 2 removes nothing). The state returns to normal only in
    /// that branch.
    /// </summary>
    private IEnumerator deleteBots () {

        shouldDeleteBots = UnityEngine.Random.Range (1, 4);
        yield return new WaitForSeconds (UnityEngine.Random.Range (1, 3));
        Debug.Log ("delete bots 11 " + shouldDeleteBots + " size ");
        if (shouldDeleteBots == STATE_SHOULD_DELETEBOTS && mSavedRoomInfo.roomState != STATE_START) {
            int count = bots.Count;
            int indexShouldDelete = UnityEngine.Random.Range (0, count + 1);
            for (int i = 0; i < count; i++) {
                if (i == indexShouldDelete) {
                    var user = bots[i];
                    mDbRef.Child ("User" + user.slotIndex).Child ("isOnline").SetValueAsync (false);

                    bots.RemoveAt (i);
                    i--;
                    count--;
                }
            }

            shouldDeleteBots = STATE_NORMAL;
        }
    }

    /// <summary>
    /// The push key becomes the new user's id. The database write is not awaited, and the user is
    /// stored locally at once.
    /// </summary>
    public static void createUser () {
        DatabaseReference tableUsers = FirebaseDatabase.DefaultInstance.GetReference ("Users");
        string generatedKey = tableUsers.Push ().Key;

        UserInfo user = UserInfo.generateRandomUser (generatedKey);
        string userJson = JsonUtility.ToJson (user);
        tableUsers.Child (generatedKey).SetRawJsonValueAsync (userJson);

        GameStats.saveUser (user);
    }

    /// <summary>
    /// Transaction on the room that acts only while it is started. Each seat in game becomes game
    /// over with 20 added to its score, for example 130 to 150, and the room becomes locked. Any
    /// other state, or missing data, aborts with no change.
    /// </summary>
    private void resetToGameOver (DatabaseReference reference) {
        reference.RunTransaction (mutableData => {
            var o = mutableData.Value;
            Debug.Log ("reset to game over");
            if (o is Dictionary<string, object>) {
                var values = (Dictionary<string, object>) o;
                int roomState = Convert.ToInt32 (values["roomState"]);
                Debug.Log ("reset to game over  111 " + roomState);
                if (roomState == STATE_START) {
                    var user1 = (Dictionary<string, object>) values["User1"];
                    var user2 = (Dictionary<string, object>) values["User2"];
                    var user3 = (Dictionary<string, object>) values["User3"];
                    var user4 = (Dictionary<string, object>) values["User4"];

                    if (Convert.ToInt32 (user1["gameState"]) == UserBattle.STATE_START) {
                        user1["gameState"] = UserBattle.STATE_GAMEOVER;
                        user1["score"] = Convert.ToInt32 (user1["score"]) + 20;
                        values["User1"] = user1;
                        Debug.Log ("reset to game over 1 444 " + user1["gameState"]);
                    }

                    if (Convert.ToInt32 (user2["gameState"]) == UserBattle.STATE_START) {
                        user2["gameState"] = UserBattle.STATE_GAMEOVER;
                        user2["score"] = Convert.ToInt32 (user2["score"]) + 20;
                        values["User2"] = user2;
                        Debug.Log ("reset to game over 2 444 " + user2["gameState"]);
                    }

                    if (Convert.ToInt32 (user3["gameState"]) == UserBattle.STATE_START) {
                        user3["gameState"] = UserBattle.STATE_GAMEOVER;
                        user3["score"] = Convert.ToInt32 (user3["score"]) + 20;
                        values["User3"] = user3;
                        Debug.Log ("reset to game over 3 444 " + user3["gameState"]);
                    }

                    if (Convert.ToInt32 (user4["gameState"]) == UserBattle.STATE_START) {
                        user4["gameState"] = UserBattle.STATE_GAMEOVER;
                        user4["score"] = Convert.ToInt32 (user4["score"]) + 20;
                        values["User4"] = user4;
                        Debug.Log ("reset to game over 4 444 " + user4["gameState"]);
                    }

                    values["roomState"] = STATE_LOCKED;

                    mutableData.Value = values;
                    Debug.Log ("reset to game over  333 " + roomState);
                    return TransactionResult.Success (mutableData);
                }

            }

            return TransactionResult.Abort ();
        });
    }

    /// <summary>
    /// Takes a seat offline only if it is still online and still held by the given user. A player
    /// who has since taken the seat is not evicted. In every other case it aborts, including when
    /// the node is empty.
    /// </summary>
    private void toggleOffline (DatabaseReference reference, string userId) {
        reference.RunTransaction (mutableData => {
            var o = mutableData.Value;
            if (o is Dictionary<string, object>) {
                var values = (Dictionary<string, object>) o;
                bool userOnline = (bool) values["isOnline"];
                string userIdTmp = (string) values["userId"];

                if (userIdTmp.Equals (userId) && userOnline) {
                    values["isOnline"] = false;
                    mutableData.Value = values;
                    return TransactionResult.Success (mutableData);
                }
            }

            return TransactionResult.Abort ();
        });
    }

    /// <summary>
    /// Same guard as toggleOffline, but the successful write also marks the seat game over.
    /// </summary>
    private void toggleOfflineAndSetGameOver (DatabaseReference reference, string userId) {
        reference.RunTransaction (mutableData => {
            var o = mutableData.Value;
            if (o is Dictionary<string, object>) {
                var values = (Dictionary<string, object>) o;
                bool userOnline = (bool) values["isOnline"];
                string userIdTmp = (string) values["userId"];

                if (userIdTmp.Equals (userId) && userOnline) {
                    values["isOnline"] = false;
                    values["gameState"] = UserBattle.STATE_GAMEOVER;
                    mutableData.Value = values;
                    return TransactionResult.Success (mutableData);
                }
            }

            return TransactionResult.Abort ();
        });
    }

    /// <summary>
    /// Only when no real user is online are all four seats taken offline, which also removes the
    /// bots. On abort the listener is removed if it is still this room's, so this client stops
    /// getting its updates.
    /// </summary>
    private void resetAllbotsIfNeed (DatabaseReference reference) {
        reference.RunTransaction (mutableData => {
            var o = mutableData.Value;
            if (o is Dictionary<string, object>) {
                var values = (Dictionary<string, object>) o;

                var user1 = (Dictionary<string, object>) values["User1"];
                var user2 = (Dictionary<string, object>) values["User2"];
                var user3 = (Dictionary<string, object>) values["User3"];
                var user4 = (Dictionary<string, object>) values["User4"];

                var user1Online = (bool) user1["isOnline"];
                var user2Online = (bool) user2["isOnline"];
                var user3Online = (bool) user3["isOnline"];
                var user4Online = (bool) user4["isOnline"];

                // Bots are recognised by their shared user id, not by any flag.
                bool isUser1Bot = ((string) user1["userId"]).Equals (UserBattle.defaultBotId);
                bool isUser2Bot = ((string) user2["userId"]).Equals (UserBattle.defaultBotId);
                bool isUser3Bot = ((string) user3["userId"]).Equals (UserBattle.defaultBotId);
                bool isUser4Bot = ((string) user4["userId"]).Equals (UserBattle.defaultBotId);

                int count = 0;
                count += (!isUser1Bot && user1Online) ? 1 : 0;
                count += (!isUser2Bot && user2Online) ? 1 : 0;
                count += (!isUser3Bot && user3Online) ? 1 : 0;
                count += (!isUser4Bot && user4Online) ? 1 : 0;

                Debug.Log ("reset all bots " + count + " 1 " + isUser1Bot + user1Online +
                    isUser2Bot + user2Online + isUser3Bot + user3Online);
                if (count == 0) {
                    user1["isOnline"] = false;
                    user2["isOnline"] = false;
                    user3["isOnline"] = false;
                    user4["isOnline"] = false;

                    values["User1"] = user1;
                    values["User2"] = user2;
                    values["User3"] = user3;
                    values["User4"] = user4;

                    mutableData.Value = values;
                    return TransactionResult.Success (mutableData);
                }
            }

            if (mDbRef == reference) {
                unregisterListener ();
            }
            return TransactionResult.Abort ();
        });
    }

    /// <summary>
    /// Claims a seat only if it is free or already held by this user. Once the claim is committed it
    /// arms the on-disconnect cleanup, records the seat, tries to become host, and moves the listener
    /// to this room. If the seat is taken, the scan starts again.
    /// </summary>
    private void toggleOnline (DatabaseReference parent, DatabaseReference reference, UserBattle user, int index) {
        UnityEngine.Debug.Log ("toggle online 444");
        // The handler may run again on newer data, so only its last run tells whether the seat is ours.
        bool claimed = false;
        reference.RunTransaction (mutableData => {
            var o = mutableData.Value;

            bool isOnline = false;
            string userStateId = string.Empty;

            // A missing seat node counts as offline, so it can be claimed.
            if (o is Dictionary<string, object>) {
                var values = (Dictionary<string, object>) o;
                isOnline = (bool) values["isOnline"];
                userStateId = (string) values["userId"];
            }

            UnityEngine.Debug.Log ("toggle online");
            if (!isOnline || (isOnline && userStateId.Equals (user.userId))) {
                var newdata = new Dictionary<string, object> ();
                newdata["userId"] = user.userId;
                newdata["userName"] = user.userName;
                newdata["score"] = user.score;
                newdata["isOnline"] = user.isOnline;
                newdata["gameState"] = user.gameState;
                newdata["avatarUrl"] = user.avatarUrl;

                mutableData.Value = newdata;
                claimed = true;

                UnityEngine.Debug.Log ("toggle online 111");
                return TransactionResult.Success (mutableData);
            }

            UnityEngine.Debug.Log ("toggle online 222");
            claimed = false;
            // Losing the seat starts a fresh scan from inside the handler.
            joinRoom ();
            return TransactionResult.Abort ();
        }).ContinueWithOnMainThread (task => {
            if (claimed && !task.IsFaulted) {
                // If this client drops, the server takes the seat offline and marks it game over.
                reference.Child ("isOnline").OnDisconnect ().SetValue (false);
                reference.Child ("gameState").OnDisconnect ().SetValue (UserBattle.STATE_GAMEOVER);
                slotIndex = index;

                updateHostIndex (parent, index);

                // The listener moves to the room just joined, so HandleValueChanged sees only this
                // room.
                unregisterListener ();
                mDbRef = parent;
                registerListener ();
            }
        });
    }

    /// <summary>
    /// Claims a seat for a bot. Since all bots share one user id, it matches an existing seat by
    /// name rather than id. Unlike toggleOnline, a missing seat node aborts. The bot record carries
    /// its target score and seat number but no avatar URL.
    /// </summary>
    private void toggleOnlineBot (DatabaseReference reference, UserBattle user, int index) {
        reference.RunTransaction (mutableData => {
            var o = mutableData.Value;

            if (o is Dictionary<string, object>) {
                var values = (Dictionary<string, object>) o;
                bool isOnline = (bool) values["isOnline"];
                string userStateName = (string) values["userName"];

                if (!isOnline || (isOnline && userStateName.Equals (user.userName))) {
                    var newdata = new Dictionary<string, object> ();
                    newdata["userId"] = user.userId;
                    newdata["userName"] = user.userName;
                    newdata["score"] = user.score;
                    newdata["isOnline"] = user.isOnline;
                    newdata["gameState"] = user.gameState;
                    newdata["desireBotScore"] = user.desireBotScore;
                    newdata["slotIndex"] = user.slotIndex;

                    mutableData.Value = newdata;

                    return TransactionResult.Success (mutableData);
                }

                generateBot ();
                return TransactionResult.Abort ();
            }

            return TransactionResult.Abort ();
        });
    }

    /// <summary>
    /// Sets the host only when no host is set, so two clients cannot both become host. Once the
    /// role is won, on disconnect it returns to -1.
    /// </summary>
    private void updateHostIndex (DatabaseReference reference, int slotIndex) {
        bool won = false;
        reference.RunTransaction (mutableData => {
            var o = mutableData.Value;
            int hostIndex = -1;
            if (o is Dictionary<string, object>) {
                var values = (Dictionary<string, object>) o;

                hostIndex = Convert.ToInt32 (values["hostIndex"]);
                if (hostIndex == -1) {
                    values["hostIndex"] = slotIndex;
                    mutableData.Value = values;
                    won = true;

                    generateBot ();
                    return TransactionResult.Success (mutableData);
                }
            }

            won = false;
            return TransactionResult.Abort ();
        }).ContinueWithOnMainThread (task => {
            if (won && !task.IsFaulted) {
                reference.Child ("hostIndex").OnDisconnect ().SetValue (-1);
            }
        });
    }

    /// <summary>
    /// Clears hostIndex only while the given seat still holds it, and cancels the on-disconnect
    /// reset that updateHostIndex armed.
    /// </summary>
    private void updateHostIndexToNegativeNumber (DatabaseReference reference, int slotIndex) {
        reference.RunTransaction (mutableData => {
            var o = mutableData.Value;
            int hostIndex = -1;
            if (o is Dictionary<string, object>) {
                var values = (Dictionary<string, object>) o;

                hostIndex = Convert.ToInt32 (values["hostIndex"]);
                if (hostIndex == slotIndex) {
                    values["hostIndex"] = -1;
                    mutableData.Value = values;

                    reference.Child ("hostIndex").OnDisconnect ().Cancel ();
                    generateBot ();
                    return TransactionResult.Success (mutableData);
                }
            }

            return TransactionResult.Abort ();
        });
    }

    /// <summary>
    /// Sets roomState to the given value, aborting when it already has that value so no identical
    /// write is committed.
    /// </summary>
    private void updateRoomState (DatabaseReference reference, int roomState) {
        reference.RunTransaction (mutableData => {
            var o = mutableData.Value;
            if (o is Dictionary<string, object>) {
                var values = (Dictionary<string, object>) o;

                var state = Convert.ToInt32 (values["roomState"]);
                Debug.Log ("update room state " + roomState + " state " + state);
                if (state != roomState) {
                    values["roomState"] = roomState;
                    mutableData.Value = values;

                    return TransactionResult.Success (mutableData);
                }
            }

            return TransactionResult.Abort ();
        });
    }

    /// <summary>
    /// Moves a started room to locked; any other state aborts.
    /// </summary>
    private void updateRoomUnlockState (DatabaseReference reference) {
        reference.RunTransaction (mutableData => {
            var o = mutableData.Value;
            if (o is Dictionary<string, object>) {
                var values = (Dictionary<string, object>) o;

                var state = Convert.ToInt32 (values["roomState"]);
                if (state == STATE_START) {
                    values["roomState"] = STATE_LOCKED;
                    mutableData.Value = values;

                    return TransactionResult.Success (mutableData);
                }
            }

            return TransactionResult.Abort ();
        });
    }

    private void setAllUserReady (DatabaseReference reference) {
        // The song index is drawn once, outside the handler, so retries of the transaction keep
        // the same song (0 to 49).
        int randomSongIndex = UnityEngine.Random.Range (0, 50);

        // Succeeds only if the room is neither starting nor started. Online seats move to started
        // and offline seats to not ready, whether or not they pressed ready. All scores reset to
        // 0. Each client's listener then sees STATE_START and opens the game.
        reference.RunTransaction (mutableData => {
            var o = mutableData.Value;
            if (o is Dictionary<string, object>) {
                var values = (Dictionary<string, object>) o;
                int roomState = Convert.ToInt32 (values["roomState"]);
                if (roomState != STATE_SHOULD_START && roomState != STATE_START) {
                    var user1 = (Dictionary<string, object>) values["User1"];
                    var user2 = (Dictionary<string, object>) values["User2"];
                    var user3 = (Dictionary<string, object>) values["User3"];
                    var user4 = (Dictionary<string, object>) values["User4"];

                    var onlineUser1 = (bool) user1["isOnline"];
                    var onlineUser2 = (bool) user2["isOnline"];
                    var onlineUser3 = (bool) user3["isOnline"];
                    var onlineUser4 = (bool) user4["isOnline"];

                    if (!onlineUser1) {
                        user1["gameState"] = UserBattle.STATE_NOT_READY;
                    } else {
                        user1["gameState"] = UserBattle.STATE_START;
                    }

                    if (!onlineUser2) {
                        user2["gameState"] = UserBattle.STATE_NOT_READY;
                    } else {
                        user2["gameState"] = UserBattle.STATE_START;
                    }

                    if (!onlineUser3) {
                        user3["gameState"] = UserBattle.STATE_NOT_READY;
                    } else {
                        user3["gameState"] = UserBattle.STATE_START;
                    }

                    if (!onlineUser4) {
                        user4["gameState"] = UserBattle.STATE_NOT_READY;
                    } else {
                        user4["gameState"] = UserBattle.STATE_START;
                    }

                    user1["score"] = 0;
                    user2["score"] = 0;
                    user3["score"] = 0;
                    user4["score"] = 0;

                    values["User1"] = user1;
                    values["User2"] = user2;
                    values["User3"] = user3;
                    values["User4"] = user4;
                    Debug.Log ("update room state should start " + values["roomState"]);

                    values["roomState"] = STATE_START;
                    values["songIndex"] = randomSongIndex;
                    mutableData.Value = values;
                    return TransactionResult.Success (mutableData);
                }
            }

            return TransactionResult.Abort ();
        });
    }

    /// <summary>
    /// Keeps a leaderboard of at most five entries. When it is full and the new score is below the
    /// lowest, the transaction aborts. Otherwise the lowest entry is removed and the new one
    /// appended. For example, with 50, 70, 90, 110 and 130, a score of 60 replaces 50 and a score
    /// of 40 changes nothing; a tie with the lowest replaces it.
    /// </summary>
    private void AddScoreToLeaders (long score, DatabaseReference leaderBoardRef) {
        int MaxScores = 5;

        leaderBoardRef.RunTransaction (mutableData => {
            List<object> leaders = mutableData.Value as List<object>;

            if (leaders == null) {
                leaders = new List<object> ();
            } else if (mutableData.ChildrenCount >= MaxScores) {
                long minScore = long.MaxValue;
                object minVal = null;
                foreach (var child in leaders) {
                    if (!(child is Dictionary<string, object>))
                        continue;

                    // Entries that are not dictionaries are skipped, and the cast expects each
                    // stored score to be a whole number.
                    long childScore = (long) ((Dictionary<string, object> ) (child))["score"];
                    if (childScore < minScore) {
                        minScore = childScore;
                        minVal = child;
                    }
                }
                if (minScore > score) {
                    // The new score is lower than the existing 5 scores, abort.
                    return TransactionResult.Abort ();
                }

                // Remove the lowest score.
                leaders.Remove (minVal);
            }

            // Add the new high score.
            UserInfo user = GameStats.getUserInfo ();
            // The new entry stores the score with the local user's name and id from GameStats.
            Dictionary<string, object> newScoreMap = new Dictionary<string, object> ();
            newScoreMap["score"] = score;
            newScoreMap["user_name"] = user.username;
            newScoreMap["user_id"] = user.userId;
            leaders.Add (newScoreMap);

            mutableData.Value = leaders;
            return TransactionResult.Success (mutableData);
        });

    }

}
