/*
 * Switches between a song menu and a play scene built from a prefab, keeping the menu's toggle
 * buttons, analytics screen name and song rows in step. Either start method resets the three
 * toggle animators and logs the play screen. After a 0.1 second delay it creates the play scene as
 * a child, once, and hides the menu content; the plain variant also resets the play buttons of the
 * row in itemClicked. detach reverses this: it shows the menu again, marks one toggle as pressed,
 * refreshes the totals and redraws either the clicked row or every song row.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using AssemblyCSharp;

public class MenuWrapper : MonoBehaviour
{
	public GameObject menuContent;	
	public GameObject playScenePrefab;
	/// <summary>
	/// The row the player chose. startGameScene reads its layout and detach redraws it, so it must
	/// be set before startPlayScene runs.
	/// </summary>
	public RowInfo itemClicked;

	/// <summary>
	/// Holds the live play scene. Null means the menu is showing, and the start coroutines create a
	/// scene only while it is null.
	/// </summary>
	private GameObject playSceneInstance;
	public Image toggleHome,toggleMusic,toggleSetting;
	public Text textNotes,textDiamonds;	
	public Texture starHighLight,starNormal;
	public Texture crownNormal,crownHighlight;
	public UnityEngine.UI.LoopScrollRect scrollRect;

	/// <summary>
	/// Pairs a row's layout with its list position and song, so the row can be redrawn after play.
	/// </summary>
	public class RowInfo{
		public RectTransform itemLayout;
		public int index;
		public SongInfo song;
		public RowInfo(RectTransform rect,int index,SongInfo song){
			this.itemLayout = rect;
			this.index = index;
			this.song = song;
		}	
	}

	/// <summary>
	/// Resets all three toggles to their normal state and logs the screen; the scene itself is
	/// created by startGameScene after 0.1 seconds.
	/// </summary>
	public void startPlayScene(){
		
		Animator toggleHomeAnimator = toggleHome.GetComponent<Animator> ();
		toggleHomeAnimator.SetTrigger ("Normal");

		Animator toggleMusicAnimator = toggleMusic.GetComponent<Animator> ();
		toggleMusicAnimator.SetTrigger ("Normal");

		Animator toggleSettingAnimator = toggleSetting.GetComponent<Animator> ();
		toggleSettingAnimator.SetTrigger ("Normal");

		GoogleAnalyticsHelper googleHelper = GetComponent<GoogleAnalyticsHelper> ();
		googleHelper.logScreen ("PlayScene");

		StartCoroutine (startGameScene());
	}

	IEnumerator startGameScene(){
		yield return new WaitForSeconds (0.1f);
		// Calls repeated within the delay start several coroutines, but only the first finds no
		// instance and builds a scene.
		if (playSceneInstance == null) {			
			playSceneInstance = Instantiate (playScenePrefab, transform.position, transform.rotation);
			playSceneInstance.transform.SetParent (transform);

			// itemClicked must be non-null here, or this line throws.
			resetButton (itemClicked.itemLayout);

			menuContent.SetActive (false);
		}
	}


	/// <summary>
	/// Same as startPlayScene, except its coroutine leaves itemClicked and the row buttons
	/// untouched, so it can run with no row chosen.
	/// </summary>
	public void startPlaySceneStickySong(){

		Animator toggleHomeAnimator = toggleHome.GetComponent<Animator> ();
		toggleHomeAnimator.SetTrigger ("Normal");

		Animator toggleMusicAnimator = toggleMusic.GetComponent<Animator> ();
		toggleMusicAnimator.SetTrigger ("Normal");

		Animator toggleSettingAnimator = toggleSetting.GetComponent<Animator> ();
		toggleSettingAnimator.SetTrigger ("Normal");

		GoogleAnalyticsHelper googleHelper = GetComponent<GoogleAnalyticsHelper> ();
		googleHelper.logScreen ("PlayScene");

		StartCoroutine (startGameSceneStickySong());
	}


	IEnumerator startGameSceneStickySong(){
		yield return new WaitForSeconds (0.1f);
		if (playSceneInstance == null) {			
			playSceneInstance = Instantiate (playScenePrefab, transform.position, transform.rotation);
			playSceneInstance.transform.SetParent (transform);

			menuContent.SetActive (false);
		}
	}

	public void detach(){		
		// Does nothing when no play scene exists.
		if (playSceneInstance != null) {
			DestroyObject (playSceneInstance);
			playSceneInstance = null;
			menuContent.SetActive (true);

			// All toggles are reset first so that only the one picked from GameStats ends in the
			// pressed state. Home takes precedence over music, and settings is the fallback.
			Animator toggleHomeAnimator = toggleHome.GetComponent<Animator> ();
			toggleHomeAnimator.SetTrigger ("Normal");
			Animator toggleMusicAnimator = toggleMusic.GetComponent<Animator> ();
			toggleMusicAnimator.SetTrigger ("Normal");
			Animator toggleSettingAnimator = toggleSetting.GetComponent<Animator> ();
			toggleSettingAnimator.SetTrigger ("Normal");

			if (GameStats.isShowHome ()) {
				toggleHomeAnimator.SetTrigger ("Pressed");
			} else if (GameStats.isShowMusic ()) {
				toggleMusicAnimator.SetTrigger ("Pressed");
			} else {
				toggleSettingAnimator.SetTrigger ("Pressed");
			}

			GoogleAnalyticsHelper googleHelper = GetComponent<GoogleAnalyticsHelper> ();
			googleHelper.logScreen ("MenuScene");

			textNotes.text = GameStats.getTotalScore ().ToString ();
			textDiamonds.text = GameStats.getTotalDiamonds ().ToString ();

			// With a chosen row, only that row is rebuilt from fresh database data at its old
			// index. Otherwise every song is reloaded and the scroll view cells are redrawn.
			if(itemClicked != null){
				SongInfo info = DatabaseHelper.getInstance ().getSongAt (itemClicked.song.songId);				
				instantiateNormalItem (itemClicked.index, info, itemClicked.itemLayout);
			}else{
				GetComponentInChildren<CanvasController> ().reinitAllSong ();
				scrollRect.RefreshCells ();
			}
		}
	}

	/// <summary>
	/// Rebinds the animators of both play buttons so they return to their default state. The paths
	/// start from the row root, which holds ItemListPrefab.
	/// </summary>
	void resetButton(RectTransform rect){
		Button playButton = rect.Find ("ItemListPrefab/ButtonWrapper/PlayButton").GetComponent<Button> ();
		Button playButtonCutomSpeed = rect.Find ("ItemListPrefab/ButtonWrapper/PlayButtonCustomSpeed").GetComponent<Button> ();

		playButton.GetComponent<Animator> ().Rebind ();
		playButtonCutomSpeed.GetComponent<Animator> ().Rebind ();
	}


	/// <summary>
	/// Fills a row with a song's details: it hides the locked variant, shows ItemListPrefab and
	/// looks up every child relative to it. Each path must exist, or the lookup throws.
	/// </summary>
	public void instantiateNormalItem(int index,SongInfo info,RectTransform rect){
		RectTransform lockedItem = rect.Find ("ItemLockedListPrefab") as RectTransform;
		lockedItem.gameObject.SetActive (false);

		rect = rect.Find ("ItemListPrefab") as RectTransform;
		rect.transform.gameObject.SetActive (true);

		Text txtTitle = rect.Find ("TitlePanel/TitleText").GetComponent<Text> ();
		Text txtScore = rect.Find ("Score").GetComponent<Text> ();
		Text txtNumber = rect.Find ("Number").GetComponent<Text> ();
		Button playButton = rect.Find ("ButtonWrapper/PlayButton").GetComponent<Button> ();
		Button playButtonCutomSpeed = rect.Find ("ButtonWrapper/PlayButtonCustomSpeed").GetComponent<Button> ();
		RectTransform stars = rect.Find ("Stars") as RectTransform;
		RawImage[] smallStars = stars.GetComponentsInChildren<RawImage> ();

		// Below four, up to three stars show progress; from four on, the same three images show
		// crowns. For 2, the first two get starHighLight and the third starNormal. For 5,
		// crownAvail is 2, so two crowns are highlighted and one is normal. The Stars child needs
		// at least three RawImage components.
		int numberStars = info.numberStarsReach;
		if (numberStars < 4) {
			for (int i = 0; i < 3; i++) {
				if (i < numberStars) {
					smallStars [i].texture = starHighLight;
				} else {
					smallStars [i].texture = starNormal;
				}
			}	
		} else {
			int crownAvail = numberStars - 3;
			for (int i = 0; i < 3; i++) {
				if (i < crownAvail) {
					smallStars [i].texture = crownHighlight;
				} else {
					smallStars [i].texture = crownNormal;
				}
			}
		}

		txtTitle.text = info.songName;
		txtScore.text = info.bestScore.ToString ();

		ButtonController playController = playButton.GetComponent<ButtonController>();
		playController.index = index;
		playController.songInfo = info;
		playController.songId = info.songId;
		// A speed of -1 hides the custom-speed button; any other value shows it and gives it the
		// same index and song as the main button.
		if (info.speed == -1) {
			playButtonCutomSpeed.transform.gameObject.SetActive (false);
		} else {			
			playButtonCutomSpeed.transform.gameObject.SetActive (true);
			ButtonController playControllerCustomSpeed = playButtonCutomSpeed.GetComponent<ButtonController>();
			playControllerCustomSpeed.index = index;
			playControllerCustomSpeed.songInfo = info;
			playControllerCustomSpeed.songId = info.songId;
		}


		// The label is one-based, so index 0 shows 1.
		txtNumber.text = (index + 1).ToString ();
	}
}
