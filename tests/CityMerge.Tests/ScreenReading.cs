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

        /// <summary>A new temp save folder holding a copy of Saves/&lt;save&gt;/PlayerPrefs.json.</summary>
        public static string SavedFolder(string save) {
            string folder = Directory.CreateTempSubdirectory("citymerge-" + save + "-").FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Saves", save, "PlayerPrefs.json"), Path.Combine(folder, "PlayerPrefs.json"));
            return folder;
        }

        /// <summary>A copy of the saved city booted (end it with <see cref="Delete"/>); the start's offline-earnings panel closed unless closeWelcome is false.</summary>
        public static HostSession StartSaved(string save, bool closeWelcome = true) {
            HostSession game = HostSession.Start(SavedFolder(save));
            if (closeWelcome && game.Screen.Contains("[accumulated_currency_panel]")) game.Run("click accumulated_currency_panel/closeButton");
            return game;
        }

        /// <summary>Ends a session of <see cref="StartSaved"/> and deletes its save folder.</summary>
        public static void Delete(HostSession game) {
            game.Dispose();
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
            Match m = Regex.Match(screen, "^" + Regex.Escape(start) + ".*$", RegexOptions.Multiline);
            if (required) Assert.True(m.Success, "no line starting with \"" + start + "\" in\n" + screen);
            return m.Value;
        }

        /// <summary>The grid line of cell x,y ("" when empty, a failed assertion if required).</summary>
        public static string Item(string screen, int x, int y, bool required = false) {
            return Line(screen, "  (" + x + "," + y + ") ", required);
        }

        /// <summary>The cells "x y" holding the given kind of object ("crate", "mystery box", "building residential_0"...).</summary>
        public static string[] Cells(string screen, string what) {
            return Regex.Matches(screen, @"^  \((\d),(\d)\) " + Regex.Escape(what), RegexOptions.Multiline)
                .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToArray();
        }

        /// <summary>Taps every crate of the active world's grid.</summary>
        public static string TapCrates(HostSession game, string screen) {
            foreach (Match m in Regex.Matches(screen, @"^  \((\d+),(\d+)\) crate", RegexOptions.Multiline)) {
                screen = game.Run("tap " + m.Groups[1].Value + " " + m.Groups[2].Value);
            }
            return screen;
        }

        /// <summary>The number after the label on the world's HUD line ("coins", "gold/s"), with its K/M suffix applied.</summary>
        public static double Hud(string screen, string world, string label) {
            string value = Regex.Match(Line(screen, "  " + world + ":"), Regex.Escape(label) + @" ([0-9.]*[KMB]?) ").Groups[1].Value;
            if (value.Length == 0) return 0;
            double scale = value.EndsWith("K") ? 1e3 : value.EndsWith("M") ? 1e6 : value.EndsWith("B") ? 1e9 : 1;
            return double.Parse(value.TrimEnd('K', 'M', 'B'), CultureInfo.InvariantCulture) * scale;
        }

        /// <summary>A timer on the HUD's timers line ("crate in", "sunset crates"...).</summary>
        public static string Timer(string screen, string label) {
            return Regex.Match(Line(screen, "  timers:"), Regex.Escape(label) + @" ([^|]*)").Groups[1].Value.Trim();
        }

        public static JObject Prefs(string folder) {
            return JObject.Parse(File.ReadAllText(Path.Combine(folder, "PlayerPrefs.json")));
        }

        /// <summary>The saved player data (Data/defaultPlayerData).</summary>
        public static JObject Player(string folder) {
            return JObject.Parse((string)Prefs(folder)["strings"]["Data/defaultPlayerData"]);
        }
    }
}
