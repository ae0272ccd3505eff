/*
 * Wires menu buttons: Start shows the stored sound state on the toggle image, and handlers flip
 * that state, load the battle or profile scene asynchronously, pass the package name to
 * AndroidUtils.rate, or play a note through SongController.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ButtonMenuController : MonoBehaviour
{
	public RawImage toggleSound;
	public Texture soundOnTexture;
	public Texture soundOffTexture;

	// Use this for initialization
	void Start ()
	{
		showSoundState (GameStats.isSoundOn());
	}

	void showSoundState (bool val)
	{
		toggleSound.texture = val ? soundOnTexture : soundOffTexture;
	}

	public void showBattleScene ()
	{
		SceneManager.LoadSceneAsync ("BattleScene");
	}

	public void rateUs ()
	{
		AndroidUtils.rate (GameStats.packageName);
	}

	public void toggleSoundBtn ()
	{
		// The new value is taken from GameStats rather than the icon, so the texture always
		// matches the stored flag.
		bool val = !GameStats.isSoundOn ();
		GameStats.toggleSound (val);
		showSoundState (val);
	}

	public void playNotesClick ()
	{
		SongController.getInstance ().playNoteSAccordingClick (this.GetComponent<FMODUnity.StudioEventEmitter> ());
	}

	public void updateProfile () {
		SceneManager.LoadSceneAsync ("ProfileScene");
	}
}
