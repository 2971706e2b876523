/*
 * Plays the game's start jobs through a HostSession driven by text commands, and checks the screen
 * text it returns and the JSON the game leaves in its save folder. Each test starts either a new
 * city with HostSession.Start() or a copy of the saved start city from SavedFolder("start"). It
 * then sends commands such as tap, drag, click, wait, key, pause and quit, and reads Prefs or
 * Player from the folder once the game has quit or been disposed. The helpers Shown, Hud, Prefs,
 * Player, AcceptTerms and Next come from the statically imported Screens. Most tests that copy a
 * folder delete it again, ignoring an IOException.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using static CityMerge.Tests.Screens;

namespace CityMerge.Tests {
    /// <summary>
    /// The start jobs played from the host: start, save and restore, first-run tutorial, back key, version log. Some start
    /// from Saves/start: the game's save after the tutorial, one building and one crate.
    /// </summary>
    public class StartJobsTests {
        /// <summary>
        /// Keeps only the grid item lines of a screen, those shaped like "  (x,y) description",
        /// joined by newlines. It then cuts each crate line after the word crate, so a crate's
        /// changing shake text does not make two screens of the same city differ. For example, "
        /// (3,3) crate shaking, next shake in 2.1s" becomes "  (3,3) crate". The pattern matches
        /// single-digit coordinates only.
        /// </summary>
        static string Items(string screen) {
            string items = string.Join("\n", Regex.Matches(screen, @"^  \(\d,\d\) .*$", RegexOptions.Multiline));
            return Regex.Replace(items, @"(\) crate) .*", "$1");
        }

        [Fact]
        public void StartLaysOutTheNewCityTheHudAndTheServicesBehindThePanels() {
            using (HostSession game = HostSession.Start()) {
                string screen = game.Screen;
                Assert.DoesNotContain("error:", screen);
                Assert.Contains("gemsText=\"20\"", screen);
                Assert.Contains("coinsText=\"1K\" levelText=\"1\" xpText=\"0/20\"", screen);
                Assert.Contains("  3  # . . . # #\n  2  # . . . # #\n  1  # . . . # #", screen);

                Assert.Contains("[tutorial: TutorialPanel(Clone)]", screen);
                Assert.Contains("Title=\"Terms of Service\"", screen);
                // Accepting the terms must also remove the GDPR notice from the screen.
                Assert.DoesNotContain("[gdpr: Notice]", game.Run(AcceptTerms));
                screen = game.Play(Next, "click settingsButton");
                Assert.Contains("[settings_panel]", screen);
                // Reads the id shown in the settings panel; it must be non-empty hex.
                string userId = Regex.Match(screen, "userIdText=\"([0-9a-f]+)\"").Groups[1].Value;
                Assert.NotEmpty(userId);
                game.Run("quit");
                // After quit, the saved PlayerPrefs must hold the same id under sttg/user/userid,
                // so the id shown is the one that is stored.
                Assert.Equal(userId, (string)Prefs(game.SaveFolder)["strings"]["sttg/user/userid"]);
            }
        }

        [Fact]
        public void ASecondStartAfterThePauseRestoresBuildingsCratesCurrenciesAndExperience() {
            // Works on its own copy of the saved start city; the finally block deletes it.
            string folder = SavedFolder("start");
            try {
                string city, xp;
                double coins;
                using (HostSession game = HostSession.Start(folder)) {
                    Assert.Contains("(3,3) crate", game.Screen);
                    // Closes the welcome-back panel first, since an open popup takes the taps.
                    game.Run("click accumulated_currency_panel/closeButton");
                    // A tap on the crate at (3,3) opens it into a level-0 residential building.
                    Assert.Contains("(3,3) building residential_0 level 0", Items(game.Run("tap 3 3")));
                    // Waits 21 seconds so that a new crate drops, which the next assert checks.
                    string screen = game.Run("wait 21");
                    Assert.Contains("crate", Items(screen));
                    // City, XP and coins are recorded before the pause so the second start can be
                    // compared against them.
                    city = Items(screen);
                    xp = Shown(screen, "xpText");
                    coins = Hud(screen, "First", "coins");
                    Assert.Contains("the app is in the background", game.Run("pause"));
                }
                // The restored ids stay taken and the new crates take the next free ones: no id is skipped.
                int[] ids = Player(folder)["NewWorldData"][0]["Buildings"].Select(b => (int)b["EntityId"]).OrderBy(i => i).ToArray();
                // With n buildings, the sorted ids must be exactly 0 to n-1; for example, ids 0,
                // 1, 2 pass and 0, 2, 3 fail.
                Assert.Equal(Enumerable.Range(0, ids.Length), ids);
                using (HostSession again = HostSession.Start(folder)) {
                    string screen = again.Screen;
                    // A restored city must not show the tutorial again.
                    Assert.DoesNotContain("tutorial:", screen);
                    Assert.Equal(city, Items(screen));
                    Assert.Equal(xp, Shown(screen, "xpText"));
                    // The coins come back with what the city earned while away (the welcome-back panel).
                    Assert.InRange(Hud(screen, "First", "coins"), coins, coins + 100);
                    Assert.Contains("gemsText=\"0\"", screen);
                }
            } finally {
                // A failed delete of the temporary folder is ignored so that cleanup cannot fail
                // the test.
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void TheFirstRunTutorialLeadsThroughCratesMergeCrateBarAndShopAndSetsItsFlags() {
            using (HostSession game = HostSession.Start()) {
                // The tutorial starts only once the terms are accepted.
                Assert.Contains("Text=\"Welcome, Mayor! Let's build a city.\"", game.Run(AcceptTerms));
                Assert.Contains("Text=\"A crate has landed. Tap it to open it!\"", game.Play(Next, "wait 1"));
                Assert.Contains("(1,2) crate", game.Screen);
                Assert.Contains("Text=\"Another one! Tap to open it.\"", game.Play("tap 1 2", "wait 1"));
                string screen = game.Play("tap 3 2", "wait 1");
                Assert.Contains("Text=\"Drag one building onto the other to merge them!\"", screen);

                // A drag onto a locked cell snaps back and the merge step waits.
                screen = game.Run("drag 1 2 0 2");
                Assert.Contains("(1,2) building residential_0 level 0", screen);
                Assert.Contains("Text=\"Drag one building onto the other to merge them!\"", screen);

                // Dropping the level-0 building onto the other one at (3,2) merges them into level
                // 1 at the target cell and moves the tutorial on.
                screen = game.Run("drag 1 2 3 2");
                Assert.Contains("(3,2) building residential_1 level 1", screen);
                Assert.Contains("Text=\"Crates drop over time. Tap the crate bar to drop them faster!\"", screen);
                // The crate bar step highlights a fixed screen rectangle and points a fixed arrow
                // at it.
                Assert.Contains("highlight 140,20 800x160", screen);
                Assert.Contains("arrow at (0,-640) rot 180", screen);

                // The tutorial waits behind the new-building panel until that panel is closed.
                screen = game.Play(Next, "click new_building_panel/closeButton");
                Assert.Contains("Text=\"You have enough gold: buy buildings in the shop!\"", screen);
                Assert.Contains("highlight 880,20 180x180", screen);
                Assert.Contains("arrow at (430,-640) rot 180", screen);

                // The last Next must end the tutorial cleanly, with no error on screen.
                screen = game.Run(Next);
                Assert.DoesNotContain("tutorial:", screen);
                Assert.DoesNotContain("error:", screen);
                game.Run("quit");
                // The flags are read from PlayerPrefs after quit, so the test checks what was
                // saved rather than what is in memory.
                JObject flags = (JObject)Prefs(game.SaveFolder)["ints"];
                foreach (string flag in new[] { "Welcome", "OpenSecondCrate", "Stepfff", "TapUICrate", "Shop" }) {
                    // A missing flag reads as null and fails, with the flag's name in the message.
                    Assert.True((int?)flags[flag] == 1, flag + " is not set");
                }
            }
        }

        [Fact]
        public void BackKeyAndATapOnTheEmptyScreenCloseTheTopViewAndBackWithNoViewQuits() {
            string folder = SavedFolder("start");
            using (HostSession game = HostSession.Start(folder)) {
                const string WelcomeBack = "[accumulated_currency_panel]";
                Assert.Contains(WelcomeBack, game.Screen);
                // The popup takes the taps: neither the HUD nor the grid under it is reached, and nothing closes.
                Assert.Contains("settingsButton is under accumulated_currency_panel", game.Run("click settingsButton"));
                Assert.Contains(WelcomeBack, game.Run("tap 2 3"));
                // Escape closes the top view, here the welcome-back panel.
                string screen = game.Run("key Escape");
                Assert.DoesNotContain(WelcomeBack, screen);

                Assert.Contains("[settings_panel]", game.Run("click settingsButton"));
                screen = game.Run("key Escape");
                Assert.DoesNotContain("[settings_panel]", screen);

                // The shop covers the lower part of the screen: a tap on the grid above it closes it.
                Assert.Contains("[shop_panel_view]", game.Run("click shopButton"));
                // (1,1) lies under the shop, so the tap goes to the shop and it stays open.
                Assert.Contains("[shop_panel_view]", game.Run("tap 1 1"));
                screen = game.Run("tap 2 3");
                Assert.DoesNotContain("[shop_panel_view]", screen);
                // Closing the shop brings back the bottom HUD panel.
                Assert.Contains("[bottom_panel_view (hud)]", screen);
                Assert.False(game.Stopped);

                // With no view left to close, Escape quits the game.
                Assert.Contains("the game quit", game.Run("key Escape"));
                Assert.True(game.Stopped);
            }
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        [Fact]
        public void TheStartAppendsTheAppVersionToTheLogAndUpgradesACrateOfAPreOneTwoSave() {
            string folder = SavedFolder("start");
            string versionLog = Path.Combine(folder, "version.log");
            try {
                // The saved city made as an app older than 1.2.0 left it: that version in the log, crates without a crate id.
                JObject prefs = Prefs(folder);
                JObject player = JObject.Parse((string)prefs["strings"]["Data/defaultPlayerData"]);
                string crate = null;
                // Every crate in the first world loses its crate id; crate keeps the position of
                // the last crate found, for the check after start.
                foreach (JObject b in player["NewWorldData"][0]["Buildings"]) {
                    if (!(bool)b["IsCrate"]) continue;
                    b["CrateId"] = null;
                    crate = "(" + b["GridPosition"]["x"] + "," + b["GridPosition"]["y"] + ") crate";
                }
                // The saved city must have at least one crate, or the upgrade would go untested.
                Assert.NotNull(crate);
                // The player data is stored as a compact JSON string inside the prefs, so it is
                // written back under the same key before the prefs file is rewritten.
                prefs["strings"]["Data/defaultPlayerData"] = player.ToString(Newtonsoft.Json.Formatting.None);
                File.WriteAllText(Path.Combine(folder, "PlayerPrefs.json"), prefs.ToString());
                File.WriteAllText(versionLog, "{\"appVersions\":[{\"version\":\"1.1.0\",\"dateInstalled\":\"2020-01-01T00:00:00Z\"}]}");

                using (HostSession game = HostSession.Start(folder)) {
                    // The crate with no id must survive the start at its position, next to the
                    // untouched level-1 building.
                    Assert.Contains(crate, game.Screen);
                    Assert.Contains("(3,2) building residential_1 level 1", game.Screen);
                    Assert.DoesNotContain("error:", game.Screen);
                }
                JArray versions = (JArray)JObject.Parse(File.ReadAllText(versionLog))["appVersions"];
                // The start must append the running version, 1.3.0, after the 1.1.0 entry already
                // in the log.
                Assert.Equal(new[] { "1.1.0", "1.3.0" }, versions.Select(v => (string)v["version"]));
            } finally {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
