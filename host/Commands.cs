using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Components;
using BrataRen.CityMerge.Notifications;
using BrataRen.CityMerge.Tutorial;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.Services.DataPolicy.UI;
using BrataRen.Framework.UI;
using CityMerge.Servers;
using Entitas;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using World = BrataRen.CityMerge.WorldArea.World;
using WorldType = BrataRen.CityMerge.WorldArea.WorldType;

namespace CityMerge.Host {
    /// <summary>
    /// Does Unity's part for one run of the game: Boot starts the servers and the scene, Run plays one player command and
    /// returns the screen, Stop ends the run. Everything the game does happens through the scene, frames and input.
    /// </summary>
    public class GameHost {
        /// <summary>Length of one frame in seconds.</summary>
        public const float Frame = 0.05f;

        /// <summary>Frame length once a wait has run its first second (long waits then cost less; game time is the same).</summary>
        public const float LongFrame = 0.25f;
        const float BootLimit = 30f;

        /// <summary>Real seconds a command may wait at most for the answers of the web requests it sent (see Settle).</summary>
        const double SettleLimit = 2.0;

        GameServers servers;
        int errorsShown;
        readonly Dictionary<AudioSource, int> effectsShown = new Dictionary<AudioSource, int>();
        long answersTaken;

        public string SaveFolder { get; private set; }
        public bool Stopped { get; private set; }

        /// <summary>Starts the server stand-in, sets the save folder and the screen, loads the scene and runs it until Main has started.</summary>
        public void Boot(string saveFolder) {
            EngineLoop.Reset();
            Resources.Reset();
            servers = new GameServers().Start(0);
            foreach (string name in GameServers.HostNames()) HostMap.Set(name, "127.0.0.1:" + servers.Port);

            SaveFolder = Path.GetFullPath(saveFolder);
            Directory.CreateDirectory(SaveFolder);
            Application.persistentDataPath = SaveFolder;
            Application.version = "1.3.0";
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

            UnityEngine.Screen.width = 1080;
            UnityEngine.Screen.height = 1920;

            Scene.Load();
            for (float t = 0f; t < BootLimit && Main.Worlds == null; t += Frame) EngineLoop.Step(Frame);
            if (Main.Worlds == null) throw new InvalidOperationException("the game did not start within " + BootLimit + " s" + ErrorText());
            Frames(1f);
            Settle();
        }

        /// <summary>
        /// Frames run faster than the servers answer, so after a command the host waits (real time, up to SettleLimit) while web
        /// requests are on their way, and runs a frame after each round of answers for the game to take them: the screen then
        /// shows what a player would see once the network has answered.
        /// </summary>
        void Settle() {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < SettleLimit) {
                if (EngineLoop.RequestsRunning > 0) {
                    System.Threading.Thread.Sleep(2);
                    continue;
                }
                long answered = EngineLoop.RequestsAnswered;
                if (answered == answersTaken) return;
                answersTaken = answered;
                EngineLoop.Step(Frame);
            }
        }

        /// <summary>Plays one command line and returns the screen after it.</summary>
        public string Run(string line) {
            string[] a = (line ?? "").Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return Screen();
            if (Stopped) return "stopped\n";
            string note = null;
            switch (a[0].ToLowerInvariant()) {
                case "show": break;
                case "click": note = Press(Arg(a, 1), false); break;
                case "toggle": note = Press(Arg(a, 1), true); break;
                case "tap": note = Tap(Int(a, 1), Int(a, 2)); break;
                case "drag": note = Hold(Int(a, 1), Int(a, 2), Int(a, 3), Int(a, 4)) ?? Release(); break;
                case "hold": note = Hold(Int(a, 1), Int(a, 2), Int(a, 3), Int(a, 4)); break;
                case "release": note = Release(); break;
                case "offline": note = Network(false); break;
                case "online": note = Network(true); break;
                case "servers": Settle(); return ServersText();
                case "wait": Wait(float.Parse(Arg(a, 1), CultureInfo.InvariantCulture)); break;
                case "key": note = Key(Arg(a, 1)); break;
                case "type": note = Type(Arg(a, 1), line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(2) ?? ""); break;
                case "pause":
                    EngineLoop.SendFocus(false);
                    EngineLoop.SendPause(true);
                    note = "the app is in the background";
                    break;
                case "resume":
                    EngineLoop.SendPause(false);
                    EngineLoop.SendFocus(true);
                    Frames(1f);
                    break;
                case "quit": Quit(); return "saved and stopped (" + SaveFolder + ")\n";
                default: note = "unknown command: " + a[0] + " (show, click, toggle, tap, drag, hold, release, wait, key, type, pause, resume, offline, online, servers, quit)"; break;
            }
            if (Application.quitRequested) {
                Quit();
                return "the game quit; saved and stopped (" + SaveFolder + ")\n";
            }
            Settle();
            return (note == null ? "" : note + "\n") + Screen();

        }

