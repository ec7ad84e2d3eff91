// Stand-in for the Unity engine, which can't run on these machines: only the members that the
// game's scripts and the example host call, doing what Unity does with them. Frames run on a
// simulated clock, on one thread; nothing is rendered and no physics is simulated.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The player loop, which the host drives: it runs commands and frames through it.</summary>
    public static class Engine
    {
        /// <summary>
        /// Every frame adds this fixed step to Now, where Unity's frame time varies.
        /// </summary>
        private const float FrameTime = 0.05f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly MainThread mainThread = new MainThread();
        private static int frameCount;

        /// <summary>Game time in seconds.</summary>
        public static double Now { get; private set; }

        /// <summary>Runs a host action on the main thread.</summary>
        public static void Run(Action action) => mainThread.Run(action);

        /// <summary>Runs one frame; tells whether anything happened in it besides Update.</summary>
        public static bool Frame()
        {
            bool busy = false;
            mainThread.Run(() => busy = Step());
            return busy;
        }

        private static bool Step()
        {
            frameCount++;
            Now += FrameTime;
            bool busy = SceneManager.LoadPending();
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.awoken && !mb.started && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.started = busy = true;
                    Message(mb, "Start");
                }
            }
            busy |= mainThread.Drain();
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.started && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    Message(mb, "Update");
                }
            }
            foreach (Routine r in routines.ToList())
            {
                busy |= r.Step();
            }
            return busy;
        }

        private static List<MonoBehaviour> Behaviours() => objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

        /// <summary>Queues an action for the main thread; it runs in the next frame.</summary>
        internal static void Post(Action action) => mainThread.Post(_ => action(), null);

        internal static void Awake(GameObject go)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!mb.awoken && go.activeInHierarchy)
                {
                    mb.awoken = true;
                    Message(mb, "Awake");
                }
            }
            foreach (Transform child in go.transform)
            {
                if (go.activeInHierarchy)
                {
                    Awake(child.gameObject);
                }
            }
        }

        /// <summary>Calls a script's method by name, as Unity's messages do; an exception is printed.</summary>
        internal static void Message(object target, string method, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null)
            {
                Call(() => m.Invoke(target, args));
            }
        }

        /// <summary>Runs a script's callback; an exception is printed, as Unity's console would, and the frame goes on.</summary>
        internal static void Call(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Log(e);
            }
        }

        internal static void Log(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Console.WriteLine(e.GetType().Name + ": " + e.Message);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Routine r = new Routine { owner = owner, it = routine };
            routines.Add(r);
            r.Next();
        }

        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator it;
            private double until;
            private int frame;

            public bool Step()
            {
                if (owner.destroyed)
                {
                    routines.Remove(this);
                    return false;
                }
                if (frame >= frameCount || Now < until)
                {
                    return false;
                }
                Next();
                return true;
            }

            public void Next()
            {
                frame = frameCount;
                bool more = false;
                try
                {
                    more = it.MoveNext();
                }
                catch (Exception e)
                {
                    Log(e);
                }
                if (!more)
                {
                    routines.Remove(this);
                }
                // WWW and UnityWebRequest fetch at once, so any other yield waits for the next frame.
                until = it.Current is WaitForSeconds w ? Now + w.seconds - 1e-6 : 0;
            }
        }

        /// <summary>As Unity's engine calls: off the main thread, or on a destroyed object, they throw.</summary>
        internal static void Check(Object target, string member)
        {
            if (Thread.CurrentThread != mainThread.thread)
            {
                throw new UnityException(member + " can only be called from the main thread.");
            }
            if (target != null && target.destroyed)
            {
                throw new MissingReferenceException("The object of type '" + target.GetType().Name + "' has been destroyed but you are still trying to access it.");
            }
        }

        /// <summary>The main thread's synchronization context, as Unity's: what is posted to it runs in the next frame.</summary>
        private class MainThread : SynchronizationContext
        {
            private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
            public readonly Thread thread = Thread.CurrentThread;

            public void Run(Action action)
            {
                SetSynchronizationContext(this);
                Call(action);
            }

            public bool Drain()
            {
                int n = queue.Count;
                for (int i = 0; i < n && queue.TryDequeue(out Action action); i++)
                {
                    Call(action);
                }
                return n > 0;
            }

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue(() => d(state));
        }
    }

    /// <summary>
    /// No == overload here, so a destroyed object doesn't compare equal to null as it does in
    /// Unity; using one through Check throws instead.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            // Destroys at once and sends OnDestroy right away, where Unity waits until the end of
            // the frame; a component given here is left alone, where Unity removes it.
            if (obj is GameObject go && !go.destroyed)
            {
                foreach (Transform child in go.transform)
                {
                    Destroy(child.gameObject);
                }
                go.destroyed = true;
                go.transform.parent = null;
                Engine.objects.Remove(go);
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        Engine.Message(mb, "OnDestroy");
                    }
                }
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // A component given here fails this cast, where Unity keeps the component's
            // GameObject.
            Transform t = ((GameObject)target).transform;
            while (t.parent != null)
            {
                t = t.parent;
            }
            t.gameObject.persistent = true;
        }

        /// <summary>The components of type T on active objects, in the order the objects were made.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Awake(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public void SetActive(bool value)
        {
            Engine.Check(this, "SetActive");
            // No OnEnable or OnDisable is sent here, unlike Unity.
            activeSelf = value;
            Engine.Awake(this);
        }

        public void SendMessage(string methodName, object value)
        {
            // A message nobody handles passes silently here, where Unity's default logs an error.
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                Engine.Message(mb, methodName, value);
            }
        }

        /// <summary>
        /// Matches whole names only; Unity's Find also takes a path such as "a/b".
        /// </summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Check(this, "StartCoroutine");
            Engine.StartCoroutine(this, routine);
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class Sprite : Object
    {
        private Sprite()
        {
        }

        /// <summary>
        /// Only the texture's name is kept; rect and pivot are ignored, where Unity's sprite uses
        /// them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name };
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }

        public int height { get; }
    }

    public class AudioClip : Object
    {
        private AudioClip()
        {
        }
    }

    /// <summary>Plays nothing: there is no sound device.</summary>
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }

    /// <summary>Shows nothing: there is no renderer.</summary>
    public class ParticleSystem : Component
    {
        public void Play()
        {
        }
    }

    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    /// <summary>Stores what it is given; no physics is simulated, so nothing moves.</summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float rotation;

        public void AddForce(Vector2 force)
        {
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
        }
    }

    public class Collider2D : Component
    {
        public bool isTrigger;
    }

    public class Collision2D
    {
        public Collision2D(GameObject other)
        {
            gameObject = other;
        }

        public GameObject gameObject { get; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Fetches at once (http, https or file), so it is done when yielded.</summary>
    public class WWW
    {
        private static readonly HttpClient http = new HttpClient();
        private static readonly byte[] png = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private readonly string url;
        private readonly byte[] bytes;

        public WWW(string url)
        {
            this.url = url;
            bytes = Fetch(url);
        }

        /// <summary>A texture as big as the PNG header says; null for anything that isn't a PNG.</summary>
        public Texture2D texture =>
            bytes != null && bytes.Length >= 24 && bytes.Take(8).SequenceEqual(png)
                ? new Texture2D(BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20))) { name = Path.GetFileName(url) }
                : null;

        internal static byte[] Fetch(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                return uri.IsFile ? File.ReadAllBytes(uri.LocalPath) : Task.Run(() => http.GetByteArrayAsync(uri)).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Empty here; Unity's has isDone and progress, and a yield on it waits only to the next frame.
    /// </summary>
    public class AsyncOperation
    {
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 down => new Vector2(0, -1);
        public static Vector2 left => new Vector2(-1, 0);
        public static Vector2 right => new Vector2(1, 0);

        public static Vector2 operator *(Vector2 v, float d) => new Vector2(v.x * d, v.y * d);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        /// <summary>
        /// Ignores its arguments; Unity's Rect stores position and size.
        /// </summary>
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>Reads Resources/ beside the program: an asset named after the file, or null.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Path.GetFileName(path);
            if (!Directory.Exists(dir) || !Directory.EnumerateFiles(dir, file + ".*").Any())
            {
                return null;
            }
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = file;
            return asset;
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Writes public properties too and skips private [SerializeField] fields, where Unity's
        /// JsonUtility does the reverse.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Json.Options);
    }

    internal static class Json
    {
        /// <summary>Public fields, as Unity writes them: a null string is written as "".</summary>
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new NullAsEmpty() }
        };

        private class NullAsEmpty : JsonConverter<string>
        {
            public override bool HandleNull => true;

            public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.GetString();

            public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) => writer.WriteStringValue(value ?? string.Empty);
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        private string value = string.Empty;

        public string text
        {
            get => value;
            set
            {
                Engine.Check(this, "set_text");
                this.value = value;
            }
        }

        public Color color;
    }

    /// <summary>
    /// Has no onClick here; the host calls a method by name instead.
    /// </summary>
    public class Button : Component
    {
    }

    public class InputField : Component
    {
        /// <summary>
        /// A plain field here: setting it raises no onValueChanged, as Unity's text property does.
        /// </summary>
        public string text = string.Empty;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        private static Scene active;
        private static string pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Takes effect at the next frame.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.Check(null, "LoadScene");
            pending = sceneName;
        }

        public static Scene GetActiveScene() => active;

        /// <summary>Destroys the old scene's objects, but those kept by DontDestroyOnLoad, then raises sceneLoaded.</summary>
        internal static bool LoadPending()
        {
            if (pending == null)
            {
                return false;
            }
            foreach (GameObject go in Engine.objects.Where(o => o.transform.parent == null && !o.persistent).ToList())
            {
                Object.Destroy(go);
            }
            active = new Scene { name = pending };
            pending = null;
            Engine.Call(() => sceneLoaded?.Invoke(active, LoadSceneMode.Single));
            return true;
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private string url;

        public bool isNetworkError { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public AsyncOperation Send()
        {
            isNetworkError = WWW.Fetch(url) == null;
            return new AsyncOperation();
        }
    }
}
