/*
 * Runs a falling-tile rhythm game. Awake parses the current song's JSON note data into a list of
 * RectangleSound rows and pre-spawns a fixed pool of short and long tile objects. Start then
 * places every row in a random lane, each row above the one before it. Each frame, Update scrolls
 * this object's transform downward at the current speed, hit-tests touches or the mouse against
 * the next few live tiles, plays their sounds through an FMOD emitter and adds to the score.
 * reuseRectangleAndPosition rebinds the lowest tile to the next row once that tile has left the
 * screen. Passing the end point restarts the song faster and awards a crown, while an unhit tile
 * scrolling off or a tap in an empty lane ends the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Assets.PianoTiles.Scripts.Model;
using AssemblyCSharp;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

//move rectangle
//obj error object
//Score object
public class RectangleControl :MonoBehaviour
{
    /// <summary>
    /// Maps the key written between square brackets in a note token to a unit count. getSoundInfo
    /// and computeVal look keys up here, and a key missing from the table throws
    /// KeyNotFoundException. parseData balances the note and beat tracks by these units.
    /// </summary>
    private Dictionary<string, int> map = new Dictionary<string, int>();
    private SpriteRenderer rectangleSr;
    private SpriteRenderer rectangleBlueL;
    private SpriteRenderer rectangleBlackL;

    public Text mScoreText;
    private SpriteRenderer rectangleEffect;
    private SpriteRenderer rectangleOverlay;
    private int size;

    public int startPoint = 0;
    /// <summary>
    /// The three lane dividers; setupLines reads lines[0]'s bounds and positions all three, so the
    /// first three inspector slots must be filled.
    /// </summary>
    public SpriteRenderer[] lines = new SpriteRenderer[3];
    /// <summary>
    /// Every playable row in song order, built by parseData and pruned of empty rows in
    /// generatePositions. Pool objects are only views bound to entries of this list.
    /// </summary>
    private List<RectangleSound> rectangleList = new List<RectangleSound>();

    //short three recs 
    public GameObject rectanglePrefabs;

    //long three rec
    public GameObject longRectanglePrefabs;

    public GameObject transparentRecPrefabs;
    public SpriteRenderer background;
    public Animator circleScale;

    //start this game
    public SpriteRenderer btnStart;
    public Animator endlessTextAnim;
    
    public GameObject errorRecsPrefab;
    public GameObject circleGlow;
    public GameObject emptyGlowCircle;
    public RectTransform footer;
    
    /// <summary>
    /// Four markers drawn over tiles that were hit; currentTransparentPos cycles through them and
    /// wraps back to 0 after the fourth.
    /// </summary>
    private GameObject[] transparentRecs;
    /// <summary>
    /// Live pool objects ordered from lowest to highest on screen. Index 0 is the next one
    /// reuseRectangleAndPosition checks for recycling, and posCheckTouch indexes into this list.
    /// </summary>
    private List<GameObject> rectangles ;
    private int currentTransparentPos = 0;
    /// <summary>
    /// Left edges of the four lanes in viewport units; lane i spans positionsVp[i] to
    /// positionsVp[i] + 0.25.
    /// </summary>
    private float[] positionsVp = new[] {0f, 0.25f, 0.5f, 0.75f};
    /// <summary>
    /// Lane of the previously placed row, removed from the choices for the next row so that two
    /// consecutive rows never share a lane.
    /// </summary>
    private float savedLastPos = 0f;
    /// <summary>
    /// Viewport y of the first row's bottom edge; Awake recomputes it from the start button's top
    /// so the first row sits just above the button.
    /// </summary>
    private float defaultRecY = 0.25f;
    private float defaultRecYInWorldPoint;
    private float defaultHeight;

    private float defaultHeightInVp = 0.25f;
    private float defaultPadding = 0.01f;
    /// <summary>
    /// World y that the scrolling transform must drop below before Update calls reset.
    /// </summary>
    private float endPoint;
    private float defaultWidth;
    
    private Bounds orginalBoundOverlay;
    private Bounds orginalBoundTransparentRec;
    private Bounds orginalBoundRecEffect;
    private float startY;
    //mdpi
    private float deviceDensity;
    private float worldWidth;
    private float worldHeight;
    private Vector2 positionBtnStart = Vector2.zero;
    public RectTransform starsHighScore;
    public RectTransform starsHighScoreTwo;
    public RectTransform crownsHighScore;
    public RectTransform crownsHighScoreTwo;
    private int numberStarsReach = 0;
    private int score = 0;
    /// <summary>
    /// Number of pooled objects of each kind, short and long, that are reused round-robin.
    /// </summary>
    private int maximumObjRecs = 7;
    /// <summary>
    /// Number of rows bound to pool objects when a pass starts; lastRectanglePos begins here as the
    /// index of the next row to bind.
    /// </summary>
    private int maximumRecAttachParent = 6;
    private GameObject errorRec;
    private int selectedPosLongRec = 0;
    private int selectedPosRec = 0;
    /// <summary>
    /// Index in rectangleList of the row currently held in compareRectangleSound; it advances by
    /// one on each recycle.
    /// </summary>
    private int runningPosRectangleSoundList = 0;
    private int lastRectanglePos ;
    private float scaleX, scaleY;
    private float scaleBlackXY;
    private float scaleDefault1Y;
    private float scaleBlueX;
    private int countAddObj;
    private Animator animEmptyGlowCircle;
    private SongInfo playingSong;
    private float defaultSpeed = 0;
    private int rectangleListSize ;
    /// <summary>
    /// Counts completed passes; reset awards a crown only while this is at least 1, so in normal
    /// mode the first pass gives none.
    /// </summary>
    private int flagShouldIncreaseCrown = 0;
    private AdsHelper adsHelper;
    private float heightRecEffect;
    private float deltaWidthRecEffect;
    private List<GameObject> longRecPrefabs = new List<GameObject>();
    private List<GameObject> recPrefabs = new List<GameObject>();
    
    /// <summary>
    /// Scroll speed in world units per second; it becomes negative briefly during the game-over
    /// delay.
    /// </summary>
    private float speed = constSpeed;
    private Animator animScoreText;
    private Vector3 start;
    private float orginalPosY;
    private DatabaseHelper dbHelper;
    private const float constSpeed = 9;
    private bool isEndSong = false;
    /// <summary>
    /// reuseRectangleAndPosition returns early while countFrame is below this. With 3 it increments
    /// 0, 1 and 2 and does the recycle check on the fourth frame.
    /// </summary>
    private int desireUseNextFrame = 3;
    private bool shouldAnimatedEndlessText = true;
    /// <summary>
    /// Index in rectangles of the lowest tile still open to hit tests; Update tests it and the next
    /// two.
    /// </summary>
    private int posCheckTouch = 0;
    /// <summary>
    /// Time of the last glow-circle pulse; the starting value of -1 lets the first pulse play
    /// immediately.
    /// </summary>
    private float timeSinceLastAnimation = -1f;
    private bool isAlreadyAnimatedStar = false;
    
    //assets FMOD
    private StudioEventEmitter studioEvent;

    public static bool isGameStart = false;
    private int countFrame = 0;

    /// <summary>
    /// The tile each finger captured when its touch began. A moving finger only keeps hitting that
    /// tile and is ignored over any other.
    /// </summary>
    private Dictionary<int, Rectangle> rectangleByFingerId = new Dictionary<int, Rectangle>();

    //check one rectangle missed
    private RectangleSound compareRectangleSound;

    /// <summary>
    /// Time of the last score text refresh, used to limit score animations to one every 0.5
    /// seconds.
    /// </summary>
    private float timeLastTriggerScore = 0;

    /// <summary>
    /// Matches any of the characters %, @, ~ or ^ that switch getSoundInfo to parsing timed groups
    /// of sounds.
    /// </summary>
    private Regex regexItem = new Regex("[%@\\~\\^]");

    /// <summary>
    /// Sets up the board before the first frame. The key table must be filled before parseJsonSong,
    /// the camera-derived sizes before any layout, and setupPositionButtonStart before defaultRecY,
    /// which reads the button's scaled bounds.
    /// </summary>
    void Awake()
    {
        // The first six rows are bound in generatePositions, so binding later continues from row
        // 6.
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

        // Full visible world size of the orthographic camera. For example, an orthographicSize of
        // 5 and an aspect of 0.5625 give 10 units high by 5.625 wide.
        worldHeight = Camera.main.orthographicSize * 2;
        worldWidth = worldHeight * Camera.main.aspect;
        animEmptyGlowCircle = emptyGlowCircle.GetComponent<Animator>();
        // Children are found by name. Any missing child leaves its field null, and the bounds
        // reads that follow throw.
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

        orginalBoundOverlay = rectangleOverlay.bounds;
        orginalBoundRecEffect = rectangleEffect.bounds;
        
        var rec = transparentRecPrefabs.GetComponent<SpriteRenderer>();

        orginalBoundTransparentRec = rec.bounds;
        var orginalWidth = rec.bounds.size.x;
        var orginalHeight = rec.bounds.size.y;
        // Screen density relative to 160 dpi, never less than 2.
        deviceDensity = Math.Max(Screen.dpi / 160, 2);
        defaultWidth = worldWidth / 4;
        defaultHeight = worldHeight / 4;

        // This always works out to 0.25, since defaultHeight is a quarter of worldHeight.
        defaultHeightInVp = defaultHeight / worldHeight;
        
        scaleX = defaultWidth / orginalWidth;
        scaleY = defaultHeight / orginalHeight;
        setupPositionButtonStart();

        // Converts the button's top edge to viewport units and adds padding. For example, with
        // worldHeight 10, button local y -2.5 and scaled height 2.5, the result is (-2.5 + 2.5 +
        // 5) / 10 + 0.01 = 0.51.
        defaultRecY = (this.btnStart.transform.localPosition.y + this.btnStart.bounds.size.y + worldHeight/2)/ worldHeight + defaultPadding;
        scaleBlackXY = defaultWidth / rectangleBlackL.bounds.size.x;
        scaleBlueX = defaultWidth / rectangleBlueL.bounds.size.x;
        scaleDefault1Y =
            defaultHeight / rectangleBlueL.bounds.size.y;

        // Each prefab needs its recycle bin registered with TrashMan before it is spawned below.
        var trashManRecycleBin = new TrashManRecycleBin {prefab = rectanglePrefabs};
        TrashMan.manageRecycleBin(trashManRecycleBin);
        TrashMan.manageRecycleBin(new TrashManRecycleBin {prefab = longRectanglePrefabs});
        TrashMan.manageRecycleBin(new TrashManRecycleBin {prefab = transparentRecPrefabs});
        TrashMan.manageRecycleBin(new TrashManRecycleBin {prefab = errorRecsPrefab});
        // Spawns the pools in pairs and parks them off screen at distinct x positions. With i = 0
        // the long tile goes to x = -15 and the short one to -30; with i = 1 they go to -45 and
        // -60.
        for (int i = 0, v = 1; i < maximumObjRecs; i++)
        {
            var go1 = TrashMan.spawn(longRectanglePrefabs, new Vector3(-15 * v, -15, -15), Quaternion.identity);
            go1.transform.SetParent(transform, false);
            v++;
            var go2 = TrashMan.spawn(rectanglePrefabs, new Vector3(-15 * v, -15, -15), Quaternion.identity);
            go2.transform.SetParent(transform, false);
            v++;            
            longRecPrefabs.Add(go1);
            recPrefabs.Add(go2);
        }
        setupLines();

        // parseJsonSong fills rectangleList and defaultSpeed, so speed can only be taken from
        // defaultSpeed after this call.
        playingSong = GameStats.getCurrentPlayingSong();
        endlessTextAnim.gameObject.SetActive(false);
        parseJsonSong(playingSong);
        speed = defaultSpeed;
        // A saved custom-speed session resumes with its stored score and speed and counts three
        // stars already reached. The crown counter is set so that the first reset awards a crown.
        if(playingSong.isPlayCustomSpeedMode && playingSong.speed != -1f)
        {
            //display crown 3
            score = playingSong.scoreAtSpeed;
            speed = playingSong.speed;
            numberStarsReach = 3;
            animateTextEndlessChallenge();
            flagShouldIncreaseCrown++;
        }

        initFooter(playingSong, true);
        
        transparentRecs = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            var go = TrashMan.spawn(transparentRecPrefabs, new Vector2(-15, -25), Quaternion.identity);
            go.transform.parent = transform;
            transparentRecs[i] = go;
        }

        errorRec = TrashMan.spawn(errorRecsPrefab, new Vector2(15, 25), Quaternion.identity);
        errorRec.transform.SetParent(this.transform, false);
        // This count is taken before generatePositions prunes empty rows; Start recounts it
        // afterwards.
        rectangleListSize = rectangleList.Count;
        adsHelper = new AdsHelper();
        hideStarsAndCrowns();
    }

    /// <summary>
    ///  setup 3 line vertical
    /// </summary>
    private void setupLines()
    {
        // Divider thickness is 1/300 of the screen width, and each divider is stretched to the
        // full world height.
        float width = worldWidth / 300f;
        float height = worldHeight;

        float scaleX = width / lines[0].bounds.size.x;
        float scaleY = height / lines[0].bounds.size.y;

        for (int i = 0; i < 3; i++)
        {
            var line = lines[i];
            line.transform.localScale = new Vector2(scaleX, scaleY);
            // Places each divider on a lane boundary. With worldWidth 5.625 and lane width
            // 1.40625, the dividers land at x = -1.40625, 0 and 1.40625.
            line.transform.localPosition = new Vector2((defaultWidth*(i+1) - worldWidth/2),worldHeight/2);
            Debug.Log("iiii "+i +"   xxx "+(defaultWidth*(i+1) - worldWidth/2)+" world width "+worldWidth);
        }
    }

    private void setupPositionButtonStart()
    {
        // The first call scales the button to one lane cell and puts it in a random lane at a
        // quarter of the screen height. Later calls restore that same position so restarts keep
        // it. savedLastPos also stops the first row from sharing the button's lane.
        if (positionBtnStart == Vector2.zero)
        {
            var scaleX = defaultWidth / btnStart.bounds.size.x;
            this.btnStart.transform.localScale = new Vector2(scaleX, defaultHeight / btnStart.bounds.size.y);
            var rand = Random.Range(0, 4);
            savedLastPos = positionsVp[rand];
            this.btnStart.transform.localPosition =
                new Vector2(savedLastPos * worldWidth - worldWidth / 2, 0.25f * worldHeight - worldHeight / 2);
            positionBtnStart = this.btnStart.transform.localPosition;
        }
        else
        {
            this.btnStart.transform.localPosition = positionBtnStart;
        }
    }

    /// <summary>
    /// Lays out every row upward in viewport units, accumulating startY. Only rows with index below
    /// maximumRecAttachParent get pool objects now, but each row stores its world position for
    /// later binding.
    /// </summary>
    private void generatePositions()
    {
        size = rectangleList.Count;
        int maxScore = 0;
        for (int i = 0; i < size; i++)
        {
            var rs = rectangleList[i];
            List<float> temp = new List<float>(positionsVp);
            // Removes the previous row's lane, leaving three choices; Random.Range(0, 3) picks one
            // of them.
            temp.Remove(savedLastPos);

            var rand = Random.Range(0, 3);
            var randX = temp[rand];
            savedLastPos = randX;
            //ve vi tri bottom left
            var position = Camera.main.ViewportToWorldPoint(new Vector3(randX,defaultRecY + startY, 1));
            bool emptyRow = false;
            var shouldInitRec = i < maximumRecAttachParent ;
            
            // A row counts as empty when the first entry on both sides has no sound. Such a row
            // still uses vertical space, but it is not bound and is removed below.
            emptyRow = rs.soundLeft[0].isEmptySound && rs.soundRight[0].isEmptySound;
            //long rec
            if (rs.heightRectangleInRow > 1)
            {
                if (!emptyRow && shouldInitRec)
                {
                    var longRecGo = longRecPrefabs[selectedPosLongRec];
                    longRecGo.transform.SetParent(this.transform, false);
                    longRecGo.transform.position = position;
                    selectedPosLongRec++;
                    
                    var longRecController = longRecGo.GetComponent<LongRectangleControl>();
                    longRecController.initScale( scaleBlueX , rs.heightRectangleInRow * scaleDefault1Y,  scaleBlackXY);
                    var longRecs = longRecGo.GetComponentsInChildren<LongRectangle>();
                    foreach (var lR in longRecs)
                    {
                        lR.init(rs);
                    }

                    rectangles.Add(longRecGo);
                    countAddObj++;
                }

                rs.position = position;
                // A long row advances the layout by its height in cells plus one padding; a 3-cell
                // row adds 0.75 + 0.01 = 0.76.
                startY += defaultHeightInVp * rs.heightRectangleInRow + defaultPadding;
            }
            //short rec
            else
            {
                
                if (!emptyRow && shouldInitRec)
                {

                    var recGo = recPrefabs[selectedPosRec];
                    recGo.transform.SetParent(this.transform, false);
                    recGo.transform.position = position;
                    selectedPosRec++;
                    
                    recGo.transform.localScale = new Vector2(scaleX, scaleY);
                    
                    var recComponent = recGo.GetComponent<Rectangle>();
                    
                    recComponent.init(rs);
                    rectangles.Add(recGo);
                    countAddObj++;
                }

                rs.position = position;
                // A short row advances the layout by one cell plus padding, which is 0.26 in
                // viewport units.
                startY += defaultHeightInVp + defaultPadding;
            }
            
            if (emptyRow)
            {
                // Removing the row and stepping i back keeps the next row from being skipped. The
                // gap it left in startY stays.
                rectangleList.RemoveAt(i);
                size--;
                i--;
            }
            else
            {
                maxScore += rs.maxSoundCount;
            }
        }

        Debug.Log("maxium score " + maxScore);
    }


    /// <summary>
    /// generatePositions must run first, because rectangleListSize, endPoint and
    /// compareRectangleSound all depend on the pruned and positioned list.
    /// </summary>
    void Start()
    {
        generatePositions();
        rectangleListSize = rectangleList.Count;
        start = transform.position;
        // Shifts the whole board up by startPoint rows, giving a delay before the first tile
        // arrives.
        transform.position += new Vector3(0, startPoint * (defaultHeightInVp + defaultPadding) * Camera.main.orthographicSize * 2);
        defaultRecYInWorldPoint = defaultRecY * Camera.main.orthographicSize * 2f;
        // End point lies below the height of every laid-out row. With startY 26, worldHeight 10
        // and defaultRecY 0.51, it is -260 - 5.1 * 1.5 = -267.65.
        endPoint = -startY * Camera.main.orthographicSize * 2 - defaultRecYInWorldPoint * 1.5f;
    
        
        // The effect sprite is scaled uniformly to the lane width. heightRecEffect keeps its
        // resulting height so Update can place it under the finger.
        var scaleX = defaultWidth / orginalBoundRecEffect.size.x;
        rectangleEffect.transform.localScale = new Vector2(scaleX, scaleX);
        heightRecEffect = orginalBoundRecEffect.size.y * scaleX;

        var scaleXOverlay = defaultWidth / orginalBoundOverlay.size.x;
        rectangleOverlay.transform.localScale = new Vector2(scaleXOverlay, scaleXOverlay);
        animScoreText = this.mScoreText.GetComponent<Animator>();
        // Restart height: reset moves the transform here, three quarters of a screen above the
        // start position.
        orginalPosY = start.y + Camera.main.orthographicSize * 2 * .75f;
        dbHelper = DatabaseHelper.getInstance();
        mScoreText.text = score+"";
        studioEvent = GetComponent<StudioEventEmitter>();
        // Requires at least one playable row; an empty rectangleList throws here.
        compareRectangleSound = rectangleList[runningPosRectangleSoundList];
    }
    
    /// <summary>
    /// Fills the footer's title and best score, then animates its star row from the song's saved
    /// star count.
    /// </summary>
    private void initFooter(SongInfo info , bool shouldRandomPosButtonStart)
    {
        var textTitle = footer.Find("Title").GetComponent<Text>();
        var textBestScore = footer.Find("BestScore").GetComponent<Text>();
        textTitle.text = info.songName;
        textBestScore.text = "Best score: " + info.bestScore;
        StartCoroutine(animateStars(info.numberStarsReach,((RectTransform) footer.Find("Stars"))));
    }

    /// <summary>
    /// Lights up to three stars, one every 0.1 seconds. Above three, all three icons switch to the
    /// crown state and the first count-minus-3 are highlighted; for 5, icons 0 and 1 get
    /// CrownHighlight. The Stars child needs at least three Animators.
    /// </summary>
    IEnumerator animateStars(int numberStars ,RectTransform obj)
    {
        var animator = obj.GetComponentsInChildren<Animator>();
        if (numberStars <= 3)
        {
            for (var i = 0; i < numberStars; i++)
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

            for (var i = 0; i < numberCrown; i++)
            {
                yield return new WaitForSeconds(0.1f);
                Animator anim = animator[i];
                anim.SetTrigger("CrownHighlight");
            }
        }
    }

    /// <summary>
    /// Binds a row to the next pool object of its kind, wrapping at maximumObjRecs. deltaY raises
    /// it above its stored layout position, and the object is appended to rectangles.
    /// </summary>
    private void resetRectanglePosition(RectangleSound rs, float deltaY)
    {
        GameObject go;
        //long rec
        if (rs.heightRectangleInRow > 1)
        {
            if (selectedPosLongRec >= maximumObjRecs)
            {
                selectedPosLongRec = 0;
            }
                
            go = longRecPrefabs[selectedPosLongRec];
            go.transform.position = new Vector3(rs.position.x, rs.position.y + deltaY, rs.position.z);
            var longRecController = go.GetComponent<LongRectangleControl>();
            longRecController.initScale(scaleBlueX, rs.heightRectangleInRow * scaleDefault1Y, scaleBlackXY);
            var longRecs = go.GetComponentsInChildren<LongRectangle>();
            foreach (var lR in longRecs)
            {
                lR.init(rs);
            }

            rectangles.Add(go);
            selectedPosLongRec++;
        }
        //short rec
        else
        {
            if (selectedPosRec >= maximumObjRecs)
            {
                selectedPosRec = 0;
            }
                
            go = recPrefabs[selectedPosRec];
            go.transform.position = new Vector3(rs.position.x, rs.position.y + deltaY, rs.position.z);
            
            go.transform.localScale = new Vector2(scaleX, scaleY);
            
            var recComponent = go.GetComponent<Rectangle>();
            recComponent.init(rs);
            rectangles.Add(go);
            selectedPosRec++;
        }
    }

    /// <summary>
    /// Full restart from the first pass. It restores the start position, parks and clears every
    /// pool object, rebinds the first rows at their stored positions and resets score, speed and
    /// the UI. A custom-speed song restarts from its saved score and speed.
    /// </summary>
    public void resetEverything()
    {
        transform.position = new Vector3(start.x, start.y, start.z);
        rectangles.Clear();
        selectedPosLongRec = 0 ;
        selectedPosRec = 0;
        isEndSong = false;
        for (int i = 0, v = 1; i < maximumObjRecs; i++)
        {
            GameObject recGo;
            GameObject longRecGo;
            longRecGo = longRecPrefabs[i];
            longRecGo.transform.position = new Vector3(-15 * v, -15, -15);
            v++;
                
            recGo = recPrefabs[i]; 
            recGo.transform.position = new Vector3(-15 * v, -15, -15);
            v++;
            longRecGo.GetComponentInChildren<Rectangle>().reset();
            recGo.GetComponentInChildren<Rectangle>().reset();
        }
        
        // Only the first maximumRecAttachParent rows are rebound, matching lastRectanglePos below.
        for (int i = 0; i < maximumRecAttachParent; i++)
        {
            RectangleSound rs = rectangleList[i];
            resetRectanglePosition(rs,0);
        }    
        rectangleEffect.transform.position = new Vector2(-20, -20);
        rectangleOverlay.transform.position = new Vector2(-25, -25);
        this.background.GetComponent<Animator>().Rebind();
        runningPosRectangleSoundList = 0;
        compareRectangleSound = rectangleList[runningPosRectangleSoundList];
        lastRectanglePos = maximumRecAttachParent;
        for (int i = 0; i < 4; i++)
        {
            transparentRecs[i].transform.position = new Vector2(-15, -25);
        }
        
        if(playingSong.isPlayCustomSpeedMode && playingSong.speed != -1f)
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
        mScoreText.text = score+"";
        posCheckTouch = 0;
        errorRec.transform.position = new Vector2(15, 25);
        circleScale.transform.position = new Vector2(-15, -15);
        footer.gameObject.GetComponent<Animator>().Rebind();
        btnStart.gameObject.SetActive(true);
        btnStart.GetComponent<Animator>().SetTrigger("Normal");
        initFooter(playingSong, false);
        isAlreadyAnimatedStar = false;
        setupPositionButtonStart();

    }
    /// <summary>
    /// Called by Update when the board drops below endPoint, starting the next pass of the same
    /// song. The crown check reads the counter before it is incremented. The board starts one
    /// screen higher at orginalPosY, with rows offset by the same screen height.
    /// </summary>
    public void reset()
    {
        if (flagShouldIncreaseCrown >= 1)
        {
            checkAndIncreaseCrowns();
        }

        flagShouldIncreaseCrown++;
        transform.position = new Vector3(start.x, orginalPosY, start.z);
        rectangles.Clear();
        float deltaY = Camera.main.orthographicSize * 2;
        
        isEndSong = false;
        
        for (int i = 0; i < maximumRecAttachParent; i++)
        {
            RectangleSound rs = rectangleList[i];
            resetRectanglePosition(rs,deltaY);
        }
        
        for (int i = 0; i < maximumObjRecs; i++)
        {
            var longRecGo = longRecPrefabs[i];
            var recGo = recPrefabs[i];
            longRecGo.GetComponentInChildren<Rectangle>().reset();
            recGo.GetComponentInChildren<Rectangle>().reset();
        }
        runningPosRectangleSoundList = 0;
        compareRectangleSound = rectangleList[runningPosRectangleSoundList];
        lastRectanglePos = maximumRecAttachParent;
        for (int i = 0; i < 4; i++)
        {
            transparentRecs[i].transform.position = new Vector2(-15, -25);
        }
        // On the first completed pass, stars are raised to three if fewer were earned.
        if(!isAlreadyAnimatedStar)
        {
            forceAnimateStars();
            isAlreadyAnimatedStar = true;
        }
        
        circleScale.transform.position = new Vector2(-15, -15);
        posCheckTouch = 0;
        
        animateTextEndlessChallenge();
        // A song with no saved speed stores 1.3 times the current speed along with the score, and
        // play then speeds up by 1.2 times. From 9 this stores 11.7 and continues at 10.8.
        if (playingSong.speed == -1)
        {
            var spd = speed * 1.3f;
            playingSong.setSpeedAndScore(spd, score);
            dbHelper.updateSongInfo(playingSong);
        }
        speed = speed *1.2f;
    }

    // Update is called once per frame
    void Update()
    {
        // While started and not over, scrolls the board and handles input, then tries to recycle a
        // tile. Before the start, a tap on the start button begins the game.
        if (RectangleParent.isGameStart)
        {
            if (!RectangleParent.isGameOver )
            {
                bool isTouch = Input.GetMouseButton(0) || Input.touchCount > 0;
                // Distance the board moves this frame. The hit tests also shift each tile's box up
                // by this amount.
                float deltaS = speed * Time.smoothDeltaTime;
                // The board keeps moving down until it is below endPoint; after that, each frame
                // calls reset.
                bool shouldMove = transform.position.y < endPoint;
                if (!shouldMove)
                {
                    Vector3 amount = Vector3.up * deltaS;
                    transform.position -= amount;
                }
                else
                {
                    reset();
                }


                if (isTouch)
                {
                    // At least one pass runs even for a mouse-only press, where the mouse stands
                    // in as finger 0, beginning on the frame the button goes down.
                    int touchCount = Math.Max(Input.touchCount, 1);

                    for (var touchIndex = 0; touchIndex < touchCount; touchIndex++)
                    {
                        // Hit testing covers at most three tiles, starting at posCheckTouch.
                        int maxi = Math.Min(rectangles.Count, posCheckTouch + 3);
                        // The mouse stands in for a touch with fingerId 0, whose phase is Began
                        // only on the frame the button goes down.
                        var touch = Input.touchCount > 0 ? Input.touches[touchIndex] : new Touch {position = Input.mousePosition,
                            phase = Input.GetMouseButtonDown(0) ? TouchPhase.Began : TouchPhase.Stationary};
                        var positionM = new Vector2(touch.position.x, touch.position.y);
                        var mouseWorld = (Vector2) Camera.main.ScreenToWorldPoint(positionM);
                        Rectangle foundRecObj = null;
                        GameObject parentObjFind = null;
                        for (int i = posCheckTouch; i < maxi; i++)
                        {
                            var rec = rectangles[i];
                            var position = (Vector2) rec.transform.position;
                            var recScript = rec.GetComponentInChildren<Rectangle>();
                            // Tile positions are bottom-left corners, so the test covers one lane
                            // width and the tile's height above that corner.
                            if (isCollision(mouseWorld, position, deltaS, recScript.heightRecInWorld))
                            {
                                parentObjFind = rec;
                                foundRecObj = recScript;
                                break;
                            }
                        }

                        // touchUp runs before the capture checks, so a finger ending this frame
                        // drops its captured tile first.
                        var touchEnd = touchUp(touch);
                        if (foundRecObj)
                        {
                            bool isLongRect = foundRecObj is LongRectangle;
                            // A touch that is just beginning captures the tile it landed on. Any
                            // other touch counts only if its finger captured this same tile, so
                            // sliding onto a new tile does nothing.
                            bool captureTouch = this.captureTouch(foundRecObj, touch, isLongRect);
                            if (!captureTouch)
                                if (shouldIgnoreThisTouch(foundRecObj, touch))
                                    continue;

                            var pos = parentObjFind.transform.position;
                            if (isLongRect)
                            {
                                var recPosition = (Vector2) foundRecObj.transform.position;
                                // Positive near the top of a long tile. With tile y 0, height 7.5
                                // and cell height 2.5, distance > -0.2 once the finger is above
                                // 6.05, which completes the tile.
                                float distance = mouseWorld.y - recPosition.y - foundRecObj.heightRecInWorld +
                                                 defaultHeight / 2;
                                float distance2 = Mathf.Abs(mouseWorld.y - recPosition.y);

                                foundRecObj.isHit = true;
                                if (distance > - 0.2f)
                                {
                                    // A completed long tile is moved 40 units left, out of view,
                                    // and covered by a transparent marker. Its effect, overlay and
                                    // glow are parked, it is flagged reachEndPoint, and the hit
                                    // window moves up.
                                    foundRecObj.transform.parent.position = new Vector3(
                                        foundRecObj.transform.parent.position.x - 40,
                                        foundRecObj.transform.parent.position.y,
                                        foundRecObj.transform.parent.position.z);
                                    var go = transparentRecs[currentTransparentPos];
                                    go.transform.position = pos;
                                    go.transform.localScale = new Vector2(defaultWidth / orginalBoundTransparentRec.size.x,
                                        foundRecObj.heightRecInWorld / orginalBoundTransparentRec.size.y);
                                    currentTransparentPos++;

                                    rectangleEffect.transform.position = new Vector2(-15, -25);
                                    rectangleOverlay.transform.position = new Vector2(-15, -25);

                                    resetPositionCircleGlow();
                                    foundRecObj.reachEndPoint = true;
                                    posCheckTouch++;
                                }
                                else
                                {
                                    // While held, the overlay stretches from the tile's bottom to
                                    // the finger, and the effect follows the finger but never
                                    // drops below the tile's bottom.
                                    rectangleOverlay.transform.position = recPosition;
                                    rectangleOverlay.transform.localScale = new Vector2(
                                        rectangleOverlay.transform.localScale.x,
                                        distance2 / orginalBoundOverlay.size.y);

                                    float tempEffectPosY = mouseWorld.y - heightRecEffect + defaultHeight / 2;
                                    float effectPosY = tempEffectPosY >= recPosition.y
                                        ? tempEffectPosY
                                        : recPosition.y;
                                    rectangleEffect.transform.position = new Vector2(recPosition.x, effectPosY);

                                    var finalPosBottomObj = mouseWorld.y + defaultHeight / 2;
                                    circleScale.transform.position = new Vector3(recPosition.x + defaultWidth / 2,
                                        mouseWorld.y, -3);
                                    var endPosCircle = new Vector3(recPosition.x + defaultWidth / 2, finalPosBottomObj,
                                        finalPosBottomObj);
                                    setPositionCircleGlow(endPosCircle);

                                    // On the frame the finger lands, the scale circle animation
                                    // restarts.
                                    if (captureTouch)
                                    {
                                        circleScale.Rebind();
                                        circleScale.SetTrigger("ScaleBig");
                                    }
                                    else if (touchEnd)
                                    {
                                        posCheckTouch++;
                                    }
                                }

                                // Number of cells held so far, counting from 1. With distance2 3.1
                                // and compareHeightInWorld 2.5, this is 1 + 1 = 2.
                                int hitScale = (int) (distance2 / foundRecObj.compareHeightInWorld) + 1;
                                bool played = foundRecObj.play(studioEvent, hitScale);
                                if (played)
                                {
                                    // The glow pulse plays at most once every 0.333 seconds,
                                    // however often notes play.
                                    if (Time.time - timeSinceLastAnimation >= 0.333f)
                                    {
                                        animEmptyGlowCircle.SetTrigger("ScaleAnim");
                                        timeSinceLastAnimation = Time.time;
                                    }

                                    initScore(1);
                                }
                            }
                            else
                            {
                                // A short tile counts only on its first hit. It is covered by a
                                // marker, moved 40 units left, scores 1, plays once, and the hit
                                // window moves past it.
                                if (!foundRecObj.isHit)
                                {
                                    foundRecObj.isHit = true;
                                    transparentRecs[currentTransparentPos].transform.position = pos;
                                    transparentRecs[currentTransparentPos].transform.localScale =
                                        new Vector2(scaleX, scaleY);
                                    currentTransparentPos++;
                                    parentObjFind.transform.position = new Vector3(
                                        foundRecObj.transform.position.x - 40, foundRecObj.transform.position.y,
                                        foundRecObj.transform.position.z);
                                    initScore(1);
                                    foundRecObj.play(studioEvent, 1);
                                    posCheckTouch++;
                                }
                            }

                            //reset transparent Rec;
                            if (currentTransparentPos >= 4)
                            {
                                currentTransparentPos = 0;
                            }
                        
                        }
                        else if (Input.GetMouseButtonDown(0))
                        {
                            GameObject topRec = null;
                            int sizeRec = rectangles.Count;
                            int sizeTopRec = Math.Min(sizeRec, transparentRecs.Length);
                            for (int i = 0; i < sizeRec; i++)
                            {
                                var rec = rectangles[i];
                                if (i < sizeTopRec)
                                {
                                    var recTempTransparent = transparentRecs[i];
                                    var position2 = (Vector2) recTempTransparent.transform.position;
                                    if (isCollision(mouseWorld, position2, deltaS,
                                        orginalBoundTransparentRec.size.y *
                                        recTempTransparent.transform.localScale.y))
                                    {
                                        break;
                                    }
                                }

                                foundRecObj = rec.transform.gameObject.GetComponentInChildren<Rectangle>();
                                var pos = (Vector2) rec.transform.position;
                                float clickY = mouseWorld.y;
                                float recY0 = pos.y;
                                float recY1 = recY0 + foundRecObj.heightRecInWorld;
                                if (clickY > rec.transform.position.y + deltaS && clickY < recY1 + deltaS)
                                {
                                    if (!(mouseWorld.x >= rec.transform.position.x) ||
                                        !(mouseWorld.x < rec.transform.position.x))
                                    {
                                        topRec = rec;
                                    }
                                }
                                if (i >= sizeTopRec && topRec)
                                {
                                    foundRecObj = topRec.transform.gameObject.GetComponentInChildren<Rectangle>();
                                    // Snaps the tap to its lane's left edge. With worldWidth
                                    // 5.625, lane width 1.40625 and x 0.5, the calculation gives
                                    // int(3.3125 / 1.40625) = 2, so the mark goes at 2 * 1.40625 -
                                    // 2.8125 = 0.
                                    var topPosX =
                                        ((int) ((mouseWorld.x + worldWidth / 2) / defaultWidth)) *
                                        defaultWidth - worldWidth / 2;
                                    errorRec.transform.position = new Vector2(topPosX, topRec.transform.position.y);
                                    errorRec.transform.localScale = new Vector2(defaultWidth / orginalBoundTransparentRec.size.x, foundRecObj.heightRecInWorld / orginalBoundTransparentRec.size.y);
                                    gameover(true);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Recycling runs every frame while the game is started, including frames with no
            // input.
            reuseRectangleAndPosition();
        }
        //start game
        else if (Input.GetMouseButtonDown(0) && !RectangleParent.isGameOver)
        {
            var mouseWorld = (Vector2) Camera.main.ScreenToWorldPoint(Input.mousePosition);
            var position = (Vector2) this.btnStart.transform.position;

            // Zero delta is used because the board is not moving yet.
            if (isCollision(mouseWorld, position, 0f, this.btnStart.bounds.size.y))
            {
                startGame();
            }
        }
    }

    /// <summary>
    /// Raising the shared start flag is what makes Update begin scrolling and hit testing on the
    /// next frame.
    /// </summary>
    void startGame()
    {
        RectangleParent.isGameStart = true;
        footer.gameObject.GetComponent<Animator>().SetTrigger("SlideOut");
        btnStart.gameObject.GetComponent<Animator>().SetTrigger("Pressed");
    }

    /// <summary>
    /// Half-open box test: x must fall in [x, x + lane width) and y in [y + delta, y + height +
    /// delta). For a corner at (0, 0), lane width 1.4, height 2.5 and delta 0.1, the point (1,
    /// 2.55) hits and (1, 2.6) does not.
    /// </summary>
    private bool isCollision(Vector2 mouseCache, Vector2 position, float delta, float heightRec)
    {
        return mouseCache.x >= position.x && mouseCache.x < position.x + defaultWidth
                                          && mouseCache.y >= position.y + delta &&
                                          mouseCache.y < position.y + heightRec + delta;
    }
    
    private bool isCollisionX(Vector2 mouseCache, Vector2 position)
    {
        return mouseCache.x >= position.x && mouseCache.x < position.x ;
    }
    
    /// <summary>
    /// The vertical half of isCollision on its own.
    /// </summary>
    private bool isCollisionY(Vector2 mouseCache, Vector2 position , float delta, float heightRec)
    {
        return mouseCache.y >= position.y + delta && mouseCache.y < position.y + heightRec + delta;
    }

    /// <summary>
    /// Every fourth frame, recycles the lowest tile once it is fully below the screen by rebinding
    /// its pool slot to the next unbound row. Nothing more is recycled after isEndSong is set or
    /// when every row has been bound.
    /// </summary>
    private void reuseRectangleAndPosition()
    {
        if (isEndSong || countFrame < desireUseNextFrame)
        {
            countFrame++;
            return;
        }

        countFrame = 0;
        //check to reuse it;
        var rectangleGo = rectangles[0];
        //get position rectangle overo
        //remove first object if if of screen

        bool shouldResetObject = lastRectanglePos < rectangleListSize  && isHidden(rectangleGo,compareRectangleSound);

        if (shouldResetObject)
        {
            rectangles.Remove(rectangleGo);
            isEndSong = rectangles.Count == 0;
            // Scroll offset: stored layout y minus live y of the row leaving the screen.
            // Subtracting it from the next row's stored y places that row where it would be had it
            // moved with the board.
            float k = compareRectangleSound.position.y  - rectangleGo.transform.position.y;
            // rectangles just lost its first entry, so the window index moves down one to keep
            // pointing at the same tile.
            posCheckTouch = Math.Max(posCheckTouch - 1, 0);
            var rs = rectangleList[lastRectanglePos];
            // The first recycle also hides the start button.
            if(btnStart.gameObject.activeSelf)
            {
                this.btnStart.gameObject.SetActive(false);
            }

            GameObject go;
            //long rec
            if (rs.heightRectangleInRow > 1)
            {
                if (selectedPosLongRec >= maximumObjRecs)
                {
                    selectedPosLongRec = 0;
                }
                
                go = longRecPrefabs[selectedPosLongRec];
                go.transform.position = new Vector3(rs.position.x, rs.position.y - k, rs.position.z);
                var longRecController = go.GetComponent<LongRectangleControl>();
                longRecController.initScale(scaleBlueX, rs.heightRectangleInRow * scaleDefault1Y, scaleBlackXY);
                var longRecs = go.GetComponentsInChildren<LongRectangle>();
                foreach (var lR in longRecs)
                {
                    lR.init(rs);
                }

                rectangles.Add(go);
                selectedPosLongRec++;
            }
            //short rec
            else
            {
                if (selectedPosRec >= maximumObjRecs)
                {
                    selectedPosRec = 0;
                }
                
                go = recPrefabs[selectedPosRec];
                go.transform.position = new Vector3(rs.position.x, rs.position.y - k, rs.position.z);
                
                go.transform.localScale = new Vector2(scaleX, scaleY);
                var recComponent = go.GetComponent<Rectangle>();
                recComponent.init(rs);
                rectangles.Add(go);
                selectedPosRec++;
            }
            
            runningPosRectangleSoundList++;
            lastRectanglePos++;
            compareRectangleSound = rectangleList[runningPosRectangleSoundList];
        }
    }

    /// <summary>
    /// Parks both glow circles off screen at (-10, -25).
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
    /// True once the object's top is below world y -orthographicSize, the bottom edge for a camera
    /// centred at 0. A tile that was hit is reset, while one never hit starts game over; either way
    /// it is reported hidden and is recycled.
    /// </summary>
    private bool isHidden(GameObject obj , RectangleSound rs)
    {
        if ((obj.transform.position.y + rs.heightRectangleInRow*defaultHeight < -Camera.main.orthographicSize))
        {
            var rec = obj.GetComponent<Rectangle>();
            if (rs.heightRectangleInRow == 1)
            {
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
    /// Not a pure check: an unhit tile gets the error marker and sets speed to -8, scrolling the
    /// board back up for the 0.5 seconds before gameover runs.
    /// </summary>
    private bool isGameOver(Rectangle rec)
    {
        if (!rec.isHit)
        {
            errorRec.transform.position = rec.transform.position;
            errorRec.transform.localScale = new Vector2(defaultWidth / orginalBoundTransparentRec.size.x, rec.heightRecInWorld / orginalBoundTransparentRec.size.y);
            speed = -8;
            StartCoroutine(delayGameOver());

            return true;
        }

        return false;
    }

    IEnumerator delayGameOver()
    {
        studioEvent.playOneShot("event:/Sound/MainNotes/gameover");
        yield return new WaitForSeconds(0.5f);
        gameover(false);
    }
    /// <summary>
    /// Ends the round and records the stars reached. The sound plays only on the wrong-tap path,
    /// because delayGameOver has already played it otherwise. The rest of the teardown follows 0.8
    /// seconds later.
    /// </summary>
    private void gameover(bool shoudPlaySound)
    {
        RectangleParent.isGameOver = true;
        RectangleParent.isGameStart = false;
        GameStats.updateNumberStarReach(numberStarsReach);
        showScore();
        if(shoudPlaySound)
        {
            studioEvent.playOneShot("event:/Sound/MainNotes/gameover");
        }

        StartCoroutine(waitingfor(0.8f));
        
    }

    /// <summary>
    /// After the wait, saves the score only if the game is still over, then shows ads and hands
    /// control to the TestScript on a parent object, which must exist.
    /// </summary>
    IEnumerator waitingfor(float second)
    {
        yield return new WaitForSeconds(second);
        if (RectangleParent.isGameOver)
        {
            GameStats.setCurrentScore(score);
        }
        
        adsHelper.showAds();
        TestScript testScript = transform.GetComponentInParent<TestScript>();
        testScript.starGameOverState();
        this.btnStart.gameObject.SetActive(false);
    }

    /// <summary>
    /// The score always increases. The text, its animation and the star check refresh at most once
    /// every 0.5 seconds, so the shown score can lag until showScore runs at game over.
    /// </summary>
    public void initScore(int deltaScore)
    {
        score += deltaScore;

        if(Time.time - timeLastTriggerScore > 0.5f)
        {
            timeLastTriggerScore = Time.time;
            animScoreText.SetTrigger("Score");
            mScoreText.text = score+"";
            doAnimateStars();
        }
    }

    private void showScore()
    {
        mScoreText.text = score+"";
    }
    
    /// <summary>
    /// Stars are earned from the score only outside custom-speed mode and only until the first pass
    /// completes. The count only ever goes up.
    /// </summary>
    void doAnimateStars()
    {
        if(isAlreadyAnimatedStar)
        {
            return;
        }
        if(!playingSong.isPlayCustomSpeedMode)
        {
            int newNumberStars = playingSong.getNumberStarCollectedBaseCurrentScore(score);
            if(newNumberStars > numberStarsReach)
            {
                numberStarsReach = newNumberStars;
                StartCoroutine(animateStars());
            }
        }
    }

    void forceAnimateStars()
    {
        if (numberStarsReach < 3)
        {
            numberStarsReach = 3;
            StartCoroutine(animateStars());
        }
    }

    /// <summary>
    /// Adds one crown per completed pass while the star count is 3 to 6, so the count tops out at
    /// 7. Going from 3 to 4 shows one crown.
    /// </summary>
    void checkAndIncreaseCrowns()
    {
        if (numberStarsReach >= 3 && numberStarsReach <= 6)
        {
            numberStarsReach++;
            GameStats.updateNumberStarReach(numberStarsReach);
            StartCoroutine(animateCrowns());
        }
    }

    /// <summary>
    /// Shows the endless banner for two seconds, once; resetEverything re-arms it only outside
    /// custom-speed mode.
    /// </summary>
    private void animateTextEndlessChallenge()
    {
        if (shouldAnimatedEndlessText)
        {
            if (!endlessTextAnim.gameObject.activeSelf)
            {
                endlessTextAnim.gameObject.SetActive(true);
                endlessTextAnim.SetTrigger("Display");
                StartCoroutine(disableEndlessText());
                shouldAnimatedEndlessText = false;
            }
        }
    }

    IEnumerator disableEndlessText()
    {
        yield return new WaitForSeconds(2f);
        endlessTextAnim.gameObject.SetActive(false);
    }

    /// <summary>
    /// Two stars use their own two-icon group. Otherwise the three-icon group is used, and a single
    /// star lights the middle icon at index 1. A sound then plays, and every icon hides after four
    /// seconds.
    /// </summary>
    IEnumerator animateStars()
    {
        if (numberStarsReach == 2)
        {
            starsHighScoreTwo.gameObject.SetActive(true);
            Animator[] anims = starsHighScoreTwo.GetComponentsInChildren<Animator>();

            int posStart = 0;
            for (int i = posStart; i < posStart + numberStarsReach; i++)
            {
                var anim = anims[i];
                anim.SetTrigger("Pressed");
                yield return new WaitForSeconds(0.2f);
            }
        }
        else
        {
            starsHighScore.gameObject.SetActive(true);
            Animator[] anims = starsHighScore.GetComponentsInChildren<Animator>();

            int posStart = numberStarsReach == 1 ? 1 : 0;
            for (int i = posStart; i < posStart + numberStarsReach; i++)
            {
                var anim = anims[i];
                anim.SetTrigger("Pressed");
                yield return new WaitForSeconds(0.2f);
            }
        }

        if (numberStarsReach > 0)
        {
            playOneshotSound(numberStarsReach);
        }

        StartCoroutine(coroutineHideStarsAndCrowns());
    }

    /// <summary>
    /// Crowns are the count above 3. Two crowns use the two-icon group, and one crown lights index
    /// 1 of the other group. For 6 stars, icons 0 to 2 light up.
    /// </summary>
    IEnumerator animateCrowns()
    {
        (numberStarsReach == 5 ? crownsHighScoreTwo : crownsHighScore).gameObject.SetActive(true);
        int posStart = numberStarsReach - 3 == 1 ? 1 : 0;
        int numberReach = numberStarsReach - 3;
        if (numberReach == 2)
        {
            Animator[] anims = crownsHighScoreTwo.GetComponentsInChildren<Animator>();

            for (int i = posStart; i < posStart + numberReach; i++)
            {
                var anim = anims[i];
                anim.SetTrigger("Pressed");
                yield return new WaitForSeconds(0.2f);
            }
        }
        else
        {
            Animator[] anims = crownsHighScore.GetComponentsInChildren<Animator>();

            for (int i = posStart; i < posStart + numberReach; i++)
            {
                var anim = anims[i];
                anim.SetTrigger("Pressed");
                yield return new WaitForSeconds(0.2f);
            }
        }

        if (numberStarsReach > 0)
        {
            playOneshotSound(numberStarsReach);
        }

        StartCoroutine(coroutineHideStarsAndCrowns());
    }

    IEnumerator coroutineHideStarsAndCrowns()
    {
        yield return new WaitForSeconds(4f);
        hideStarsAndCrowns();
    }
    
    void hideStarsAndCrowns()
    {
        crownsHighScoreTwo.gameObject.SetActive(false);
        starsHighScore.gameObject.SetActive(false);
        starsHighScoreTwo.gameObject.SetActive(false);
        crownsHighScore.gameObject.SetActive(false);
    }

    /// <summary>
    /// Cycles three sounds by count modulo 3: 1 and 4 give One, 2 and 5 give Two, 3 and 6 give
    /// Three.
    /// </summary>
    void playOneshotSound(int numberStars)
    {
        string eventOne = "event:/Sound/MainNotes/PassPageOne";
        string eventTwo = "event:/Sound/MainNotes/PassPageTwo";
        string eventThree = "event:/Sound/MainNotes/PassPageThree";
        string eventSongName;
        if (numberStars % 3 == 1)
        {
            eventSongName = eventOne;
        }
        else if (numberStars % 3 == 2)
        {
            eventSongName = eventTwo;
        }
        else
        {
            eventSongName = eventThree;
        }
        studioEvent.playOneShot(eventSongName);
    }

    /// <summary>
    /// Only a touch in its Began phase captures. It replaces any tile that finger held before.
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
    /// Ignored when the finger holds no tile or holds a different one than the tile under it.
    /// </summary>
    private bool shouldIgnoreThisTouch(Rectangle recScript, Touch touch)
    {
        var fingerId = getRectangleBaseFingerId(touch.fingerId);
        if (fingerId == null || fingerId != recScript)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when a finger that holds a tile ends or is cancelled. Releasing a long tile also parks
    /// the glow circles before the mapping is dropped.
    /// </summary>
    private bool touchUp(Touch touch)
    {
        if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
        {
            if (rectangleByFingerId.ContainsKey(touch.fingerId))
            {
                var rec = rectangleByFingerId[touch.fingerId];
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

    public Rectangle getRectangleBaseFingerId(int fingerId)
    {
        if (rectangleByFingerId.ContainsKey(fingerId))
        {
            return rectangleByFingerId[fingerId];
        }

        return null;
    }

    /// <summary>
    /// Strips the listed substrings from the song JSON before parsing. For each music item,
    /// scores[0] is split on ';' into note segments and scores[1] into beat segments, which are
    /// paired by index and split on ',' into tokens. defaultSpeed keeps the last item's value:
    /// baseBeats 0.25 gives 9 and 0.5 gives 6.75.
    /// </summary>
    private void parseJsonSong(SongInfo songInfo)
    {
        double deltaSpeed = 1;
        var noteData = JsonUtility.FromJson<NoteInfos>(songInfo.json.Replace("6<" , string.Empty).Replace("5<" , string.Empty).Replace(">" , string.Empty).Replace("3<" , string.Empty));
        foreach (var musicItem in noteData.musics)
        {
            int size = musicItem.scores.Count;

            if (size == 0) continue;
            string score0 = musicItem.scores[0];
            string score1 = musicItem.scores[1];
            double beats = (musicItem.baseBeats * deltaSpeed);
            defaultSpeed = (float) (1 - beats) * deviceDensity * 5;
            defaultSpeed = (float) (constSpeed + (0.25 - beats) * constSpeed);
            Debug.Log("speed default " + musicItem.baseBeats + " id " + musicItem.id + " device density " + deviceDensity);
            string[] notesArray = score0.Split(';');
            string[] beatsArray = score1.Split(';');
            for (var i = 0; i < notesArray.Length; i++)
            {
                string[] notesPair = notesArray[i].Split(',');
                string[] beatsPair = beatsArray[i].Split(',');
                var noteDebug = notesArray[i];
                var beatDebug = beatsArray[i];
                Debug.Log("comapre " + notesArray[i] + " 222 " + beatsArray[i] + "size array notes " +
                          notesArray.Length +
                          " array beat " + beatsArray.Length + " kkk " + i);
                parseData(notesPair, beatsPair,noteDebug,beatDebug);
            }
        }
    }

    /// <summary>
    /// Walks the note and beat tokens of one segment in step and groups them into rows where both
    /// sides span the same units. Example with a 2-unit note and two 1-unit beats: the note is 1
    /// ahead, the second beat closes the gap, and one 2-unit row is added with note entries [sound,
    /// empty] and beat entries [sound, sound].
    /// </summary>
    public void parseData(string[] notes, string[] beats , string noteDebug , string beatDebug)
    {
        int countNotes = 0;
        int countBeats = 0;
        
        foreach (var n1 in notes)
        {
            // computeVal with default 0 means empty tokens add no units to the totals.
            countNotes += computeVal(n1,0);
        }
        foreach (var n2 in beats)
        {
            countBeats += computeVal(n2,0);
        }
        int sizeBeatArray = beats.Length;
        int sizeNoteArray = notes.Length;
        int maxLength = Math.Max(countNotes, countBeats);
        int count = 0;

        int posArrayNotes = 0;
        int posArrayBeats = 0;
        int val = 0;
        List<SoundInfo> sounds =new List<SoundInfo>();
        List<SoundInfo> beatSounds =new List<SoundInfo>();
        int temp = 0;
        while (count < maxLength)
        {
            string currentNote;
            if (posArrayNotes >= sizeNoteArray)
            {
                // Past the end of a side, the one-character token U is used, which getSoundInfo
                // treats as empty.
                currentNote = "U";
            }
            else
            {
                currentNote = notes[posArrayNotes];
            }

            string currentBeat;
            if(posArrayBeats >= sizeBeatArray)
            {
                currentBeat = "U";
            }
            else
            {
                currentBeat = beats[posArrayBeats];
            }

            SoundInfo soundInfoNote = getSoundInfo(currentNote,-1, noteDebug);
            SoundInfo soundInfoBeat = getSoundInfo(currentBeat,-1, beatDebug);
            int noteVal = soundInfoNote.computeValue;
            int beatVal = soundInfoBeat.computeValue;
            
            //correct empty note
            if (noteVal == -1)
            {
                noteVal = beatVal;
            }

            if (beatVal == -1)
            {
                beatVal = noteVal;
            }

            //both empty
            int maxVal = Math.Max(noteVal, beatVal);
            if (maxVal == -1)
            {
                noteVal = 1;
                beatVal = 1;
                maxVal = 1;
            }
            int subVal = noteVal - beatVal;
            int fillVal = 0;
            posArrayBeats++;
            posArrayNotes++;
            // Equal widths close the row at once with one entry per side. Unequal widths advance
            // count by the shorter side, which is then padded.
            if (subVal == 0)
            {
                count += maxVal;
            }
            else if (subVal > 0)
            {
                count += beatVal;
                fillVal = beatVal;
            }
            else if (subVal < 0)
            {
                count += noteVal;
                fillVal = noteVal;
            }

            sounds.Add(new SoundInfo(soundInfoNote.sounds, 0, noteDebug));
            beatSounds.Add(new SoundInfo(soundInfoBeat.sounds, 0, beatDebug));

            val = Math.Abs(subVal);
            // Adds fillVal - 1 empty entries to each side; a 3-unit shorter token adds two
            // empties.
            for (int i = 1; i < fillVal; i++)
            {
                sounds.Add(new SoundInfo(new string[]{}, -1, noteDebug));
                beatSounds.Add(new SoundInfo(new string[]{}, -1, beatDebug));
            }

            int initVal = subVal;
            // When the note is not wider than the beat, a row of the note's width is closed
            // immediately; a wider note stays open until the beat track catches up.
            if (initVal <= 0)
            {
                rectangleList.Add(new RectangleSound(noteVal, defaultHeight, sounds, beatSounds));
                sounds.Clear();
                beatSounds.Clear();
            }

            // Keeps drawing tokens from the side that is behind until the widths balance, and
            // stops early if that side runs out.
            for (;
                subVal != 0 || count > maxLength;
                temp++)
            {
                int fillVal1 = 0;
                bool addNeedConditionSub = false;
                if (subVal > 0)
                {
                    if (posArrayBeats >= sizeBeatArray)
                    {
                        
                        Debug.Log("parse data 55  beat empty pos " + posArrayNotes + " notes debug " + noteDebug + " beat "+ beatDebug
                                  + " sound left length " + sounds.Count + " sound right length " + beatSounds.Count);
                        // With no beat tokens left, whatever has collected is closed as a row of
                        // the note's width.
                        if (sounds.Count != 0 && beatSounds.Count != 0)
                        {
                            rectangleList.Add(new RectangleSound(noteVal, defaultHeight, sounds,
                                beatSounds));
                            sounds.Clear();
                            beatSounds.Clear();
                            count += noteVal;
                        }

                        break;
                    }

                    SoundInfo soundInfo1 = getSoundInfo(beats[posArrayBeats],1, beatDebug);
                    fillVal1 = soundInfo1.computeValue;
                    // Each beat token advances count by the smaller of its width and the remaining
                    // gap, but by at least 1.
                    count += Math.Max(Math.Min(fillVal1, subVal), 1);
                    subVal -= fillVal1;
                    beatSounds.Add(new SoundInfo(soundInfo1.sounds, 0, beatDebug));
                    sounds.Add(new SoundInfo(new string[]{},-1, noteDebug));
                    addNeedConditionSub = true;
                    posArrayBeats++;
                }
                else
                {
                    if (posArrayNotes >= sizeNoteArray)
                    {
                        break;
                    }

                    SoundInfo soundInfo1 = getSoundInfo(notes[posArrayNotes],1, noteDebug);
                    fillVal1 = soundInfo1.computeValue;
                    var absSubValInside = Math.Max(Math.Min(fillVal1, subVal), 1);
                    subVal += fillVal1;

                    sounds.Add(new SoundInfo(soundInfo1.sounds, 0, noteDebug));
                    beatSounds.Add(new SoundInfo(new string[]{}, -1, beatDebug));
                    // Once the notes reach or pass the beat, the collected entries close as a row
                    // of this note's width. Otherwise the note now overhangs, and its width
                    // becomes the width of the pending row.
                    if (subVal <= 0)
                    {
                        Debug.Log("parse data 11 " + notes[posArrayNotes] + " beat empty pos " + posArrayNotes + " notes debug " + noteDebug + " beat "+ beatDebug
                        + " sound length " + soundInfo1.sounds.Length + " count length "+count+ " total length "+ maxLength + " pos array note "+posArrayNotes+" pos array beat "+posArrayBeats);
                        rectangleList.Add(new RectangleSound(fillVal1, defaultHeight, sounds, beatSounds));
                        sounds.Clear();
                        beatSounds.Clear();
                        count += fillVal1;
                    }
                    else
                    {
                        maxVal = fillVal1;
                        val = subVal;
                        count += absSubValInside;
                        fillVal1 = 0;
                        addNeedConditionSub = true;
                    }

                    posArrayNotes++;
                }

                if (subVal == 0)
                {
                    for (int i = 1; i < fillVal1; i++)
                    {
                        sounds.Add(new SoundInfo(new string[]{},-1, noteDebug));
                        beatSounds.Add(new SoundInfo(new string[]{},-1, beatDebug));
                    }
                }

                if (val > 0)
                {
                   val -=fillVal1;
                }

                // A pending row closes once the remaining gap in val is used up and both sides
                // have entries.
                if (val <= 0 && addNeedConditionSub && sounds.Count != 0 && beatSounds.Count != 0)
                {
                    val +=fillVal1;
                    Debug.Log("parse data 33 " + currentNote + " beat "+ currentBeat + " length note " + sounds.Count + " length beat " + beatSounds.Count 
                              + " count length "+ count +  " total length "+ maxLength);
                    rectangleList.Add(new RectangleSound(maxVal, defaultHeight, sounds, beatSounds));
                    sounds.Clear();
                    beatSounds.Clear();
                }
            }

            // After a wider note, any entries still collected when the widths balance are closed
            // into one final row.
            if (initVal > 0 && subVal == 0 && sounds.Count != 0 && beatSounds.Count != 0)
            {
                Debug.Log("parse data 44 " + currentNote + " beat "+ currentBeat + " length note " + sounds.Count + " length beat " + beatSounds.Count 
                          + " count length "+ count +  " total length "+ maxLength+ " pos array note "+posArrayNotes+" pos array beat "+posArrayBeats);
                rectangleList.Add(new RectangleSound(maxVal, defaultHeight, sounds, beatSounds));
            }
            sounds.Clear();
            beatSounds.Clear();
            temp++;
            Debug.Log("temp "+temp);
        }
    }

    /// <summary>
    /// parse subNote to definite note
    /// </summary>
    //[.%~@^EFGH]
    private SoundInfo getSoundInfo(string val, int defaultEmptyVal,string debug)
    {
        if(val.Length <= 2)
        {
            return new SoundInfo(new string[]{}, defaultEmptyVal, debug);
        }

        var start = val.IndexOf('[') + 1;
        var key = val.Substring(start, val.LastIndexOf(']') - start);
        var contentBefore = val.Substring(0, start - 1);
        
        float deltaVal = 0.5f;
        var tempChar = '~';
        bool isSpeedy = false;
        // When several markers appear, ~ wins over %, % over @ and @ over ^; each one sets the
        // delay step between groups.
        if (regexItem.IsMatch(contentBefore) )
        {
            if (contentBefore.Contains("~"))
            {
                deltaVal = 0.5f;
                tempChar = '~';
            }
            else if (contentBefore.Contains("%"))
            {
                deltaVal = 0.3f;
                tempChar = '%';
            }
            else if (contentBefore.Contains("@"))
            {
                deltaVal = 0.6f;
                tempChar = '@';
            }
            else if (contentBefore.Contains("^"))
            {
                deltaVal = 0.8f;
                tempChar = '^';
            }
            
            isSpeedy = true;
        }

        if (!isSpeedy)
        {
            if (contentBefore.IndexOf(".") == -1)
            {
                start = contentBefore.IndexOf('(') + 1;
                if (start == 0)
                {
                    // With no parentheses, the whole text before the bracket is one sound.
                    return new SoundInfo(new string[]{contentBefore}, map[key], debug);
                }

                contentBefore = contentBefore.Substring(start, contentBefore.LastIndexOf(')') - start);
                return new SoundInfo(new[] {contentBefore},map[key], debug);
            }
            else
            {
                start = contentBefore.IndexOf('(') + 1;
                contentBefore = contentBefore.Substring(start, contentBefore.LastIndexOf(')') - start);
                // Text inside the parentheses is split on '.', giving several sounds at once.
                return new SoundInfo(contentBefore.Split('.'),map[key], debug);
            }
        }
        
        // Group i is delayed by i times the step, and sounds joined by '.' inside a group share
        // that delay. For (a~b.c)[K] this gives a at 0, b and c at 0.5, and a width of map["K"] =
        // 2.
        string[] allCompile = contentBefore.Replace("(",string.Empty).Replace(")",string.Empty).Split(tempChar);
        float deltaCalc = 0;
        List<SoundMinimal> items = new List<SoundMinimal>();
        foreach (var item in allCompile)
        {
            if (item.IndexOf('.') == -1)
            {
                items.Add(new SoundMinimal(item, deltaCalc * deltaVal));
            }
            else
            {
                var soundMultiItems = item.Split('.');
                var size = soundMultiItems.Length;
                for (int i = 0; i < size; i++)
                {
                    var soundInside = soundMultiItems[i];
                    var sec = deltaCalc * deltaVal;
                    items.Add(new SoundMinimal(soundInside, sec));
                }
                
            }
            deltaCalc += 1;
        }
        SoundMinimal[] all = new SoundMinimal[items.Count];
        items.CopyTo(all);
        return new SoundInfo(all, map[key], debug);
    }

    /// <summary>
    /// Returns only a token's width, looking up its bracket key without building sounds; null or
    /// tokens of two characters or fewer give defaultEmptyVal.
    /// </summary>
    private int computeVal(string val, int defaultEmptyVal)
    {
        
        if (val == null || val.Length <= 2)
        {
            return defaultEmptyVal;
        }
        var start = val.IndexOf('[') + 1;
        var key = val.Substring(start, val.LastIndexOf(']') - start);
        return map[key];
    }
    
}
