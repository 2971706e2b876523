using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CityMerge.Tests {
    /// <summary>
    /// The offer, ad, event and popup jobs played from the host. Some start from a save the game wrote after play from
    /// the first start: Saves/offers (Greenland at 398 XP, the tutorial done, the starter pack not yet started) and
    /// Saves/worlds (Greenland at level 15, Sunset and Winter open).
    /// </summary>
    public class OfferJobsTests {
        const string Next = "click TutorialPanel(Clone)/Popup/NextButton";

        /// <summary>A copy of a saved city in a temp folder, booted, with the offline-earnings panel of the start closed.</summary>
        static HostSession StartSaved(string save) {
            string folder = Path.Combine(Path.GetTempPath(), "citymerge-offers-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Saves", save, "PlayerPrefs.json"), Path.Combine(folder, "PlayerPrefs.json"));
            HostSession game = HostSession.Start(folder);
            if (game.Screen.Contains("[accumulated_currency_panel]")) game.Run("click accumulated_currency_panel/closeButton");
            return game;
        }

        static void Delete(HostSession game) {
            game.Dispose();
            try { Directory.Delete(game.SaveFolder, true); } catch (IOException) { }
        }

        /// <summary>A fresh game with its first tutorial crate opened: one house earns gold.</summary>
        static HostSession StartWithAHouse() {
            HostSession game = HostSession.Start();
            game.Play(Next, "wait 5", "tap 1 2");
            return game;
        }

        static string Line(string screen, string start) {
            Match m = Regex.Match(screen, "^" + Regex.Escape(start) + ".*$", RegexOptions.Multiline);
            Assert.True(m.Success, "no line starting with \"" + start + "\" in\n" + screen);
            return m.Value;
        }

        /// <summary>The number after the label on the world's HUD line ("coins", "gold/s"), with its K/M suffix applied.</summary>
        static double Hud(string screen, string world, string label) {
            string value = Regex.Match(Line(screen, "  " + world + ":"), Regex.Escape(label) + @" ([0-9.]*[KMB]?) ").Groups[1].Value;
            if (value.Length == 0) return 0;
            double scale = value.EndsWith("K") ? 1e3 : value.EndsWith("M") ? 1e6 : value.EndsWith("B") ? 1e9 : 1;
            return double.Parse(value.TrimEnd('K', 'M', 'B'), CultureInfo.InvariantCulture) * scale;
        }

        /// <summary>A timer on the HUD's timers line ("crate in", "sunset crates"...).</summary>
        static string Timer(string screen, string label) {
            return Regex.Match(Line(screen, "  timers:"), Regex.Escape(label) + @" ([^|]*)").Groups[1].Value.Trim();
        }

        /// <summary>Taps every crate of the active world's grid.</summary>
        static string TapCrates(HostSession game, string screen) {
            foreach (Match m in Regex.Matches(screen, @"^  \((\d+),(\d+)\) crate", RegexOptions.Multiline)) {
                screen = game.Run("tap " + m.Groups[1].Value + " " + m.Groups[2].Value);
            }
            return screen;
        }

        static JObject Player(string folder) {
            JObject prefs = JObject.Parse(File.ReadAllText(Path.Combine(folder, "PlayerPrefs.json")));
            return JObject.Parse((string)prefs["strings"]["Data/defaultPlayerData"]);
        }

        [Fact]
        public void PastFourHundredXpTheStarterPackOpensAndTheUnpaidPurchaseFails() {
            HostSession game = StartSaved("offers");
            try {
                string screen = game.Screen;
                Assert.Equal("-", Timer(screen, "starter pack"));
                for (int i = 0; i < 8 && !screen.Contains("[starter_pack_panel]"); i++) screen = TapCrates(game, game.Run("wait 12"));
                Assert.Contains("[starter_pack_panel]", screen);
                Assert.StartsWith("23:59:", Timer(screen, "starter pack"));

                screen = game.Run("click starter_pack_panel/buyButton");
                Assert.Contains("ui.popup.info.title=\"Purchase Failed!\"", screen);
                screen = game.Play("click info_panel/closeButton", "click starter_pack_panel/CancelButton");
                Assert.DoesNotContain("[starter_pack_panel]", screen);
                Assert.DoesNotContain("[info_panel]", screen);

                game.Run("quit");
                JObject pack = (JObject)Player(game.SaveFolder)["StarterPackData"];
                Assert.Equal(0, (int)pack["State"]);
                Assert.True((bool)pack["IsShowStarterPack"]);
                Assert.DoesNotContain("error:", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void ARewardedAdForDoubleGoldAddsTimeUpToEightHoursAndDoublesGoldPerSecond() {
            using (HostSession game = StartWithAHouse()) {
                string screen = game.Run("show");
                double gold = Hud(screen, "First", "gold/s");
                Assert.True(gold > 0);

                screen = game.Run("click doubleGoldButton");
                Assert.Contains("[double_gold_production_panel]", screen);
                screen = game.Play("click double_gold_production_panel/doubleProductionRewardedButton", "wait 2");
                Assert.Matches(@"double gold 02:0[45]:\d\d", Line(screen, "  First:"));
                Assert.Equal(gold * 2, Hud(screen, "First", "gold/s"), 3);

                screen = game.Play("click double_gold_production_panel/doubleProductionRewardedButton",
                    "click double_gold_production_panel/doubleProductionRewardedButton",
                    "click double_gold_production_panel/doubleProductionRewardedButton");
                Assert.Matches(@"double gold (08:00:00|07:59:5\d)", Line(screen, "  First:"));
                Assert.DoesNotContain("error:", screen);
            }
        }

        [Fact]
        public void ARewardedAdForFasterCratesHalvesTheSunsetCrateTimeForTenMinutes() {
            HostSession game = StartSaved("worlds");
            try {
                string screen = game.Run("click changeSunsetWorldButton");
                if (screen.Contains("[accumulated_currency_panel]")) screen = game.Run("click accumulated_currency_panel/closeButton");
                TapCrates(game, screen);
                screen = game.Play("click sunsetCrateTimerRewardedButton", "click faster_crates_popup/closeButton");
                Assert.DoesNotContain("[faster_crates_popup]", screen);
                Assert.Equal("-", Timer(screen, "sunset crates"));

                screen = game.Play("click sunsetCrateTimerRewardedButton", "click faster_crates_popup/fasterCratesRewardedButton");
                Assert.DoesNotContain("[faster_crates_popup]", screen);
                Assert.Equal("10:00", Timer(screen, "sunset crates"));
                for (int i = 0; i < 6; i++) {
                    screen = game.Run("wait 3");
                    Assert.True(double.Parse(Timer(screen, "crate in"), CultureInfo.InvariantCulture) <= 12.5, Line(screen, "  timers:"));
                }
                Assert.StartsWith("09:4", Timer(screen, "sunset crates"));
            } finally {
                Delete(game);
            }
        }
    }
}
