// Stands in for the Firebase Unity SDK's Realtime Database (the game's server), written for this project:
// references, queries, snapshots, transactions and OnDisconnect writes over the tree in FirebaseDatabase.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Db = Firebase.Database.FirebaseDatabase;

namespace Firebase.Database
{
    public class Query
    {
        internal readonly string path;
        readonly string orderBy;
        readonly Func<JToken, bool> filter;

        internal Query(string path, string orderBy = null, Func<JToken, bool> filter = null)
        {
            this.path = string.Join("/", Db.split(path));
            this.orderBy = orderBy;
            this.filter = filter;
        }

        public Query OrderByChild(string child) => new Query(path, child);
        public Query StartAt(double value) => new Query(path, orderBy, v => Db.compareValues(v, value) >= 0);
        public Query EqualTo(string value) => new Query(path, orderBy, v => Db.compareValues(v, value) == 0);

        /// <summary>The value at the path; for an ordered query, the matching children sorted by that child, then by key.</summary>
        public Task<DataSnapshot> GetValueAsync() => Later.Run(() => {
            if (orderBy == null) return Db.snapshot(path);
            var kids = (Db.get(path) as JObject)?.Properties().ToList() ?? new List<JProperty>();
            var found = kids.Where(p => filter == null || filter(Db.at(p.Value, orderBy))).ToList();
            found.Sort((a, b) => {
                int c = Db.compareValues(Db.at(a.Value, orderBy), Db.at(b.Value, orderBy));
                return c != 0 ? c : Db.compareKeys(a.Name, b.Name);
            });
            var data = found.Count == 0 ? null : new JObject(found.Select(p => new JProperty(p.Name, p.Value)));
            return new DataSnapshot(new DatabaseReference(path), data, false);
        });
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(string path) : base(path) { }

        public string Key => path.Length == 0 ? null : path.Substring(path.LastIndexOf('/') + 1);

        public DatabaseReference Child(string child) => new DatabaseReference(path + "/" + child);

        public DatabaseReference Push() => Child(Db.pushKey());

        public Task SetValueAsync(object value) => set(Db.toToken(value));

        public Task SetRawJsonValueAsync(string json) => set(JToken.Parse(json));

        Task set(JToken value)
        {
            Db.write(path, (path, value));
            return Later.Run(() => true);
        }

        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            Db.write(path, update.Select(e => (path + "/" + e.Key, Db.toToken(e.Value))).ToArray());
            return Later.Run(() => true);
        }

        /// <summary>On the frame loop the handler sees the current value; Success writes its data, Abort leaves the value.</summary>
        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> handler) => Later.Run(() => {
            TransactionResult result;
            // This stub calls the handler once, on the stored value, and then writes the result;
            // the real SDK may call the handler several times, the first time possibly with a null
            // cached value.
            try { result = handler(new MutableData(Db.get(path))); }
            catch (Exception e) { Debug.LogError(e.ToString()); throw; }
            if (result.data != null) Db.write(path, (path, result.data.data));
            return Db.snapshot(path);
        });

        public OnDisconnect OnDisconnect() => new OnDisconnect(path);

        public event EventHandler<ValueChangedEventArgs> ValueChanged {
            add { Db.listen(path, value); }
            remove { Db.unlisten(path, value); }
        }
    }

    public class DataSnapshot
    {
        internal readonly JToken data;
        readonly bool keyOrder;

        internal DataSnapshot(DatabaseReference reference, JToken data, bool keyOrder)
        {
            Reference = reference;
            this.data = data?.DeepClone();
            this.keyOrder = keyOrder;
        }

        public DatabaseReference Reference { get; }
        public string Key => Reference.Key;
        public bool Exists => data != null;
        public object Value => Db.toValue(data);
        public long ChildrenCount => (data as JObject)?.Count ?? 0;
        public string GetRawJsonValue() => data?.ToString(Formatting.None);

        public IEnumerable<DataSnapshot> Children {
            get {
                var kids = (data as JObject)?.Properties().ToList() ?? new List<JProperty>();
                if (keyOrder) kids.Sort((a, b) => Db.compareKeys(a.Name, b.Name));
                return kids.Select(p => new DataSnapshot(Reference.Child(p.Name), p.Value, true)).ToList();
            }
        }
    }

    public class MutableData
    {
        internal JToken data;

        internal MutableData(JToken data) { this.data = data; }

        public object Value {
            get => Db.toValue(data);
            set => data = Db.clean(Db.toToken(value));
        }

        public long ChildrenCount => (data as JObject)?.Count ?? 0;
    }

    public class TransactionResult
    {
        internal MutableData data;

        public static TransactionResult Success(MutableData data) => new TransactionResult { data = data };
        public static TransactionResult Abort() => new TransactionResult();
    }

    /// <summary>Writes kept by the server and applied when the app goes offline (FirebaseDatabase.GoOffline).</summary>
    public class OnDisconnect
    {
        readonly string path;

        internal OnDisconnect(string path) { this.path = path; }

        public Task SetValue(object value)
        {
            Db.onDisconnect.Add((path, Db.toToken(value)));
            return Later.Run(() => true);
        }

        public Task Cancel()
        {
            Db.onDisconnect.RemoveAll(op => op.path == path || op.path.StartsWith(path + "/"));
            return Later.Run(() => true);
        }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public DataSnapshot Snapshot { get; internal set; }
        public DatabaseError DatabaseError { get; internal set; }
    }

    public class DatabaseError
    {
        public string Message { get; internal set; }
    }
}
