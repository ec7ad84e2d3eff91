// Stand-in for the Firebase Unity SDK, which can't be had here. The realtime database is a small
// working replacement: one in-memory tree for the run, whose events reach the scripts through the
// engine's main-thread queue. Sign-in and analytics are plain stand-ins: no password is checked and
// no event is sent anywhere.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using Node = System.Collections.Generic.SortedDictionary<string, object>;

namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        /// <summary>Recorded only: nothing connects to it.</summary>
        public string DatabaseUrl { get; set; }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) => app.DatabaseUrl = url;
    }
}

namespace Firebase.Auth
{
    public class FirebaseUser
    {
        internal FirebaseUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; }
    }

    public class FirebaseAuth
    {
        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

        public FirebaseUser CurrentUser { get; private set; }

        /// <summary>Raised on sign-in and sign-out, in the next frame; not on subscribing.</summary>
        public event EventHandler StateChanged;

        /// <summary>The sign-in service isn't here: the token is taken as the user's id, unchecked.</summary>
        public Task<FirebaseUser> SignInWithCustomTokenAsync(string customToken)
        {
            CurrentUser = new FirebaseUser(customToken);
            Engine.Post(() => StateChanged?.Invoke(this, EventArgs.Empty));
            return Task.FromResult(CurrentUser);
        }

        public void SignOut()
        {
            CurrentUser = null;
            Engine.Post(() => StateChanged?.Invoke(this, EventArgs.Empty));
        }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string parameterName, string parameterValue)
        {
        }

        public Parameter(string parameterName, long parameterValue)
        {
        }
    }

    public static class FirebaseAnalytics
    {
        public const string EventSpendVirtualCurrency = "spend_virtual_currency";
        public const string ParameterItemId = "item_id";
        public const string ParameterItemName = "item_name";
        public const string ParameterValue = "value";

        public static void LogEvent(string name)
        {
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
        }
    }
}

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        private readonly Node root = new Node(StringComparer.Ordinal) { [".info"] = new Node(StringComparer.Ordinal) { ["connected"] = true } };
        private readonly List<Listener> listeners = new List<Listener>();
        private readonly List<string> onDisconnect = new List<string>();
        private int pushes;

        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference RootReference => new DatabaseReference(this, string.Empty);

        public DatabaseReference GetReference(string path) => RootReference.Child(path);

        /// <summary>The connection ends: the OnDisconnect writes are carried out and .info/connected turns false.</summary>
        public void GoOffline()
        {
            onDisconnect.ForEach(path => Write(path, null));
            onDisconnect.Clear();
            Write(".info/connected", false);
        }

        /// <summary>
        /// Keys are "-" and an eight-digit counter here, e.g. -00000003 for the third push, unlike
        /// Firebase's 20-character time-based keys; both sort in creation order.
        /// </summary>
        internal string PushKey() => "-" + (++pushes).ToString("D8");

        internal void RemoveOnDisconnect(string path) => onDisconnect.Add(path);

        internal object Read(string path) => Walk(root, path);

        internal static object Walk(object node, string path)
        {
            foreach (string key in Keys(path))
            {
                node = node is Node n && n.TryGetValue(key, out object child) ? child : null;
            }
            return node;
        }

        /// <summary>Writes at once; null removes, with the parents it leaves empty. Listeners hear of it in the next frame.</summary>
        internal void Write(string path, object value)
        {
            List<object> before = listeners.Select(l => Clone(Read(l.path))).ToList();
            string[] keys = Keys(path);
            List<Node> parents = new List<Node> { root };
            foreach (string key in keys.SkipLast(1))
            {
                if (!(parents[^1].TryGetValue(key, out object child) && child is Node n))
                {
                    parents[^1][key] = n = new Node(StringComparer.Ordinal);
                }
                parents.Add(n);
            }
            if (value == null)
            {
                parents[^1].Remove(keys[^1]);
            }
            else
            {
                parents[^1][keys[^1]] = value;
            }
            for (int i = parents.Count - 1; i > 0 && parents[i].Count == 0; i--)
            {
                parents[i - 1].Remove(keys[i - 1]);
            }

            // Child events come before value events, as Firebase sends them.
            List<(Listener, object)> changes = listeners.Zip(before, (l, old) => (l, old)).ToList();
            foreach ((Listener l, object old) in changes.Where(c => c.Item1.child && c.Item2 is Node))
            {
                foreach (KeyValuePair<string, object> gone in ((Node)old).Where(kv => !(Read(l.path) is Node n && n.ContainsKey(kv.Key))))
                {
                    Deliver(l, gone.Value);
                }
            }
            foreach ((Listener l, object old) in changes.Where(c => !c.Item1.child && ToJson(c.Item2) != ToJson(Read(c.Item1.path))))
            {
                Deliver(l, Clone(Read(l.path)));
            }
        }

        internal void Listen(Listener l)
        {
            listeners.Add(l);
            if (!l.child)
            {
                Deliver(l, Clone(Read(l.path)));
            }
        }

        internal void Unlisten(string path, Delegate handler, bool child) =>
            listeners.Remove(listeners.FirstOrDefault(l => l.path == path && l.handler.Equals(handler) && l.child == child));

        private void Deliver(Listener l, object value) => Engine.Post(() =>
        {
            if (listeners.Contains(l))
            {
                l.call(new DataSnapshot(value));
            }
        });

        internal static string[] Keys(string path) => path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        internal static string ToJson(object value) => value == null ? null : JsonSerializer.Serialize(value, Json.Options);

        internal static object FromJson(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Node n = new Node(StringComparer.Ordinal);
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        object v = FromJson(p.Value);
                        if (v != null)
                        {
                            n[p.Name] = v;
                        }
                    }
                    return n.Count > 0 ? n : null;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out long l) ? l : e.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return e.GetBoolean();
                default:
                    return null;
            }
        }

        internal static object Clone(object value) =>
            value is Node n ? new Node(n.ToDictionary(kv => kv.Key, kv => Clone(kv.Value)), StringComparer.Ordinal) : value;

        internal class Listener
        {
            public string path;
            public Delegate handler;
            public bool child;
            public Action<DataSnapshot> call;
        }
    }

    public class DatabaseReference
    {
        internal readonly FirebaseDatabase db;
        internal readonly string path;

        internal DatabaseReference(FirebaseDatabase db, string path)
        {
            this.db = db;
            this.path = path;
        }

        public DatabaseReference Child(string pathString) => new DatabaseReference(db, string.Join("/", FirebaseDatabase.Keys(path + "/" + pathString)));

        /// <summary>A child with a new unique key; keys sort in the order they were made.</summary>
        public DatabaseReference Push() => Child(db.PushKey());

        public Task SetValueAsync(object value)
        {
            db.Write(path, value is int i ? (long)i : value);
            return Task.CompletedTask;
        }

        public Task SetRawJsonValueAsync(string jsonValue)
        {
            db.Write(path, FirebaseDatabase.FromJson(JsonDocument.Parse(jsonValue).RootElement));
            return Task.CompletedTask;
        }

        public Task<DataSnapshot> GetValueAsync() => Task.FromResult(new DataSnapshot(FirebaseDatabase.Clone(db.Read(path))));

        public OnDisconnect OnDisconnect() => new OnDisconnect(this);

        /// <summary>Fires with the current value after subscribing, then after each change at or under this path.</summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add => db.Listen(new FirebaseDatabase.Listener { path = path, handler = value, call = s => value(this, new ValueChangedEventArgs(s)) });
            remove => db.Unlisten(path, value, false);
        }

        /// <summary>Fires when a direct child is removed.</summary>
        public event EventHandler<ChildChangedEventArgs> ChildRemoved
        {
            add => db.Listen(new FirebaseDatabase.Listener { path = path, handler = value, child = true, call = s => value(this, new ChildChangedEventArgs(s)) });
            remove => db.Unlisten(path, value, true);
        }
    }

    public class OnDisconnect
    {
        private readonly DatabaseReference reference;

        internal OnDisconnect(DatabaseReference reference)
        {
            this.reference = reference;
        }

        public Task RemoveValue()
        {
            reference.db.RemoveOnDisconnect(reference.path);
            return Task.CompletedTask;
        }
    }

    public class DataSnapshot
    {
        private readonly object value;

        internal DataSnapshot(object value)
        {
            this.value = value;
        }

        public bool Exists => value != null;

        /// <summary>A string, long, double or bool; a dictionary for a node; null where nothing is.</summary>
        public object Value => value;

        public DataSnapshot Child(string path) => new DataSnapshot(FirebaseDatabase.Walk(value, path));

        public string GetRawJsonValue() => FirebaseDatabase.ToJson(value);
    }

    /// <summary>
    /// Empty here, unlike Firebase's DatabaseError, which carries a code and a message.
    /// </summary>
    public class DatabaseError
    {
    }

    public class ValueChangedEventArgs : EventArgs
    {
        internal ValueChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; }

        /// <summary>Always null: the in-memory tree has no errors to report.</summary>
        public DatabaseError DatabaseError { get; }
    }

    /// <summary>
    /// Carries only the snapshot here; Firebase's also has DatabaseError and PreviousChildName.
    /// </summary>
    public class ChildChangedEventArgs : EventArgs
    {
        internal ChildChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; }
    }
}
