/*
 * Holds app-wide game state in statics and PlayerPrefs. The static part is the open menu panel and
 * the song being played. It is kept for the running session only, and the menu panel is an int
 * compared against three private constants. The PlayerPrefs part is saved across runs: score and
 * diamond totals, the first-run flag, version code, sound and ad settings, purchase counters, a
 * user profile and a sticky song id. Score and diamond totals are stored as floats and read back
 * as truncated longs. Their setters add to the stored total instead of replacing it.
 */
using UnityEngine;
using AssemblyCSharp;
using Assets.PianoTiles.Scripts.Model;
public class GameStats : MonoBehaviour
{
	public static bool debug = false;

	public static string packageName = "piano.music.tiles.challenge";

	/// <summary>
	/// Static only, so it is lost when the app restarts.
	/// </summary>
	public static float verticalScrollbarValue = -1f;

	private static int HOME_STATE = 1;

	private static int MUSIC_STATE = 2;

	private static int SETTING_STATE = 3;

	/// <summary>
	/// Starts on the home panel; showHome, showMusic and showSettings switch it.
	/// </summary>
	public static int WHICH_STATE_MENU = HOME_STATE;

	/// <summary>
	/// setCurrentScore dereferences this without a check and throws when no song has been set;
	/// updateNumberStarReach skips the write instead.
	/// </summary>
	public static SongInfo songInfo;

	public static void showHome ()
	{
		WHICH_STATE_MENU = HOME_STATE;
	}

	public static void showMusic ()
	{
		WHICH_STATE_MENU = MUSIC_STATE;
	}

	public static void showSettings ()
	{
		WHICH_STATE_MENU = SETTING_STATE;
	}

	public static bool isShowMusic ()
	{
		return WHICH_STATE_MENU == MUSIC_STATE;
	}

	public static bool isShowHome ()
	{
		return WHICH_STATE_MENU == HOME_STATE;
	}

	public static bool isShowSettings ()
	{
		return WHICH_STATE_MENU == SETTING_STATE;
	}

	public static void setCurrentPlayingSong (SongInfo si)
	{
		songInfo = si;
	}

	public static void updateNumberStarReach (int starReach)
	{
		if (songInfo != null) {
			songInfo.temporaryNumberStarsReach = starReach;
		}
	}

	public static SongInfo getCurrentPlayingSong ()
	{
		return songInfo;
	}

	public static void setCurrentScore (int currentScore)
	{
		songInfo.setCurrentScore (currentScore);
	}

	/// <summary>
	/// Adds to the stored total: with the default 15 and diamonds = 1 the stored value becomes 16,
	/// and a negative argument subtracts.
	/// </summary>
	public static void setTotalDiamonds (long diamonds)
	{
		var totalDiamonds = getTotalDiamonds ();
		// A float holds every whole number only up to 16,777,216, so totals are exact only below
		// that.
		PlayerPrefs.SetFloat ("PREF_TOTAL_DIAMONDS", diamonds + totalDiamonds);
	}

	public static long getTotalDiamonds ()
	{
		// A player with no saved value starts with 15 diamonds.
		return (long)PlayerPrefs.GetFloat ("PREF_TOTAL_DIAMONDS",15);
	}

	public static void setTotalScore (long score)
	{
		var totalScore = getTotalScore ();
		PlayerPrefs.SetFloat ("PREF_TOTAL_SCORES", score + totalScore);
	}

	public static long getTotalScore ()
	{
		return (long)PlayerPrefs.GetFloat ("PREF_TOTAL_SCORES", 0);
	}

	public static bool isFirstTimeInit ()
	{
		// The default of 1 makes a fresh install count as first run until toggleFirstTimeInit
		// stores 0.
		return PlayerPrefs.GetInt ("PREF_FIRSTTIME_INITILIZE1", 1) == 1;
	}

	public static void toggleFirstTimeInit ()
	{
		PlayerPrefs.SetInt ("PREF_FIRSTTIME_INITILIZE1", 0);
	}

	public static void resetFirstTimeInit ()
	{
		PlayerPrefs.SetInt ("PREF_FIRSTTIME_INITILIZE1", 1);
	}