        /// <summary>As Unity on quit: focus lost, pause, quit messages (the game saves), then the servers stop.</summary>
        public void Quit() {
            if (Stopped) return;
            EngineLoop.SendFocus(false);
            EngineLoop.SendPause(true);
            EngineLoop.SendQuit();
            Stop();
        }

        public void Stop() {
            if (Stopped) return;
            Stopped = true;
            if (servers != null) servers.Stop();
        }

        static string Arg(string[] a, int i) {
            if (i >= a.Length) throw new ArgumentException("missing argument " + i + " of " + a[0]);
            return a[i];
        }

        static int Int(string[] a, int i) { return int.Parse(Arg(a, i), CultureInfo.InvariantCulture); }

        void Frames(float seconds) {
            int n = Math.Max(1, (int)Math.Ceiling(seconds / Frame - 1e-4));
            for (int i = 0; i < n; i++) EngineLoop.Step(Frame);
        }

        void Wait(float seconds) {
            float first = Math.Min(seconds, 1f);
            Frames(first);
            int n = (int)Math.Floor((seconds - first) / LongFrame + 1e-4);
            for (int i = 0; i < n; i++) EngineLoop.Step(LongFrame);
            float rest = seconds - first - n * LongFrame;
            if (rest > 1e-3f) EngineLoop.Step(rest);
        }

        // ---- player input ----

