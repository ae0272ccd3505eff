/*
 * Drives the main menu canvas. It seeds and upgrades the song database, switches between the home,
 * music and settings panels, shows the score and diamond totals, and loads the play scene behind a
 * progress indicator. Awake runs initData, which applies any version-based song batches and then,
 * on a first run, inserts the full getListSong catalogue. Only after that does Awake cache the
 * DatabaseHelper and read the song list. Panel switches, reward handlers and score updates write
 * through the static GameStats store and then redraw labels from its getters. The songs field is
 * replaced wholesale by whichever query ran last.
 */
using AssemblyCSharp;
using OneP.InfinityScrollView;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// Every public reference is used without a null check, so each one must be assigned in the
/// Inspector before the scene runs.
/// </summary>
public class CanvasController : MonoBehaviour
{
    /// <summary>
    /// These labels are redrawn from the GameStats getters after each score or diamond change,
    /// never from the amount that was passed in.
    /// </summary>
    public Text diamonds, score;

    /// <summary>
    /// Hidden in Start when GameStats.isRemoveAds is true, and hidden again by receiveIAPRemoveAds.
    /// </summary>
    public Button removeAds;

    /// <summary>
    /// Each animator only ever gets the SlideOut trigger, from slideOutNotes and slideOutDiamond
    /// respectively.
    /// </summary>
    public Animator notesAnim, diamondsAnim;

    /// <summary>
    /// Loading indicator, activated by startGameScene. It needs a child named Circle with an Image
    /// and a child at Center/Progress with a Text; if either is missing, Find returns null and the
    /// coroutine throws.
    /// </summary>
    public RectTransform progressBar;

    /// <summary>
    /// Replaced, never edited in place: it holds all songs after Awake, showHome and reinitAllSong,
    /// and only unlocked songs after showMusic. showSetting leaves it as it was.
    /// </summary>
    public List<SongInfo> songs;
    /// <summary>
    /// Visible with the home and music panels and hidden with settings.
    /// </summary>
    public Scrollbar scrollbar;
    /// <summary>
    /// Activated by checkVersionAndUpdate whenever the stored version code falls in one of its
    /// handled ranges.
    /// </summary>
    public GameObject dialogChangelog;

    /// <summary>
    /// Once any show method completes a switch, exactly one of these panels is active.
    /// </summary>
    public GameObject panelSetting, panelHome, panelMusic;

    /// <summary>
    /// Tab images. Each must carry an Animator with Pressed and Normal triggers; the Animator is
    /// fetched again on every switch rather than cached.
    /// </summary>
    public Image toggleHome, toggleMusic, toggleSetting;

    // Use this for initialization
    void Awake()
    {
        // initData must come first because it may insert rows into the database, so the read below
        // sees the seeded or upgraded catalogue.
        initData();
        // Cached for reinitAllSong, showHome and showMusic, which would throw on a null helper if
        // called before Awake.
        helper = DatabaseHelper.getInstance();

        songs = helper.getAllSongs();

        // The saved current song wins; without one, the first database row becomes current.
        SongInfo song = GameStats.getCurrentPlayingSong();

        // An empty song table makes this index throw ArgumentOutOfRangeException, so seeding must
        // have produced at least one row.
        if (song == null)
            song = songs[0];
        // Written back even when the song came from GameStats, so the stored choice is always set
        // after Awake.
        GameStats.setCurrentPlayingSong(song);
    }

    void Start()
    {
        // This runs after this object's Awake, so by now the database and current song are already
        // prepared.
        if (GameStats.isRemoveAds())
        {
            removeAds.gameObject.SetActive(false);
        }


        // Marks only the home tab as pressed; the music and settings tab Animators keep whatever
        // state they start in.
        Animator toggleHomeAnimator = (Animator)toggleHome.GetComponent(typeof(Animator));
        toggleHomeAnimator.SetTrigger("Pressed");
    }

    /// <summary>
    /// Set in Awake after initData has run; initData takes its own local instance because it runs
    /// before this field is assigned.
    /// </summary>
    DatabaseHelper helper;

    /// <summary>
    /// Reloads every song from the database without changing panels, tabs or the scrollbar.
    /// </summary>
    public void reinitAllSong()
    {
        songs = helper.getAllSongs();
    }

    /// <summary>
    /// Passes point to setTotalScore and then shows getTotalScore, so the label shows the total as
    /// GameStats stores it, which need not equal point.
    /// </summary>
    public void updateScore(int point)
    {
        GameStats.setTotalScore(point);
        score.text = GameStats.getTotalScore() + "";
    }

    public void showHome()
    {
        // Returning early when home is already active skips the database read and avoids re-firing
        // the tab triggers.
        if (panelHome.activeSelf)
        {
            return;
        }
        // Home lists every song, unlike the unlocked subset that showMusic loads.
        songs = helper.getAllSongs();
        panelHome.SetActive(true);
        panelMusic.SetActive(false);
        panelSetting.SetActive(false);

        // Re-shown here because showSetting hides it.
        scrollbar.gameObject.SetActive(true);

        Animator toggleHomeAnimator = (Animator)toggleHome.GetComponent(typeof(Animator));
        toggleHomeAnimator.SetTrigger("Pressed");

        Animator toggleMusicAnimator = (Animator)toggleMusic.GetComponent(typeof(Animator));
        toggleMusicAnimator.SetTrigger("Normal");

        Animator toggleSettingAnimator = (Animator)toggleSetting.GetComponent(typeof(Animator));
        toggleSettingAnimator.SetTrigger("Normal");

        // Called last, after the panels and tabs already reflect the switch.
        GameStats.showHome();
    }