	public static int getCurrentVersionCode ()
	{
		return PlayerPrefs.GetInt ("PREF_CURRENT_VERSION", 0);
	}

	public static void setCurrentVersionCode (int currentVersion)
	{
		PlayerPrefs.SetInt ("PREF_CURRENT_VERSION", currentVersion);
	}

	public static bool isSoundOn ()
	{
		return PlayerPrefs.GetInt ("PREF_SOUND_STATE", 1) == 1;
	}

	public static void toggleSound (bool val)
	{
		PlayerPrefs.SetInt ("PREF_SOUND_STATE", val ? 1 : 0);
	}

	public static bool isRemoveAds ()
	{
		return PlayerPrefs.GetInt ("PREF_REMOVE_ADS", 0) == 1;
	}

	public static void RemoveAds ()
	{
		PlayerPrefs.SetInt ("PREF_REMOVE_ADS", 1);
	}

	/// <summary>
	/// The purchase counters start at 1, and each increase method adds one to the stored value.
	/// </summary>
	public static int getPosBuyDiamonds(){
		return PlayerPrefs.GetInt ("PREF_BUY_DIAMONDS", 1);
	}

	public static int getPosBuy1000Score(){
		return PlayerPrefs.GetInt ("PREF_BUY_1000SCORE", 1);
	}

	public static int getPosBuy2000Score(){
		return PlayerPrefs.GetInt ("PREF_BUY_2000SCORE", 1);
	}

	public static void increasePosBuyDiamonds(){
		var currentPos = getPosBuyDiamonds ();
		PlayerPrefs.SetInt ("PREF_BUY_DIAMONDS", ++currentPos);
	}

	public static void increasePosBuy1000Score(){
		var currentPos = getPosBuy1000Score ();
		PlayerPrefs.SetInt ("PREF_BUY_1000SCORE", ++currentPos);
	}

	public static void increasePosBuy2000Score(){
		var currentPos = getPosBuy2000Score ();
		PlayerPrefs.SetInt ("PREF_BUY_2000SCORE", ++currentPos);
	}

	public static void  saveUser(UserInfo user){
		PlayerPrefs.SetString ("PREF_USER_ID", user.userId);
		PlayerPrefs.SetString ("PREF_USER_NAME", user.username);
		PlayerPrefs.SetString ("PREF_USER_PASSWORD", user.password);
		PlayerPrefs.SetInt ("PREF_USER_LOSE", user.lose);
		PlayerPrefs.SetInt ("PREF_USER_WIN", user.win);
		PlayerPrefs.SetString ("PREF_USER_AVATAR_URL", user.avatarUrl);
	}

	public static UserInfo getUserInfo(){
		// A missing or empty user id means no saved user, and the other fields are not read.
		var userId = PlayerPrefs.GetString ("PREF_USER_ID", null);
		if (string.IsNullOrEmpty (userId)) {
			return null;
		}

		// Fields never saved fall back to these defaults.
		var username = PlayerPrefs.GetString ("PREF_USER_NAME", null);
		var password = PlayerPrefs.GetString ("PREF_USER_PASSWORD", "123456");
		var lose = PlayerPrefs.GetInt ("PREF_USER_LOSE", 0);
		var win = PlayerPrefs.GetInt ("PREF_USER_WIN", 0);
		var avatarUrl = PlayerPrefs.GetString ("PREF_USER_AVATAR_URL", null);

		return new UserInfo (userId, username, password, lose, win, avatarUrl);
	}

	public static void updateUserName (string name)
	{
		PlayerPrefs.SetString ("PREF_USER_NAME", name);
	}
	public static void updateAvatarUrl (string url)
	{
		PlayerPrefs.SetString ("PREF_USER_AVATAR_URL", url);
	}
	public static void setStickSongId(long id){
		// Stored as a float like the totals; the -1 default from getStickySongId means no sticky
		// song was set.
		PlayerPrefs.SetFloat ("PREF_STICKY_SONG_ID", id);
	}
	public static long getStickySongId(){
		return (long)PlayerPrefs.GetFloat ("PREF_STICKY_SONG_ID",-1);
	}
}
