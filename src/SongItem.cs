/*
 * Fills one row of an infinity scroll list with the song at the row's index, taken from the songs
 * list of the parent CanvasController. Reload chooses between two child layouts under the same
 * RectTransform. The locked layout shows an unlock price and a buy button. The normal layout shows
 * the best score, a star or crown rating and play buttons. Each branch hides the other layout,
 * fills in texts and textures, and gives the song data and index to the ButtonController on each
 * button, so clicks know which song they act on.
 */
using UnityEngine;
using OneP.InfinityScrollView;
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine.UI;

public class SongItem : InfinityBaseItem
{
    public Texture diamond;
    public Texture notes;
    public Texture starHighLight;
    public Texture starNormal;

    public Texture crownNormal;
    public Texture crownHighlight;
    /// <summary>
    /// The base Reload runs first. The row is left unchanged when the song list is null or empty.
    /// The index is used directly, so it must be below the list count.
    /// </summary>
    public override void Reload(InfinityScrollView _infinity, int _index)
    {
        base.Reload(_infinity, _index);
        List<SongInfo> _songs = GetComponentInParent<CanvasController>().songs;
        if (_songs == null || _songs.Count == 0)
        {
            return;
        }
        SongInfo songInfo = _songs[_index];
        // A song is playable when it needs no unlock score or is already unlocked. For example, a
        // song with scoreUnlock 0 is playable even when isUnlock is false.
        if (songInfo.scoreUnlock == 0 || songInfo.isUnlock)
        {
            instantiateNormalItem(_index, songInfo, GetComponent<RectTransform>());
        }
        else
        {
            instantiateLockedItem(_index, songInfo, GetComponent<RectTransform>());
        }
    }
    void instantiateLockedItem(int index, SongInfo info, RectTransform rect)
    {
        // Children are looked up by fixed path names, so renaming them in the prefab makes these
        // lookups fail.
        RectTransform itemListPrefab = rect.Find("ItemListPrefab").GetComponent<RectTransform>();
        itemListPrefab.gameObject.SetActive(false);
        RectTransform lockedItemListPrefab = rect.Find("ItemLockedListPrefab").GetComponent<RectTransform>();
        lockedItemListPrefab.transform.gameObject.SetActive(true);
        var titleText = rect.Find("ItemLockedListPrefab/TitlePanel/TitleText").GetComponent<Text>();
        var numberText = rect.Find("ItemLockedListPrefab/Number").GetComponent<Text>();
        
        var buyButton = rect.Find("ItemLockedListPrefab/ButtonWrapper/Buy").GetComponent<Button>();
        var tex = rect.Find("ItemLockedListPrefab/ButtonWrapper/Buy/ImgNotes").GetComponent<RawImage>();
        var priceText = rect.Find("ItemLockedListPrefab/ButtonWrapper/Buy/Text").GetComponent<Text>();
        // Any unlock type other than TYPE_DIAMOND shows the notes texture.
        if (info.typeUnlock == SongInfo.TYPE_DIAMOND)
        {
            tex.texture = diamond;
        }
        else
        {
            tex.texture = notes;
        }
        rect.SetParent(this.transform, false);
        titleText.text = info.songName;
        var buyButtonController = buyButton.GetComponent<ButtonController>();
        // The buy button's controller receives the row RectTransform as its parent, plus the song,
        // index and song id.
        buyButtonController.parent = rect;
        buyButtonController.songInfo = info;
        buyButtonController.index = index;
        buyButtonController.songId = info.songId;
        // Displayed numbers start at one: index 0 shows "1".
        numberText.text = (index+1).ToString();
        priceText.text = info.scoreUnlock.ToString();
    }
    public void instantiateNormalItem(int index, SongInfo info, RectTransform rect)
    {
        RectTransform itemLockedListPrefab = rect.Find("ItemLockedListPrefab").GetComponent<RectTransform>();
        itemLockedListPrefab.gameObject.SetActive(false);
        // rect is reassigned to the normal layout child. The lookups below and the final SetParent
        // therefore act on that child, not on the row.
        rect = rect.Find("ItemListPrefab").GetComponent<RectTransform>();
        rect.transform.gameObject.SetActive(true);
        var titleText = rect.Find("TitlePanel/TitleText").GetComponent<Text>();
        var bestScoreText = rect.Find("Score").GetComponent<Text>();
        var numberText = rect.Find("Number").GetComponent<Text>();
        var playButton = rect.Find("ButtonWrapper/PlayButton").GetComponent<Button>();
        var playButtonCustomSpeed = rect.Find("ButtonWrapper/PlayButtonCustomSpeed").GetComponent<Button>();

        var starsObject = rect.Find("Stars");
        var stars = starsObject.GetComponentsInChildren<RawImage>();

        // Up to 3 reached stars are shown as highlighted stars. From 4 on, the three slots switch
        // to crowns, with numberStars minus 3 of them highlighted. For example, 5 gives 2
        // highlighted crowns and 1 normal crown. The loops index stars 0 to 2, so the Stars object
        // needs at least three RawImage children.
        int numberStars = info.numberStarsReach;
        if (numberStars < 4)
        {
            for (int i = 0; i < 3; i++)
            {
                if (i < numberStars)
                {
                    stars[i].texture = starHighLight;
                }
                else
                {
                    stars[i].texture = starNormal;
                }
            }
        }
        else
        {
            int crownAvail = numberStars - 3;
            for (int i = 0; i < 3; i++)
            {
                if (i < crownAvail)
                {
                    stars[i].texture = crownHighlight;
                }
                else
                {
                    stars[i].texture = crownNormal;
                }
            }
        }


        titleText.text = info.songName;
        bestScoreText.text = info.bestScore.ToString();
        var playButtonController = playButton.GetComponent<ButtonController>();
        playButtonController.songInfo = info;
        playButtonController.songId = info.songId;
        playButtonController.index = index;

        // A speed of -1 hides the custom-speed play button. Any other value shows it and gives its
        // controller the same song data and index as the normal play button.
        if (info.speed == -1)
        {
            playButtonCustomSpeed.transform.gameObject.SetActive(false);
        }
        else
        {
            playButtonCustomSpeed.transform.gameObject.SetActive(true);
            var playButtonControllerCustom = playButtonCustomSpeed.GetComponent<ButtonController>();
            playButtonControllerCustom.index = index;
            playButtonControllerCustom.songInfo = info;
            playButtonControllerCustom.songId = info.songId;
        }

        rect.SetParent(this.transform, false);

        numberText.text = (index+1).ToString();
    }

    public void OnClickItem( ) {
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
