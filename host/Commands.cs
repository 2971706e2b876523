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
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.Notification;
using BrataRen.Framework.Notification.Adapter;
using BrataRen.Framework.Services;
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
                for (int i = 1; i < parts.Length && t != null; i++) {
                    Transform next = null;
                    for (int c = 0; c < t.childCount && next == null; c++) {
                        Transform child = t.GetChild(c);
                        if (child.gameObject.activeInHierarchy && Matches(child, parts[i])) next = child;
                    }
                    t = next;
                }
                if (t != null) return t.gameObject;
            }
            return null;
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

        /// <summary>What the server stand-in holds for this player: the mails sent to them, their GDPR record, the analytics events received, their A/B tests.</summary>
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

        const string ShopRows = "shop.items|displayName,id,shopCost,state";

        /// <summary>The context data each screen shows (its bindings): a path, or "list path|fields" for one line per row of the list (the list's value names its rows' paths).</summary>
        static readonly Dictionary<string, string> ViewData = new Dictionary<string, string> {
            { "info_panel", "ui.popup.info" }, { "new_building_panel", "ui.popup.unlock" },
            { "accumulated_currency_panel", "ui.popup.accumulated" }, { "diamond_panel", "ui.popup.diamond" },
            { "mystery_panel", "ui.popup.mystery_box" }, { "error_panel", "ui.popup.rewarded" },
            { "warning_panel", "ui.popup.warning" }, { "winter_chest_panel", "ui.popup.winter_chest" },
            { "new_winter_chest_info_panel", "ui.popup.winterchest" }, { "event_panel", "ui.eventpopup" },
            { "prestige_panel", "ui.popup.prestige" }, { "prestige_accept_panel", "ui.popup.prestige" },
            { "prestige_info_panel", "ui.popup.prestige" }, { "double_gold_production_panel", "ui.popup.doublegoldproduction" },
            { "shop_panel_view", ShopRows }, { "shop_panel_view_Second", ShopRows }, { "shop_panel_view_Third", ShopRows },
            { "achievement_panel", "achievements.items|displayName,progress,reward,buttonState" },
            { "settings_panel", "ui.settings" }, { "currency_shop_view", "currShop.items|id,title,priceText,state" },
            { "transitions_panel", "ui.area.transitions" },
        };

        static readonly string[][] WorldHud = {
            new[] { "coins", GameDataContext.PLAYER_SOFT_CURR_KEY }, new[] { "level", GameDataContext.PLAYER_LEVEL_UI_KEY },
            new[] { "xp", GameDataContext.PLAYER_EXP_TEXT_UI_KEY }, new[] { "gold/s", GameDataContext.GOLD_PER_SEC },
            new[] { "double gold", GameDataContext.DOUBLE_GOLD_PRODUCTION_TIME_TEXT },
        };

        static readonly string[][] Timers = {
            new[] { "crate in", "spawn.crateTimer" }, new[] { "max crates", "maxCrates" },
            new[] { "sunset crates", GameDataContext.SUNSET_CRATE_TIMER }, new[] { "winter crates", GameDataContext.WINTER_CRATE_TIMER },
            new[] { "starter pack", GameDataContext.STARTERPACK_REMAINING_TIME }, new[] { "gift box", GameDataContext.MYSTERY_BOX_REPLENISH_TIME },
        };

        /// <summary>The screen as text: open views (top first), the HUD of the "gamedata" context, the active world's grid.</summary>
        public string Screen() {
            StringBuilder s = new StringBuilder();
            s.AppendFormat(CultureInfo.InvariantCulture, "== t={0:0.0}s world={1}\n", Time.time, World.ActiveWorld);
            UINavigationController nav = UnityEngine.Object.FindObjectOfType<UINavigationController>();
            List<UIView> open = OpenViews(nav);
            s.Append("views (top first):\n");
            foreach (BrataRen.Framework.Services.DataPolicy.UI.GDPRDialogController gdpr in UnityEngine.Object.FindObjectsOfType<BrataRen.Framework.Services.DataPolicy.UI.GDPRDialogController>()) {
                if (gdpr.CurrentView != null) DescribeView(s, gdpr.CurrentView, "gdpr: " + gdpr.CurrentView.name + (gdpr.IsLoading ? " (loading)" : ""), null);
            }
            foreach (TutorialPanel panel in UnityEngine.Object.FindObjectsOfType<TutorialPanel>()) {
                DescribeView(s, panel, "tutorial: " + panel.name, null);
                DescribeTutorial(s, panel);
            }
            foreach (UIView view in open) DescribeView(s, view, view.viewId + (view.alwaysShow ? " (hud)" : ""), view.viewId);
            if (nav != null) {
                s.Append("hud buttons:");
                for (int i = 0; i < nav.transform.childCount; i++) {
                    Transform child = nav.transform.GetChild(i);
                    if (child.name.EndsWith("Holder") && child.childCount > 0) child = child.GetChild(0);
                    Button b = child.GetComponent<Button>();
                    if (b != null && child.gameObject.activeInHierarchy && b.IsInteractable() && !SlidAway(child)) s.Append(' ').Append(child.name);
                }
                s.Append('\n');
            }
            if (nav != null) {
                List<string> hudTexts = new List<string>();
                for (int i = 0; i < nav.transform.childCount; i++) {
                    Text t = nav.transform.GetChild(i).GetComponent<Text>();
                    if (t != null && t.gameObject.activeInHierarchy) hudTexts.Add(t.name + "=\"" + Plain(t.text) + "\"");
                }
                if (hudTexts.Count > 0) s.Append("hud texts: ").Append(string.Join(" ", hudTexts)).Append('\n');
            }
            DescribeBadges(s);

            DescribeHud(s);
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

        /// <summary>The navigation stack, top first; views shown outside it (alwaysShow) come last.</summary>
        static List<UIView> OpenViews(UINavigationController nav) {
            List<UIView> list = new List<UIView>();
            if (nav == null) return list;
            FieldInfo stack = typeof(UINavigationController).GetField("navigationViews", BindingFlags.Instance | BindingFlags.NonPublic);
            List<UIView> views = stack == null ? null : stack.GetValue(nav) as List<UIView>;
            if (views != null) list.AddRange(Enumerable.Reverse(views).Where(v => v != null && v.gameObject.activeInHierarchy));
            foreach (UIView v in UnityEngine.Object.FindObjectsOfType<UIView>()) {
                if (!list.Contains(v)) list.Add(v);
            }
            return list;
        }

        static void DescribeView(StringBuilder s, Component view, string label, string viewId) {
            s.Append("  [").Append(label).Append("]\n");
            List<string> texts = new List<string>(), rows = new List<string>();
            foreach (Text t in view.GetComponentsInChildren<Text>()) if (!string.IsNullOrEmpty(t.text) && t.GetComponentInParent<ListItemComponentBinding>() == null) texts.Add(t.name + "=\"" + Plain(t.text) + "\"");
            foreach (TMP_Text t in view.GetComponentsInChildren<TMP_Text>()) if (!string.IsNullOrEmpty(t.text)) texts.Add(t.name + "=\"" + Plain(t.text) + "\"");
            string prefix;
            if (viewId != null && ViewData.TryGetValue(viewId, out prefix)) {
                Context ctx = GameData();
                string[] spec = prefix.Split('|');
                DataNode node = ctx == null ? null : ctx.GetDataNode(spec[0]);
                if (node != null && spec.Length == 1) Leaves(node, prefix, texts, 40);
                ListComponentBinding list = view.GetComponentInChildren<ListComponentBinding>();
                if (node != null && spec.Length == 2) Rows(ctx, spec[0], spec[1].Split(','), list == null ? null : list.GetCurrentListItems(), rows);
            }
            if (texts.Count > 0) s.Append("    texts: ").Append(string.Join("; ", texts)).Append('\n');
            foreach (string row in rows) s.Append("    row ").Append(row).Append('\n');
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
            for (; t != null && t != above; t = t.parent) parts.Insert(0, Segment(t));
            return string.Join("/", parts);
        }

        static Context GameData() {
            try { return ContextManager.Inst["gamedata"]; } catch (Exception) { return null; }
        }

        static string Value(Context ctx, string path) {
            DataNode node = ctx == null ? null : ctx.GetDataNode(path);
            object v = node == null ? null : node.GetValue();
            return v == null ? "-" : Plain(Convert.ToString(v, CultureInfo.InvariantCulture));
        }

        static readonly FieldInfo NodeChildren = typeof(DataNode).GetField("children", BindingFlags.Instance | BindingFlags.NonPublic);

        static void Leaves(DataNode node, string path, List<string> into, int limit) {
            object v = node.GetValue();
            if (v != null && into.Count < limit && (v is string || v.GetType().IsPrimitive || v is Enum)) {
                into.Add(path + "=\"" + Plain(Convert.ToString(v, CultureInfo.InvariantCulture)) + "\"");
            }
            List<DataNode> children = NodeChildren == null ? null : NodeChildren.GetValue(node) as List<DataNode>;
            if (children == null) return;
            foreach (DataNode child in children) Leaves(child, path + "." + child.NodeId, into, limit);
        }

        /// <summary>One line per row: its data, then the texts shown on the row object (badges such as NEW).</summary>
        static void Rows(Context ctx, string list, string[] fields, List<ListItemComponentBinding> objects, List<string> into) {
            DataNode node = ctx.GetDataNode(list);
            string paths = node == null ? null : node.GetValue() as string;
            if (string.IsNullOrEmpty(paths)) return;
            string[] rows = paths.Split(',');
            for (int i = 0; i < rows.Length; i++) {
                List<string> values = new List<string>();
                foreach (string f in fields) {
                    string v = Value(ctx, rows[i] + "." + f);
                    if (v != "-") values.Add(v);
                }
                if (objects != null && i < objects.Count) values.AddRange(objects[i].GetComponentsInChildren<Text>().Where(t => !string.IsNullOrEmpty(t.text)).Select(t => Plain(t.text)));
                into.Add("#" + i + " " + string.Join(" ", values));
            }
        }

        static string Plain(string text) {
            return Regex.Replace(text ?? "", "<[^>]*>", "").Replace("\n", " ").Trim();
        }

        /// <summary>A HUD button that the navigation slid out of the screen (ButtonAnimation: shown at x -60, away at 19 or 150).</summary>
        static bool SlidAway(Transform t) {
            RectTransform r = t as RectTransform;
            return r != null && r.anchoredPosition.x > 0f && t.GetComponentInParent<UINavigationController>() != null;
        }

        /// <summary>The HUD badges that are on: the true flags under gamedata "ui.ingame.notification".</summary>
        static void DescribeBadges(StringBuilder s) {
            Context ctx = GameData();
            DataNode node = ctx == null ? null : ctx.GetDataNode("ui.ingame.notification");
            List<string> on = new List<string>();
            if (node != null) Flags(node, "", on);
            s.Append("badges: ").Append(on.Count == 0 ? "none" : string.Join(" ", on)).Append('\n');
        }

        static void Flags(DataNode node, string path, List<string> on) {
            if (node.GetValue() is bool && (bool)node.GetValue()) on.Add(path);
            List<DataNode> children = NodeChildren == null ? null : NodeChildren.GetValue(node) as List<DataNode>;
            if (children != null) foreach (DataNode child in children) Flags(child, path.Length == 0 ? child.NodeId : path + "." + child.NodeId, on);
        }

        static void DescribeHud(StringBuilder s) {

            Context ctx = GameData();
            s.Append("hud: gems ").Append(Value(ctx, GameDataContext.PLAYER_HARD_CURR_KEY)).Append('\n');
            foreach (WorldType w in Enum.GetValues(typeof(WorldType))) {
                if ((int)w < 0 || (int)w > 2) continue;
                string suffix = w == WorldType.First ? "" : "." + w;
                s.Append("  ").Append(w).Append(':');
                foreach (string[] item in WorldHud) s.Append(' ').Append(item[0]).Append(' ').Append(Value(ctx, item[1] + suffix)).Append(" |");
                s.Length--;
                s.Append('\n');
            }
            s.Append("  timers:");
            foreach (string[] item in Timers) s.Append(' ').Append(item[0]).Append(' ').Append(Value(ctx, item[1])).Append(" |");
            s.Length--;
            s.Append('\n');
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

        /// <summary>The local notifications scheduled on the device (the notification service's adapter), soonest first.</summary>
        static void DescribeNotifications(StringBuilder s) {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            INotification service;
            try { service = ServiceLocator.Instance.GetService<INotification>(); } catch (Exception) { return; }
            object notification = service == null ? null : typeof(NotificationProvider).GetField("notification", flags).GetValue(service);
            DefaultNotificationAdapter adapter = notification == null ? null
                : typeof(Notification).GetField("notificationAdapter", flags).GetValue(notification) as DefaultNotificationAdapter;
            if (adapter == null) return;
            List<string> list = new List<string>();
            foreach (KeyValuePair<NotificationData, DateTime> n in adapter.Scheduled) {
                FieldInfo name = typeof(NotificationIdList).GetFields().FirstOrDefault(f => Equals(f.GetValue(null), n.Key.id));
                TimeSpan due = n.Value - DateTime.UtcNow;
                list.Add(string.Format(CultureInfo.InvariantCulture, "{0} in {1}:{2:00} \"{3}\"", name == null ? n.Key.id.ToString() : name.Name,
                    (int)Math.Round(due.TotalMinutes) / 60, (int)Math.Round(due.TotalMinutes) % 60, n.Key.body));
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
