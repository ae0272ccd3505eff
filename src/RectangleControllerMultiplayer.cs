/*
 * Turns one song into a scrolling multiplayer piano-tile round. Awake parses the chosen song's
 * JSON into a list of RectangleSound rows and pools seven short and seven long tile objects. It
 * also sizes everything from the camera's world size. Start lays all rows out upward and attaches
 * the first six rows to pooled objects, fills the room's player panels, and runs a countdown that
 * calls startGame. While RectangleParent.isGameStart is set, Update scrolls this transform down by
 * speed and hit-tests presses against a window of three tiles. It also recycles the lowest tile
 * onto the next row every fourth frame. Two things shared across methods must stay in step: the
 * rectangles list, whose first element always shows rectangleList[runningPosRectangleSoundList],
 * and the static flags on RectangleParent, which startGame and gameover switch.
 */
using Assets.PianoTiles.Scripts.Model;
using AssemblyCSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RectangleControllerMultiplayer : MonoBehaviour
{
    private SpriteRenderer rectangleSr;
    /// <summary>
    /// Filled in Awake by child name: the blue and black line sprites come from blue_line and
    /// black_line, the effect sprite from cyan_gradient_overlay, and the overlay sprite from
    /// cyan_gradient_bg.
    /// </summary>
    private SpriteRenderer rectangleBlueL;
    private SpriteRenderer rectangleBlackL;
    private SpriteRenderer rectangleEffect;
    private SpriteRenderer rectangleOverlay;

    /// <summary>
    /// Three lane dividers; setupLines puts them at x = defaultWidth*(i+1) - worldWidth/2, so with
    /// a world 8 wide they sit at -2, 0 and 2.
    /// </summary>
    public SpriteRenderer[] lines = new SpriteRenderer[3];
    /// <summary>
    /// Shown in array order, one second each, by startCountdown; with four entries startGame runs
    /// after the last one.
    /// </summary>
    public Animator[] countdownObj = new Animator[4];

    private int size;

    /// <summary>
    /// Viewport x of each lane's left edge. savedLastPos always holds one of these exact values,
    /// which is why generatePositions can remove it from a copy by value.
    /// </summary>
    private float[] positionsVp = new float[] { 0.0f, 0.25f, 0.5f, 0.75f };

    public Text mScoreText;
    /// <summary>
    /// Number of row steps (each defaultHeightInVp + defaultPadding of the screen) that Start lifts
    /// this transform by before play.
    /// </summary>
    public int startPoint;
    public GameObject rectanglePrefabs;
    public GameObject longRectanglePrefabs;
    public GameObject transparentRecPrefabs;
    public SpriteRenderer background;
    public Animator circleScale;
    public SpriteRenderer btnStart;
    public Animator endlessTextAnim;
    public GameObject errorRecsPrefab;

    public GameObject circleGlow;
    public GameObject emptyGlowCircle;

    public RectTransform footer;

    /// <summary>
    /// Four markers laid over tiles that have been played, reused round-robin through
    /// currentTransparentPos, which wraps back to 0 at 4.
    /// </summary>
    private GameObject[] transparentRecs;

    /// <summary>
    /// Viewport y of the first row; Awake replaces the initial value with a point just above the
    /// start button.
    /// </summary>
    private float defaultRecY = 0.25f;

    /// <summary>
    /// Tile objects currently attached, ordered bottom row first; index 0 is the one
    /// reuseRectangleAndPosition tests and removes, and posCheckTouch indexes into this list.
    /// </summary>
    private List<GameObject> rectangles;

    private int currentTransparentPos;

    /// <summary>
    /// Lane of the last placed row (or the start button), so the next row can be kept out of that
    /// lane.
    /// </summary>
    private float savedLastPos;

    private float defaultRecYInWorldPoint = 0;
    /// <summary>
    /// Always ends up 0.25, because Awake sets defaultHeight to a quarter of the world height and
    /// divides it back by that height.
    /// </summary>
    private float defaultHeightInVp = 0.25f;
    private float defaultHeight = 0;
    /// <summary>
    /// Viewport gap added after every row when stacking rows in generatePositions and when lifting
    /// the board in Start.
    /// </summary>
    private float defaultPadding = 0.01f;

    /// <summary>
    /// World y that this transform must fall below before Update calls reset to replay the song
    /// faster.
    /// </summary>
    private float endPoint;
    /// <summary>
    /// Base scroll speed in world units per second; parseJsonSong derives defaultSpeed from it and
    /// the song's baseBeats.
    /// </summary>
    private const float constSpeed = 9;
    private float defaultWidth = 0;

    private Bounds orginalBoundOverlay;
    private Bounds orginalBoundTransparentRec;
    private Bounds orginalBoundRecEffect;

    /// <summary>
    /// Maps the duration code found between brackets in a note token to a length in row units.
    /// Those units are used as row heights and slot counts. A code not listed here makes the lookup
    /// throw KeyNotFoundException during parsing.
    /// </summary>
    private Dictionary<string, int> map = new Dictionary<string, int>();

    /// <summary>
    /// Every row parsed from the song in play order; generatePositions removes rows that are silent
    /// on both sides and stores each kept row's world position.
    /// </summary>
    private List<RectangleSound> rectangleList = new List<RectangleSound>();
    /// <summary>
    /// Pools of maximumObjRecs long and short tile objects, filled in Awake and handed out in turn
    /// by the selectedPos counters.
    /// </summary>
    private List<GameObject> longRecPrefabs = new List<GameObject>();
    private List<GameObject> recPrefabs = new List<GameObject>();

    /// <summary>
    /// Size of each pool; the selectedPos counters wrap to 0 when they reach it.
    /// </summary>
    private int maximumObjRecs = 7;

    /// <summary>
    /// Rows attached to tile objects at layout time and after each reset; one fewer than the pool
    /// size, so recycling always has a free object of each kind.
    /// </summary>
    private int maximumRecAttachParent = 6;

    private float speed = constSpeed;

    private float startY = 0;

    /// <summary>
    /// reuseRectangleAndPosition skips this many calls between checks, so it does its work once
    /// every fourth call.
    /// </summary>
    private int desireUseNextFrame = 3;

    private bool shouldAnimatedEndlessText = true;
    public RectTransform[] userInfoObj = new RectTransform[4];
    private Text[] textShowScore = new Text[4];

    /// <summary>
    /// Starts at -1 so the first scored long-tile press can trigger the glow animation immediately;
    /// later triggers are at least 0.333 seconds apart.
    /// </summary>
    private float timeSinceLastAnimation = -1;

    /// <summary>
    /// Finger id to the tile that finger started on, written by captureTouch and cleared by
    /// touchUp.
    /// </summary>
    private Dictionary<int, Rectangle> rectangleByFingerId = new Dictionary<int, Rectangle>();

    /// <summary>
    /// Screen dpi over 160, never below 2; for example 480 dpi gives 3 and 200 dpi gives 2.
    /// </summary>
    private float deviceDensity = 0;

    private float worldWidth = 0;
    private float worldHeight = 0;

    /// <summary>
    /// Vector2.zero means no lane has been picked yet; setupPositionButtonStart fills it once.
    /// </summary>
    private Vector2 positionBtnStart;
    public RectTransform starsHighScore;
    public RectTransform crownsHighScore;
    private int numberStarsReach = 0;
    private int score = 0;
    private GameObject errorRec;

    /// <summary>
    /// Next pooled long object to hand out; wraps at maximumObjRecs.
    /// </summary>
    private int selectedPosLongRec = 0;
    /// <summary>
    /// Next pooled short object to hand out; wraps at maximumObjRecs.
    /// </summary>
    private int selectedPosRec = 0;
    /// <summary>
    /// Index in rectangleList of the row shown by rectangles[0]; reuseRectangleAndPosition advances
    /// it together with lastRectanglePos.
    /// </summary>
    private int runningPosRectangleSoundList = 0;
    /// <summary>
    /// Index in rectangleList of the next row to attach when a tile is recycled; it stays
    /// maximumRecAttachParent ahead of runningPosRectangleSoundList.
    /// </summary>
    private int lastRectanglePos;

    /// <summary>
    /// Matches any of the characters % @ ~ ^ in a token's sound part; such tokens are split into
    /// parts played at staggered offsets.
    /// </summary>
    private Regex regexItem = new Regex(@"[%@\~\^]");

    public static bool isGameStart = false;

    private float scaleX, scaleY;
    private float scaleBlackXY, scaleDefault1Y, scaleBlueX;
    private int countAddObj = 0;
    private Animator animEmptyGlowCircle;
    private SongInfo playingSong;

    private float defaultSpeed = 0;

    /// <summary>
    /// Row count after silent rows are removed; recycling stops once lastRectanglePos reaches it.
    /// </summary>
    private int rectangleListSize;

    /// <summary>
    /// Index into rectangles of the first tile still open to a hit. A hit moves it up by one, and
    /// removing rectangles[0] moves it down by one, never below 0.
    /// </summary>
    private int posCheckTouch = 0;

    /// <summary>
    /// Incremented on every reset loop and set to 1 when a custom-speed game is restarted.
    /// </summary>
    private int flagShouldIncreaseCrown = 0;

    private bool isAlreadyAnimatedStar = false;

    private AdsHelper adsHelper;
    private FirebaseController fbController;
    private float heightRecEffect;
    private float deltaWidthRecEffect;
    private Animator animScoreText;
    /// <summary>
    /// World position of this transform before Start lifts it by startPoint.
    /// </summary>
    private Vector3 start;
    /// <summary>
    /// start.y plus three quarters of the world height; both resets put the board back at this
    /// height.
    /// </summary>
    private float orginalPosY;
    private DatabaseHelper dbHelper;
    private Text textShowMyScore;
    private FMODUnity.StudioEventEmitter studioEvent;

    // Use this for initialization
    void Awake()
    {
        // Recycling begins with the first row after the six attached in generatePositions.
        lastRectanglePos = maximumRecAttachParent;

        map.Add("L", 1);
        map.Add("M", 1);
        map.Add("N", 1);
        map.Add("MN", 2);
        map.Add("K", 2);
        map.Add("J", 4);
        map.Add("JM", 5);
        map.Add("JJ", 8);
        map.Add("IJ", 12);
        map.Add("I", 8);

        map.Add("LM", 2);
        map.Add("JK", 6);
        map.Add("JKL", 7);
        map.Add("JL", 5);
        map.Add("JLM", 6);

        map.Add("MK", 3);
        map.Add("KM", 3);
        map.Add("KKM", 5);
        map.Add("KL", 3);
        map.Add("KK", 4);
        rectangles = new List<GameObject>();
        // orthographicSize is half the visible height, so a size of 5 with aspect 0.5625 gives a
        // world 10 high and 5.625 wide.
        worldHeight = Camera.main.orthographicSize * 2;
        worldWidth = worldHeight * Camera.main.aspect;

        animEmptyGlowCircle = emptyGlowCircle.GetComponent<Animator>();

        // Only direct children are visited, so the four sprites must sit right under this object.
        foreach (Transform child in this.transform)
        {
            if (child.name == "blue_line")
            {
                rectangleBlueL = child.GetComponent<SpriteRenderer>();
            }
            else if (child.name == "cyan_gradient_overlay")
            {
                rectangleEffect = child.GetComponent<SpriteRenderer>();
            }
            else if (child.name == "cyan_gradient_bg")
            {
                rectangleOverlay = child.GetComponent<SpriteRenderer>();
            }
            else if (child.name == "black_line")
            {
                rectangleBlackL = child.GetComponent<SpriteRenderer>();
            }
        }
        // Bounds are taken before Start rescales these sprites, so later scales are computed from
        // the unscaled sizes.
        orginalBoundOverlay = rectangleOverlay.bounds;
        orginalBoundRecEffect = rectangleEffect.bounds;
        SpriteRenderer srendererTransparent = transparentRecPrefabs.GetComponent<SpriteRenderer>();
        orginalBoundTransparentRec = srendererTransparent.bounds;
        float blockWidth = srendererTransparent.bounds.size.x;
        float blockHeight = srendererTransparent.bounds.size.y;
        // Minimum density of 2 applies when Screen.dpi is low or reported as 0.
        deviceDensity = Math.Max(Screen.dpi / 160f, 2f);

        // Four lanes across and four rows per screen height.
        defaultWidth = worldWidth / 4;
        defaultHeight = worldHeight / 4;

        defaultHeightInVp = defaultHeight / worldHeight;
        // Scale that stretches the transparent-marker sprite to one lane by one row; short tiles
        // and markers reuse it.
        scaleX = defaultWidth / blockWidth;
        scaleY = defaultHeight / blockHeight;
        // Must follow the defaultWidth and defaultHeight assignments, which it scales the button
        // from, and precede defaultRecY, which reads positionBtnStart.
        setupPositionButtonStart();
        // Converts the button's top edge to viewport y and adds one padding. With a world 10 high,
        // the button at -2.5 and 2.5 tall: (-2.5 + 2.5 + 5) / 10 + 0.01 = 0.51.
        defaultRecY = (positionBtnStart.y + btnStart.bounds.size.y + worldHeight / 2) / worldHeight + defaultPadding;

        scaleBlackXY = defaultWidth / rectangleBlackL.bounds.size.x;
        scaleBlueX = defaultWidth / rectangleBlueL.bounds.size.x;
        scaleDefault1Y = defaultHeight / rectangleBlueL.bounds.size.y;

        // Each prefab gets its own recycle bin before anything is spawned from it.
        TrashManRecycleBin recycleBin = new TrashManRecycleBin();
        recycleBin.prefab = rectanglePrefabs;

        TrashMan.manageRecycleBin(recycleBin);

        TrashManRecycleBin recycleBin2 = new TrashManRecycleBin();
        recycleBin2.prefab = longRectanglePrefabs;

        TrashMan.manageRecycleBin(recycleBin2);

        TrashManRecycleBin recycleBin3 = new TrashManRecycleBin();
        recycleBin3.prefab = transparentRecPrefabs;

        TrashMan.manageRecycleBin(recycleBin3);

        TrashManRecycleBin recycleBin4 = new TrashManRecycleBin();
        recycleBin4.prefab = errorRecsPrefab;

        TrashMan.manageRecycleBin(recycleBin4);

        // count gives every pooled object its own parking spot off screen: x = -15, -30, -45 and
        // so on, alternating long and short.
        int count = 1;
        for (int i = 0; i < maximumObjRecs; i++)
        {
            GameObject obj = TrashMan.spawn(longRectanglePrefabs, new Vector3(-15 * count, -15, -15), Quaternion.identity);
            // With worldPositionStays false the spawn coordinates become local ones, and the tile
            // then moves with this transform as it scrolls.
            obj.transform.SetParent(this.transform, false);
            count++;

            GameObject obj2 = TrashMan.spawn(rectanglePrefabs, new Vector3(-15 * count, -15, -15), Quaternion.identity);
            obj2.transform.SetParent(this.transform, false);
            count++;

            longRecPrefabs.Add(obj);
            recPrefabs.Add(obj2);
        }
        setupLines();

        // The song is picked from the catalogue by the index kept in MultiplayerConstant.
        playingSong = CanvasController.getListSong()[MultiplayerConstant.songIndex];

        GameStats.setCurrentPlayingSong(playingSong);

        // Fills rectangleList and defaultSpeed, so speed can only be assigned after this call.
        parseJsonSong(playingSong);

        speed = defaultSpeed;
        // Custom-speed mode resumes from a saved score and speed and starts at three stars.
        if (playingSong.isPlayCustomSpeedMode && playingSong.speed != -1)
        {
            score = playingSong.scoreAtSpeed;
            speed = playingSong.speed;
            numberStarsReach = 3;
            flagShouldIncreaseCrown++;
        }

        initFooter(playingSong, true);

        // Markers start parked at (-15, -25), outside the visible lanes.
        transparentRecs = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject objTransRec = TrashMan.spawn(transparentRecPrefabs, new Vector2(-15, -25), Quaternion.identity);
            objTransRec.transform.parent = this.transform;

            transparentRecs[i] = objTransRec;
        }
        // The miss marker starts parked at (15, 25) until gameover logic places it.
        errorRec = TrashMan.spawn(errorRecsPrefab, new Vector2(15, 25), Quaternion.identity);
        errorRec.transform.SetParent(this.transform, false);

        // Start reads this again after generatePositions removes rows that are silent on both
        // sides.
        rectangleListSize = rectangleList.Count;

        adsHelper = new AdsHelper();

    }

    /// <summary>
    /// Stretches each divider to the full world height and 1/300 of the world width, then places it
    /// on an inner lane boundary at the top of the world.
    /// </summary>
    void setupLines()
    {
        float blockWidth = worldWidth / 300f;
        float blockHeight = worldHeight;
        float scaleY = blockHeight / lines[0].bounds.size.y;

        float scaleX = blockWidth / lines[0].bounds.size.x;

        for (int i = 0; i < 3; i++)
        {
            SpriteRenderer _srenderer = lines[i];

            _srenderer.transform.localScale = new Vector2(scaleX, scaleY);
            _srenderer.transform.position = new Vector2(defaultWidth * (i + 1) - worldWidth / 2, worldHeight / 2);
            Debug.Log("iiii " + i + "   xxx " + (defaultWidth * (i + 1) - worldWidth / 2) + " world width " + worldWidth);
        }
    }

    /// <summary>
    /// For each animator it activates the object, triggers FadeOut, waits one second and hides it
    /// again.
    /// </summary>
    IEnumerator startCountdown()
    {
        int count = 0;
        foreach (var anim in countdownObj)
        {
            anim.gameObject.SetActive(true);

            anim.SetTrigger("FadeOut");

            yield return new WaitForSeconds(1);

            anim.gameObject.SetActive(false);
            count++;

            if (count == 4)
                startGame();
        }
    }

    /// <summary>
    /// Only picks a lane while positionBtnStart is still zero. Once set, its y is -0.25 times the
    /// world height, which is never zero, so later calls leave the saved lane alone.
    /// </summary>
    void setupPositionButtonStart()
    {
        if (positionBtnStart == Vector2.zero)
        {
            float scaleXBtnStart = defaultWidth / btnStart.bounds.size.x;
            float scaleYBtnStart = defaultHeight / btnStart.bounds.size.y;
            btnStart.transform.localScale = new Vector2(scaleXBtnStart, scaleYBtnStart);
            int randomnumber = UnityEngine.Random.Range(0, 4);
            savedLastPos = positionsVp[randomnumber];

            // Lane x converted to world x: 0.5 * 5.625 - 2.8125 = 0 for the third lane of a world
            // 5.625 wide.
            positionBtnStart = new Vector2(savedLastPos * worldWidth - worldWidth / 2, -0.25f * worldHeight);
        }
    }

    /// <summary>
    /// Walks every row, picks a lane different from the previous row's, and stores the row's world
    /// position at viewport y defaultRecY + startY. It then raises startY by the row's height. The
    /// first six non-silent rows also get a pooled tile object. Rows silent on both sides are
    /// removed, but they still advance startY, so their space stays empty.
    /// </summary>
    void generatePositions()
    {
        size = rectangleList.Count;
        int count = 0;
        for (int i = 0; i < size; i++)
        {
            RectangleSound rs = rectangleList[i];

            // Copying the lanes and dropping the last one leaves three choices for Random.Range(0,
            // 3), whose upper bound is exclusive.
            List<float> arr = new List<float>(positionsVp);
            arr.Remove(savedLastPos);

            int randomnumber = UnityEngine.Random.Range(0, 3);
            float randomPosX = arr[randomnumber];

            savedLastPos = randomPosX;

            GameObject tempObj;
            // z of 1 is the distance from the camera used for the viewport conversion.
            Vector3 tempPosition = Camera.main.ViewportToWorldPoint(new Vector3(randomPosX, defaultRecY + startY, 1));

            bool isEmptyRec = false;
            // i counts kept rows, because it steps back after each removal, so the first six
            // non-silent rows are attached.
            bool canAttach = i < maximumRecAttachParent;

            // Only the first sound entry on each side decides whether a row counts as silent.
            isEmptyRec = rs.soundLeft[0].isEmptySound && rs.soundRight[0].isEmptySound;

            if (rs.heightRectangleInRow > 1)
            {
                if (!isEmptyRec && canAttach)
                {
                    tempObj = longRecPrefabs[selectedPosLongRec];
                    tempObj.transform.SetParent(this.transform, false);
                    tempObj.transform.position = tempPosition;

                    selectedPosLongRec++;

                    LongRectangleControl longRecCtrl = tempObj.GetComponent<LongRectangleControl>();
                    longRecCtrl.initScale(scaleBlueX, rs.heightRectangleInRow * scaleDefault1Y, scaleBlackXY);

                    LongRectangle[] longrecs = tempObj.GetComponentsInChildren<LongRectangle>();
                    foreach (var item in longrecs)
                    {
                        item.init(rs);
                    }

                    rectangles.Add(tempObj);

                    countAddObj++;
                }
                rs.position = tempPosition;
                // A long row advances the stack by its full height plus one padding; a row 4 tall
                // adds 4 * 0.25 + 0.01 = 1.01 viewport heights.
                startY += defaultHeightInVp * rs.heightRectangleInRow + defaultPadding;
            }
            else
            {
                if (!isEmptyRec && canAttach)
                {
                    tempObj = recPrefabs[selectedPosRec];
                    tempObj.transform.SetParent(this.transform, false);
                    tempObj.transform.position = tempPosition;

                    selectedPosRec++;

                    tempObj.transform.localScale = new Vector2(scaleX, scaleY);
                    Rectangle rec = tempObj.GetComponent<Rectangle>();
                    rec.init(rs);

                    rectangles.Add(tempObj);
                    countAddObj++;
                }
                rs.position = tempPosition;
                startY += defaultHeightInVp + defaultPadding;
            }

            // Stepping i and size back makes the next pass read the row that shifted into this
            // index.
            if (isEmptyRec)
            {
                rectangleList.RemoveAt(i);
                i--;
                size--;
            }
            else
            {
                // Summed only for kept rows and logged as the maximum reachable score.
                count += rs.maxSoundCount;
            }
        }
        Debug.Log("maxium score " + count);
    }

    /// <summary>
    /// Lays out the rows, lifts the board by startPoint, fits the effect and overlay sprites to one
    /// lane, and fills the player panels. It then starts the countdown.
    /// </summary>
    void Start()
    {
        // Must run before rectangleListSize is reread, since it removes silent rows.
        generatePositions();
        rectangleListSize = rectangleList.Count;
        start = this.transform.position;

        // Lift in world units: startPoint * (0.25 + 0.01) * worldHeight, so startPoint 2 on a
        // world 10 high raises the board by 5.2.
        this.transform.position = this.transform.position + new Vector3(0, startPoint * (defaultHeightInVp + defaultPadding) * Camera.main.orthographicSize * 2, 0);

        defaultRecYInWorldPoint = defaultRecY * Camera.main.orthographicSize * 2;
        // The board stops scrolling once it has dropped past the whole stack plus one and a half
        // first-row offsets. With startY 20, a world 10 high and defaultRecY 0.51, that is -200 -
        // 7.65 = -207.65.
        endPoint = -startY * Camera.main.orthographicSize * 2 - defaultRecYInWorldPoint * 1.5f;

        // The effect keeps its aspect while matching lane width; heightRecEffect is its resulting
        // height, which Update uses to place it under the finger.
        float sizeRecOverlayScaleEffect = defaultWidth / orginalBoundRecEffect.size.x;

        rectangleEffect.transform.localScale = new Vector2(sizeRecOverlayScaleEffect, sizeRecOverlayScaleEffect);
        heightRecEffect = orginalBoundRecEffect.size.y * sizeRecOverlayScaleEffect;

        float sizeRecOverlayScale = defaultWidth / orginalBoundOverlay.size.x;
        rectangleOverlay.transform.localScale = new Vector2(sizeRecOverlayScale, sizeRecOverlayScale);

        animScoreText = mScoreText.GetComponent<Animator>();

        // Height that both resets move the board back to.
        orginalPosY = start.y + (Camera.main.orthographicSize * 2 * 0.75f);

        dbHelper = DatabaseHelper.getInstance();

        mScoreText.text = score.ToString();

        studioEvent = GetComponent<FMODUnity.StudioEventEmitter>();

        // Needs at least one kept row, or indexing rectangleList throws.
        compareRectangleSound = rectangleList[runningPosRectangleSoundList];

        // The panel setup reads four slots from the room info by index, so userInfoObj must hold
        // no more than four entries.
        fbController = GetComponentInParent<FirebaseController>();
        if (fbController != null)
        {
            RoomInfo savedRoomInfo = fbController.mSavedRoomInfo;

            List<UserBattle> userBattle = new List<UserBattle>();
            userBattle.Add(savedRoomInfo.User1);
            userBattle.Add(savedRoomInfo.User2);
            userBattle.Add(savedRoomInfo.User3);
            userBattle.Add(savedRoomInfo.User4);

            UserInfo userInfo = GameStats.getUserInfo();
            for (int i = 0; i < userInfoObj.Length; i++)
            {
                RectTransform item = userInfoObj[i];
                UserBattle user = userBattle[i];
                // Every slot's score Text is stored, even for offline players, because
                // updatePlayerScore writes all four.
                Text userScore = item.FindChild("UserScore").GetComponent<Text>();
                textShowScore[i] = userScore;
                if (user.isUserOnline())
                {
                    item.gameObject.SetActive(true);

                    // The local user is matched by username; that slot shows "You", and its Text
                    // becomes textShowMyScore, which initScore and updatePlayerScore write to.
                    bool isOwner = user.userName.Equals(userInfo.username);
                    item.FindChild("Username").GetComponent<Text>().text = isOwner ? "You" : user.userName;

                    if (isOwner)
                    {
                        textShowMyScore = userScore;
                    }

                    userScore.text = user.score + "";
                }
            }
        }

        // The countdown calls startGame itself, so the round starts even if the start button is
        // never pressed.
        StartCoroutine(startCountdown());
    }

    /// <summary>
    /// Writes the song title and best score into the footer and lights its stars.
    /// </summary>
    private void initFooter(SongInfo info, bool shouldRandomPosButtonStart)
    {
        Text tittle = footer.Find("Title").GetComponent<Text>();
        Text bestScore = footer.Find("BestScore").GetComponent<Text>();

        tittle.text = info.songName;
        bestScore.text = "Best score: " + info.bestScore;

        StartCoroutine(animateStars(info.numberStarsReach, (RectTransform)footer.Find("Stars")));
    }

    /// <summary>
    /// Up to three stars are highlighted 0.1 seconds apart. Above three, all three icons switch to
    /// CrownNormal and the first numberStars - 3 get CrownHighlight. With three icons, numberStars
    /// must stay between 0 and 6.
    /// </summary>
    IEnumerator animateStars(int numberStars, RectTransform obj)
    {
        Animator[] animator = obj.GetComponentsInChildren<Animator>();

        if (numberStars <= 3)
        {
            for (int i = 0; i < numberStars; i++)
            {
                yield return new WaitForSeconds(0.1f);
                Animator anim = animator[i];
                anim.SetTrigger("Highlight");
            }
        }
        else
        {
            int numberCrown = numberStars - 3;
            animator[0].SetTrigger("CrownNormal");
            animator[1].SetTrigger("CrownNormal");
            animator[2].SetTrigger("CrownNormal");

            for (int i = 0; i < numberCrown; i++)
            {
                yield return new WaitForSeconds(0.1f);
                Animator anim = animator[i];
                anim.SetTrigger("CrownHighlight");
            }
        }
    }

    /// <summary>
    /// Hands the row the next pooled object of its kind, wrapping at maximumObjRecs. It places the
    /// object at the row's stored position raised by deltaY, initialises it and appends it to
    /// rectangles.
    /// </summary>
    void resetRectanglePosition(RectangleSound rs, float deltaY)
    {
        GameObject obj;
        if (rs.heightRectangleInRow > 1)
        {
            if (selectedPosLongRec >= maximumObjRecs)
            {
                selectedPosLongRec = 0;
            }

            obj = longRecPrefabs[selectedPosLongRec];
            obj.transform.position = new Vector3(rs.position.x, rs.position.y + deltaY, rs.position.z);

            LongRectangleControl longRecCtrl = obj.GetComponent<LongRectangleControl>();
            longRecCtrl.initScale(scaleBlueX, rs.heightRectangleInRow * scaleDefault1Y, scaleBlackXY);

            LongRectangle[] longrecs = obj.GetComponentsInChildren<LongRectangle>();
            foreach (var item in longrecs)
            {
                item.init(rs);
            }

            rectangles.Add(obj);
            selectedPosLongRec++;
        }
        else
        {
            if (selectedPosRec >= maximumObjRecs)
            {
                selectedPosRec = 0;
            }

            obj = recPrefabs[selectedPosRec];
            obj.transform.position = new Vector3(rs.position.x, rs.position.y + deltaY, rs.position.z);
            obj.transform.localScale = new Vector2(scaleX, scaleY);

            Rectangle rec = obj.GetComponent<Rectangle>();
            rec.init(rs);

            rectangles.Add(obj);
            selectedPosRec++;
        }
    }

    /// <summary>
    /// Puts the round back to its state before the first start. It parks and resets every pooled
    /// tile, then re-attaches the first six rows at their layout positions. It hides the hold
    /// effects, restores speed and score for the song's mode, and brings back the footer and start
    /// button.
    /// </summary>
    public void resetEverything()
    {
        this.transform.position = new Vector3(start.x, orginalPosY, start.z);
        rectangles.Clear();
        selectedPosLongRec = 0;
        selectedPosRec = 0;
        isEndSong = false;

        int count = 1;

        for (int i = 0; i < maximumObjRecs; i++)
        {
            GameObject obj = longRecPrefabs[i];
            obj.transform.position = new Vector3(-15 * count, -15, -15);
            count++;

            
            GameObject obj2 = recPrefabs[i];
            obj2.transform.position = new Vector3(-15 * count, -15, -15);
            count++;

            // Each pooled object's Rectangle may sit on the object itself or on a child.
            obj.GetComponentInChildren<Rectangle>().reset();
            obj2.GetComponentInChildren<Rectangle>().reset();
        }

        // Requires at least six kept rows in rectangleList.
        for (int i = 0; i < maximumRecAttachParent; i++)
        {
            RectangleSound rs = rectangleList[i];
            resetRectanglePosition(rs, 0);
        }

        rectangleEffect.transform.position = new Vector2(-20f, -20f);
        rectangleOverlay.transform.position = new Vector2(-25f, -25f);

        background.GetComponent<Animator>().Rebind();

        runningPosRectangleSoundList = 0;
        compareRectangleSound = rectangleList[runningPosRectangleSoundList];
        lastRectanglePos = maximumRecAttachParent;

        for (int i = 0; i < 4; i++)
        {
            transparentRecs[i].transform.position = new Vector2(-15, -25);
        }

        // Custom-speed mode restores the saved score and speed; otherwise speed falls back to the
        // song's default and the score to zero.
        if (playingSong.isPlayCustomSpeedMode && playingSong.speed != -1)
        {
            score = playingSong.scoreAtSpeed;
            speed = playingSong.speed;
            numberStarsReach = 3;
            flagShouldIncreaseCrown = 1;
        }
        else
        {
            speed = defaultSpeed;
            score = 0;
            shouldAnimatedEndlessText = true;
            numberStarsReach = 0;
            flagShouldIncreaseCrown = 0;
        }

        mScoreText.text = score.ToString();
        posCheckTouch = 0;

        errorRec.transform.position = new Vector2(15, 25);

        Animator anim = footer.transform.gameObject.GetComponent<Animator>();
        anim.Rebind();

        circleScale.transform.position = new Vector2(-15, -15);

        footer.gameObject.SetActive(true);
        btnStart.gameObject.SetActive(true);

        initFooter(playingSong, false);
        isAlreadyAnimatedStar = false;
        setupPositionButtonStart();
    }

    /// <summary>
    /// Called from Update once the board has passed endPoint. It replays the same rows from the
    /// top, re-attached one full screen higher, and raises the speed for the next loop.
    /// </summary>
    public void reset()
    {
        flagShouldIncreaseCrown++;

        this.transform.position = new Vector3(start.x, orginalPosY, start.z);
        rectangles.Clear();

        // One world height, for example 10 units, so the restarted rows begin a screen above their
        // original spots.
        float distanceMoved = Camera.main.orthographicSize * 2;

        isEndSong = false;

        for (int i = 0; i < maximumRecAttachParent; i++)
        {
            RectangleSound rs = rectangleList[i];
            resetRectanglePosition(rs, distanceMoved);
        }

        for (int i = 0; i < maximumObjRecs; i++)
        {
            GameObject obj = longRecPrefabs[i];
            GameObject obj2 = recPrefabs[i];

            obj.GetComponentInChildren<Rectangle>().reset();
            obj2.GetComponentInChildren<Rectangle>().reset();
        }

        runningPosRectangleSoundList = 0;
        compareRectangleSound = rectangleList[runningPosRectangleSoundList];
        lastRectanglePos = maximumRecAttachParent;

        for (int i = 0; i < 4; i++)
        {
            transparentRecs[i].transform.position = new Vector2(-15, -25);
        }

        circleScale.transform.position = new Vector2(-15, -15);

        posCheckTouch = 0;

        // Outside custom-speed mode, keeps speed times 1.3 and the current score on the played song.
        // It is a catalogue copy whose songId is not the database's, so it is not stored.
        if (playingSong.speed == -1)
        {
            float newSpeed = speed * 1.3f;
            playingSong.setSpeedAndScore(newSpeed, score);
        }
        // Each loop multiplies speed by 1.2, so 9 becomes 10.8 and then 12.96.
        speed *= 1.2f;
    }

    // Update is called once per frame

    void Update()
    {
        // Play is driven by the static flags on RectangleParent, which startGame and gameover set.
        if (RectangleParent.isGameStart)
        {
            if (!RectangleParent.isGameOver)
            {
                bool isTouching = Input.GetMouseButton(0) || Input.touchCount > 0;
                // Per-frame travel; the same delta also shifts every hit box, so presses are
                // judged against where the tile will be drawn after this frame's move.
                float delta = speed * Time.smoothDeltaTime;

                // endPoint lies below the start, so the board moves until it passes that height
                // and then reset replays it.
                bool shouldStopMovePianoArea = this.transform.position.y < endPoint;

                if (!shouldStopMovePianoArea)
                {
                    Vector3 movement = Vector3.up * delta;
                    this.transform.position -= movement;
                }
                else
                {
                    reset();
                }

                if (isTouching)
                {
                    // At least one pass runs when the mouse is held with no touches; every pass
                    // reads Input.mousePosition.
                    int countTouch = Math.Max(Input.touchCount, 1);
                    for (int k = 0; k < countTouch; k++)
                    {
                        // Only up to three tiles from posCheckTouch are hit-tested; with
                        // posCheckTouch 2 and six tiles that means indices 2, 3 and 4.
                        int endForLoop = Math.Min(rectangles.Count, posCheckTouch + 3);
                        Vector2 mousePosCache = Input.mousePosition;
                        Vector2 mouseCache = Camera.main.ScreenToWorldPoint(mousePosCache);
                        GameObject tempObj = null;
                        Rectangle recScript = null;

                        for (int i = posCheckTouch; i < endForLoop; i++)
                        {
                            GameObject obj = rectangles[i];

                            Vector2 tempPosition = obj.transform.position;
                            Rectangle rec = obj.GetComponentInChildren<Rectangle>();
                            // The first tile in the window whose lane and height contain the press
                            // is taken.
                            if (isCollision(mouseCache, tempPosition, delta, rec.heightRecInWorld))
                            {
                                tempObj = obj;
                                recScript = rec;

                                break;
                            }
                        }
                        // Unity's object-to-bool test is true only when a Rectangle was found.
                        if (recScript)
                        {
                            bool isLongRec = recScript is LongRectangle;
                            Vector3 orginalPosition = tempObj.transform.position;

                            if (isLongRec)
                            {
                                Vector2 tempPosition = recScript.transform.position;
                                // Distance of the finger below the top of the long tile plus half
                                // a row. With the bottom at 0, height 7.5, a row 2.5 tall and the
                                // finger at 6.1, the result is 6.1 - 7.5 + 1.25 = -0.15, which is
                                // above -0.2, so the tile counts as finished.
                                float deltaPositionFinger = mouseCache.y - tempPosition.y - recScript.heightRecInWorld + defaultHeight / 2;
                                // How far up the long tile the finger is held, measured from its
                                // bottom edge.
                                float heightTouch = Mathf.Abs(mouseCache.y - tempPosition.y);

                                recScript.isHit = true;
                                if (deltaPositionFinger > -0.2f)
                                {
                                    // Finishing a long tile moves its parent 40 units left, out of
                                    // the lanes, and covers its old spot with a marker stretched
                                    // to its height.
                                    recScript.transform.parent.position = new Vector3(recScript.transform.parent.position.x - 40, recScript.transform.parent.position.y, recScript.transform.parent.position.z);

                                    GameObject transparentRecObj = transparentRecs[currentTransparentPos];

                                    transparentRecObj.transform.position = orginalPosition;
                                    transparentRecObj.transform.localScale = new Vector2(defaultWidth / orginalBoundTransparentRec.size.x, recScript.heightRecInWorld / orginalBoundTransparentRec.size.y);
                                    currentTransparentPos++;
                                    // The hold effect and overlay are parked off screen once the
                                    // tile is finished.
                                    rectangleEffect.transform.position = new Vector2(-15f, -25f);
                                    rectangleOverlay.transform.position = new Vector2(-15f, -25f);

                                    resetPositionCircleGlow();

                                    recScript.reachEndPoint = true;

                                    // The finished tile leaves the hit window.
                                    posCheckTouch++;
                                }
                                else
                                {
                                    // While held, the overlay is stretched from the tile's bottom
                                    // up to the finger.
                                    rectangleOverlay.transform.position = tempPosition;
                                    rectangleOverlay.transform.localScale = new Vector2(rectangleOverlay.transform.localScale.x, heightTouch / orginalBoundOverlay.size.y);

                                    // The effect follows the finger but is clamped so it never
                                    // drops below the tile's bottom edge.
                                    float temp = mouseCache.y - heightRecEffect + defaultHeight / 2;

                                    float moveY = temp >= tempPosition.y ? temp : tempPosition.y;
                                    rectangleEffect.transform.position = new Vector3(tempPosition.x, moveY, 1);

                                    float moveCircleY = mouseCache.y + defaultHeight / 2;
                                    circleScale.transform.position = new Vector3(tempPosition.x + defaultWidth / 2, mouseCache.y, -3);

                                    Vector3 tempVector = new Vector3(tempPosition.x + defaultWidth / 2, moveCircleY, moveCircleY);
                                    setPositionCircleGlow(tempVector);
                                }

                                // Number of segments the finger has passed. With heightTouch 3.2
                                // and compareHeightInWorld 1.25 it is (int)2.56 + 1 = 3. When play
                                // reports a match, the glow animates (at most every 0.333 seconds)
                                // and one point is added.
                                int countPlay = (int)(heightTouch / recScript.compareHeightInWorld) + 1;
                                bool isCompare = recScript.play(studioEvent, countPlay);
                                if (isCompare)
                                {
                                    if (Time.time - timeSinceLastAnimation >= 0.333f)
                                    {
                                        animEmptyGlowCircle.SetTrigger("ScaleAnim");
                                        timeSinceLastAnimation = Time.time;
                                    }

                                    initScore(1);
                                }
                            }
                            else if (!recScript.isHit)
                            {
                                // A short tile counts only on its first press: it gets a marker,
                                // is moved 40 units left out of the lanes, scores one point and
                                // plays one sound.
                                recScript.isHit = true;
                                transparentRecs[currentTransparentPos].transform.position = orginalPosition;
                                transparentRecs[currentTransparentPos].transform.localScale = new Vector2(scaleX, scaleY);
                                currentTransparentPos++;

                                tempObj.transform.position = new Vector3(recScript.transform.position.x - 40, recScript.transform.position.y, recScript.transform.position.z);

                                initScore(1);
                                recScript.play(studioEvent, 1);

                                posCheckTouch++;
                            }
                            // Four markers exist, so the index wraps back to the first.
                            if (currentTransparentPos >= 4)
                            {
                                currentTransparentPos = 0;
                            }

                        }
                        else if (Input.GetMouseButtonDown(0))
                        {
                            // A new press that hit nothing in the window. If it lands on one of
                            // the first markers it is ignored. Otherwise the last tile whose
                            // vertical band contains the press becomes the row of the miss, once
                            // the scan passes the marker count. The miss marker is put in the
                            // pressed lane at that row, and the round ends with sound.
                            GameObject lastRectangle = null;
                            int lengthRec = rectangles.Count;
                            int length = Math.Min(lengthRec, transparentRecs.Length);
                            for (int i = 0; i < lengthRec; i++)
                            {
                                GameObject obj = rectangles[i];
                                if (i < length)
                                {
                                    GameObject tst = transparentRecs[i];
                                    Vector2 posT = tst.transform.position;
                                    if (isCollision(mouseCache, posT, delta, orginalBoundTransparentRec.size.y * tst.transform.localScale.y))
                                    {
                                        break;
                                    }
                                }

                                recScript = obj.transform.gameObject.GetComponentInChildren<Rectangle>();

                                Vector2 tempPosition = obj.transform.position;
                                float tempPosY = mouseCache.y;
                                float posStart = tempPosition.y;
                                float posEnd = posStart + recScript.heightRecInWorld;

                                if (tempPosY > obj.transform.position.y + delta && tempPosY < posEnd + delta)
                                {
                                    if (!(mouseCache.x >= obj.transform.position.x) || !(mouseCache.x < obj.transform.position.x))
                                    {
                                        lastRectangle = obj;
                                    }
                                }

                                if (i >= length && lastRectangle != null)
                                {
                                    recScript = lastRectangle.transform.gameObject.GetComponentInChildren<Rectangle>();

                                    // Snaps the press to its lane's left edge. With a world 5.625
                                    // wide and x 0.3: (int)((0.3 + 2.8125) / 1.40625) = 2, and 2 *
                                    // 1.40625 - 2.8125 = 0.
                                    float delatForClick = (int)((mouseCache.x + worldWidth / 2) / defaultWidth) * defaultWidth - worldWidth / 2;
                                    errorRec.transform.position = new Vector2(delatForClick, lastRectangle.transform.position.y);
                                    errorRec.transform.localScale = new Vector2(defaultWidth / orginalBoundTransparentRec.size.x, recScript.heightRecInWorld / orginalBoundTransparentRec.size.y);

                                    gameover(true);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Recycling runs after input handling on every started frame.
            reuseRectangleAndPosition();
        }
        else if (Input.GetMouseButtonDown(0) && !RectangleParent.isGameOver)
        {
            // Before the start, a press inside the start button's lane-wide box also calls
            // startGame.
            Vector2 mouseCache = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector2 posBtnStart = btnStart.transform.position;
            if (isCollision(mouseCache, posBtnStart, 0, btnStart.bounds.size.y))
            {
                startGame();
            }
        }

        // Every 60th frame, whether or not play has started, the room scores are redrawn and the
        // local score pushed.
        if (countFrameUpdatePlayerScore == 60)
        {
            countFrameUpdatePlayerScore = 0;

            updatePlayerScore();
        }
        countFrameUpdatePlayerScore++;
    }

    /// <summary>
    /// Copies the four room scores into their Texts, pushes the local score through fbController,
    /// then shows the local score in the player's own slot. It needs fbController and
    /// textShowMyScore to have been set in Start.
    /// </summary>
    void updatePlayerScore()
    {
        UserBattle user1Info = fbController.mSavedRoomInfo.User1;
        UserBattle user2Info = fbController.mSavedRoomInfo.User2;
        UserBattle user3Info = fbController.mSavedRoomInfo.User3;
        UserBattle user4Info = fbController.mSavedRoomInfo.User4;

        Text user1Score = textShowScore[0];
        Text user2Score = textShowScore[1];
        Text user3Score = textShowScore[2];
        Text user4Score = textShowScore[3];

        user1Score.text = user1Info.score + "";
        user2Score.text = user2Info.score + "";
        user3Score.text = user3Info.score + "";
        user4Score.text = user4Info.score + "";


        fbController.pushScore(score);

        textShowMyScore.text = score + "";
    }

    /// <summary>
    /// Raises the start flag, clears game over, slides the footer out and plays the button's press
    /// animation; both the countdown and the button can reach it.
    /// </summary>
    private void startGame()
    {
        RectangleParent.isGameStart = true;
        RectangleParent.isGameOver = false;

        footer.gameObject.GetComponent<Animator>().SetTrigger("SlideOut");
        btnStart.gameObject.GetComponent<Animator>().SetTrigger("Pressed");
    }

    /// <summary>
    /// Half-open box one lane wide and heightRec tall, raised by delta. With position (0, 0), lane
    /// 1.4, height 2.5 and delta 0.1 it accepts x in [0, 1.4) and y in [0.1, 2.6).
    /// </summary>
    private bool isCollision(Vector2 mouseCache, Vector2 position, float delta, float heightRec)
    {
        return mouseCache.x >= position.x && mouseCache.x < position.x + defaultWidth
                  && mouseCache.y >= position.y + delta && mouseCache.y < position.y + heightRec + delta;
    }

    private bool isCollisionX(Vector2 mouseCache, Vector2 position)
    {
        return mouseCache.x >= position.x && mouseCache.x < position.x;
    }

    /// <summary>
    /// The vertical half of isCollision on its own.
    /// </summary>
    private bool isCollisionY(Vector2 mouseCache, Vector2 position, float delta, float heightRec)
    {
        return mouseCache.y >= position.y + delta && mouseCache.y < position.y + heightRec + delta;
    }

    /// <summary>
    /// Set when removing a tile empties rectangles; recycling then stops until reset or
    /// resetEverything clears it.
    /// </summary>
    private bool isEndSong = false;

    private int countFrame = 0;
    /// <summary>
    /// Once every four calls, while rows remain to attach, it checks whether rectangles[0] has
    /// scrolled off the bottom. If so, it drops that tile and gives the next row a pooled object
    /// placed relative to the dropped one.
    /// </summary>
    private void reuseRectangleAndPosition()
    {
        if (isEndSong || countFrame < desireUseNextFrame)
        {
            countFrame++;
            return;
        }
        countFrame = 0;

        // rectangles is not empty here, because the only way it empties also sets isEndSong, which
        // returns earlier.
        GameObject obj = rectangles[0];
        if (lastRectanglePos < rectangleListSize)
        {
            if (isHidden(obj, compareRectangleSound))
            {
                rectangles.Remove(obj);

                isEndSong = rectangles.Count == 0;

                // Gap between where the dropped tile's row was laid out and where the tile is now.
                // Subtracting it from the new row's stored position keeps the layout spacing:
                // stored 3 and now -6 gives 9, so a row stored at 5.6 is placed at -3.4.
                float deltaPos = compareRectangleSound.position.y - obj.transform.position.y;
                // Removing index 0 shifts every tile down one place, so the hit window follows.
                posCheckTouch = Math.Max(posCheckTouch - 1, 0);

                RectangleSound newRec = rectangleList[lastRectanglePos];

                // The start button is hidden the first time a tile is recycled.
                if (btnStart.gameObject.activeSelf)
                {
                    btnStart.gameObject.SetActive(false);
                }

                GameObject obj2;
                if (newRec.heightRectangleInRow > 1)
                {
                    if (selectedPosLongRec >= maximumObjRecs)
                    {
                        selectedPosLongRec = 0;
                    }

                    obj2 = longRecPrefabs[selectedPosLongRec];
                    obj2.transform.position = new Vector3(newRec.position.x, newRec.position.y - deltaPos, newRec.position.z);

                    LongRectangleControl longRecCtrl = obj2.GetComponent<LongRectangleControl>();
                    longRecCtrl.initScale(scaleBlueX, newRec.heightRectangleInRow * scaleDefault1Y, scaleBlackXY);

                    LongRectangle[] longrecs = obj2.GetComponentsInChildren<LongRectangle>();
                    foreach (var longrec in longrecs)
                    {
                        longrec.init(newRec);
                    }

                    rectangles.Add(obj2);

                    selectedPosLongRec++;
                }
                else
                {
                    if (selectedPosRec >= maximumObjRecs)
                    {
                        selectedPosRec = 0;
                    }

                    obj2 = recPrefabs[selectedPosRec];

                    obj2.transform.position = new Vector3(newRec.position.x, newRec.position.y - deltaPos, newRec.position.z);
                    obj2.transform.localScale = new Vector2(scaleX, scaleY);

                    Rectangle rec = obj2.GetComponent<Rectangle>();
                    rec.init(newRec);

                    rectangles.Add(obj2);

                    selectedPosRec++;
                }
                // Both indices move together, so compareRectangleSound always describes the new
                // rectangles[0].
                runningPosRectangleSoundList++;
                lastRectanglePos++;
                compareRectangleSound = rectangleList[runningPosRectangleSoundList];
            }
        }
    }

    /// <summary>
    /// Parks both glow objects off screen at (-10, -25).
    /// </summary>
    private void resetPositionCircleGlow()
    {
        circleGlow.transform.position = new Vector2(-10, -25);
        emptyGlowCircle.transform.position = new Vector2(-10, -25);
    }

    private void setPositionCircleGlow(Vector3 vector)
    {
        circleGlow.transform.position = vector;
        emptyGlowCircle.transform.position = vector;
    }
    /// <summary>
    /// Row data for rectangles[0]; isHidden uses its row height to find the tile's top edge.
    /// </summary>
    private RectangleSound compareRectangleSound;

    /// <summary>
    /// A tile is hidden once its top edge, y plus rows times defaultHeight, is below
    /// -orthographicSize. With rows 2.5 high and size 5, a one-row tile at -7.6 has its top at -5.1
    /// and is hidden. A missed tile starts the game-over path, and a hit one is reset. Either way
    /// it returns true, so the tile is still recycled.
    /// </summary>
    private bool isHidden(GameObject obj, RectangleSound rs)
    {
        if (obj.transform.position.y + rs.heightRectangleInRow * defaultHeight < -Camera.main.orthographicSize)
        {
            Rectangle rec = obj.GetComponent<Rectangle>();
            if (rs.heightRectangleInRow == 1)
            {
                // Short tiles carry Rectangle on the object itself, long tiles on a child.
                if (rec && !isGameOver(rec))
                {
                    rec.reset();
                }
            }
            else
            {
                rec = obj.GetComponentInChildren<Rectangle>();
                if (rec && !isGameOver(rec))
                {
                    rec.reset();
                }
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Besides answering, an unhit tile gets the miss marker over it and starts the delayed game
    /// over.
    /// </summary>
    private bool isGameOver(Rectangle rec)
    {
        if (!rec.isHit)
        {

            errorRec.transform.position = rec.transform.position;
            errorRec.transform.localScale = new Vector2(defaultWidth / orginalBoundTransparentRec.size.x, rec.heightRecInWorld / orginalBoundTransparentRec.size.y);

            // A negative speed makes Update's downward step move the board back up while the
            // game-over sound plays.
            speed = -8;
            StartCoroutine(delayGameOver());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Plays the game-over sound here, then after half a second ends the round without playing it
    /// again.
    /// </summary>
    IEnumerator delayGameOver()
    {
        studioEvent.playOneShot("event:/Sound/MainNotes/gameover");
        yield return new WaitForSeconds(0.5f);

        gameover(false);
    }

    private int countFrameUpdatePlayerScore = 0;

    /// <summary>
    /// Clears the start flag so Update stops scrolling and hit-testing, records the stars reached,
    /// and shows the final score. After 0.8 seconds it finishes in waitingfor.
    /// </summary>
    private void gameover(bool shoudPlaySound)
    {
        RectangleParent.isGameOver = true;
        RectangleParent.isGameStart = false;

        GameStats.updateNumberStarReach(numberStarsReach);
        showScore();

        if (shoudPlaySound)
        {
            studioEvent.playOneShot("event:/Sound/MainNotes/gameover");
        }
        StartCoroutine(waitingfor(0.8f));
    }

    /// <summary>
    /// Saves the score only if the round is still over after the wait, then shows an ad and
    /// detaches the multiplayer prefab.
    /// </summary>
    IEnumerator waitingfor(float second)
    {
        yield return new WaitForSeconds(second);

        if (RectangleParent.isGameOver)
        {
            GameStats.setCurrentScore(score);
        }
        adsHelper.showAds();
        fbController.detachPrefabMultiplayer(true);
    }

    private float timeLastTriggerScore = 0;
    /// <summary>
    /// The score always rises, but the text and animation update at most every 0.5 seconds. Three
    /// hits within 0.3 seconds add 3, while the label shows only the first until a later refresh.
    /// </summary>
    public void initScore(int deltaScore)
    {
        score += deltaScore;
        if (Time.time - timeLastTriggerScore > 0.5f)
        {
            timeLastTriggerScore = Time.time;
            animScoreText.SetTrigger("Score");
            mScoreText.text = this.score.ToString();

            textShowMyScore.text = score + "";
        }
    }

    /// <summary>
    /// Writes the exact score, since initScore may have skipped its latest text updates.
    /// </summary>
    private void showScore()
    {
        mScoreText.text = score.ToString();

    }

    /// <summary>
    /// Shows the banner once, then clears the flag until a non-custom resetEverything sets it
    /// again; disableEndlessText hides it after two seconds.
    /// </summary>
    private void animateTextEndlessChallenge()
    {
        if (shouldAnimatedEndlessText && !endlessTextAnim.gameObject.activeSelf)
        {
            endlessTextAnim.gameObject.SetActive(true);
            endlessTextAnim.SetTrigger("Display");

            StartCoroutine(disableEndlessText());

            shouldAnimatedEndlessText = false;
        }
    }

    IEnumerator disableEndlessText()
    {
        yield return new WaitForSeconds(2);
        endlessTextAnim.gameObject.SetActive(false);
    }

    /// <summary>
    /// Presses one star animator every 0.2 seconds. With exactly one star it starts from index 1
    /// rather than 0. It then plays the page sound and hides the icons four seconds later.
    /// </summary>
    IEnumerator animateStars()
    {
        starsHighScore.gameObject.SetActive(true);
        Animator[] anims = starsHighScore.GetComponentsInChildren<Animator>();
        // numberStarsReach must fit within the child animators, counting the shifted start for one
        // star.
        int posStart = (numberStarsReach == 1) ? 1 : 0;

        for (int i = posStart; i < posStart + numberStarsReach; i++)
        {
            Animator anim = anims[i];
            anim.SetTrigger("Pressed");
            yield return new WaitForSeconds(0.2f);
        }
        if (numberStarsReach > 0)
        {
            playOneshotSound(numberStarsReach);
        }

        StartCoroutine(coroutineHideStarsAndCrowns());
    }

    /// <summary>
    /// Same sequence for crowns, using the count above three stars.
    /// </summary>
    IEnumerator animateCrowns()
    {
        crownsHighScore.gameObject.SetActive(true);

        Animator[] anims = crownsHighScore.GetComponentsInChildren<Animator>();
        int numberCrowns = (numberStarsReach - 3);
        int posStart = (numberCrowns == 1) ? 1 : 0;

        for (int i = posStart; i < posStart + numberCrowns; i++)
        {
            Animator anim = anims[i];
            anim.SetTrigger("Pressed");
            yield return new WaitForSeconds(0.2f);
        }
        if (numberStarsReach > 0)
        {
            playOneshotSound(numberStarsReach);
        }

        StartCoroutine(coroutineHideStarsAndCrowns());
    }

    private IEnumerator coroutineHideStarsAndCrowns()
    {
        yield return new WaitForSeconds(4);
        hideStarsAndCrowns();
    }

    private void hideStarsAndCrowns()
    {
        starsHighScore.gameObject.SetActive(false);
        crownsHighScore.gameObject.SetActive(false);
    }

    /// <summary>
    /// Picks the sound by stars modulo 3: 1 and 4 give the first, 2 and 5 the second, and 3 and 6
    /// the third.
    /// </summary>
    private void playOneshotSound(int numberStars)
    {
        string soundOne = "event:/Sound/MainNotes/PassPageOne";
        string soundTwo = "event:/Sound/MainNotes/PassPageTwo";
        string soundThree = "event:/Sound/MainNotes/PassPageThree";

        string pageSoundSelected;
        if (numberStars % 3 == 1)
        {
            pageSoundSelected = soundOne;
        }
        else if (numberStars % 3 == 2)
        {
            pageSoundSelected = soundTwo;
        }
        else
        {
            pageSoundSelected = soundThree;
        }
        studioEvent.playOneShot(pageSoundSelected);
    }

    /// <summary>
    /// Records the tile for a finger only in the Began phase, and reports whether it did.
    /// </summary>
    private bool captureTouch(Rectangle rec, Touch touch, bool isLongRect)
    {
        if (touch.phase == TouchPhase.Began)
        {
            rectangleByFingerId[touch.fingerId] = rec;
            return true;
        }
        return false;
    }

    /// <summary>
    /// True unless this finger's recorded tile is exactly recScript, so a finger that slides onto
    /// another tile is ignored there.
    /// </summary>
    private bool shouldIgnoreThisTouch(Rectangle recScript, Touch touch)
    {
        Rectangle lastRecThatTouched = getRectangleBaseFingerId(touch.fingerId);
        if (lastRecThatTouched == null || lastRecThatTouched != recScript)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// On Ended or Canceled it forgets the finger's tile and, for a long tile, parks the glow. It
    /// returns true whenever the finger was known.
    /// </summary>
    private bool touchUp(Touch touch)
    {
        if (touch.phase == TouchPhase.Ended
          || touch.phase == TouchPhase.Canceled)
        {
            if (rectangleByFingerId.ContainsKey(touch.fingerId))
            {
                Rectangle rec = rectangleByFingerId[touch.fingerId];

                if (rec)
                {
                    if (rec is LongRectangle)
                    {
                        resetPositionCircleGlow();
                    }
                    rectangleByFingerId.Remove(touch.fingerId);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Null for fingers with no recorded tile.
    /// </summary>
    public Rectangle getRectangleBaseFingerId(int fingerId)
    {
        if (rectangleByFingerId.ContainsKey(fingerId))
        {
            return rectangleByFingerId[fingerId];
        }
        return null;
    }

    /// <summary>
    /// Removes the listed marker substrings before parsing with JsonUtility. Each music with scores
    /// is then read as a notes string and a beats string, so a non-empty scores list needs at least
    /// two entries.
    /// </summary>
    private void parseJsonSong(SongInfo songInfo)
    {
        double offset = 1d;

        // Every occurrence of each substring is removed, not only the first.
        string json = songInfo.json.Replace("6<", string.Empty).Replace("5<", string.Empty).Replace(">", string.Empty).Replace("3<", string.Empty);

        NoteInfos noteInfos = JsonUtility.FromJson<NoteInfos>(json);

        foreach (var item in noteInfos.musics)
        {
            int count = item.scores.Count;
            if (count == 0)
            {
                continue;
            }
            string notesPiano = item.scores[0];
            // Beats are the right-hand side of each row, paired with notes on the left.
            string beatsPiano = item.scores[1];

            double baseBeats = item.baseBeats * offset;

            // Slower base beats give a slower default speed: baseBeats 0.25 gives 9, 0.5 gives
            // 6.75 and 0.125 gives 10.125. Each music with scores overwrites it, so the last one
            // wins.
            defaultSpeed = (float)(constSpeed + (0.25 - baseBeats) * constSpeed);
            Debug.Log("speed default " + item.baseBeats + " id " + item.id + " device density " + deviceDensity);

            // Segments split on ';' are parsed in pairs, so beats must have at least as many
            // segments as notes.
            string[] notesArray = notesPiano.Split(';');
            string[] beatsArr = beatsPiano.Split(';');

            for (int i = 0; i < notesArray.Length; i++)
            {
                string[] notes = notesArray[i].Split(',');
                string[] beats = beatsArr[i].Split(',');

                string noteDebug = notesArray[i];
                string beatDebug = beatsArr[i];
                Debug.Log("comapre " + notesArray[i] + " 222 " + beatsArr[i] + "size array notes " + notesArray.Length + " array beat " + beatsArr.Length + " kkk " + i);

                parseData(notes, beats, noteDebug, beatDebug);
            }
        }
    }

    /// <summary>
    /// Merges one segment's note tokens (left) and beat tokens (right) into rows whose height is a
    /// duration in row units. Each row holds one slot per unit on both sides, with empty slots
    /// padding whichever side's sounds are shorter. The two token streams advance in step until the
    /// longer side's total duration has been emitted.
    /// </summary>
    public void parseData(string[] notes, string[] beats, string noteDebug, string beatDebug)
    {
        int totalLengthNote = 0;
        int totalLengthBeat = 0;

        foreach (var val in notes)
        {
            totalLengthNote += computeVal(val, 0);
        }

        foreach (var val in beats)
        {
            totalLengthBeat += computeVal(val, 0);
        }

        int sizeBeat = beats.Length;
        int sizeNote = notes.Length;

        // The loop runs until the longer side's total is covered; the shorter side is padded with
        // "U", which counts as empty.
        int compareLength = Math.Max(totalLengthNote, totalLengthBeat);
        int countLength = 0;
        int posNotesArray = 0;
        int posBeatsArray = 0;

        List<SoundInfo> soundsNoteInfo = new List<SoundInfo>();
        List<SoundInfo> soundsBeatInfo = new List<SoundInfo>();

        int tempp = 0;
        // Example with durations 4 on the left and 2 then 2 on the right. The first pass emits
        // left and right sounds plus one empty pair. The inner loop pulls the second right token
        // into the third slot and adds one more empty pair. The result is a single row 4 tall
        // whose right side sounds at slots 0 and 2.
        while (countLength < compareLength)
        {
            string note;
            string beat;

            if (posNotesArray >= sizeNote)
            {
                note = "U";
            }
            else
            {
                note = notes[posNotesArray];
            }
            if (posBeatsArray >= sizeBeat)
            {
                beat = "U";
            }
            else
            {
                beat = beats[posBeatsArray];
            }

            SoundInfo sr_note = getSoundInfo(note, -1, noteDebug);
            SoundInfo sr_beat = getSoundInfo(beat, -1, beatDebug);

            int note_val = sr_note.computeValue;
            int beat_val = sr_beat.computeValue;

            // An empty token takes the other side's length, and when both are empty the pair
            // counts as one unit.
            if (note_val == -1)
            {
                note_val = beat_val;
            }
            if (beat_val == -1)
            {
                beat_val = note_val;
            }

            // Longest length of the pair, used as the row height when the left side is the longer
            // one.
            int maximum = Math.Max(note_val, beat_val);

            if (maximum == -1)
            {
                note_val = 1;
                beat_val = 1;
                maximum = 1;
            }

            // Positive when the left token outlasts the right one, negative when the right
            // outlasts the left.
            int deltaValue = note_val - beat_val;
            int countEmptyLength = 0;

            posBeatsArray++;
            posNotesArray++;
            if (deltaValue == 0)
            {
                countLength += maximum;
            }
            else if (deltaValue > 0)
            {
                countLength += beat_val;
                countEmptyLength = beat_val;
            }
            else if (deltaValue < 0)
            {
                countLength += note_val;
                countEmptyLength = note_val;
            }

            // Index 0 of each row slot list holds the pair's sounds; empty pads follow.
            soundsNoteInfo.Add(new SoundInfo(sr_note.sounds, 0, noteDebug));
            soundsBeatInfo.Add(new SoundInfo(sr_beat.sounds, 0, beatDebug));

            int tempDelta = Math.Abs(deltaValue);

            // Pads the shorter length minus one, so both lists are as long as the shorter token.
            for (int i = 1; i < countEmptyLength; i++)
            {
                soundsNoteInfo.Add(new SoundInfo(new string[0], -1, noteDebug));
                soundsBeatInfo.Add(new SoundInfo(new string[0], -1, beatDebug));
            }

            // When the right token lasts at least as long, the left token's length closes a row
            // right away.
            int temp = deltaValue;
            if (temp <= 0)
            {
                rectangleList.Add(new RectangleSound(note_val, defaultHeight, soundsNoteInfo, soundsBeatInfo));

                soundsNoteInfo.Clear();
                soundsBeatInfo.Clear();
            }

            // Consumes more tokens from the shorter side until its total matches the longer one.
            while (deltaValue != 0 || countLength > compareLength)
            {
                int minusDelta = 0;
                bool plusCount = false;
                // Left is longer: further right tokens fill the remaining slots, each paired with
                // an empty left slot.
                if (deltaValue > 0)
                {
                    if (posBeatsArray >= sizeBeat)
                    {
                        Debug.Log("parse data 55  beat empty pos " + posNotesArray + " notes debug " + noteDebug + " beat " + beatDebug
                           + " sound left length " + soundsNoteInfo.Count + " sound right length " + soundsBeatInfo.Count);
                        if (soundsNoteInfo.Count != 0 && soundsBeatInfo.Count != 0)
                        {
                            rectangleList.Add(new RectangleSound(note_val, defaultHeight, soundsNoteInfo, soundsBeatInfo));
                            soundsNoteInfo.Clear();
                            soundsBeatInfo.Clear();

                            countLength += note_val;
                        }
                        break;
                    }
                    SoundInfo sr_beat_temp = getSoundInfo(beats[posBeatsArray], 1, beatDebug);
                    minusDelta = sr_beat_temp.computeValue;
                    countLength += Math.Max(Math.Min(minusDelta, deltaValue), 1);
                    deltaValue -= minusDelta;

                    soundsBeatInfo.Add(new SoundInfo(sr_beat_temp.sounds, 0, beatDebug));
                    soundsNoteInfo.Add(new SoundInfo(new string[0], -1, noteDebug));

                    plusCount = true;
                    posBeatsArray++;
                }
                else
                {
                    // Right is longer: each further left token starts its own row, unless it
                    // outlasts the remaining gap, in which case the roles swap and deltaValue
                    // turns positive.
                    if (posNotesArray >= sizeNote)
                    {
                        break;
                    }
                    SoundInfo sr_note_temp = getSoundInfo(notes[posNotesArray], 1, noteDebug);
                    minusDelta = sr_note_temp.computeValue;
                    // Example of the right side being longer: lengths 2 and 2 on the left against
                    // 4 on the right. The first left token closes a row 2 tall with both sounds.
                    // The second becomes a row 2 tall with an empty right side.
                    int tempLength = Math.Max(Math.Min(minusDelta, deltaValue), 1);

                    deltaValue += minusDelta;

                    soundsNoteInfo.Add(new SoundInfo(sr_note_temp.sounds, 0, noteDebug));
                    soundsBeatInfo.Add(new SoundInfo(new string[0], -1, beatDebug));

                    // A left token that overshoots makes its own length the row height and keeps
                    // collecting right tokens against the new gap.
                    if (deltaValue > 0)
                    {
                        maximum = minusDelta;
                        tempDelta = deltaValue;

                        countLength += tempLength;

                        minusDelta = 0;
                        plusCount = true;
                    }
                    else
                    {
                        Debug.Log("parse data 11 " + notes[posNotesArray] + " beat empty pos " + posNotesArray + " notes debug " + noteDebug + " beat " + beatDebug + " sound length " + sr_note_temp.sounds.Length + " count length " + countLength + " total length " + compareLength + " pos array note " + posNotesArray + " pos array beat " + posBeatsArray);
                        rectangleList.Add(new RectangleSound(minusDelta, defaultHeight, soundsNoteInfo, soundsBeatInfo));

                        soundsNoteInfo.Clear();
                        soundsBeatInfo.Clear();

                        countLength += minusDelta;
                    }
                    posNotesArray++;

                }
                // Pads out the length of the token that closed the gap.
                if (deltaValue == 0)
                {
                    for (int i = 1; i < minusDelta; i++)
                    {
                        soundsNoteInfo.Add(new SoundInfo(new string[0], -1, noteDebug));
                        soundsBeatInfo.Add(new SoundInfo(new string[0], -1, beatDebug));
                    }
                }

                if (tempDelta > 0)
                {
                    tempDelta -= minusDelta;
                }

                // Closes the row once the gap is used up, provided both sides have collected
                // slots.
                if (tempDelta <= 0 && plusCount)
                {
                    if (soundsNoteInfo.Count != 0 && soundsBeatInfo.Count != 0)
                    {
                        tempDelta += minusDelta;
                        Debug.Log("parse data 33 " + note + " beat " + beat + " length note " + soundsNoteInfo.Count + " length beat " + soundsBeatInfo.Count
                            + " count length " + countLength + " total length " + compareLength);
                        rectangleList.Add(new RectangleSound(maximum, defaultHeight, soundsNoteInfo, soundsBeatInfo));

                        soundsNoteInfo.Clear();
                        soundsBeatInfo.Clear();
                    }
                }

                tempp++;
            }

            // Emits any row the inner loop left open when the left token was the longer one.
            if (temp > 0 && deltaValue == 0)
            {
                if (soundsNoteInfo.Count != 0 && soundsBeatInfo.Count != 0)
                {
                    Debug.Log("parse data 44 " + note + " beat " + beat + " length note " + soundsNoteInfo.Count + " length beat " + soundsBeatInfo.Count
                        + " count length " + countLength + " total length " + compareLength
                        + " pos array note " + posNotesArray + " pos array beat " + posBeatsArray);
                    rectangleList.Add(new RectangleSound(maximum, defaultHeight, soundsNoteInfo, soundsBeatInfo));
                }
            }

            // Anything still buffered here, such as padding after a row was closed, is dropped
            // before the next pair.
            soundsNoteInfo.Clear();
            soundsBeatInfo.Clear();

            tempp++;
            Debug.Log("temp " + tempp);
        }
    }

    /// <summary>
    /// Reads a token shaped sound[duration] into its sounds and its row length from map.
    /// </summary>
    private SoundInfo getSoundInfo(string val, int defaultEmptyVal, string debug)
    {
        // Tokens of two characters or fewer, including the "U" padding, become empty sounds with
        // the caller's default length.
        if (val.Length <= 2)
        {
            return new SoundInfo(new string[] { }, defaultEmptyVal, debug);
        }

        // Duration lies between the first '[' and the last ']', and the sound is everything before
        // the '['; longer tokens must contain both brackets.
        int start = val.IndexOf('[') + 1;
        string duration = val.Substring(start, val.LastIndexOf(']') - start);
        string sound = val.Substring(0, start - 1);

        float delta = 0.5f;
        char speciChar = '~';
        bool containbackSpaceNote = false;
        // When several marks are present, ~ is chosen first, then %, @ and ^; each gives its own
        // step between parts.
        if (regexItem.IsMatch(sound))
        {
            if (sound.Contains("~"))
            {
                delta = 0.5f;
                speciChar = '~';
            }
            else if (sound.Contains("%"))
            {
                delta = 0.3f;
                speciChar = '%';
            }
            else if (sound.Contains("@"))
            {
                delta = 0.6f;
                speciChar = '@';
            }
            else if (sound.Contains("^"))
            {
                delta = 0.8f;
                speciChar = '^';
            }
            containbackSpaceNote = true;
        }

        if (!containbackSpaceNote)
        {
            // Without marks a token is a single sound, optionally inside parentheses, or a chord
            // of dot-separated sounds inside parentheses.
            if (sound.IndexOf(".") == -1)
            {
                start = sound.IndexOf('(') + 1;
                if (start == 0)
                {
                    return new SoundInfo(new string[] { sound }, map[duration], debug);
                }

                sound = sound.Substring(start, sound.LastIndexOf(')') - start);
                return new SoundInfo(new string[] { sound }, map[duration], debug);
            }
            else
            {
                start = sound.IndexOf('(') + 1;
                sound = sound.Substring(start, sound.LastIndexOf(')') - start);
                return new SoundInfo(sound.Split('.'), map[duration], debug);
            }
        }

        // Parts separated by the mark play at increasing offsets. For "(a~b.c)" the delta is 0.5,
        // so a plays at 0 and both b and c at 0.5.
        string[] notesBackSpace = sound.Replace("(", string.Empty).Replace(")", string.Empty).Split(speciChar);

        float pos = 0;
        List<SoundMinimal> list = new List<SoundMinimal>();
        foreach (var item in notesBackSpace)
        {
            if (item.IndexOf('.') == -1)
            {
                list.Add(new SoundMinimal(item, pos * delta));
            }
            else
            {
                string[] notesChordItem = item.Split('.');
                int countChordItem = notesChordItem.Length;

                for (int i = 0; i < countChordItem; i++)
                {
                    string soundItem = notesChordItem[i];
                    float tempPos = pos * delta;
                    list.Add(new SoundMinimal(soundItem, tempPos));
                }
            }
            pos++;
        }

        SoundMinimal[] arrSound = new SoundMinimal[list.Count];
        list.CopyTo(arrSound);
        return new SoundInfo(arrSound, map[duration], debug);
    }

    /// <summary>
    /// Length-only version of getSoundInfo, used to total each side's duration; null or short
    /// tokens give the default.
    /// </summary>
    private int computeVal(string val, int defaultEmptyVal)
    {
        if (val == null || val.Length <= 2)
        {
            return defaultEmptyVal;
        }
        int start = val.IndexOf('[') + 1;
        string duration = val.Substring(start, val.LastIndexOf(']') - start);
        return map[duration];
    }
}
