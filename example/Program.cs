// The example host: plays the Unity engine's part for the game's scripts. It builds each scene's
// objects as the editor would have laid them out, passes on the player's taps and the physics
// engine's contacts, and prints the screen after each command read from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    // A scene is written as "name:Component,Component ( children )"; a leading "-" makes an object
    // start inactive. Each object also gets a SpriteRenderer, and its fields' objects are found by name.
    private const string Manager = "LalaoManager:LalaoManager ( -popupPanel ( message:Text ) -spinnerPanel -videoPanel -videoLoadingPanel )";
    /// <summary>
    /// A suffix for a piece: villainKeeper plus Piece gives
    /// "villainKeeper:Kapsily,Rigidbody2D,Collider2D ( avatar:Avatar )", so every piece has its own
    /// child named avatar.
    /// </summary>
    private const string Piece = ":Kapsily,Rigidbody2D,Collider2D ( avatar:Avatar )";
    /// <summary>
    /// A suffix for a score ball, whose children x, v and c each carry a ParticleSystem while vx
    /// carries none.
    /// </summary>
    private const string Score = ":ScoreBall ( vx x:ParticleSystem v:ParticleSystem c:ParticleSystem )";

    /// <summary>
    /// Eight score balls, heroPointsBall[0] to [3] and villainPointsBall[0] to [3], named so that
    /// Build fills array fields of those names with four items each.
    /// </summary>
    private static readonly string PointBalls = string.Join(" ", new[] { "hero", "villain" }.SelectMany(side => Enumerable.Range(0, 4).Select(i => side + "PointsBall[" + i + "]" + Score)));

    private static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>
    {
        ["Menu"] = "MenuController:MenuController ( username:Text venty:Text menuPanel -buyinPanel ( vsText:Text ) "
            + "-namePanel ( nameText:Text nameInput:InputField nameEdit:Button nameSave:Button ) )",
        ["Matched"] = "MatchedController:MatchedController ( heroName:Text villainName:Text "
            + $"villainKeeper{Piece} villainStriker{Piece} heroKeeper{Piece} heroStriker{Piece} "
            + "vsHero1 vsHero2 vsVillain1 vsVillain2 agree:Button disagree:Button )",
        ["Play"] = "PlayController:PlayController,AudioSource ( field heroName:Text villainName:Text "
            + "-shootLeft:Button -shootRight:Button -saveLeft:Button -saveRight:Button "
            + $"heroStrikerKapsily{Piece} heroKeeperKapsily{Piece} villainStrikerKapsily{Piece} villainKeeperKapsily{Piece} "
            + "heroGoal:Goal,Collider2D villainGoal:Goal,Collider2D ballGO:Ball,Rigidbody2D,Collider2D "
            + $"heroSetsText:Text heroPointsText:Text villainSetsText:Text villainPointsText:Text {PointBalls} "
            + $"setPointsBall{Score} heroSetBall{Score} villainSetBall{Score} matchSetBall{Score} "
            + "-GOPanel ( GOGoldCup GOBuyin:Text GOVenty:Text winImage loseImage videoText:Text ) -matchPanel ( matchText:Text ) ads )",
    };

    private static GameObject controller;

    public static void Main()
    {
        // Subscribed before anything is built, so each later scene load is laid out during the
        // frame that takes it; the new scripts Awake in the handler and Start later in that same
        // frame.
        SceneManager.sceneLoaded += (scene, mode) => controller = Scenes.TryGetValue(scene.name, out string spec) ? Build(spec) : null;
        // Run through Engine.Run so script calls see the main thread's synchronization context and
        // an exception is printed instead of ending the run.
        Engine.Run(() => Build(Manager));
        Settle();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            if (line.Trim().Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line);
            // At most two parts, so in "set users/a {"n": 1}" the path and the JSON stay together
            // for Command to split again.
            string[] words = line.Trim().Split(' ', 2);
            if (words[0] == "wait")
            {
                // Advances game time in 0.05 s frames, running starts, updates, posted work and
                // coroutines; "wait 1" runs about twenty frames.
                for (double end = Engine.Now + double.Parse(words[1]); Engine.Now < end;)
                {
                    Engine.Frame();
                }
            }
            else
            {
                Engine.Run(() => Command(words[0], words.Length > 1 ? words[1] : null));
            }
            Settle();
        }
        // At end of input the OnDisconnect removals are carried out before the final tree is
        // printed.
        FirebaseDatabase.DefaultInstance.GoOffline();
        Console.WriteLine("offline: " + FirebaseDatabase.DefaultInstance.RootReference.GetValueAsync().Result.GetRawJsonValue());
    }

    /// <summary>Runs frames until one passes with nothing queued, loaded, started or resumed; then prints the screen.</summary>
    private static void Settle()
    {
        // Frame runs before the count is checked; the cap ends the wait after about a thousand
        // frames when something, such as a coroutine yielding every frame, keeps each frame busy.
        for (int i = 0; Engine.Frame() && i < 1000; i++)
        {
        }
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            string path = t.gameObject.name;
            // Stops below the topmost ancestor, so the scene root's name is left out: nameText
            // under namePanel under MenuController prints as namePanel/nameText.
            for (Transform p = t.parent; p != null && p.parent != null; p = p.parent)
            {
                path = p.gameObject.name + "/" + path;
            }
            string text = t.GetComponent<Text>()?.text ?? t.GetComponent<InputField>()?.text;
            Sprite sprite = t.GetComponent<SpriteRenderer>()?.sprite;
            // A button prints as [path] whatever text or sprite it also has.
            if (t.GetComponent<Button>() != null)
            {
                Console.WriteLine("[" + path + "]");
            }
            else if (!string.IsNullOrEmpty(text))
            {
                Console.WriteLine(path + ": " + text.Replace(Environment.NewLine, " | "));
            }
            else if (sprite != null)
            {
                // A sprite named like its object, as a panel's art is, prints the bare path; a
                // scale other than 1 adds e.g. " x0.5"; objects with neither text nor sprite print
                // nothing.
                Console.WriteLine(path + (sprite.name == t.gameObject.name ? "" : ": " + sprite.name) + (t.localScale.x == 1 ? "" : " x" + t.localScale.x));
            }
        }
    }

    private static void Command(string name, string arg)
    {
        switch (name)
        {
            case "signin":
                FirebaseAuth.DefaultInstance.SignInWithCustomTokenAsync(arg);
                break;
            case "type":
                UnityEngine.Object.FindObjectsOfType<InputField>()[0].text = arg;
                break;
            case "touch":
                string[] o = arg.Split(' ');
                // Find sees only active objects, so a name that is inactive or absent makes Touch
                // throw, which Engine.Run prints.
                Touch(GameObject.Find(o[0]), GameObject.Find(o[1]));
                break;
            case "set":
                string[] p = arg.Split(' ', 2);
                // The path is the first word and the JSON the rest; listeners hear of the write in
                // a later frame.
                FirebaseDatabase.DefaultInstance.GetReference(p[0]).SetRawJsonValueAsync(p[1]);
                break;
            case "get":
                Console.WriteLine(FirebaseDatabase.DefaultInstance.GetReference(arg).GetValueAsync().Result.GetRawJsonValue() ?? "null");
                break;
            default:
                Tap(name, arg);
                break;
        }
    }

    /// <summary>A button's On Click: a public method of the scene's controller or of LalaoManager.</summary>
    private static void Tap(string method, string arg)
    {
        // Searches the controller's scripts in component order, then LalaoManager.instance; the
        // first script that declares a public instance method of that name gets the call.
        foreach (MonoBehaviour target in (controller?.GetComponents<MonoBehaviour>() ?? new MonoBehaviour[0]).Append(LalaoManager.instance))
        {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (m != null)
            {
                ParameterInfo[] ps = m.GetParameters();
                // Only the first parameter is filled, converted from the argument text, e.g. "100"
                // becomes 100 for an int parameter.
                m.Invoke(target, ps.Length == 0 ? null : new[] { Convert.ChangeType(arg, ps[0].ParameterType) });
                return;
            }
        }
        Console.WriteLine("no button calls " + method);
    }

    /// <summary>The physics engine's report of two objects touching: a trigger if either collider is one.</summary>
    private static void Touch(GameObject a, GameObject b)
    {
        Collider2D ca = a.GetComponent<Collider2D>();
        Collider2D cb = b.GetComponent<Collider2D>();
        // Either collider being a trigger sends both sides OnTriggerEnter2D with the other's
        // collider; otherwise both get OnCollisionEnter2D naming the other object, a's scripts
        // first.
        if (ca.isTrigger || cb.isTrigger)
        {
            a.SendMessage("OnTriggerEnter2D", cb);
            b.SendMessage("OnTriggerEnter2D", ca);
        }
        else
        {
            a.SendMessage("OnCollisionEnter2D", new Collision2D(b));
            b.SendMessage("OnCollisionEnter2D", new Collision2D(a));
        }
    }

    /// <summary>Builds a scene's objects inactive, wires every [SerializeField] by name, then activates them.</summary>
    private static GameObject Build(string spec)
    {
        // Parentheses become tokens of their own and every other run of non-space text one token:
        // "a:Text ( b )" gives a:Text, (, b and ).
        Queue<string> tokens = new Queue<string>(Regex.Matches(spec, @"[()]|[^\s()]+").Select(m => m.Value));
        GameObject root = Node(tokens, null);
        // Wiring happens while the whole tree is still inactive, so each script's Awake later sees
        // its fields set.
        foreach (MonoBehaviour mb in root.transform.Descendants().SelectMany(t => t.gameObject.GetComponents<MonoBehaviour>()))
        {
            foreach (FieldInfo f in mb.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SerializeField))))
            {
                Type type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                Func<string, object> find = n =>
                {
                    // Looks in the script's own subtree first, then the whole scene, so each
                    // piece's avatar field gets that piece's child rather than the first avatar
                    // built.
                    GameObject go = (mb.transform.Descendants().FirstOrDefault(t => t.gameObject.name == n) ?? root.transform.Descendants().FirstOrDefault(t => t.gameObject.name == n))?.gameObject;
                    // A GameObject field takes the object; any other type takes that object's
                    // component of the type, or null when it has none.
                    return type == typeof(GameObject) || go == null ? go : go.GetComponent(type);
                };
                if (f.FieldType.IsArray)
                {
                    // Collects name[0], name[1] and so on until one is missing, so
                    // heroPointsBall[0] to [3] give four items and a gap ends the array early.
                    object[] items = Enumerable.Range(0, 99).Select(i => find(f.Name + "[" + i + "]")).TakeWhile(x => x != null).ToArray();
                    // Copied into an array of the element type, since an object[] can't be stored
                    // in a typed array field.
                    Array array = Array.CreateInstance(type, items.Length);
                    Array.Copy(items, array, items.Length);
                    f.SetValue(mb, array);
                }
                else if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                {
                    f.SetValue(mb, find(f.Name));
                }
                else if (mb is Kapsily && type == typeof(bool))
                {
                    // isHero and isStriker, as each piece's name says.
                    f.SetValue(mb, mb.gameObject.name.Contains(f.Name == "isHero" ? "hero" : "Striker"));
                }
            }
        }
        // Activating the root awakes every active descendant's scripts; objects marked "-" stay
        // inactive and unawoken until a script activates them.
        root.SetActive(true);
        return root;
    }

    private static GameObject Node(Queue<string> tokens, Transform parent)
    {
        string[] s = tokens.Dequeue().Split(':');
        GameObject go = new GameObject(s[0].TrimStart('-'));
        go.transform.parent = parent;
        // A root always starts inactive so that no script Awakes while the tree is half built.
        go.SetActive(parent != null && !s[0].StartsWith("-"));
        // Every object gets a SpriteRenderer first, so a script such as Avatar finds one in its
        // Awake.
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        if (go.name.EndsWith("Panel") || go.name.EndsWith("Image"))
        {
            // The art that the scene gives a panel or an image.
            sr.sprite = Sprite.Create(new Texture2D(1, 1) { name = go.name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        }
        foreach (string c in s.Length > 1 ? s[1].Split(',') : new string[0])
        {
            Assembly engine = typeof(Text).Assembly;
            // A name is tried as a game type first, then in UnityEngine, then in UnityEngine.UI,
            // where Text and Button live.
            go.AddComponent(typeof(LalaoManager).Assembly.GetType(c) ?? engine.GetType("UnityEngine." + c) ?? engine.GetType("UnityEngine.UI." + c));
        }
        if (go.GetComponent<Goal>() != null)
        {
            // A goal is entered, not bumped into.
            go.GetComponent<Collider2D>().isTrigger = true;
        }
        // A "(" right after a node opens its children, each read as a node until the matching ")".
        if (tokens.Count > 0 && tokens.Peek() == "(")
        {
            tokens.Dequeue();
            while (tokens.Peek() != ")")
            {
                Node(tokens, go.transform);
            }
            tokens.Dequeue();
        }
        return go;
    }

    private static IEnumerable<Transform> Descendants(this Transform t) =>
        new[] { t }.Concat(t.Cast<Transform>().SelectMany(c => c.Descendants()));
}
