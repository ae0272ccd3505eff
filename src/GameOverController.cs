/*
 * Fills the game-over screen on Start from the current song held in GameStats. It adds this
 * round's score to the saved total and writes the song back to the database when its best score or
 * stars improved. It awards a diamond for a full run and then animates stars or crowns with a
 * matching sound. The public methods serve the share, replay, home and note-click buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GameOverController : MonoBehaviour
{
	public Text songTitle;
	public Text currentScoreText;
	public Text bestScore;
	public Text diamondStats;
	public Text scoreStats;
	public GameObject stars;
	public GameObject crowns;
	//FMOD
	private FMODUnity.StudioEventEmitter studioEvent;

	// Use this for initialization
	void Start ()
	{
		studioEvent = GetComponent<FMODUnity.StudioEventEmitter> ();
		var currentPlayingSong = GameStats.getCurrentPlayingSong ();
		songTitle.text = currentPlayingSong.songName;
		currentScoreText.text = currentPlayingSong.getCurrentScore ().ToString ();
		bestScore.text = "Best Score: " + currentPlayingSong.bestScore.ToString ();
		var score = currentPlayingSong.getCurrentScore ();
		// In custom speed mode only the points beyond scoreAtSpeed count toward the total: a
		// current score of 1500 with scoreAtSpeed 1000 adds 500.
		if (currentPlayingSong.isPlayCustomSpeedMode) {
			score -= currentPlayingSong.scoreAtSpeed;
		}
		GameStats.setTotalScore (score);
		// The || short-circuits, so isHaveMoreStars is not called when
		// resetBestScoreBaseCurrentScore already returned true.
		if (currentPlayingSong.resetBestScoreBaseCurrentScore () || currentPlayingSong.isHaveMoreStars ()) {
			currentPlayingSong.swapStars ();
			DatabaseHelper.getInstance ().updateSongInfo (currentPlayingSong);
		}
		var temporaryNumberStarsReach = currentPlayingSong.temporaryNumberStarsReach;
		// A full run is 3 stars in normal mode or 6 in custom speed mode, and either earns one
		// diamond.
		if ((temporaryNumberStarsReach == 3 && !currentPlayingSong.isPlayCustomSpeedMode) ||
			(temporaryNumberStarsReach == 6 && currentPlayingSong.isPlayCustomSpeedMode)) {
			GameStats.setTotalDiamonds (1);
		}
		GameStats.updateNumberStarReach (0);
		scoreStats.text = GameStats.getTotalScore ().ToString ();
		diamondStats.text = GameStats.getTotalDiamonds ().ToString ();
		animateStars (temporaryNumberStarsReach, currentPlayingSong.isPlayCustomSpeedMode);

		var gaHelper = GetComponentInParent<GoogleAnalyticsHelper> ();
		if (gaHelper != null) {
			gaHelper.logScreen ("GameOverScene");
		}
	}

	public void share ()
	{
		AndroidUtils.share (string.Empty, "https://play.google.com/store/apps/details?id=" + GameStats.packageName);
	}

	private void animateStars (int numberStars, bool isPlayCustomMode)
	{
		// Sound plays for every nonzero count except 3 in custom mode: 0 gives silence, 3 in
		// normal mode plays, 3 in custom mode does not, and 5 in custom mode plays.
		var onlyOneTime = (numberStars != 0 && numberStars != 3) || (numberStars == 3 && !isPlayCustomMode);
		if (onlyOneTime) {
			//play the oneshot sound
			playOneshotSound (numberStars);
		}
		// Counts below 4 in normal mode use stars; custom mode always uses crowns, and so does any
		// count of 4 or more.
		if (numberStars < 4 && !isPlayCustomMode) {
			stars.SetActive (true);
			crowns.SetActive (false);
			StartCoroutine (animateStars (numberStars));
		} else {
			stars.SetActive (false);
			crowns.SetActive (true);
			StartCoroutine (animateCrowns (numberStars));
		}
	}

	private IEnumerator animateStars (int numberStars)
	{
		var animator = stars.GetComponentsInChildren<Animator> ();
		// Triggers the first numberStars Animators under stars in hierarchy order, 0.3 seconds
		// apart, so stars needs at least that many animated children.
		for (int i = 0; i < numberStars; ++i) {
			yield return new WaitForSeconds (0.3f);
			Animator anim = animator [i];
			anim.SetTrigger ("Pressed");
		}
	}

	private IEnumerator animateCrowns (int numberCrowns)
	{
		var animator = crowns.GetComponentsInChildren<Animator> ();
		// Crown i lights when i <= numberCrowns - 4: 4 lights one crown, 5 two, 6 all three, and
		// counts below 4 light none but still wait three times 0.3 seconds.
		var temp = numberCrowns - 4;
		for (int i = 0; i < 3; ++i) {
			yield return new WaitForSeconds (0.3f);
			Animator anim = animator [i];
			if (i <= temp) {
				anim.SetTrigger ("CrownPressed");
			}
		}
	}

	private void playOneshotSound (int numberStars)
	{
		string oneCrownNote = "event:/Sound/MainNotes/OneCrown";
		string twoCrownNote = "event:/Sound/MainNotes/TwoCrown";
		string threeCrownNote = "event:/Sound/MainNotes/ThreeCrown";
		string noteName;
		// The remainder maps 1 and 4 to one crown, 2 and 5 to two, and 3 and 6 to three.
		if (numberStars % 3 == 1) {
			noteName = oneCrownNote;
		} else if (numberStars % 3 == 2) {
			noteName = twoCrownNote;
		} else {
			noteName = threeCrownNote;
		}
		studioEvent.playOneShot (noteName);
	}

	public void reload ()
	{
		// The replay button needs a TestScript component on a parent object.
		var menuWrapper = GetComponentInParent<TestScript> ();
		menuWrapper.reloadPlayScene ();
		var gaHelper = GetComponentInParent<GoogleAnalyticsHelper> ();
		if (gaHelper != null) {
			gaHelper.logScreen ("PlayScene");
		}
	}

	public void backToHome ()
	{
		var menuWrapper = GetComponentInParent<MenuWrapper> ();
		menuWrapper.detach ();
	}

	public void playNotesClick ()
	{
		SongController.getInstance ().playNoteSAccordingClick (GetComponent <FMODUnity.StudioEventEmitter> ());
	}
}
