// Stands in for iBoxDB.LocalServer, an embedded database that no package registry serves.
// Written for this project from the calls in DatabaseHelper and Storehouse: each database id keeps its
// records as JSON (Newtonsoft) in one file under DB.Root's folder, read at every box and rewritten at
// every commit that changes something, so a new start (or another DB object of that id) finds them.
// The parsed file is kept in memory while the file on disk is the one last written here (a deleted or
// replaced file is read afresh, so tests start clean by using a new or emptied folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using iBoxDB.LocalServer.Replication;

namespace iBoxDB.LocalServer
{
	public interface IDatabase : IDisposable
	{
	}

	public class DatabaseConfig
	{
		internal readonly Dictionary<string, string[]> keys = new Dictionary<string, string[]> ();

		public void EnsureTable<T> (string name, params string[] keyFields)
		{
			keys [name] = keyFields;
		}
	}

	public class CommitResult
	{
		public readonly bool ok;

		internal CommitResult (bool ok)
		{
			this.ok = ok;
		}

		public void Assert ()
		{
			if (!ok)
				throw new InvalidOperationException ("iBoxDB commit failed: a record with that key exists");
		}
	}

	public class DB : IDatabase
	{
		static string root = ".";
		static readonly object fileLock = new object ();
		static readonly Dictionary<string, JObject> cache = new Dictionary<string, JObject> ();
		static readonly Dictionary<string, DateTime> stamps = new Dictionary<string, DateTime> ();
		readonly long id;
		readonly DatabaseConfig config = new DatabaseConfig ();
		IBoxRecycler recycler;

		public DB (long id)
		{
			this.id = id;
		}

		// The folder every database file is kept in (tests point it at their own folder).
		public static void Root (string folder)
		{
			root = folder;
		}

		public DatabaseConfig GetConfig ()
		{
			return config;
		}

		public void SetBoxRecycler (IBoxRecycler boxRecycler)
		{
			recycler = boxRecycler;
		}

		public AutoBox Open ()
		{
			return new AutoBox (this);
		}

		public void Dispose ()
		{
			(recycler as IDisposable)?.Dispose ();
			recycler = null;
		}

		string FilePath { get { return Path.Combine (root, "db" + id + ".json"); } }

		internal JObject Load ()
		{
			lock (fileLock) {
				string path = FilePath;
				DateTime stamp = File.Exists (path) ? File.GetLastWriteTimeUtc (path) : DateTime.MinValue;
				JObject state;
				if (!cache.TryGetValue (path, out state) || stamps [path] != stamp) {
					state = stamp == DateTime.MinValue ? new JObject { ["seq"] = new JObject (), ["tables"] = new JObject () }
						: JObject.Parse (File.ReadAllText (path));
					cache [path] = state;
					stamps [path] = stamp;
				}
				return state;
			}
		}

		internal static string Key (IEnumerable<object> values)
		{
			return new JArray (values.Select (v => v as JToken ?? JToken.FromObject (v))).ToString (Formatting.None);
		}

		internal string KeyOf (string table, JObject record)
		{
			string[] fields;
			if (!config.keys.TryGetValue (table, out fields))
				throw new InvalidOperationException ("iBoxDB: table " + table + " was not ensured");
			return Key (fields.Select (f => (object)(record [f] ?? JValue.CreateNull ())));
		}

		// Applies one commit's changes to the file at once: -1 (nothing written) when an insert meets an
		// existing key, else the number of changes that took effect; those go to the recycler as one BoxData.
		// A replica takes inserts as they come (the master already checked them).
		internal int Apply (JArray changes, bool replica)
		{
			var applied = new JArray ();
			lock (fileLock) {
				JObject state = Load ();
				var tables = (JObject)state ["tables"];
				var inserted = new HashSet<string> ();
				foreach (JObject c in changes)
					if (!replica && (string)c ["op"] == "insert" && (!inserted.Add (c ["table"] + c ["key"].ToString ())
						|| tables [(string)c ["table"]]?[(string)c ["key"]] != null))
						return -1;
				foreach (JObject c in changes) {
					string op = (string)c ["op"];
					if (op == "seq") {
						var seq = (JObject)state ["seq"];
						string pos = (string)c ["pos"];
						seq [pos] = Math.Max ((long?)seq [pos] ?? 0, (long)c ["value"]);
						applied.Add (c);
						continue;
					}
					string name = (string)c ["table"], key = (string)c ["key"];
					var table = tables [name] as JObject;
					if (table == null)
						tables [name] = table = new JObject ();
					bool exists = table [key] != null;
					if (op == "delete") {
						if (!exists)
							continue;
						table.Remove (key);
					} else {
						if (op == "update" && !exists)
							continue;
						table [key] = c ["record"].DeepClone ();
					}
					applied.Add (c);
				}
				if (applied.Count == 0)
					return 0;
				Directory.CreateDirectory (root);
				File.WriteAllText (FilePath, state.ToString (Formatting.None));
				stamps [FilePath] = File.GetLastWriteTimeUtc (FilePath);
			}
			if (!replica && recycler != null)
				recycler.OnReceived (new Socket (), new BoxData (applied), true);
			return applied.Count;
		}
	}

