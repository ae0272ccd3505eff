/*
 * Shows and plays a stored sticky song. On enable, it loads the song whose id GameStats returns.
 * When that id is -1, it takes the first song from the database, stores its id through
 * setStickSongId and shows that song instead. playStickySong looks up the song by the same getter,
 * marks it as current, starts the play scene and clears the game-over flag. It then plays notes
 * through this object's FMOD emitter.
 */
using AssemblyCSharp;
using UnityEngine;
using UnityEngine.UI;

public class StickySongController : MonoBehaviour
{

    public Text songTitle;

    private void OnEnable()
    {
        long stickySongId = GameStats.getStickySongId();
        SongInfo song;
        if (stickySongId != -1)
        {
            song = DatabaseHelper.getInstance().getSongAt(GameStats.getStickySongId());
        }
        else
        {
            song = DatabaseHelper.getInstance().getFirstSong();
            GameStats.setStickSongId(song.songId);
        }

        songTitle.text = song.songName;
    }

    public void playStickySong()
    {
        SongInfo song = DatabaseHelper.getInstance().getSongAt(GameStats.getStickySongId());
        GameStats.setCurrentPlayingSong(song);
        MenuWrapper menuWrapper = GetComponentInParent<MenuWrapper>();
        menuWrapper.startPlaySceneStickySong();
        RectangleParent.isGameOver = false;
        var emitter = GetComponent<FMODUnity.StudioEventEmitter>();


        SongController.getInstance().playNoteSAccordingClick(emitter);
    }
}