    public void showMusic()
    {
        if (panelMusic.activeSelf)
        {
            return;
        }
        // Unlike showHome, this query runs before the panels swap, and it narrows the list to the
        // rows getUnlockSongs returns.
        songs = helper.getUnlockSongs();

        Animator toggleMusicAnimator = (Animator)toggleMusic.GetComponent(typeof(Animator));
        toggleMusicAnimator.SetTrigger("Pressed");

        Animator toggleHomeAnimator = (Animator)toggleHome.GetComponent(typeof(Animator));
        toggleHomeAnimator.SetTrigger("Normal");

        Animator toggleSettingAnimator = (Animator)toggleSetting.GetComponent(typeof(Animator));
        toggleSettingAnimator.SetTrigger("Normal");

        panelHome.SetActive(false);
        panelMusic.SetActive(true);
        panelSetting.SetActive(false);

        // Needed when arriving from settings, which hid the scrollbar.
        scrollbar.gameObject.SetActive(true);
        GameStats.showMusic();
    }


    /// <summary>
    /// Does not reload songs, so the list still holds whatever showHome or showMusic last loaded.
    /// </summary>
    public void showSetting()
    {
        if (panelSetting.activeSelf)
        {
            return;
        }

        Animator toggleSettingAnimator = (Animator)toggleSetting.GetComponent(typeof(Animator));
        toggleSettingAnimator.SetTrigger("Pressed");

        Animator toggleHomeAnimator = (Animator)toggleHome.GetComponent(typeof(Animator));
        toggleHomeAnimator.SetTrigger("Normal");

        Animator toggleMusicAnimator = (Animator)toggleMusic.GetComponent(typeof(Animator));
        toggleMusicAnimator.SetTrigger("Normal");

        panelHome.SetActive(false);
        panelMusic.SetActive(false);
        panelSetting.SetActive(true);

        // Settings has no song list, so the scrollbar stays hidden until home or music is shown
        // again.
        scrollbar.gameObject.SetActive(false);
        GameStats.showSettings();
    }

    /// <summary>
    /// Handles the ad-removal purchase in three steps: hide the button, remove one entry from the
    /// home scroll view, then call GameStats.RemoveAds.
    /// </summary>
    void receiveIAPRemoveAds()
    {
        removeAds.gameObject.SetActive(false);
        // The InfinityScrollView must sit under panelHome; if GetComponentInChildren finds none it
        // returns null, and the next line throws.
        InfinityScrollView inf = panelHome.GetComponentInChildren<InfinityScrollView>();
        // The fixed index 2 goes straight to removeSkipObjectAt, so any change to that scroll
        // view's items has to keep this position in step.
        inf.removeSkipObjectAt(2);
        GameStats.RemoveAds();
    }

    /// <summary>
    /// Same pattern as updateScore, with a fixed amount: call the setter with 20, then redraw the
    /// label from the getter.
    /// </summary>
    void receive20Diamonds()
    {
        GameStats.setTotalDiamonds(20);
        diamonds.text = GameStats.getTotalDiamonds() + "";
    }


    /// <summary>
    /// Same pattern with a fixed 1000; receive2000Score below differs only in the amount.
    /// </summary>
    void receive1000Score()
    {
        GameStats.setTotalScore(1000);
        score.text = GameStats.getTotalScore() + "";
    }

    void receive2000Score()
    {
        GameStats.setTotalScore(2000);
        score.text = GameStats.getTotalScore() + "";
    }


    public void slideOutNotes()
    {
        // The log line has no effect on state; only the trigger drives the animation.
        Debug.Log("slide out");
        notesAnim.SetTrigger("SlideOut");
    }

    public void slideOutDiamond()
    {
        Debug.Log("slide out 22");
        diamondsAnim.SetTrigger("SlideOut");

    }

    /// <summary>
    /// Resets the static RectangleParent.isGameOver before loading begins. The load itself runs in
    /// the coroutine, so this method returns at once.
    /// </summary>
    public void startPlayScene()
    {
        RectangleParent.isGameOver = false;
        StartCoroutine(startGameScene());
    }

    IEnumerator startGameScene()
    {
        // WaitForSeconds counts scaled time, so if Time.timeScale is 0 the load never starts.
        yield return new WaitForSeconds(0.1f);

        // Loads by name in the default single mode: PlayScene must be in the build's scene list,
        // and this menu scene is unloaded once the new one activates.
        AsyncOperation async = SceneManager.LoadSceneAsync("PlayScene");

        // The indicator appears only after the load has been requested, not before the short wait.
        if (!progressBar.gameObject.activeSelf)
        {
            progressBar.gameObject.SetActive(true);
        }


        // Both lookups are by hierarchy path and happen once, before the loop, so renaming either
        // child breaks the indicator.
        Image cirlce = progressBar.Find("Circle").GetComponent<Image>();

        Text text = progressBar.Find("Center/Progress").GetComponent<Text>();


        // isDone becomes true only after the new scene has activated, so each pass of this loop is
        // one menu frame during loading.
        while (!async.isDone)
        {
            // Unity reports load progress only up to 0.9 and reaches 1 on activation, so dividing
            // by 0.9 fills the circle completely by the end of loading. For example, progress 0.45
            // gives a fill of 0.5 and the text 50%; progress 0.9 gives 1 and 100%.
            cirlce.fillAmount = async.progress / 0.9f;
            Debug.Log(async.progress);
            // The int cast truncates, so a fill of 0.999 shows 99%, not 100%.
            text.text = ((int)(cirlce.fillAmount * 100)) + "%";
            // Yielding null resumes next frame, letting the circle and text redraw while loading
            // continues in the background.
            yield return null;
        }

        text.text = cirlce.fillAmount.ToString() + "%";
    }

    /// <summary>
    /// Prepares the song database before anything reads it: upgrade batches first, then the full
    /// seed on a first run.
    /// </summary>
    private void initData()
    {
        DatabaseHelper helper = DatabaseHelper.getInstance();

        // Must precede the flag check, so that a flag cleared there takes effect within this same
        // call.
        checkVersionAndUpdate();

        if (GameStats.isFirstTimeInit())
        {
            // The built list is inserted, then replaced by the database's own rows, so songs
            // matches what later queries return.
            songs = getListSong();
            helper.insertListSongs(songs);
            songs = helper.getAllSongs();
            // If insertListSongs throws, this line is not reached, so the first-run flag is left
            // as it was and seeding is tried again on the next launch.
            GameStats.toggleFirstTimeInit();
        }
    }

