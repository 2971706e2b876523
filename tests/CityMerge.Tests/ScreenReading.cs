using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CityMerge.Tests {
    /// <summary>What the job tests share: starting a saved city, reading the host's screen, the save's prefs, the tutorial.</summary>
    static class Screens {
        public const string Next = "click TutorialPanel(Clone)/Popup/NextButton";
        public const string AcceptTerms = "click Notice/Accept";

        /// <summary>A new temp save folder holding a copy of Saves/&lt;save&gt;/PlayerPrefs.json (with find replaced, when given).</summary>
        public static string SavedFolder(string save, string find = null, string replace = null) {
            // CreateTempSubdirectory makes a new uniquely named folder on every call, so sessions
            // started at the same time never share a save.
            string folder = Directory.CreateTempSubdirectory("citymerge-" + save + "-").FullName;
            string prefs = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Saves", save, "PlayerPrefs.json"));
            // The replace is plain text and hits every occurrence of find. With find null the save
            // is copied unchanged.
            File.WriteAllText(Path.Combine(folder, "PlayerPrefs.json"), find == null ? prefs : prefs.Replace(find, replace));
            return folder;
        }

        /// <summary>A copy of the saved city booted (end it with <see cref="Delete"/>); the start's offline-earnings panel closed unless closeWelcome is false.</summary>
        public static HostSession StartSaved(string save, bool closeWelcome = true) {
            HostSession game = HostSession.Start(SavedFolder(save));
            // The offline-earnings panel shows only on some starts, so it is closed only when the
            // screen lists it.
            if (closeWelcome && game.Screen.Contains("[accumulated_currency_panel]")) game.Run("click accumulated_currency_panel/closeButton");
            return game;
        }

        /// <summary>Ends a session of <see cref="StartSaved"/> and deletes its save folder.</summary>
        public static void Delete(HostSession game) {
            game.Dispose();
            // A save folder that cannot be removed yet is left in the temp folder rather than
            // failing the test that used it.
            try { Directory.Delete(game.SaveFolder, true); } catch (IOException) { }
        }

        /// <summary>The first-run tutorial as a player plays it, up to the shop step (it leaves a Hut at (3,2); the save is written only once it is done); with acceptTerms, the terms notice first and a check that the tutorial is over.</summary>
        public static string PlayTutorial(HostSession game, bool acceptTerms = false) {
            if (acceptTerms) game.Run(AcceptTerms);
            game.Play(Next, "wait 1", "tap 1 2", "wait 1", "tap 3 2", "wait 1", "drag 1 2 3 2", Next, "click new_building_panel/closeButton");
            string screen = game.Run(Next);
            if (acceptTerms) Assert.DoesNotContain("tutorial:", screen);
            return screen;
        }

        /// <summary>The screen's line that starts so; when none, a failed assertion, or "" if not required.</summary>
        public static string Line(string screen, string start, bool required = true) {
            // Multiline lets ^ and $ match at each line, and '.' stops at the line break, so the
            // match is exactly one line. The start is escaped so that brackets and dots in it
            // match literally.
            Match m = Regex.Match(screen, "^" + Regex.Escape(start) + ".*$", RegexOptions.Multiline);
            if (required) Assert.True(m.Success, "no line starting with \"" + start + "\" in\n" + screen);
            // The value is "" only when required is false, because a failed match with required
            // set has already thrown.
            return m.Value;
        }

        /// <summary>The grid line of cell x,y ("" when empty, a failed assertion if required).</summary>
        public static string Item(string screen, int x, int y, bool required = false) {
            return Line(screen, "  (" + x + "," + y + ") ", required);
        }

        /// <summary>The cells "x y" holding the given kind of object ("crate", "mystery box", "building residential_0"...).</summary>
        public static string[] Cells(string screen, string what) {
            // Each coordinate is a single digit here. For example, "  (3,2) building
            // residential_0" with what "building" gives "3 2".
            return Regex.Matches(screen, @"^  \((\d),(\d)\) " + Regex.Escape(what), RegexOptions.Multiline)
                .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToArray();
        }

        /// <summary>Taps every crate of the active world's grid, closing first the info panel (a level up) that the last one brought.</summary>
        public static string TapCrates(HostSession game, string screen) {
            // The crates come from the screen passed in, so crates that appear during the taps are
            // not tapped.
            foreach (Match m in Regex.Matches(screen, @"^  \((\d+),(\d+)\) crate", RegexOptions.Multiline)) {
                // A level up from the previous tap leaves the info panel open, and it would take
                // the next tap.
                if (screen.Contains("[info_panel]")) game.Run("click info_panel/closeButton");
                screen = game.Run("tap " + m.Groups[1].Value + " " + m.Groups[2].Value);
            }
            return screen;
        }

        /// <summary>The text that the named object shows, the topmost view's first ("" when no such text shows).</summary>
        public static string Shown(string screen, string name) {
            // The lookbehind keeps a name from matching as the tail of a longer name or path. For
            // example, "coinsText" does not match "xcoinsText" or "panel/coinsText".
            return Regex.Match(screen, @"(?<![\w/])" + Regex.Escape(name) + "=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>A number that the HUD's top bar of the world shows ("coins", "gold/s"), with its K/M suffix applied; the world must be the one shown.</summary>
        public static double Hud(string screen, string world, string label) {
            Assert.Contains("world=" + world, Line(screen, "== "));
            // Any label other than "coins" reads the gold-per-second text.
            string value = Regex.Match(Line(screen, "hud texts:"), (label == "coins" ? "coinsText" : "goldPerSecondText") + "=\"([0-9.]*[KMB]?)\"").Groups[1].Value;
            if (value.Length == 0) return 0;
            // For example, "1.5K" gives 1.5 × 1e3 = 1500, and "20" gives 20.
            double scale = value.EndsWith("K") ? 1e3 : value.EndsWith("M") ? 1e6 : value.EndsWith("B") ? 1e9 : 1;
            // Invariant culture keeps '.' as the decimal point even while a test has set the
            // thread to a locale such as de-DE.
            return double.Parse(value.TrimEnd('K', 'M', 'B'), CultureInfo.InvariantCulture) * scale;
        }

        /// <summary>A timer that the screen shows ("crate in", "starter pack", "sunset crates", "gift box"), "-" when none shows.</summary>
        public static string Timer(string screen, string label) {
            // Any label not listed reads the gift box timer.
            string name = label == "crate in" ? "crateTimerText" : label == "starter pack" ? "starterPackTimeText" : label == "sunset crates" ? "sunsetCrateTimerText" : "giftBoxTimeText";
            string value = Shown(screen, name);
            return value.Length == 0 ? "-" : value;
        }

        public static JObject Prefs(string folder) {
            return JObject.Parse(File.ReadAllText(Path.Combine(folder, "PlayerPrefs.json")));
        }

        /// <summary>The saved player data (Data/defaultPlayerData).</summary>
        public static JObject Player(string folder) {
            // The player data is stored as a JSON string inside the prefs JSON, so it is parsed a
            // second time.
            return JObject.Parse((string)Prefs(folder)["strings"]["Data/defaultPlayerData"]);
        }
    }
}
