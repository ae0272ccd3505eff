/*
 * Buffers the database's replication data in memory as byte arrays, in arrival order. ShipTo
 * replays a snapshot of the whole buffer into each given slave database and returns how many
 * entries it sent. Remove then drops that many from the front, so entries arriving in between are
 * kept.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Storehouse.
/// First In: WAL
/// Last Out: Slave DB
/// </summary>
public class Storehouse : iBoxDB.LocalServer.Replication.IBoxRecycler, IDisposable
{
	/// <summary>
	/// Every access locks this list.
	/// </summary>
	List<byte[]> memoryStore = new List<byte[]> ();

	public Storehouse ()
	{
	}

	public void OnReceived (iBoxDB.LocalServer.Replication.Socket socket,
	                        iBoxDB.LocalServer.Replication.BoxData outBox, bool normal)
	{
		lock (memoryStore) {
			memoryStore.Add (outBox.ToBytes ());
		}
	}

	public int ShipTo (params iBoxDB.LocalServer.IDatabase[] slaves)
	{
		byte[][] access = null;
		lock (memoryStore) {
			// Copies the buffer under the lock so the replay runs without holding it.
			access = memoryStore.ToArray ();
		}
		var dataArr = new List<iBoxDB.LocalServer.Replication.BoxData> ();
		foreach (var data in access) {
			dataArr.Add (new iBoxDB.LocalServer.Replication.BoxData (data));
		}

		if (dataArr.Count > 0) {
			foreach (var s in slaves) {
				iBoxDB.LocalServer.Replication.BoxData.SlaveReplicate (s, dataArr.ToArray ());
			}
		}
		return dataArr.Count;
	}

	public void Remove (int count)
	{
		lock (memoryStore) {
			// A count larger than the buffer makes RemoveRange throw an ArgumentException.
			memoryStore.RemoveRange (0, count);
		}
	}

	public void Dispose ()
	{
	}
}
