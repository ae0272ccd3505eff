/*
 * Stores SongInfo records in a local iBoxDB database kept under the app's persistent data folder.
 * Every method builds its own DB handle for database number 1 and attaches a fresh Storehouse
 * recycler. It then declares the SongInfo table with songId as key, opens an AutoBox, does its
 * work and disposes the database before returning, so no connection is held between calls. Reads
 * return records ordered by songId, and writes go by that key. getInstance hands out one shared
 * instance whose constructor sets the database root folder.
 */
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;
using iBoxDB.LocalServer;

public class DatabaseHelper
{
	/// <summary>
	/// Filled on the first getInstance call and returned by every later one.
	/// </summary>
	private static DatabaseHelper instance;

	private string DATABASE_PATH1;

	private string DATABASE_PATH2;

	private string DATABASE_PATH;

	public DatabaseHelper ()
	{
		// Sets the folder that the DB handles created in the methods below open their files in.
		DB.Root (Application.persistentDataPath);
	}

	public static DatabaseHelper getInstance ()
	{
		if (instance == null) {
			instance = new DatabaseHelper ();
		}
		return instance;
	}

	public void insertListSongs (List<SongInfo> info)
	{
		// Every method opens number 1, so all of them read and write the same store.
		DB db = new DB (1);
		db.SetBoxRecycler (new Storehouse ());
		// Declares the table and its key before Open; the table name string must match the one
		// used in queries and updates.
		db.GetConfig ().EnsureTable<SongInfo> ("SongInfo", new string[] { "songId" });
		AutoBox box = db.Open ();
		foreach (SongInfo songInfo in info) {
			using (var c = box.Cube()) {
				// Takes the next value of id sequence 0 with step 1 and overwrites the songId
				// already on the caller's object, so the passed-in list is changed in place.
				songInfo.songId = c.NewId (0, 1);
				c["SongInfo"].Insert<SongInfo> (songInfo);
				// Each song commits in its own cube, so songs committed before a failing Assert
				// stay stored.
				c.Commit ().Assert ();
			}
		}
		box.GetDatabase ().Dispose ();
	}

	public List<SongInfo> getAllSongs ()
	{
		DB db = new DB (1);
		db.SetBoxRecycler (new Storehouse ());
		db.GetConfig ().EnsureTable<SongInfo> ("SongInfo", new string[] { "songId" });
		List<SongInfo> arrModel = new List<SongInfo> ();
		AutoBox box = db.Open ();
		using (var c = box.Cube()) {
			// Ascending songId order is insertion order, because insertListSongs assigns ids from
			// an increasing sequence.
			foreach (SongInfo info in c.Select<SongInfo>("from SongInfo order by songId asc", true)) {
				arrModel.Add (info);
			}
		}
		box.GetDatabase ().Dispose ();
		return arrModel;
	}

	public List<SongInfo> getUnlockSongs ()
	{
		DB db = new DB (1);
		db.SetBoxRecycler (new Storehouse ());
		db.GetConfig ().EnsureTable<SongInfo> ("SongInfo", new string[] { "songId" });
		List<SongInfo> arrModel = new List<SongInfo> ();
		AutoBox box = db.Open ();
		using (var c = box.Cube()) {
			// The trailing true is bound to the ? placeholder, so only rows whose isUnlock is true
			// are returned.
			foreach (SongInfo info in c.Select<SongInfo>("from SongInfo where isUnlock=? order by songId asc", true)) {
				arrModel.Add (info);
			}
		}
		box.GetDatabase ().Dispose ();
		return arrModel;
	}

	public SongInfo getSongAt (long songId)
	{
		DB db = new DB (1);
		db.SetBoxRecycler (new Storehouse ());
		db.GetConfig ().EnsureTable<SongInfo> ("SongInfo", new string[] { "songId" });
		SongInfo info = null;
		AutoBox box = db.Open ();
		using (var c = box.Cube()) {
			// songId is the table key, so at most one row matches; info stays null when no row has
			// that id.
			foreach (SongInfo i in c.Select<SongInfo>("from SongInfo where songId=? order by songId asc", songId)) {
				info = i;
			}
		}
		box.GetDatabase ().Dispose ();
		return info;
	}

	public SongInfo getFirstSong ()
	{
		DB db = new DB (1);
		db.SetBoxRecycler (new Storehouse ());
		db.GetConfig ().EnsureTable<SongInfo> ("SongInfo", new string[] { "songId" });
		SongInfo info = null;
		AutoBox box = db.Open ();
		using (var c = box.Cube()) {
			// Sorting descending with limit 1 gives the row with the highest songId, or null when
			// the table is empty.
			foreach (SongInfo songInfo in c.Select<SongInfo>("from SongInfo order by songId desc limit 1")) {
				info = songInfo;
			}
		}
		box.GetDatabase ().Dispose ();
		return info;
	}

	public void updateSongInfo (SongInfo info)
	{
		DB db = new DB (1);
		db.SetBoxRecycler (new Storehouse ());
		db.GetConfig ().EnsureTable<SongInfo> ("SongInfo", new string[] { "songId" });
		AutoBox box = db.Open ();
		SongInfo songInfo = box.SelectKey<SongInfo> ("SongInfo", info.songId);
		songInfo.typeUnlock = info.typeUnlock;
		songInfo.isUnlock = info.isUnlock;
		songInfo.bestScore = info.bestScore;
		songInfo.currentScore = info.currentScore;
		songInfo.speed = info.speed;
		songInfo.scoreAtSpeed = info.scoreAtSpeed;
		songInfo.numberStarsReach = info.numberStarsReach;
		// Writes the caller's object to the row whose key equals info.songId.
		box.Update ("SongInfo", info);
		box.GetDatabase ().Dispose ();
	}

	public void updateNumberStars (SongInfo info)
	{
		DB db = new DB (1);
		db.SetBoxRecycler (new Storehouse ());
		db.GetConfig ().EnsureTable<SongInfo> ("SongInfo", new string[] { "songId" });
		AutoBox box = db.Open ();
		SongInfo songInfo = box.SelectKey<SongInfo> ("SongInfo", info.songId);
		songInfo.numberStarsReach = info.numberStarsReach;
		box.Update ("SongInfo", info);
		box.GetDatabase ().Dispose ();
	}

	/// <summary>
	/// Rows with ids of 6000 or more are not deleted; deleting a missing key just moves on to the
	/// next id.
	/// </summary>
	public void deleteAllSongData ()
	{
		DB db = new DB (1);
		db.SetBoxRecycler (new Storehouse ());
		db.GetConfig ().EnsureTable<SongInfo> ("SongInfo", new string[] { "songId" });
		AutoBox box = db.Open ();
		// Deletes by key from the sequence's first id, 1, up to 5999.
		for (long i = 1; i < 6000; i++) {
			box.Delete ("SongInfo", i);
		}
		box.GetDatabase ().Dispose ();
	}
}
