// Stands in for the Firebase Unity SDK's Realtime Database (the game's server), written for this project:
// one JSON tree in the process, no network, seeded at start from seed.json (embedded in Stubs) with the
// "Battle" table. Writes change the tree at once; task completions, transaction handlers and ValueChanged
// events are delivered on the engine's frame loop (EngineHost.Post), after the call that caused them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        static JObject root;
        static readonly Dictionary<string, List<EventHandler<ValueChangedEventArgs>>> listeners =
            new Dictionary<string, List<EventHandler<ValueChangedEventArgs>>>();
        internal static readonly List<(string path, JToken value)> onDisconnect = new List<(string, JToken)>();
        static long pushTime, pushCount;

        static FirebaseDatabase() { Reset(); }

        public DatabaseReference GetReference(string path) => new DatabaseReference(path);

        /// <summary>Host and tests: the app's connection drops, so the server applies the kept OnDisconnect writes.</summary>
        public void GoOffline()
        {
            var kept = onDisconnect.ToList();
            onDisconnect.Clear();
            foreach (var op in kept) write(op.path, op);
        }

        /// <summary>Tests: the tree back to the seed; listeners and kept OnDisconnect writes forgotten.</summary>
        public static void Reset()
        {
            using (var seed = typeof(FirebaseDatabase).Assembly.GetManifestResourceStream("Firebase.seed.json"))
                root = JObject.Parse(new StreamReader(seed).ReadToEnd());
            listeners.Clear();
            onDisconnect.Clear();
        }

        // ---- the tree ----

        internal static string[] split(string path) => (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        internal static JToken at(JToken node, string path)
        {
            foreach (var key in split(path)) {
                node = (node as JObject)?[key];
                if (node == null) return null;
            }
            return node;
        }

        internal static JToken get(string path) => at(root, path)?.DeepClone();

        internal static DataSnapshot snapshot(string path) => new DataSnapshot(new DatabaseReference(path), at(root, path), true);

        /// <summary>Writes each value at its path (all at or under `path`), then posts ValueChanged to every listener whose value changed.</summary>
        internal static void write(string path, params (string path, JToken value)[] ops)
        {
            var touched = listeners.Keys.Where(l => l.Length == 0 || path.Length == 0 || l == path
                || l.StartsWith(path + "/") || path.StartsWith(l + "/")).ToList();
            var before = touched.Select(l => at(root, l)?.DeepClone()).ToList();
            foreach (var op in ops)
                root = put(root, split(op.path), 0, clean(op.value)) as JObject ?? new JObject();
            for (int i = 0; i < touched.Count; i++) {
                if (JToken.DeepEquals(before[i], at(root, touched[i]))) continue;
                var snap = snapshot(touched[i]);
                foreach (var handler in listeners[touched[i]].ToList()) deliver(touched[i], handler, snap);
            }
        }

        static JToken put(JToken node, string[] keys, int i, JToken value)
        {
            if (i == keys.Length) return value;
            var obj = node as JObject ?? new JObject();
            var old = obj[keys[i]];
            var now = put(old, keys, i + 1, value);
            if (now == null) obj.Remove(keys[i]);
            else if (!ReferenceEquals(old, now)) obj[keys[i]] = now;
            return obj.Count == 0 ? null : obj;   // the server keeps no empty objects
        }

        /// <summary>A fresh copy as the server stores it: no nulls, no empty objects, arrays as objects keyed 0..n-1, whole numbers as integers.</summary>
        internal static JToken clean(JToken t)
        {
            if (t is JArray array) {
                var keyed = new JObject();
                for (int i = 0; i < array.Count; i++) keyed[i.ToString()] = array[i];
                t = keyed;
            }
            if (t is JObject obj) {
                var copy = new JObject();
                foreach (var p in obj.Properties()) {
                    var c = clean(p.Value);
                    if (c != null) copy[p.Name] = c;
                }
                return copy.Count == 0 ? null : copy;
            }
            if (t == null || t.Type == JTokenType.Null) return null;
            if (t.Type == JTokenType.Float) {
                double d = (double) t;
                if (d == Math.Floor(d) && Math.Abs(d) < 9e15) return new JValue((long) d);
            }
            return t.DeepClone();
        }

        internal static JToken toToken(object v)
        {
            switch (v) {
                case null: return null;
                case JToken t: return t;
                case string _: case bool _: return new JValue(v);
                case float _: case double _: case decimal _: return new JValue(Convert.ToDouble(v));
                case IDictionary d:
                    var obj = new JObject();
                    foreach (DictionaryEntry e in d) obj[e.Key.ToString()] = toToken(e.Value) ?? JValue.CreateNull();
                    return obj;
                case IList l: return new JArray(l.Cast<object>().Select(x => toToken(x) ?? JValue.CreateNull()));
                case IConvertible _: return new JValue(Convert.ToInt64(v));
                default: return JToken.FromObject(v);
            }
        }

        /// <summary>Values as the client hands them out: Dictionary, List (objects keyed 0..n-1), long, double, bool, string.</summary>
        internal static object toValue(JToken t)
        {
            if (t is JObject obj) {
                var index = obj.Properties().Select(p => int.TryParse(p.Name, out int n) && n >= 0 ? n : -1).ToList();
                if (index.Count > 0 && index.All(n => n >= 0) && index.Max() < 2 * index.Count) {
                    var list = new List<object>(new object[index.Max() + 1]);
                    foreach (var p in obj.Properties()) list[int.Parse(p.Name)] = toValue(p.Value);
                    return list;
                }
                return obj.Properties().ToDictionary(p => p.Name, p => toValue(p.Value));
            }
            if (!(t is JValue v)) return null;
            if (v.Type == JTokenType.Integer) return Convert.ToInt64(v.Value);
            if (v.Type == JTokenType.Float) return Convert.ToDouble(v.Value);
            return v.Value;
        }

        /// <summary>The server's order of keys: integer keys first by number, then the others as strings.</summary>
        internal static int compareKeys(string a, string b)
        {
            bool ia = int.TryParse(a, out int na), ib = int.TryParse(b, out int nb);
            if (ia && ib) return na.CompareTo(nb);
            return ia != ib ? (ia ? -1 : 1) : string.CompareOrdinal(a, b);
        }

        /// <summary>The server's order of values: missing, false, true, numbers, strings, objects.</summary>
        internal static int compareValues(JToken a, JToken b)
        {
            int ra = rank(a), rb = rank(b);
            if (ra != rb) return ra.CompareTo(rb);
            if (ra == 3) return ((double) a).CompareTo((double) b);
            return ra == 4 ? string.CompareOrdinal((string) a, (string) b) : 0;
        }

        static int rank(JToken t)
        {
            switch (t?.Type) {
                case null: case JTokenType.Null: return 0;
                case JTokenType.Boolean: return (bool) t ? 2 : 1;
                case JTokenType.Integer: case JTokenType.Float: return 3;
                case JTokenType.String: return 4;
                default: return 5;
            }
        }

        /// <summary>Push keys: time then a counter, in the server's alphabet, so they sort in order of creation.</summary>
        internal static string pushKey()
        {
            pushTime = Math.Max(pushTime, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            return encode(pushTime, 8) + encode(++pushCount, 12);
        }

        static string encode(long value, int length)
        {
            const string alphabet = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
            var chars = new char[length];
            for (int i = length - 1; i >= 0; i--, value /= 64) chars[i] = alphabet[(int) (value % 64)];
            return new string(chars);
        }

        // ---- ValueChanged ----

        internal static void listen(string path, EventHandler<ValueChangedEventArgs> handler)
        {
            if (!listeners.TryGetValue(path, out var list)) listeners[path] = list = new List<EventHandler<ValueChangedEventArgs>>();
            list.Add(handler);
            deliver(path, handler, snapshot(path));
        }

        internal static void unlisten(string path, EventHandler<ValueChangedEventArgs> handler)
        {
            if (listeners.TryGetValue(path, out var list) && list.Remove(handler) && list.Count == 0) listeners.Remove(path);
        }

        static void deliver(string path, EventHandler<ValueChangedEventArgs> handler, DataSnapshot snap)
        {
            EngineHost.Post(() => {
                if (listeners.TryGetValue(path, out var list) && list.Contains(handler))
                    handler(snap.Reference, new ValueChangedEventArgs { Snapshot = snap });
            });
        }
    }
}
