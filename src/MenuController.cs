/*
 * Drives the song menu: it fills the total score and diamond labels, sizes the scroll view to the
 * parent canvas's song count, and starts the sticky song. Buying a locked song takes its cost from
 * the matching currency, refreshes that label, then swaps the row from its locked child to its
 * normal child and fills the normal child with the song's details.
 */
using AssemblyCSharp;
using System.Linq;
using OneP.InfinityScrollView;
using iBoxDB.LocalServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Firebase.Storage;
using Firebase.Database;
using Firebase;

public class MenuController : MonoBehaviour
{
    private const int VERSION_CODE = 1;

    public RectTransform normalItemPrefab;
    public RectTransform lockedItemPrefab;

    public Texture imgDiamond;
    public Texture imgNotes;
    public Text diamondStats;
    public Text scoreStats;
    public Texture starHighLight;
    private int stickySongPos;

    public Scrollbar scrollbar;
    public DialogController dialogScript;

    public InfinityScrollView verticleScroll;

    // Use this for initialization
    private void Awake()
    {

        FMODUnity.RuntimeUtils.EnforceLibraryOrder();
        scoreStats.text = GameStats.getTotalScore().ToString();
        diamondStats.text = GameStats.getTotalDiamonds().ToString();

    }
    // Use this for initialization
    void Start()
    {

        // The row count comes from the CanvasController above this object, so that component must
        // be found in a parent and its songs list filled by the time Start runs.
        setupScrollView(GetComponentInParent<CanvasController>().songs.Count);
       
    }



    public void setupScrollView(int totalItem)
    {
        
        verticleScroll.Setup(totalItem);
    }

    public void showDialog()
    {
        dialogScript.showDialog();
    }

    public void playStickySong()
    {

        SongInfo info = DatabaseHelper.getInstance().getSongAt(GameStats.getStickySongId());

        GameStats.setCurrentPlayingSong (info);

        MenuWrapper wrapper = GetComponentInParent<MenuWrapper>();

        wrapper.startPlaySceneStickySong();

        RectangleParent.isGameOver = false;
    }

    public void BuyItem(SongInfo info, RectTransform rectParent)
    {
        // The negated unlock cost is passed to the setter, and the total is then read back for the
        // label, so a cost of 50 passes -50. A type that matches neither constant changes no
        // currency, but the row is still unlocked.
        if(info.typeUnlock == SongInfo.TYPE_DIAMOND){
            GameStats.setTotalDiamonds (-info.scoreUnlock);
            long totalDiamonds = GameStats.getTotalDiamonds ();
            diamondStats.text = totalDiamonds.ToString();

        } else if(info.typeUnlock == SongInfo.TYPE_SCORE){
            GameStats.setTotalScore (-info.scoreUnlock);
            long totalScores = GameStats.getTotalScore ();
            scoreStats.text = totalScores.ToString();

        }

        // ItemLockedListPrefab and ItemListPrefab are looked up by name among rectParent's
        // children; the locked one is hidden and the normal one shown in its place.
        RectTransform lockedRect = (RectTransform)rectParent.Find("ItemLockedListPrefab");
        lockedRect.transform.gameObject.SetActive(false);

        RectTransform normalRect = (RectTransform)rectParent.Find("ItemListPrefab");
        normalRect.transform.gameObject.SetActive(true);

        reinstantiateNormalItem(info, normalRect);

    }

    public void reinstantiateNormalItem(SongInfo info, RectTransform rect){
        Text title = rect.Find("TitlePanel/TitleText").GetComponent<Text>();
        Text bestScoreTxt = rect.Find("Score").GetComponent<Text>();
        Text number = rect.Find("Number").GetComponent<Text>();
        Button button = rect.Find("ButtonWrapper/PlayButton").GetComponent<Button>();
        Button buttonCustomSpeed = rect.Find("ButtonWrapper/PlayButtonCustomSpeed").GetComponent<Button>();
        title.text = info.songName;

        bestScoreTxt.text = info.bestScore.ToString();
        button.GetComponent<ButtonController>().songInfo = info;
        // The play button's index is taken from the InfinityBaseItem that holds this row in the
        // scroll view.
        button.GetComponent<ButtonController>().index = rect.GetComponentInParent<InfinityBaseItem>().index;

        // A speed of -1 hides the custom-speed button; any other value gives that button the same
        // song info as the main play button.
        if (info.speed == -1)
        {
            buttonCustomSpeed.transform.gameObject.SetActive(false);
        }
        else
        {
            buttonCustomSpeed.GetComponent<ButtonController>().songInfo = info;
        }
        number.text = info.songId.ToString();
    }
}