	public class AutoBox
	{
		readonly DB db;

		internal AutoBox (DB db)
		{
			this.db = db;
		}

		public IDatabase GetDatabase ()
		{
			return db;
		}

		public Box Cube ()
		{
			return new Box (db);
		}

		public T SelectKey<T> (string table, params object[] key)
		{
			var record = db.Load () ["tables"] [table]?[DB.Key (key)] as JObject;
			return record == null ? default (T) : record.ToObject<T> ();
		}

		// Update and Delete commit at once; false when no record has that key.
		public bool Update<T> (string table, T obj)
		{
			JObject record = JObject.FromObject (obj);
			return Run ("update", table, db.KeyOf (table, record), record);
		}

		public bool Delete (string table, params object[] key)
		{
			return Run ("delete", table, DB.Key (key), null);
		}

		bool Run (string op, string table, string key, JObject record)
		{
			var change = new JObject { ["op"] = op, ["table"] = table, ["key"] = key };
			if (record != null)
				change ["record"] = record;
			return db.Apply (new JArray (change), false) > 0;
		}
	}

	public class Binder
	{
		readonly Box box;
		readonly string table;

		internal Binder (Box box, string table)
		{
			this.box = box;
			this.table = table;
		}

		public bool Insert<T> (T obj)
		{
			return box.Add ("insert", table, JObject.FromObject (obj));
		}
	}

	// One transaction: changes wait for Commit; reads do not see them.
	public class Box : IDisposable
	{
		static readonly Regex query = new Regex (
			@"^\s*from\s+(\w+)(?:\s+where\s+(\w+)\s*==?\s*\?)?(?:\s+order\s+by\s+(\w+)(?:\s+(asc|desc))?)?(?:\s+limit\s+(\d+)(?:\s*,\s*(\d+))?)?\s*$",
			RegexOptions.IgnoreCase);
		static readonly IComparer<JToken> order = Comparer<JToken>.Create ((a, b) => ((JValue)a).CompareTo ((JValue)b));
		readonly DB db;
		readonly JObject state;
		readonly JArray changes = new JArray ();
		readonly Dictionary<string, long> seqs = new Dictionary<string, long> ();

		internal Box (DB db)
		{
			this.db = db;
			state = db.Load ();
		}

		public Binder this [string table] { get { return new Binder (this, table); } }

		internal bool Add (string op, string table, JObject record)
		{
			changes.Add (new JObject { ["op"] = op, ["table"] = table, ["key"] = db.KeyOf (table, record), ["record"] = record });
			return true;
		}

		// The next id of sequence pos: step, 2 * step, ... (kept with the records at Commit).
		public long NewId (int pos, long step)
		{
			string key = pos.ToString ();
			long last;
			if (!seqs.TryGetValue (key, out last))
				last = (long?)state ["seq"] [key] ?? 0;
			long value = seqs [key] = last + step;
			changes.Add (new JObject { ["op"] = "seq", ["pos"] = pos.ToString (), ["value"] = value });
			return value;
		}

		// "from T [where f=?] order by f asc|desc [limit n | limit start,n]"; extra arguments are ignored.
		public IEnumerable<T> Select<T> (string ql, params object[] args)
		{
			Match m = query.Match (ql);
			if (!m.Success)
				throw new NotSupportedException ("iBoxDB stand-in: query not supported: " + ql);
			var table = state ["tables"] [m.Groups [1].Value] as JObject;
			IEnumerable<JToken> rows = table == null ? Enumerable.Empty<JToken> () : table.Properties ().Select (p => p.Value);
			if (m.Groups [2].Success) {
				JToken wanted = JToken.FromObject (args [0]);
				string field = m.Groups [2].Value;
				rows = rows.Where (r => JToken.DeepEquals (r [field] ?? JValue.CreateNull (), wanted));
			}
			if (m.Groups [3].Success) {
				string field = m.Groups [3].Value;
				Func<JToken, JToken> by = r => r [field] ?? JValue.CreateNull ();
				rows = m.Groups [4].Value.ToLower () == "desc" ? rows.OrderByDescending (by, order) : rows.OrderBy (by, order);
			}
			if (m.Groups [6].Success)
				rows = rows.Skip (int.Parse (m.Groups [5].Value)).Take (int.Parse (m.Groups [6].Value));
			else if (m.Groups [5].Success)
				rows = rows.Take (int.Parse (m.Groups [5].Value));
			return rows.Select (r => r.ToObject<T> ()).ToList ();
		}

		public CommitResult Commit ()
		{
			int n = db.Apply (changes, false);
			changes.Clear ();
			return new CommitResult (n >= 0);
		}

		public void Dispose ()
		{
			changes.Clear ();
		}
	}
}