        /// <summary>
        /// An active object by path, as GameObject.Find, starting at any object named like the first part; a part may end
        /// in [n] to pick the n-th active sibling of that name (list rows), as the screen writes them.
        /// </summary>
        public static GameObject Find(string path) {
            string[] parts = path.Trim('/').Split('/');
            foreach (GameObject start in EngineLoop.SceneObjects()) {
                if (!start.activeInHierarchy || !Matches(start.transform, parts[0])) continue;
                Transform t = start.transform;
                for (int i = 1; i < parts.Length && t != null; i++) t = ActiveChild(t, parts[i]);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        /// <summary>The active child that the path part names, looking through holders (the objects an ActiveBinding sits on).</summary>
        static Transform ActiveChild(Transform t, string part) {
            for (int c = 0; c < t.childCount; c++) {
                Transform child = t.GetChild(c);
                if (!child.gameObject.activeInHierarchy) continue;
                if (Matches(child, part)) return child;
                Transform inside = Holder(child) ? ActiveChild(child, part) : null;
                if (inside != null) return inside;
            }
            return null;
        }

        static bool Holder(Transform t) {
            return t.name.EndsWith("Holder") && t.GetComponent<ActiveBinding>() != null;
        }

        static bool Matches(Transform t, string part) {
            return part == Segment(t) || part == t.name && Segment(t) == t.name;
        }

        /// <summary>The object's name, with [n] when active siblings share it.</summary>
        static string Segment(Transform t) {
            if (t.parent == null) return t.name;
            int index = 0, count = 0;
            for (int c = 0; c < t.parent.childCount; c++) {
                Transform sibling = t.parent.GetChild(c);
                if (sibling.name != t.name || !sibling.gameObject.activeInHierarchy) continue;
                if (sibling == t) index = count;
                count++;
            }
            return count > 1 ? t.name + "[" + index + "]" : t.name;
        }

        string Press(string path, bool toggle) {
            GameObject go = Find(path);
            if (go == null) return "nothing active at " + path;
            if (SlidAway(go.transform)) return path + " is slid off the screen";
            string cover = Cover(go.transform);
            if (cover != null) return path + " is under " + cover;
            PointerEventData click = new PointerEventData(EventSystem.current);
            if (toggle) {
                Toggle t = go.GetComponent<Toggle>();
                if (t == null) return path + " is not a toggle";
                if (!t.IsInteractable()) return path + " is not interactable";
                t.OnPointerClick(click);
            } else {
                Button b = go.GetComponent<Button>();
                if (b == null) return path + " is not a button";
                if (!b.IsInteractable()) return path + " is not interactable";
                b.OnPointerClick(click);
            }
            Frames(1f);
            return null;
        }

        /// <summary>The open view (or GDPR dialog) whose background a tap at the object's place would hit first, when the object is not part of it.</summary>
        static string Cover(Transform t) {
            PointerEventData at = new PointerEventData(EventSystem.current) { position = new Vector2(t.position.x, t.position.y) };
            List<RaycastResult> hits = new List<RaycastResult>();
            if (EventSystem.current != null) EventSystem.current.RaycastAll(at, hits);
            Component top = hits.Count == 0 ? null : (Component)hits[0].gameObject.GetComponentInParent<UIView>() ?? hits[0].gameObject.GetComponentInParent<GDPRDialogView>();
            for (Transform p = t; top != null && p != null; p = p.parent) if (p == top.transform) return null;
            return top == null ? null : top is UIView ? ((UIView)top).viewId : top.name;
        }

        string Tap(int x, int y) {
            Vector3? p = ObjectPoint(x, y) ?? CellPoint(x, y);
            if (p == null) return "no cell " + x + "," + y;
            Input.mousePosition = p.Value;
            Input.SetMouseButton(0, true);

            EngineLoop.Step(Frame);
            Input.SetMouseButton(0, false);
            EngineLoop.Step(Frame);
            Frames(1f);
            return null;
        }

        /// <summary>The first half of a drag: the finger goes down on one cell and moves to another, and stays down.</summary>
        string Hold(int x1, int y1, int x2, int y2) {
            if (Input.GetMouseButton(0)) return "already holding; release first";
            Vector3? from = ObjectPoint(x1, y1) ?? CellPoint(x1, y1), to = CellPoint(x2, y2);
            if (from == null || to == null) return "no cell " + (from == null ? x1 + "," + y1 : x2 + "," + y2);
            const int steps = 8;
            Input.mousePosition = from.Value;
            Input.SetMouseButton(0, true);
            EngineLoop.Step(Frame);
            for (int i = 1; i <= steps; i++) {
                Input.mousePosition = Vector3.Lerp(from.Value, to.Value, (float)i / steps);
                EngineLoop.Step(Frame);
            }
            return null;
        }

        /// <summary>The end of a drag: the finger lifts where it is.</summary>
        string Release() {
            if (!Input.GetMouseButton(0)) return "not holding";
            Input.SetMouseButton(0, false);
            EngineLoop.Step(Frame);
            Frames(1f);
            return null;
        }

        /// <summary>The device loses or regains the network: no host answers while offline (the server stand-in stops; its state stays).</summary>
        string Network(bool online) {
            if (online == servers.IsRunning) return "already " + (online ? "online" : "offline");
            if (online) servers.Start(servers.Port);
            else servers.Stop();
            Application.internetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            Frames(1f);
            return "the device is " + (online ? "online" : "offline");
        }

        static readonly Dictionary<string, string> EventKinds = new Dictionary<string, string> {
            { "i", "install" }, { "l", "login" }, { "r", "revenue" }, { "s", "server revenue" },
        };

        /// <summary>What the server stand-in holds for this player: the mails sent to them, their GDPR record, the analytics events received, their A/B tests, the purchase receipts received.</summary>
        string ServersText() {
            StringBuilder s = new StringBuilder("servers (" + (servers.IsRunning ? "online" : "offline") + "):\n");
            foreach (GdprServer.Mail m in servers.Gdpr.Outbox) s.Append("  mail to ").Append(m.To).Append(": \"").Append(m.Subject).Append("\" code ").Append(m.Code ?? "-").Append('\n');
            List<JsonObject> events = servers.Analytics.Events;
            List<string> users = events.Select(e => (string)e["u"]).ToList();
            try { users.Insert(0, CityMergeServices.GetUserService().GetUserID()); } catch (Exception) { }
            foreach (string id in users.Where(u => !string.IsNullOrEmpty(u)).Distinct()) {
                GdprServer.User u = servers.Gdpr.GetUser(id);
                if (servers.Gdpr.DeletedUsers.Contains(id)) s.Append("  gdpr user: deleted\n");
                else if (u != null) s.AppendFormat("  gdpr user: tos {0} consent {1} email {2} ({3})\n", u.TosAccepted, u.Consent, u.Email ?? "-", u.EmailIsVerified ? "verified" : "unverified");
                foreach (ABTestServer.Instance i in servers.ABTest.InstancesOf(id)) {
                    s.AppendFormat("  ab test: {0} {1} {2}{3}{4}\n", i.TestKey, i.VariantKey, i.Status, i.Reason == null ? "" : " " + i.Reason, i.LeaveTimestamp > 0 ? " left" : "");
                }
            }
            Func<JsonObject, string> name = e => {
                string kind = (string)e["e"], ev = e["d"] is JsonObject d && d["ev"] != null ? (string)d["ev"] : null;
                return ev ?? (EventKinds.ContainsKey(kind ?? "") ? EventKinds[kind] : kind);
            };
            s.Append("  analytics ").Append(events.Count).Append(" events:");
            foreach (IGrouping<string, JsonObject> g in events.GroupBy(name)) s.Append(' ').Append(g.Key).Append(" x").Append(g.Count());
            s.Append('\n');
            JsonObject last = events.LastOrDefault(), payload = last == null ? null : last["p"] as JsonObject;
            if (last != null) s.Append("  last event: ").Append(name(last)).Append(" payload ").Append(payload == null ? "-" : string.Join(" ", payload.Select(p => p.Key))).Append('\n');
            s.Append("  receipts ").Append(servers.Receipts.ReceivedCount).Append(" received, all refused\n");

            return s.ToString();
        }



        /// <summary>Types the text into the active InputField at the path (as the player's keyboard would).</summary>
        string Type(string path, string text) {
            GameObject go = Find(path);
            InputField input = go == null ? null : go.GetComponent<InputField>();
            if (input == null) return "no input field at " + path;
            if (!input.IsInteractable()) return path + " is not interactable";
            input.text = text;
            Frames(0.5f);
            return null;
        }

        string Key(string name) {
            KeyCode key;
            if (!Enum.TryParse(name, true, out key)) return "unknown key " + name;
            Input.SetKey(key, true);
            EngineLoop.Step(Frame);
            Input.SetKey(key, false);
            EngineLoop.Step(Frame);
            Frames(0.5f);
            return null;
        }

        /// <summary>The active world's grid as the game laid it out: the object "Grid_Sized_{world}_{w}_{h}" with its cells row by row.</summary>
        static GameObject GridObject(out int width, out int height) {
            string prefix = "Grid_Sized_" + World.ActiveWorld + "_";
            width = height = 0;
            foreach (GameObject go in EngineLoop.RootObjects()) {
                if (!go.name.StartsWith(prefix)) continue;
                string[] size = go.name.Substring(prefix.Length).Split('_');
                width = int.Parse(size[0]);
                height = int.Parse(size[1]);
                return go;
            }
            return null;
        }

        static Transform Cell(int x, int y) {
            int w, h;
            GameObject grid = GridObject(out w, out h);
            if (grid == null || x < 0 || y < 0 || x >= w || y >= h || y * w + x >= grid.transform.childCount) return null;
            return grid.transform.GetChild(y * w + x);
        }

        static Vector3? CellPoint(int x, int y) {
            Transform cell = Cell(x, y);
            if (cell == null || Camera.main == null) return null;
            return Camera.main.WorldToScreenPoint(cell.position);
        }

        /// <summary>The active world's entities on the grid, by cell.</summary>
        static Dictionary<string, Entity> Occupants() {
            Dictionary<string, Entity> onCell = new Dictionary<string, Entity>();
            foreach (Entity e in Pools.sharedInstance.game.GetEntities()) {
                if (!e.hasGrid || !e.hasWorld || e.world.WorldType != World.ActiveWorld) continue;
                onCell[e.grid.gridPosition.x + "," + e.grid.gridPosition.y] = e;
            }
            return onCell;
        }

        /// <summary>Where the player sees the building or crate on a cell: the middle of its collider, on the screen.</summary>
        static Vector3? ObjectPoint(int x, int y) {
            Entity e;
            if (!Occupants().TryGetValue(x + "," + y, out e) || !e.hasView || e.view.view == null || Camera.main == null) return null;
            Collider c = e.view.view.GetComponentInChildren<Collider>();
            return Camera.main.WorldToScreenPoint(c != null ? c.bounds.center : e.view.view.transform.position);
        }

        // ---- the screen ----

        /// <summary>The screen as text: open views (top first), the HUD, the active world's grid.</summary>
        public string Screen() {
            StringBuilder s = new StringBuilder();
            s.AppendFormat(CultureInfo.InvariantCulture, "== t={0:0.0}s world={1}\n", Time.time, World.ActiveWorld);
            UINavigationController nav = UnityEngine.Object.FindObjectOfType<UINavigationController>();
            List<KeyValuePair<Component, string>> open = new List<KeyValuePair<Component, string>>();
            foreach (GDPRDialogController gdpr in UnityEngine.Object.FindObjectsOfType<GDPRDialogController>()) {
                if (gdpr.CurrentView != null) open.Add(new KeyValuePair<Component, string>(gdpr.CurrentView, "gdpr: " + gdpr.CurrentView.name + (gdpr.IsLoading ? " (loading)" : "")));
            }
            foreach (TutorialPanel panel in UnityEngine.Object.FindObjectsOfType<TutorialPanel>()) open.Add(new KeyValuePair<Component, string>(panel, "tutorial: " + panel.name));
            foreach (UIView view in UnityEngine.Object.FindObjectsOfType<UIView>()) open.Add(new KeyValuePair<Component, string>(view, view.viewId + (view.alwaysShow ? " (hud)" : "")));
            open.Sort((a, b) => DrawnAbove(b.Key.transform, a.Key.transform));
            s.Append("views (top first):\n");
            foreach (KeyValuePair<Component, string> view in open) {
                DescribeView(s, view.Key, view.Value);
                if (view.Key is TutorialPanel) DescribeTutorial(s, (TutorialPanel)view.Key);
            }
            if (nav != null) DescribeHud(s, nav.transform);
            if (Camera.main != null) {
                Vector3 c = Camera.main.transform.position;
                s.AppendFormat(CultureInfo.InvariantCulture, "camera: size {0:0.00} at ({1:0.0},{2:0.0})\n", Camera.main.orthographicSize, c.x, c.y);
            }
            DescribeAudio(s);
            DescribeNotifications(s);
            DescribeGrid(s);
            s.Append(ErrorText());
            return s.ToString();
        }

        /// <summary>
        /// The HUD: the objects on the Canvas outside the views (the tutorial's and the views' own objects are listed with them):
        /// the buttons that can be pressed (not slid away nor under a popup), the texts shown, and what the data bindings show (world bars, badges).
        /// </summary>
        static void DescribeHud(StringBuilder s, Transform canvas) {
            List<Transform> hud = new List<Transform>();
            Collect(canvas, hud);
            s.Append("hud buttons:");
            foreach (Transform t in hud) {
                Button b = t.GetComponent<Button>();
                if (b != null && b.IsInteractable() && !SlidAway(t) && Cover(t) == null) s.Append(' ').Append(t.name);
            }
            s.Append('\n');
            List<string> texts = hud.Select(t => t.GetComponent<Text>()).Where(t => t != null && Plain(t.text).Length > 0).Select(t => t.name + "=\"" + Plain(t.text) + "\"").ToList();
            s.Append("hud texts: ").Append(string.Join(" ", texts)).Append('\n');
            s.Append("hud shows: ").Append(string.Join(" ", Shown(canvas).Where(hud.Contains).Select(t => PathOf(t, canvas)))).Append('\n');
        }

        /// <summary>The active objects under the HUD, leaving out the views and the tutorial panel.</summary>
        static void Collect(Transform t, List<Transform> into) {
            for (int i = 0; i < t.childCount; i++) {
                Transform child = t.GetChild(i);
                if (!child.gameObject.activeInHierarchy || child.GetComponent<UIView>() != null || child.GetComponent<TutorialPanel>() != null) continue;
                into.Add(child);
                Collect(child, into);
            }
        }

        /// <summary>The active objects that the data bindings under root show (an ActiveBinding's object, a StateBinding's states), but for buttons and texts, listed apart.</summary>
        static List<Transform> Shown(Transform root) {
            List<GameObject> driven = new List<GameObject>();
            foreach (ActiveBinding a in root.GetComponentsInChildren<ActiveBinding>(true)) if (a.transform.childCount > 0) driven.Add(a.transform.GetChild(0).gameObject);
            foreach (StateBinding b in root.GetComponentsInChildren<StateBinding>(true)) {
                if (b.states != null) foreach (State state in b.states) driven.AddRange(state.enabledState.Concat(state.disabledState));
            }
            return driven.Distinct().Where(g => g != null && g.activeInHierarchy && g.GetComponent<Button>() == null && g.GetComponent<Toggle>() == null && g.GetComponent<Text>() == null)
                .Select(g => g.transform).ToList();
        }

        /// <summary>Positive when a is drawn above b, so a tap hits it first: a higher canvas sorting order, else a later place in the hierarchy.</summary>
        static int DrawnAbove(Transform a, Transform b) {
            int order = a.GetComponentInParent<Canvas>().rootCanvas.sortingOrder - b.GetComponentInParent<Canvas>().rootCanvas.sortingOrder;
            if (order != 0) return order;
            List<int> ka = SiblingPath(a), kb = SiblingPath(b);
            for (int i = 0; i < ka.Count && i < kb.Count; i++) if (ka[i] != kb[i]) return ka[i] - kb[i];
            return ka.Count - kb.Count;
        }

        static List<int> SiblingPath(Transform t) {
            List<int> path = new List<int>();
            for (; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            return path;
        }

        /// <summary>A view: its texts, one line per row of its list (the row's texts and what its bindings show), its buttons, input fields and what its bindings show.</summary>
        static void DescribeView(StringBuilder s, Component view, string label) {
            s.Append("  [").Append(label).Append("]\n");
            List<string> texts = new List<string>();
            foreach (Text t in view.GetComponentsInChildren<Text>()) if (Plain(t.text).Length > 0 && t.GetComponentInParent<ListItemComponentBinding>() == null) texts.Add(t.name + "=\"" + Plain(t.text) + "\"");
            foreach (TMP_Text t in view.GetComponentsInChildren<TMP_Text>()) if (Plain(t.text).Length > 0) texts.Add(t.name + "=\"" + Plain(t.text) + "\"");
            if (texts.Count > 0) s.Append("    texts: ").Append(string.Join("; ", texts)).Append('\n');
            ListComponentBinding list = view.GetComponentInChildren<ListComponentBinding>();
            List<ListItemComponentBinding> rows = list == null ? new List<ListItemComponentBinding>() : list.GetCurrentListItems();
            for (int i = 0; i < rows.Count; i++) {
                IEnumerable<string> values = rows[i].GetComponentsInChildren<Text>().Select(t => Plain(t.text)).Where(t => t.Length > 0)
                    .Concat(Shown(rows[i].transform).Select(t => PathOf(t, rows[i].transform)));
                s.Append("    row #").Append(i).Append(' ').Append(string.Join(" ", values)).Append('\n');
            }
            List<string> buttons = new List<string>();
            foreach (Selectable b in view.GetComponentsInChildren<Selectable>()) {
                if (!(b is Button || b is Toggle)) continue;
                string entry = PathOf(b.transform, view.transform.parent);
                Toggle t = b as Toggle;
                if (t != null) entry += t.isOn ? " (on)" : " (off)";
                if (!b.IsInteractable()) entry += " (disabled)";
                buttons.Add(entry);
            }
            if (buttons.Count > 0) s.Append("    buttons: ").Append(string.Join(", ", buttons)).Append('\n');
            List<string> inputs = new List<string>();
            foreach (InputField f in view.GetComponentsInChildren<InputField>()) inputs.Add(PathOf(f.transform, view.transform.parent) + "=\"" + f.text + "\"");
            if (inputs.Count > 0) s.Append("    inputs: ").Append(string.Join(", ", inputs)).Append('\n');
            List<string> shown = Shown(view.transform).Where(t => t.GetComponentInParent<ListItemComponentBinding>() == null).Select(t => PathOf(t, view.transform)).ToList();
            if (shown.Count > 0) s.Append("    shows: ").Append(string.Join(" ", shown)).Append('\n');
        }

        static readonly FieldInfo TutorialHighlights = typeof(TutorialPanel).GetField("highlightRectLocal", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The tutorial's pointers: each highlighted rectangle (canvas pixels from the bottom left) and the arrow.</summary>
        static void DescribeTutorial(StringBuilder s, TutorialPanel panel) {
            List<Rect> rects = TutorialHighlights == null ? null : TutorialHighlights.GetValue(panel) as List<Rect>;
            if (rects != null) foreach (Rect r in rects) s.AppendFormat(CultureInfo.InvariantCulture, "    highlight {0:0.#},{1:0.#} {2:0.#}x{3:0.#}\n", r.x, r.y, r.width, r.height);
            RectTransform arrow = panel.arrowTransform;
            if (arrow != null && arrow.gameObject.activeSelf) {
                s.AppendFormat(CultureInfo.InvariantCulture, "    arrow at ({0:0.#},{1:0.#}) rot {2:0.#}\n", arrow.anchoredPosition.x, arrow.anchoredPosition.y, arrow.eulerAngles.z);
            }
        }

        static string PathOf(Transform t, Transform above) {
            List<string> parts = new List<string>();
            for (; t != null && t != above; t = t.parent) if (!Holder(t)) parts.Insert(0, Segment(t));
            return string.Join("/", parts);
        }

        static string Plain(string text) {
            return Regex.Replace(text ?? "", "<[^>]*>", "").Replace("\n", " ").Trim();
        }

        /// <summary>A HUD button that the navigation slid out of the screen (ButtonAnimation: shown at x -60, away at 19 or 150).</summary>
        static bool SlidAway(Transform t) {
            RectTransform r = t as RectTransform;
            return r != null && r.anchoredPosition.x > 0f && r.anchoredPosition.x <= 150f && t.GetComponentInParent<UINavigationController>() != null;
        }

        /// <summary>What the player sees on a building or crate besides its kind: a party, ice, a shaking crate.</summary>
        static string State(Entity e) {
            string state = "";
            if (e.hasPartyHouse && e.partyHouse.HavingFun) state += " party";
            if (e.hasFrozenHouse && e.frozenHouse.State != FrozenHouseState.None) state += " " + e.frozenHouse.State.ToString().ToLowerInvariant();
            if (e.hasShake) {
                bool shaken = e.hasAnimator && e.animator.animator != null && e.animator.animator.lastTrigger == "Shake";
                state += string.Format(CultureInfo.InvariantCulture, "{0} (next shake in {1:0.0}s)", shaken ? " shaking" : "", e.shake.nextShakeTime - Time.time);
            }
            return state;
        }

        /// <summary>
        /// The music source of the game's AudioPlayer and the effects its other sources started since the last screen (the
        /// engine stand-in ends a blank one-shot clip itself; the screen only reads).
        /// </summary>
        void DescribeAudio(StringBuilder s) {
            GameObject player = GameObject.Find("AudioPlayer");
            AudioSource[] sources = player == null ? new AudioSource[0] : player.GetComponents<AudioSource>();
            if (sources.Length == 0) return;
            AudioSource music = sources[0];
            s.Append("audio: music ").Append(music.clip == null ? "-" : music.clip.name).Append(music.isPlaying ? " (playing)" : " (stopped)");
            List<string> effects = new List<string>();
            for (int i = 1; i < sources.Length; i++) {
                effects.AddRange(sources[i].played.Skip(effectsShown.GetValueOrDefault(sources[i])).Select(c => c.name));
                effectsShown[sources[i]] = sources[i].played.Count;
            }
            s.Append(" | effects since the last screen: ").Append(effects.Count == 0 ? "-" : string.Join(" ", effects)).Append('\n');
        }

        /// <summary>The local notifications scheduled on the device (the Area730 stand-in, where the Android adapter schedules them), soonest first.</summary>
        static void DescribeNotifications(StringBuilder s) {
            List<string> list = new List<string>();
            foreach (Area730.Notifications.Notification n in Area730.Notifications.AndroidNotifications.Scheduled.OrderBy(x => x.fireTime)) {
                FieldInfo name = typeof(NotificationIdList).GetFields().FirstOrDefault(f => Equals(f.GetValue(null), n.id));
                TimeSpan due = n.fireTime - DateTime.UtcNow;
                list.Add(string.Format(CultureInfo.InvariantCulture, "{0} in {1}:{2:00} \"{3}\"", name == null ? n.id.ToString() : name.Name,
                    (int)Math.Round(due.TotalMinutes) / 60, (int)Math.Round(due.TotalMinutes) % 60, n.body));
            }
            s.Append("notifications: ").Append(list.Count == 0 ? "none" : string.Join("; ", list)).Append('\n');
        }

        static void DescribeGrid(StringBuilder s) {
            int w, h;
            GameObject grid = GridObject(out w, out h);
            if (grid == null) {
                s.Append("grid: none\n");
                return;
            }
            Dictionary<string, Entity> onCell = Occupants();
            s.AppendFormat("grid {0} {1}x{2} (# locked, . free, B building, C crate, M mystery box):\n", World.ActiveWorld, w, h);
            List<string> items = new List<string>();
            for (int y = h - 1; y >= 0; y--) {
                s.Append("  ").Append(y).Append(' ');
                for (int x = 0; x < w; x++) {
                    Transform cell = Cell(x, y);
                    GridCellController gc = cell == null ? null : cell.GetComponent<GridCellController>();
                    bool locked = gc != null && gc.lockedCellRenderer != null && gc.lockedCellRenderer.gameObject.activeSelf;
                    Entity e;
                    char mark = locked ? '#' : '.';
                    if (onCell.TryGetValue(x + "," + y, out e)) {
                        mark = e.hasMysteryBox ? 'M' : e.hasCrate ? 'C' : 'B';
                        string what = e.hasMysteryBox ? "mystery box" : e.hasCrate ? "crate" : "building";
                        if (e.hasBuilding) what += " " + e.building.id + " level " + e.building.level;
                        bool partner = !locked && gc != null && gc.mergeHighlight != null && gc.mergeHighlight.gameObject.activeSelf;
                        items.Add("(" + x + "," + y + ") " + what + State(e) + (locked ? " [locked cell]" : "") + (partner ? " [merge partner]" : ""));

                    }
                    s.Append(' ').Append(mark);
                }
                s.Append('\n');
            }
            s.Append("    ");
            for (int x = 0; x < w; x++) s.Append(' ').Append(x);
            s.Append('\n');
            foreach (string item in items) s.Append("  ").Append(item).Append('\n');
        }

        string ErrorText() {
            StringBuilder s = new StringBuilder();
            List<Exception> errors = EngineLoop.Exceptions;
            if (errors.Count < errorsShown) errorsShown = 0;
            for (int i = errorsShown; i < errors.Count; i++) {
                string where = errors[i].StackTrace == null ? "" : errors[i].StackTrace.Split('\n')[0].Trim();
                s.Append("error: ").Append(errors[i].GetType().Name).Append(": ").Append(errors[i].Message).Append(" ").Append(where).Append('\n');
            }
            errorsShown = errors.Count;
            return s.ToString();
        }
    }
}
