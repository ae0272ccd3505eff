/*
 * Runs the buttons on one song row of the menu. Both play actions set the song's speed mode, store
 * it as the current song, clear the game-over flag, and pass the row to the parent MenuWrapper to
 * open the play scene. Buying compares the song's unlock cost with the player's total score or
 * diamonds. If the player can afford it, the unlock is saved, copied into the canvas song list,
 * and MenuController rebuilds the row; otherwise a dialog is shown.
 */
using UnityEngine;
using AssemblyCSharp;

public class ButtonController : MonoBehaviour
{
    public int index;
    public RectTransform parent;
    public SongInfo songInfo;
	public long songId;

    public void startPlayingSong()
    {
        songInfo.isPlayCustomSpeedMode = false;
		GameStats.setCurrentPlayingSong (songInfo);
		RectangleParent.isGameOver = false;
		startPlayScene ();
    }

    public void startPlayingAtCustomSpeed()
    {
        songInfo.isPlayCustomSpeedMode = true;
		GameStats.setCurrentPlayingSong (songInfo);
		RectangleParent.isGameOver = false;
		startPlayScene ();
	}

	private void startPlayScene() {
		MenuWrapper wrapper = GetComponentInParent<MenuWrapper>();
		// The clicked row is recorded before the scene starts so the wrapper knows which row and
		// song opened it.
		wrapper.itemClicked = new MenuWrapper.RowInfo(parent, index, songInfo);
		GameStats.setStickSongId (songInfo.songId);
		wrapper.startPlayScene();
	}

    public void buy()
    {
		var totalScore = GameStats.getTotalScore();
		var totalDiamonds = GameStats.getTotalDiamonds();

		// A song that is already unlocked does nothing when bought.
		if (!songInfo.isUnlock)
        {
			var script =  GetComponentInParent<MenuController>();
			// && binds tighter than ||, so each currency type is checked against its own balance,
			// with scoreUnlock as the price for both; a diamond song costing 50 with 40 diamonds
			// shows the dialog.
			if (songInfo.typeUnlock == SongInfo.TYPE_SCORE && songInfo.scoreUnlock <= totalScore ||
				songInfo.typeUnlock == SongInfo.TYPE_DIAMOND && songInfo.scoreUnlock <= totalDiamonds) {
				replaceItemParent(songInfo, script);

				//Slide out diamond box if it buy with diamond
				if (songInfo.typeUnlock == SongInfo.TYPE_DIAMOND) {
					GetComponentInParent<CanvasController> ().slideOutDiamond ();
				} else {
					GetComponentInParent<CanvasController> ().slideOutNotes ();
				}
			} else {
				script.showDialog ();
			}
        }
    }

	private SongInfo getSongInfo() 
	{
		return DatabaseHelper.getInstance().getSongAt(this.songId);
	}
		
	private void replaceItemParent(SongInfo si, MenuController script) {
		si.isUnlock = true;
		DatabaseHelper.getInstance().updateSongInfo(si);

		var songs = GetComponentInParent<CanvasController>().songs;
		// Canvas entries are matched by songId, and only the first match is marked unlocked.
		foreach (var song in songs) {
			if (song.songId == si.songId) {
				song.isUnlock = true;
				break;
			}
		}

		script.BuyItem(si, parent);
	}

    public void playNotesClick() {
        SongController.getInstance().playNoteSAccordingClick(GetComponentInParent<FMODUnity.StudioEventEmitter>());
    }
}
