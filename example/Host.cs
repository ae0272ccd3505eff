// The host: sets the phone up, loads MenuScene and runs a player's commands, printing the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Each new Host clears what an earlier Host in the same process left behind, then loads
    /// MenuScene. After that, each Run call runs one command inside EngineHost.OnLoop, steps one
    /// frame and returns the text from Show.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Numbers in commands and in the tile lines use the invariant culture, so "0.5" parses and
        /// prints the same whatever the machine's locale is.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Fresh engine, game statics and scenes; the phone's settings; MenuScene loaded.</summary>
        public Host(string dataDir = "data", int versionCode = 49, int width = 1080, int height = 1920, float dpi = 420, int? seed = null)
        {
            // The engine, the ads stub and the game's statics are reset before any setting is
            // applied. Settings written after this point are therefore not wiped by the reset.
            EngineHost.Reset();
            TrashMan.Reset();
            GoogleMobileAds.Api.RewardBasedVideoAd.Reset();
            ResetGameStatics();
            // A relative dataDir is resolved against the current working directory. The folder is
            // created so the game's file access finds it in place.
            Application.persistentDataPath = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(Application.persistentDataPath);
            Application.isMobilePlatform = true;
            AndroidUtils.versionCode = versionCode;
            UnityEngine.Screen.width = width;
            UnityEngine.Screen.height = height;
            UnityEngine.Screen.dpi = dpi;
            // Without a seed, UnityEngine.Random keeps whatever state it already has.
            if (seed.HasValue) UnityEngine.Random.InitState(seed.Value);
            // Scenes are registered before LoadScene, because LoadScene looks scenes up by the
            // names given at registration.
            Scenes.RegisterAll();
            EngineHost.LoadScene("MenuScene");
            // One frame is stepped so the menu's start-up code has run before the first Show.
            EngineHost.Step();
        }

        /// <summary>The game keeps static state: back to what a new process has.</summary>
        static void ResetGameStatics()
        {
            // Static, public and non-public are all included, because the fields set below are
            // reached by reflection rather than by name in code.
            const BindingFlags any = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            // Clears the two cached instances and SongController's position, so a new Host does
            // not see objects from the previous one.
            typeof(DatabaseHelper).GetField("instance", any).SetValue(null, null);
            typeof(SongController).GetField("instance", any).SetValue(null, null);
            typeof(SongController).GetField("currentPos", any).SetValue(null, 0);
            GameStats.songInfo = null;
            GameStats.showHome();
            GameStats.verticalScrollbarValue = -1f;
            RectangleParent.reset();
            RectangleControl.isGameStart = false;
            RectangleControllerMultiplayer.isGameStart = false;
        }

        /// <summary>Runs one command line and returns the screen printed after it ("" for quit).</summary>
        public string Run(string line)
        {
            // Splits into at most three parts: command, first argument and the rest. For example,
            // "type Canvas/Name hello world" gives ["type", "Canvas/Name", "hello world"], so TEXT
            // keeps its spaces.
            var parts = (line ?? "").Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            // A blank line or "quit" returns "" without stepping a frame.
            if (parts.Length == 0) return "";
            if (parts[0] == "quit") return "";
            string error = null;
            try
            {
                // The switch runs as a callback passed to EngineHost.OnLoop. Errors found inside
                // it are passed out through the captured error variable.
                EngineHost.OnLoop(() => { switch (parts[0])
                {
                    // A missing parts[1] throws IndexOutOfRangeException, and the catch below
                    // turns it into "missing argument".
                    case "click": error = Click(parts[1]); break;
                    case "type": error = TypeText(parts[1], parts.Length > 2 ? parts[2] : ""); break;
                    case "touch": Touch(parts); break;
                    case "wait": EngineHost.Run(Num(parts[1])); break;
                    case "pick":
                        // Looks the picker up by object name. It then sends OnComplete with an
                        // absolute file path, as if that file had been chosen.
                        var picker = GameObject.Find("Unimgpicker");
                        if (picker == null) error = "no Unimgpicker here";
                        else picker.SendMessage("OnComplete", Path.GetFullPath(parts[1]));
                        break;
                    case "load": SceneLoader.Load(parts[1]); break;
                    // Does nothing on purpose: the screen is printed after every command anyway.
                    case "show": break;
                    default: error = "commands: click PATH, type PATH TEXT, touch X Y [SECONDS], wait SECONDS, pick FILE, load SCENE, show, quit"; break;
                } });
            }
            catch (IndexOutOfRangeException) { error = "missing argument: " + line; }
            catch (FormatException) { error = "not a number: " + line; }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
            // Runs after every command, including one that failed, so changes made during the
            // command show in the printed screen.
            EngineHost.Step();
            // A failure is printed as a line starting with "! " above the screen. Exceptions only
            // logged by the third catch add no such line.
            return (error != null ? "! " + error + "\n" : "") + Show();
        }

        /// <summary>
        /// Throws FormatException on bad input, which Run reports as "not a number".
        /// </summary>
        static float Num(string s) { return float.Parse(s, Inv); }

        /// <summary>
        /// Acts only on an active object. Button.onClick fires only when the button is interactable
        /// and enabled. OnPointerDown is sent to every pointer-down handler either way.
        /// </summary>
        string Click(string path)
        {
            var go = Find(path);
            if (go == null || !go.activeInHierarchy) return "nothing active at " + path;
            var button = go.GetComponent<Button>();
            if (button != null && button.interactable && button.enabled) button.onClick.Invoke();
            // The handlers are copied into a list before any is called.
            foreach (var handler in go.GetComponents<MonoBehaviour>().OfType<IPointerDownHandler>().ToList())
                handler.OnPointerDown(new PointerEventData());
            return null;
        }

        string TypeText(string path, string text)
        {
            // A missing path leaves field null through the ?. operator, so both cases report "no
            // input field".
            var field = Find(path)?.GetComponent<InputField>();
            if (field == null) return "no input field at " + path;
            field.text = text;
            return null;
        }

        /// <summary>A finger at viewport X, Y: Began for a frame, Stationary for the hold, Ended for a frame.</summary>
        static void Touch(string[] parts)
        {
            var xy = (parts[1] + " " + (parts.Length > 2 ? parts[2] : "")).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Viewport fractions become pixels. For example, 0.5, 0.2 on 1080×1920 gives (540,
            // 384).
            var at = new Vector2(Num(xy[0]) * UnityEngine.Screen.width, Num(xy[1]) * UnityEngine.Screen.height);
            // Without SECONDS, the hold is one frame step.
            float hold = xy.Length > 2 ? Num(xy[2]) : EngineHost.FrameStep;
            Input.SetTouch(at, TouchPhase.Began);
            EngineHost.Step();
            // The 1e-4 slack absorbs float rounding in held. A hold of three frame steps gives
            // three Stationary frames, for five steps in all.
            for (float held = 0; held < hold - 1e-4f; held += EngineHost.FrameStep)
            {
                Input.SetTouch(at, TouchPhase.Stationary);
                EngineHost.Step();
            }
            Input.SetTouch(at, TouchPhase.Ended);
            EngineHost.Step();
            // Clears the touch so it does not carry into later frames.
            Input.ClearTouches();
        }

        /// <summary>The object at a hierarchy path from a scene root; "name[i]" picks the i-th sibling of that name.</summary>
        public static GameObject Find(string path)
        {
            IEnumerable<Transform> level = Roots().Select(r => r.transform);
            Transform found = null;
            foreach (var part in path.Split('/'))
            {
                string name = part;
                // "Seat[2]" gives open 4, inner text "2", name "Seat" and index 2. If there is no
                // bracket, the bracket is the first character, or the inner text is not an
                // integer, the part is matched whole with index 0.
                int index = 0, open = part.LastIndexOf('[');
                if (open > 0 && part.EndsWith("]") && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index))
                    name = part.Substring(0, open);
                // Skip(index) picks the index-th sibling of that name, counting from 0.
                found = level.Where(t => t.name == name).Skip(index).FirstOrDefault();
                if (found == null) return null;
                // Each later part of the path is matched only among the children of the object
                // just found.
                level = Children(found);
            }
            return found?.gameObject;
        }

        static List<GameObject> Roots() { return SceneManager.GetActiveScene().GetRootGameObjects().ToList(); }

        static IEnumerable<Transform> Children(Transform t)
        {
            for (int i = 0; i < t.childCount; i++) yield return t.GetChild(i);
        }

        /// <summary>The screen as text: scene, active texts and buttons, tiles on screen, then the stand-ins' reports.</summary>
        public string Show()
        {
            // Tiles are collected in a separate list, so they print after every text and button
            // line.
            var sb = new StringBuilder("scene " + SceneManager.GetActiveScene().name + "\n");
            var tiles = new List<string>();
            foreach (var root in Roots()) Walk(root.transform, root.name, sb, tiles);
            foreach (var tile in tiles) sb.Append(tile).Append('\n');
            // Reports taken from HostReport come last.
            foreach (var report in HostReport.Drain()) sb.Append(report).Append('\n');
            return sb.ToString();
        }

        /// <summary>
        /// Depth-first walk. An inactive object hides its whole subtree.
        /// </summary>
        void Walk(Transform t, string path, StringBuilder sb, List<string> tiles)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var text = t.GetComponent<Text>();
            if (text != null) sb.Append(path).Append(": ").Append(text.text).Append('\n');
            var field = t.GetComponent<InputField>();
            if (field != null) sb.Append(path).Append(": [").Append(field.text).Append("]\n");
            var button = t.GetComponent<Button>();
            // Anything with a Button or a pointer-down handler is printed in brackets as
            // clickable. "(disabled)" is added only for a Button that is not interactable.
            if (button != null || t.GetComponent<IPointerDownHandler>() != null)
                sb.Append("[").Append(path).Append("]").Append(button == null || button.interactable ? "" : " (disabled)").Append('\n');
            var rect = t.GetComponent<Rectangle>();
            // A Rectangle is reported as "long" when it is a LongRectangle, with " hit" added once
            // isHit is set. Its height comes from heightRecInWorld.
            if (rect != null) Tile(tiles, (rect is LongRectangle ? "long" : "short") + (rect.isHit ? " hit" : ""), t.position, rect.heightRecInWorld);
            var control = t.GetComponent<RectangleControl>();
            if (control != null && control.btnStart != null && control.btnStart.gameObject.activeInHierarchy)
                Tile(tiles, "start", control.btnStart.transform.position, control.btnStart.bounds.size.y);
            // Error tiles are recognised by their object name prefix and measured by their
            // sprite's bounds.
            if (t.name.StartsWith("ErrorTile"))
                Tile(tiles, "error", t.position, t.GetComponent<SpriteRenderer>().bounds.size.y);
            var names = new Dictionary<string, int>();
            var kids = Children(t).ToList();
            foreach (var child in kids)
            {
                // n counts the earlier siblings with this name. The [n] suffix is added only when
                // two or more siblings share the name. For example, children A, B, A print as
                // A[0], B, A[1], which Find reads back.
                names.TryGetValue(child.name, out int n);
                names[child.name] = n + 1;
                bool shared = kids.Count(k => k.name == child.name) > 1;
                Walk(child, path + "/" + child.name + (shared ? "[" + n + "]" : ""), sb, tiles);
            }
        }

        /// <summary>A tile (bottom-left at <paramref name="at"/>) on screen: lane 0..3 and viewport y range.</summary>
        static void Tile(List<string> tiles, string kind, Vector3 at, float height)
        {
            // Without a main camera, no tile lines are printed.
            var cam = Camera.main;
            if (cam == null) return;
            // Both ends of the tile go to viewport space: the bottom at "at" and the top at "at"
            // plus height.
            var low = cam.WorldToViewportPoint(at);
            var high = cam.WorldToViewportPoint(at + new Vector3(0, height, 0));
            // Drops tiles whose left edge lies outside -0.01..0.99 or that sit wholly below or
            // above the view.
            if (low.x < -0.01f || low.x > 0.99f || high.y <= 0 || low.y >= 1) return;
            // The lane is x times 4, rounded; a tile at x 0.5 is in lane 2. The y range is printed
            // to two decimals.
            tiles.Add(string.Format(Inv, "tile {0} lane {1} y {2:0.00}..{3:0.00}", kind, (int)Math.Round(low.x * 4), low.y, high.y));
        }
    }
}
