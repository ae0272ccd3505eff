// Stands in for iBoxDB.LocalServer.Replication (master-slave replication of the iBoxDB embedded
// database, not served by any package registry). Written for this project from Storehouse's calls.
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace iBoxDB.LocalServer.Replication
{
	// The link a change arrives on; nothing of it is read here.
	public class Socket
	{
	}

	// Receives every committed change of the database it is set on (DB.SetBoxRecycler).
	public interface IBoxRecycler
	{
		void OnReceived (Socket socket, BoxData outBox, bool normal);
	}

	// One commit's changes (inserts, updates, deletes, sequence ids), as JSON bytes.
	public class BoxData
	{
		readonly JArray changes;

		internal BoxData (JArray changes)
		{
			this.changes = changes;
		}

		public BoxData (byte[] bytes)
		{
			changes = JArray.Parse (Encoding.UTF8.GetString (bytes));
		}

		public byte[] ToBytes ()
		{
			return Encoding.UTF8.GetBytes (changes.ToString (Formatting.None));
		}

		// Applies the changes, in order, to another database's file.
		public static void SlaveReplicate (IDatabase slave, BoxData[] data)
		{
			foreach (BoxData d in data)
				((DB)slave).Apply (d.changes, true);
		}
	}
}