    /// <summary>
    /// Compares the stored version code with the installed one and, in a single pass, inserts every
    /// song batch that is newer than the stored code.
    /// </summary>
    private void checkVersionAndUpdate()
    {
        // Off mobile platforms nothing here runs, so neither batches nor the stored version code
        // change in the editor or on desktop.
        if (Application.isMobilePlatform)
        {
            // An equal or lower installed code leaves everything untouched; the batches run once
            // per upgrade because the new code is stored at the end.
            int version = AndroidUtils.GetVersionCode();
            int current = GameStats.getCurrentVersionCode();

            if (current < version)
            {
                // A stored code of 0 skips every batch and only records the installed code below.
                if (current != 0)
                {
                    // Installs older than 21 are fully reseeded by clearing the first-time flag;
                    // initData then inserts the whole getListSong catalogue. From 21 on, each batch
                    // of songs that a later build added runs when the stored code is older than it.
                    if (current < 21)
                    {
                        GameStats.resetFirstTimeInit();
                    }
                    else if (current == 21)
                    {
                        // Only a stored code of exactly 21 gets these eight rows. They also appear
                        // in getListSong but with different eighth arguments; data[152], for
                        // example, gets 531 here and 258 there.
                        SongData songData = new SongData();
                        List<SongInfo> songsAdded = new List<SongInfo>();
                        songsAdded.Add(new SongInfo(19, "The Walking Dead", SongInfo.TYPE_SCORE, 2500, songData.data[152], 0, true, 531, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "See You Again (Remix)", SongInfo.TYPE_SCORE, 2500, songData.data[153], 0, true, 531, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Pirate Of Carribean", SongInfo.TYPE_SCORE, 2500, songData.data[154], 0, true, 531, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Star Wars Imperial March", SongInfo.TYPE_SCORE, 2500, songData.data[155], 0, true, 531, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Game Of Thrones", SongInfo.TYPE_SCORE, 2500, songData.data[156], 0, true, 531, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Faded(Remix)", SongInfo.TYPE_SCORE, 2500, songData.data[157], 0, true, 531, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Alone", SongInfo.TYPE_SCORE, 2500, songData.data[158], 0, true, 531, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Turkish March", SongInfo.TYPE_SCORE, 2500, songData.data[118], 0, true, 358, 0, string.Empty));
                        DatabaseHelper.getInstance().insertListSongs(songsAdded);
                        dialogChangelog.SetActive(true);

                    }
                    else if (current == 22)
                    {
                        // Codes 22 and 23 insert nothing in this chain. Their songs come from the
                        // range blocks below, which still run because each is a separate if.
                        dialogChangelog.SetActive(true);
                    }
                    else if (current == 23)
                    {
                        dialogChangelog.SetActive(true);
                    }
                    // A separate if, not an else-if, so a stored 21 gets its own batch and every
                    // range batch after it. Stored 21 inserts 8 + 5 + 7 + 9 + 5 = 34 rows; stored
                    // 30 skips this block and inserts 7 + 9 + 5 = 21.
                    if (current >= 21 && current <= 24)
                    {
                        SongData songData = new SongData();
                        List<SongInfo> songsAdded = new List<SongInfo>();
                        songsAdded.Add(new SongInfo(19, "Harry Porter", SongInfo.TYPE_SCORE, 2500, songData.data[159], 0, false, 276, 0, string.Empty));
                        // For data[160] to data[163] the boolean here is true, while getListSong
                        // passes false, so upgraded and fresh installs store different flags for
                        // these rows.
                        songsAdded.Add(new SongInfo(19, "Super Mario", SongInfo.TYPE_SCORE, 2500, songData.data[160], 0, true, 400, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Jurassic Park 1", SongInfo.TYPE_SCORE, 2500, songData.data[161], 0, true, 704, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Jurassic Park 2", SongInfo.TYPE_SCORE, 2500, songData.data[162], 0, true, 669, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Forever And Young", SongInfo.TYPE_SCORE, 2500, songData.data[163], 0, true, 652, 0, string.Empty));
                        DatabaseHelper.getInstance().insertListSongs(songsAdded);
                        dialogChangelog.SetActive(true);

                    }
                    // Every range starts at 21 and the upper bounds rise, so an older install
                    // picks up every batch whose bound is at or above its stored code.
                    if (current >= 21 && current <= 38)
                    {
                        SongData songData = new SongData();
                        List<SongInfo> songsAdded = new List<SongInfo>();
                        songsAdded.Add(new SongInfo(19, "Heathens", SongInfo.TYPE_SCORE, 2500, songData.data[164], 0, true, 544, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Stressed Out", SongInfo.TYPE_SCORE, 2500, songData.data[165], 0, true, 559, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Ride", SongInfo.TYPE_SCORE, 2500, songData.data[166], 0, true, 503, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Drag Me Down", SongInfo.TYPE_SCORE, 2500, songData.data[167], 0, true, 258, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "House Of Gold", SongInfo.TYPE_SCORE, 2500, songData.data[168], 0, true, 588, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Tear In My Heart", SongInfo.TYPE_SCORE, 2500, songData.data[169], 0, true, 705, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Truce", SongInfo.TYPE_SCORE, 2500, songData.data[170], 0, true, 499, 0, string.Empty));
                        DatabaseHelper.getInstance().insertListSongs(songsAdded);
                        dialogChangelog.SetActive(true);
                    }
                    // The else-if below binds only to this test. A stored 41 or 42 therefore shows
                    // the dialog without inserting here, then still falls into the 21 to 48 batch.
                    if (current >= 21 && current <= 40)
                    {
                        SongData songData = new SongData();
                        List<SongInfo> songsAdded = new List<SongInfo>();
                        songsAdded.Add(new SongInfo(19, "Grenade", SongInfo.TYPE_SCORE, 2500, songData.data[171], 0, true, 267, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Dare Devil", SongInfo.TYPE_SCORE, 2500, songData.data[172], 0, true, 190, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "November Rain", SongInfo.TYPE_SCORE, 2500, songData.data[174], 0, true, 646, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Baby Don't Cry", SongInfo.TYPE_SCORE, 2500, songData.data[175], 0, true, 985, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Blank Space", SongInfo.TYPE_SCORE, 2500, songData.data[177], 0, true, 320, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Shake It Off", SongInfo.TYPE_SCORE, 2500, songData.data[176], 0, false, 288, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Roar", SongInfo.TYPE_SCORE, 2500, songData.data[173], 0, false, 120, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Thinking Out Cloud", SongInfo.TYPE_SCORE, 2500, songData.data[178], 0, false, 273, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Hall Of Frame", SongInfo.TYPE_SCORE, 2500, songData.data[179], 0, false, 379, 0, string.Empty));
                        DatabaseHelper.getInstance().insertListSongs(songsAdded);
                        dialogChangelog.SetActive(true);
                    }
                    else if (current == 41 || current == 42)
                    {
                        dialogChangelog.SetActive(true);
                    }
                    // This is the last batch. A stored code of 49 or more matches no branch, so
                    // the upgrade only updates the stored code.
                    if (current >= 21 && current <= 48)
                    {
                        SongData songData = new SongData();
                        List<SongInfo> songsAdded = new List<SongInfo>();
                        songsAdded.Add(new SongInfo(19, "Lego Movie", SongInfo.TYPE_SCORE, 2500, songData.data[180], 0, false, 207, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Walking In The Air", SongInfo.TYPE_SCORE, 2500, songData.data[181], 0, true, 201, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Story Of My Life", SongInfo.TYPE_SCORE, 2500, songData.data[182], 0, true, 347, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "In The End", SongInfo.TYPE_SCORE, 2500, songData.data[183], 0, false, 142, 0, string.Empty));
                        songsAdded.Add(new SongInfo(19, "Counting Stars", SongInfo.TYPE_SCORE, 2500, songData.data[184], 0, true, 296, 0, string.Empty));
                        DatabaseHelper.getInstance().insertListSongs(songsAdded);
                        dialogChangelog.SetActive(true);
                    }

                }


                // Stored after all batches, outside the zero check. If an insert throws, this line
                // is skipped and the next launch repeats every batch from the same stored code,
                // including any that had already completed.
                GameStats.setCurrentVersionCode(version);
            }
        }
    }


    /// <summary>
    /// Builds the full first-run catalogue as a new list, in insertion order. It is static and
    /// creates its own SongData, so it needs no instance state. Every index used must exist in
    /// SongData.data, and the highest here is 184; a shorter array makes construction throw.
    /// </summary>
    public static List<SongInfo> getListSong()
    {
        SongData songData = new SongData();
        List<SongInfo> songs = new List<SongInfo>();
        // Arguments are positional and unnamed. The first argument repeats, with 19 on most rows,
        // so nothing built from this list can treat it as unique.
        songs.Add(new SongInfo(1, "Jingle Bell", SongInfo.TYPE_SCORE, 0, songData.data[0], 0, true, 207, 0, string.Empty));
        songs.Add(new SongInfo(2, "Little Star", SongInfo.TYPE_SCORE, 0, songData.data[1], 0, true, 167, 0, string.Empty));
        songs.Add(new SongInfo(3, "Canon", SongInfo.TYPE_SCORE, 0, songData.data[2], 0, true, 228, 0, string.Empty));
        songs.Add(new SongInfo(19, "Happy New Year", SongInfo.TYPE_SCORE, 2500, songData.data[18], 0, true, 172, 0, string.Empty));
        songs.Add(new SongInfo(20, "Happy Birthday", SongInfo.TYPE_SCORE, 2500, songData.data[19], 0, true, 221, 0, string.Empty));
        songs.Add(new SongInfo(21, "Wish You A Merry Christmas", SongInfo.TYPE_SCORE, 2500, songData.data[20], 0, true, 370, 0, string.Empty));
        songs.Add(new SongInfo(22, "Take Me To Your Heart", SongInfo.TYPE_SCORE, 2500, songData.data[21], 0, true, 332, 0, string.Empty));
        songs.Add(new SongInfo(72, "Betrayal", SongInfo.TYPE_SCORE, 1000, songData.data[71], 0, true, 460, 0, string.Empty));
        songs.Add(new SongInfo(77, "The Show", SongInfo.TYPE_SCORE, 1000, songData.data[76], 0, true, 291, 0, string.Empty));
        songs.Add(new SongInfo(5, "See You Again", SongInfo.TYPE_SCORE, 0, songData.data[4], 0, true, 342, 0, string.Empty));
        songs.Add(new SongInfo(6, "My Heart Will Go On", SongInfo.TYPE_SCORE, 0, songData.data[5], 0, true, 321, 0, string.Empty));
        songs.Add(new SongInfo(7, "Yesterday Once More", SongInfo.TYPE_SCORE, 0, songData.data[6], 0, true, 356, 0, string.Empty));
        songs.Add(new SongInfo(9, "A Thousand Year", SongInfo.TYPE_SCORE, 0, songData.data[8], 0, true, 436, 0, string.Empty));
        songs.Add(new SongInfo(30, "Fur Elise", SongInfo.TYPE_SCORE, 2500, songData.data[29], 0, true, 343, 0, string.Empty));
        songs.Add(new SongInfo(31, "Can Can", SongInfo.TYPE_SCORE, 2500, songData.data[30], 0, true, 197, 0, string.Empty));
        songs.Add(new SongInfo(34, "Bluestone Alley", SongInfo.TYPE_SCORE, 2500, songData.data[33], 0, true, 342, 0, string.Empty));
        songs.Add(new SongInfo(27, "Hotel California", SongInfo.TYPE_SCORE, 2500, songData.data[26], 0, true, 552, 0, string.Empty));
        songs.Add(new SongInfo(28, "Because I Love You", SongInfo.TYPE_SCORE, 2500, songData.data[27], 0, true, 321, 0, string.Empty));
        songs.Add(new SongInfo(24, "Right Here Waiting For You", SongInfo.TYPE_SCORE, 2500, songData.data[23], 0, true, 375, 0, string.Empty));
        songs.Add(new SongInfo(25, "Auld Lang Syne", SongInfo.TYPE_SCORE, 2500, songData.data[24], 0, true, 196, 0, string.Empty));
        songs.Add(new SongInfo(39, "Two Tiger", SongInfo.TYPE_SCORE, 2500, songData.data[38], 0, true, 172, 0, string.Empty));
        songs.Add(new SongInfo(40, "Let It Be", SongInfo.TYPE_SCORE, 2500, songData.data[39], 0, true, 312, 0, string.Empty));
        // Some data indices occur twice with different other arguments: data[42] here and for 43
        // below, and likewise data[58], data[60], data[62] and data[86]. Each occurrence becomes
        // its own row.
        songs.Add(new SongInfo(19, "G Minor Bach", SongInfo.TYPE_SCORE, 2500, songData.data[42], 0, true, 451, 0, string.Empty));
        songs.Add(new SongInfo(19, "Kiss The Rain", SongInfo.TYPE_SCORE, 2500, songData.data[58], 0, true, 496, 0, string.Empty));
        songs.Add(new SongInfo(19, "Proud Of You", SongInfo.TYPE_SCORE, 2500, songData.data[60], 0, true, 798, 0, string.Empty));
        songs.Add(new SongInfo(19, "A Little Love", SongInfo.TYPE_SCORE, 2500, songData.data[62], 0, true, 538, 0, string.Empty));
        songs.Add(new SongInfo(65, "That Is Love", SongInfo.TYPE_SCORE, 2000, songData.data[64], 0, true, 420, 0, string.Empty));
        songs.Add(new SongInfo(67, "My Love", SongInfo.TYPE_SCORE, 2000, songData.data[66], 0, true, 528, 0, string.Empty));
        songs.Add(new SongInfo(68, "Nothing''s Gonna Change My Love", SongInfo.TYPE_SCORE, 2000, songData.data[67], 0, true, 568, 0, string.Empty));
        songs.Add(new SongInfo(70, "We Are The World", SongInfo.TYPE_SCORE, 2000, songData.data[69], 0, true, 690, 0, string.Empty));
        songs.Add(new SongInfo(74, "I Want It That Way", SongInfo.TYPE_SCORE, 2000, songData.data[73], 0, true, 453, 0, string.Empty));
        songs.Add(new SongInfo(73, "Caravan Of Life", SongInfo.TYPE_SCORE, 1000, songData.data[72], 0, true, 482, 0, string.Empty));
        songs.Add(new SongInfo(66, "Shanghai Bund", SongInfo.TYPE_SCORE, 2000, songData.data[65], 0, true, 228, 0, string.Empty));
        songs.Add(new SongInfo(19, "As Long As You Love Me", SongInfo.TYPE_SCORE, 2500, songData.data[86], 0, true, 531, 0, string.Empty));

        songs.Add(new SongInfo(19, "The Walking Dead", SongInfo.TYPE_SCORE, 2500, songData.data[152], 0, true, 258, 0, string.Empty));
        songs.Add(new SongInfo(19, "See You Again (Remix)", SongInfo.TYPE_SCORE, 2500, songData.data[153], 0, true, 597, 0, string.Empty));
        songs.Add(new SongInfo(19, "Pirate Of Carribean", SongInfo.TYPE_SCORE, 2500, songData.data[154], 0, true, 509, 0, string.Empty));
        songs.Add(new SongInfo(19, "Star Wars Imperial March", SongInfo.TYPE_SCORE, 2500, songData.data[155], 0, true, 623, 0, string.Empty));
        songs.Add(new SongInfo(19, "Game Of Thrones", SongInfo.TYPE_SCORE, 2500, songData.data[156], 0, true, 377, 0, string.Empty));
        songs.Add(new SongInfo(19, "Faded(Remix)", SongInfo.TYPE_SCORE, 2500, songData.data[157], 0, true, 601, 0, string.Empty));
        songs.Add(new SongInfo(19, "Alone", SongInfo.TYPE_SCORE, 2500, songData.data[158], 0, true, 499, 0, string.Empty));


        songs.Add(new SongInfo(19, "Heathens", SongInfo.TYPE_SCORE, 2500, songData.data[164], 0, true, 544, 0, string.Empty));
        songs.Add(new SongInfo(19, "Stressed Out", SongInfo.TYPE_SCORE, 2500, songData.data[165], 0, true, 559, 0, string.Empty));
        songs.Add(new SongInfo(19, "Ride", SongInfo.TYPE_SCORE, 2500, songData.data[166], 0, true, 503, 0, string.Empty));
        songs.Add(new SongInfo(19, "Drag Me Down", SongInfo.TYPE_SCORE, 2500, songData.data[167], 0, true, 258, 0, string.Empty));
        songs.Add(new SongInfo(19, "House Of Gold", SongInfo.TYPE_SCORE, 2500, songData.data[168], 0, true, 588, 0, string.Empty));
        songs.Add(new SongInfo(19, "Tear In My Heart", SongInfo.TYPE_SCORE, 2500, songData.data[169], 0, true, 705, 0, string.Empty));
        songs.Add(new SongInfo(19, "Truce", SongInfo.TYPE_SCORE, 2500, songData.data[170], 0, true, 499, 0, string.Empty));

        songs.Add(new SongInfo(19, "Grenade", SongInfo.TYPE_SCORE, 2500, songData.data[171], 0, true, 267, 0, string.Empty));
        songs.Add(new SongInfo(19, "Dare Devil", SongInfo.TYPE_SCORE, 2500, songData.data[172], 0, true, 190, 0, string.Empty));
        songs.Add(new SongInfo(19, "November Rain", SongInfo.TYPE_SCORE, 2500, songData.data[174], 0, true, 646, 0, string.Empty));
        songs.Add(new SongInfo(19, "Baby Don't Cry", SongInfo.TYPE_SCORE, 2500, songData.data[175], 0, true, 985, 0, string.Empty));
        songs.Add(new SongInfo(19, "Blank Space", SongInfo.TYPE_SCORE, 2500, songData.data[177], 0, true, 320, 0, string.Empty));

        songs.Add(new SongInfo(19, "Walking In The Air", SongInfo.TYPE_SCORE, 2500, songData.data[181], 0, true, 201, 0, string.Empty));
        songs.Add(new SongInfo(19, "Counting Stars", SongInfo.TYPE_SCORE, 2500, songData.data[184], 0, true, 296, 0, string.Empty));
        songs.Add(new SongInfo(19, "Story Of My Life", SongInfo.TYPE_SCORE, 2500, songData.data[182], 0, true, 347, 0, string.Empty));

        songs.Add(new SongInfo(19, "In The End", SongInfo.TYPE_SCORE, 2500, songData.data[183], 0, false, 142, 0, string.Empty));
        songs.Add(new SongInfo(19, "Lego Movie", SongInfo.TYPE_SCORE, 2500, songData.data[180], 0, false, 207, 0, string.Empty));
        songs.Add(new SongInfo(19, "Turkish March", SongInfo.TYPE_SCORE, 2500, songData.data[118], 0, false, 358, 0, string.Empty));


        songs.Add(new SongInfo(19, "Super Mario", SongInfo.TYPE_SCORE, 2500, songData.data[160], 0, false, 400, 0, string.Empty));
        songs.Add(new SongInfo(19, "Jurassic Park 1", SongInfo.TYPE_SCORE, 2500, songData.data[161], 0, false, 704, 0, string.Empty));
        songs.Add(new SongInfo(19, "Jurassic Park 2", SongInfo.TYPE_SCORE, 2500, songData.data[162], 0, false, 669, 0, string.Empty));
        songs.Add(new SongInfo(19, "Forever And Young", SongInfo.TYPE_SCORE, 2500, songData.data[163], 0, false, 652, 0, string.Empty));
        songs.Add(new SongInfo(19, "Shake It Off", SongInfo.TYPE_SCORE, 2500, songData.data[176], 0, false, 288, 0, string.Empty));
        songs.Add(new SongInfo(19, "Roar", SongInfo.TYPE_SCORE, 2500, songData.data[173], 0, false, 120, 0, string.Empty));
        songs.Add(new SongInfo(19, "Thinking Out Cloud", SongInfo.TYPE_SCORE, 2500, songData.data[178], 0, false, 273, 0, string.Empty));
        songs.Add(new SongInfo(19, "Hall Of Frame", SongInfo.TYPE_SCORE, 2500, songData.data[179], 0, false, 379, 0, string.Empty));

        songs.Add(new SongInfo(19, "Harry Porter", SongInfo.TYPE_SCORE, 2500, songData.data[159], 0, false, 276, 0, string.Empty));
        songs.Add(new SongInfo(19, "Yesterday", SongInfo.TYPE_SCORE, 1000, songData.data[101], 0, false, 367, 0, string.Empty));
        songs.Add(new SongInfo(10, "Lemon Tree", SongInfo.TYPE_SCORE, 2000, songData.data[9], 0, false, 462, 0, string.Empty));
        songs.Add(new SongInfo(19, "Faded", SongInfo.TYPE_SCORE, 2000, songData.data[104], 0, false, 535, 0, string.Empty));
        songs.Add(new SongInfo(11, "Until You", SongInfo.TYPE_SCORE, 2500, songData.data[10], 0, false, 522, 0, string.Empty));
        songs.Add(new SongInfo(19, "We Don''t Talk Anymore", SongInfo.TYPE_SCORE, 2500, songData.data[102], 0, false, 476, 0, string.Empty));
        songs.Add(new SongInfo(19, "Rythym Of The Rain", SongInfo.TYPE_SCORE, 2500, songData.data[103], 0, false, 336, 0, string.Empty));
        songs.Add(new SongInfo(19, "What Make You Beautiful", SongInfo.TYPE_SCORE, 2000, songData.data[105], 0, false, 364, 0, string.Empty));
        songs.Add(new SongInfo(19, "Sealed With The Kiss", SongInfo.TYPE_SCORE, 1000, songData.data[106], 0, false, 506, 0, string.Empty));
        songs.Add(new SongInfo(19, "Wake Me Up", SongInfo.TYPE_SCORE, 2000, songData.data[107], 0, false, 379, 0, string.Empty));
        songs.Add(new SongInfo(19, "Season In The Sun", SongInfo.TYPE_SCORE, 1000, songData.data[108], 0, false, 364, 0, string.Empty));
        songs.Add(new SongInfo(19, "Secret Of Garden", SongInfo.TYPE_SCORE, 1000, songData.data[109], 0, false, 358, 0, string.Empty));
        songs.Add(new SongInfo(71, "Heal The World", SongInfo.TYPE_SCORE, 1000, songData.data[70], 0, false, 641, 0, string.Empty));
        // TYPE_DIAMOND rows carry 10 or 30 in the fourth position, where TYPE_SCORE rows carry
        // values from 0 up to 4000.
        songs.Add(new SongInfo(78, "The Day You Went Away", SongInfo.TYPE_DIAMOND, 10, songData.data[77], 0, false, 480, 0, string.Empty));
        songs.Add(new SongInfo(79, "I am Yours", SongInfo.TYPE_SCORE, 1000, songData.data[78], 0, false, 733, 0, string.Empty));
        songs.Add(new SongInfo(80, "Only Love", SongInfo.TYPE_SCORE, 2000, songData.data[79], 0, false, 478, 0, string.Empty));
        songs.Add(new SongInfo(81, "Within You Remain", SongInfo.TYPE_SCORE, 2000, songData.data[80], 0, false, 645, 0, string.Empty));
        songs.Add(new SongInfo(82, "Soledad", SongInfo.TYPE_SCORE, 2000, songData.data[81], 0, false, 442, 0, string.Empty));
        songs.Add(new SongInfo(83, "Endless Love", SongInfo.TYPE_SCORE, 2000, songData.data[82], 0, false, 648, 0, string.Empty));
        songs.Add(new SongInfo(84, "Say You Will", SongInfo.TYPE_SCORE, 2000, songData.data[83], 0, false, 381, 0, string.Empty));
        songs.Add(new SongInfo(85, "Shanghai Bund (Remix)", SongInfo.TYPE_SCORE, 2000, songData.data[84], 0, false, 497, 0, string.Empty));
        songs.Add(new SongInfo(86, "A Time For Us", SongInfo.TYPE_SCORE, 2000, songData.data[3], 0, false, 381, 0, string.Empty));
        songs.Add(new SongInfo(87, "Shape Of My Heart", SongInfo.TYPE_SCORE, 2000, songData.data[85], 0, false, 608, 0, string.Empty));
        songs.Add(new SongInfo(88, "As Long As You Love Me", SongInfo.TYPE_SCORE, 2000, songData.data[86], 0, false, 531, 0, string.Empty));
        songs.Add(new SongInfo(89, "Sweet Dream", SongInfo.TYPE_SCORE, 2000, songData.data[87], 0, false, 455, 0, string.Empty));
        songs.Add(new SongInfo(90, "Lambada", SongInfo.TYPE_SCORE, 2000, songData.data[88], 0, false, 521, 0, string.Empty));
        songs.Add(new SongInfo(91, "I Lay My Love On You", SongInfo.TYPE_SCORE, 2000, songData.data[89], 0, false, 445, 0, string.Empty));

        songs.Add(new SongInfo(59, "Kiss The Rain", SongInfo.TYPE_SCORE, 2000, songData.data[58], 0, false, 496, 0, string.Empty));
        songs.Add(new SongInfo(60, "That''s Why You Go Away", SongInfo.TYPE_SCORE, 2000, songData.data[59], 0, false, 348, 0, string.Empty));
        songs.Add(new SongInfo(61, "Proud Of You", SongInfo.TYPE_SCORE, 2000, songData.data[60], 0, false, 798, 0, string.Empty));
        songs.Add(new SongInfo(62, "Love Paradise", SongInfo.TYPE_SCORE, 2000, songData.data[61], 0, false, 606, 0, string.Empty));
        songs.Add(new SongInfo(63, "Little Love", SongInfo.TYPE_SCORE, 2000, songData.data[62], 0, false, 538, 0, string.Empty));
        songs.Add(new SongInfo(64, "Baby", SongInfo.TYPE_SCORE, 2000, songData.data[63], 0, false, 558, 0, string.Empty));
        songs.Add(new SongInfo(69, "25 Minute", SongInfo.TYPE_SCORE, 2000, songData.data[68], 0, false, 443, 0, string.Empty));

        songs.Add(new SongInfo(75, "I Want It That Way (Remix)", SongInfo.TYPE_DIAMOND, 30, songData.data[74], 0, false, 522, 0, string.Empty));
        songs.Add(new SongInfo(76, "Aloha", SongInfo.TYPE_SCORE, 2500, songData.data[75], 0, false, 561, 0, string.Empty));

        songs.Add(new SongInfo(19, "Killing Me Softly", SongInfo.TYPE_SCORE, 2500, songData.data[90], 0, false, 481, 0, string.Empty));
        songs.Add(new SongInfo(19, "Beo Dat May Troi", SongInfo.TYPE_SCORE, 2500, songData.data[91], 0, false, 219, 0, string.Empty));


        songs.Add(new SongInfo(16, "Dance Of Firelies", SongInfo.TYPE_DIAMOND, 10, songData.data[15], 0, false, 279, 0, string.Empty));
        songs.Add(new SongInfo(17, "Craving For The Spring Wind", SongInfo.TYPE_SCORE, 2000, songData.data[16], 0, false, 406, 0, string.Empty));
        songs.Add(new SongInfo(18, "Korobeiniki", SongInfo.TYPE_DIAMOND, 10, songData.data[17], 0, false, 396, 0, string.Empty));

        songs.Add(new SongInfo(12, "Carol Of The Bell", SongInfo.TYPE_SCORE, 2500, songData.data[11], 0, false, 253, 0, string.Empty));
        songs.Add(new SongInfo(14, "Solfeggietto", SongInfo.TYPE_SCORE, 3000, songData.data[13], 0, false, 447, 0, string.Empty));
        songs.Add(new SongInfo(8, "Show Me The Meaning", SongInfo.TYPE_SCORE, 2500, songData.data[7], 0, false, 436, 0, string.Empty));
        songs.Add(new SongInfo(23, "Let Her Go", SongInfo.TYPE_DIAMOND, 10, songData.data[22], 0, false, 543, 0, string.Empty));

        songs.Add(new SongInfo(29, "Sakura", SongInfo.TYPE_SCORE, 2500, songData.data[28], 0, false, 367, 0, string.Empty));
        songs.Add(new SongInfo(33, "Dance Of Reed", SongInfo.TYPE_SCORE, 2500, songData.data[32], 0, false, 550, 0, string.Empty));
        songs.Add(new SongInfo(35, "Habanera", SongInfo.TYPE_SCORE, 2500, songData.data[34], 0, false, 264, 0, string.Empty));
        songs.Add(new SongInfo(36, "Moonlight Sonata", SongInfo.TYPE_SCORE, 2500, songData.data[35], 0, false, 570, 0, string.Empty));
        songs.Add(new SongInfo(41, "Someone Like You", SongInfo.TYPE_SCORE, 2500, songData.data[40], 0, false, 682, 0, string.Empty));
        songs.Add(new SongInfo(42, "Dolls and Bear Dancing", SongInfo.TYPE_SCORE, 2500, songData.data[41], 0, false, 329, 0, string.Empty));
        songs.Add(new SongInfo(43, "G Minor Bach", SongInfo.TYPE_SCORE, 2500, songData.data[42], 0, false, 451, 0, string.Empty));
        songs.Add(new SongInfo(44, "Minuet In G", SongInfo.TYPE_SCORE, 2500, songData.data[43], 0, false, 396, 0, string.Empty));
        songs.Add(new SongInfo(46, "Blue Danube", SongInfo.TYPE_SCORE, 2500, songData.data[45], 0, false, 293, 0, string.Empty));
        songs.Add(new SongInfo(47, "Gavotte", SongInfo.TYPE_SCORE, 2500, songData.data[46], 0, false, 317, 0, string.Empty));
        // This title repeats an earlier row, but it points at data[47] rather than data[34]. Blue
        // Danube below likewise points at data[120] rather than data[45].
        songs.Add(new SongInfo(48, "Habanera", SongInfo.TYPE_SCORE, 2500, songData.data[47], 0, false, 264, 0, string.Empty));
        songs.Add(new SongInfo(50, "Santa Lucia", SongInfo.TYPE_SCORE, 2500, songData.data[49], 0, false, 218, 0, string.Empty));
        songs.Add(new SongInfo(51, "The Planet", SongInfo.TYPE_SCORE, 2500, songData.data[50], 0, false, 272, 0, string.Empty));
        songs.Add(new SongInfo(52, "The Swan", SongInfo.TYPE_SCORE, 2500, songData.data[51], 0, false, 245, 0, string.Empty));
        songs.Add(new SongInfo(15, "The First Noel", SongInfo.TYPE_SCORE, 4000, songData.data[14], 0, false, 319, 0, string.Empty));
        songs.Add(new SongInfo(53, "Three Bears", SongInfo.TYPE_SCORE, 2500, songData.data[52], 0, false, 260, 0, string.Empty));
        songs.Add(new SongInfo(54, "Wild Horse Man", SongInfo.TYPE_SCORE, 2500, songData.data[53], 0, false, 354, 0, string.Empty));
        songs.Add(new SongInfo(55, "The Season Op 37", SongInfo.TYPE_SCORE, 2500, songData.data[54], 0, false, 385, 0, string.Empty));
        songs.Add(new SongInfo(56, "Ruin Of Athen", SongInfo.TYPE_SCORE, 2500, songData.data[55], 0, false, 312, 0, string.Empty));
        songs.Add(new SongInfo(57, "Joy To The World", SongInfo.TYPE_SCORE, 2500, songData.data[56], 0, false, 469, 0, string.Empty));
        songs.Add(new SongInfo(58, "American Patrol", SongInfo.TYPE_SCORE, 2500, songData.data[57], 0, false, 392, 0, string.Empty));


        songs.Add(new SongInfo(19, "Long Long Ago", SongInfo.TYPE_SCORE, 2500, songData.data[92], 0, false, 443, 0, string.Empty));
        songs.Add(new SongInfo(19, "London Bridge Is Falling Down", SongInfo.TYPE_SCORE, 2500, songData.data[93], 0, false, 188, 0, string.Empty));
        songs.Add(new SongInfo(19, "La paloma", SongInfo.TYPE_SCORE, 2500, songData.data[94], 0, false, 383, 0, string.Empty));
        songs.Add(new SongInfo(19, "Polka", SongInfo.TYPE_SCORE, 2500, songData.data[97], 0, false, 221, 0, string.Empty));
        songs.Add(new SongInfo(19, "Peer Gynt Suit", SongInfo.TYPE_SCORE, 2500, songData.data[98], 0, false, 299, 0, string.Empty));
        songs.Add(new SongInfo(19, "Symphony No 40", SongInfo.TYPE_SCORE, 2500, songData.data[99], 0, false, 367, 0, string.Empty));
        songs.Add(new SongInfo(19, "Dance Of Sugar Fairy", SongInfo.TYPE_SCORE, 2500, songData.data[100], 0, false, 268, 0, string.Empty));
        songs.Add(new SongInfo(19, "Jingle Bell Chirstmas Edition", SongInfo.TYPE_SCORE, 2500, songData.data[116], 0, false, 298, 0, string.Empty));
        songs.Add(new SongInfo(19, "Silent Night", SongInfo.TYPE_SCORE, 2500, songData.data[117], 0, false, 358, 0, string.Empty));

        songs.Add(new SongInfo(19, "Troika", SongInfo.TYPE_SCORE, 2500, songData.data[119], 0, false, 368, 0, string.Empty));
        songs.Add(new SongInfo(19, "Blue Danube", SongInfo.TYPE_SCORE, 2500, songData.data[120], 0, false, 293, 0, string.Empty));
        songs.Add(new SongInfo(19, "Thanks To God", SongInfo.TYPE_SCORE, 2500, songData.data[121], 0, false, 269, 0, string.Empty));
        songs.Add(new SongInfo(19, "Happy Farmer", SongInfo.TYPE_SCORE, 2500, songData.data[122], 0, false, 306, 0, string.Empty));
        songs.Add(new SongInfo(19, "Country Dances", SongInfo.TYPE_SCORE, 2500, songData.data[123], 0, false, 244, 0, string.Empty));
        // A fresh list is built on every call, so callers can modify the result without affecting
        // later calls.
        return songs;

    }
}
