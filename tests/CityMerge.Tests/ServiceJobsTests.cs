/*
 * Plays settings, privacy consent, A/B registration, event tracking and HUD binding features
 * through HostSession commands. The servers command reports what the game sent to its services;
 * those answers come in real time while game frames run faster, so Until polls a command, adding a
 * little game time between tries, until a predicate holds. Block narrows a check to one view's
 * indented lines, and Count reads an event total from the servers report. InLocale switches the
 * current culture around a test body because whether consent is asked depends on the device
 * region.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using static CityMerge.Tests.Screens;

namespace CityMerge.Tests {
    /// <summary>The settings and service jobs played from the host: settings, GDPR, A/B test, analytics, data binding.</summary>
    public class ServiceJobsTests {
        /// <summary>
        /// A view is written as "  [label]" followed by its lines indented four spaces; the capture
        /// stops at the first line that is not so indented.
        /// </summary>
        static string Block(string screen, string label) {
            Match m = Regex.Match(screen, @"^  \[" + Regex.Escape(label) + @"\]\n((?:    .*\n)*)", RegexOptions.Multiline);
            // A missing view fails with the whole screen in the message.
            Assert.True(m.Success, "no view [" + label + "] in\n" + screen);
            return m.Groups[1].Value;
        }

        static int Count(string servers, string eventName) {
            // The word boundary keeps a name from matching inside a longer one; only the first
            // "name xN" counts, and a missing name gives 0.
            Match m = Regex.Match(servers, @"\b" + Regex.Escape(eventName) + @" x(\d+)");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        /// <summary>
        /// Plays the command (show, servers) until its answer has what is expected, running a little game time between: the
        /// server stand-in answers in real time, the frames run faster.
        /// </summary>
        static string Until(HostSession game, string command, Func<string, bool> done) {
            // The loop makes at most 100 tries, each with 50 ms of real sleep and 0.1 s of game
            // time, so about 5 s of real time in all. It returns the last answer even when the
            // predicate never holds, which leaves the failure to the caller's assertion.
            string answer = game.Run(command);
            for (int i = 0; i < 100 && !done(answer); i++) {
                Thread.Sleep(50);
                game.Run("wait 0.1");
                answer = game.Run(command);
            }
            return answer;
        }

        /// <summary>Runs the body with the device set to a locale (the GDPR consent is asked in the EEA only).</summary>
        static void InLocale(string name, Action body) {
            CultureInfo before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            // The previous culture is restored in finally so that a failing body does not leave
            // its locale for later tests.
            try { body(); } finally { CultureInfo.CurrentCulture = before; }
        }

        [Fact]
        public void SettingsTogglesSoundMusicAndNotificationsKeepsThemAndOffersSupportMailUserIdAndPrivacy() {
            StringWriter console = new StringWriter();
            TextWriter stdout = Console.Out;
            using (HostSession game = HostSession.Start()) {
                PlayTutorial(game, true);
                // Block limits each check to the settings panel, so text from other views cannot
                // satisfy the checks.
                string panel = Block(game.Run("click settingsButton"), "settings_panel");
                // The user id shown in the panel must equal the one stored under the prefs
                // strings.
                string userId = (string)Prefs(game.SaveFolder)["strings"]["sttg/user/userid"];
                Assert.Contains("userIdText=\"" + userId + "\"", panel);
                Assert.Contains("Text=\"SOUND ON\"", panel);
                Assert.Contains("settings_panel/localNotificationsToggle (on)", panel);

                // Sound and music are buttons and take "click", while notifications is a toggle
                // and takes "toggle".
                panel = Block(game.Play("click settings_panel/SoundToggler", "click settings_panel/MusicToggler",
                    "toggle settings_panel/localNotificationsToggle"), "settings_panel");
                Assert.Contains("Text=\"SOUND OFF\"", panel);
                Assert.Contains("Text=\"MUSIC OFF\"", panel);
                Assert.Contains("settings_panel/localNotificationsToggle (off)", panel);

                Console.SetOut(console);
                // The console is captured only around the email click, and the finally block
                // restores it even if the click throws.
                try { game.Run("click settings_panel/EmailButton"); } finally { Console.SetOut(stdout); }
                // The mail link must carry the user id at the end of its body text.
                Assert.Contains("OpenURL mailto:support@studio.example?subject=MergeGems!%20Support&body=User%20ID:%20" + userId, console.ToString());

                Assert.Contains("[gdpr: PrivacySettings]", game.Run("click settings_panel/privacySettingsButton"));
                game.Play("click PrivacySettings/Close", "quit");

                JObject player = Player(game.SaveFolder);
                Assert.False((bool)player["AudioEnabled"]);
                Assert.False((bool)player["MusicEnabled"]);
                Assert.False((bool)player["LocalNotifications"]);
                // A second session booted from the same folder must show the three settings still
                // off.
                using (HostSession again = HostSession.Start(game.SaveFolder)) {
                    panel = Block(again.Run("click settingsButton"), "settings_panel");
                    Assert.Contains("Text=\"SOUND OFF\"", panel);
                    Assert.Contains("Text=\"MUSIC OFF\"", panel);
                    Assert.Contains("settings_panel/localNotificationsToggle (off)", panel);
                }
            }
        }

        [Fact]
        public void GdprAsksTermsAndConsentInTheEeaThenChangesConsentShowsMyDataAndDeletesMyData() {
            // The German locale places the device in the EEA, so both the terms notice and the
            // consent screen appear.
            InLocale("de-DE", () => {
                using (HostSession game = HostSession.Start()) {
                    Assert.Contains("[gdpr: Notice]", game.Screen);
                    Assert.Contains("[gdpr: Consent]", game.Run("click Notice/Accept"));
                    string screen = game.Run("click Consent/Allow");
                    Assert.DoesNotContain("[gdpr:", screen);
                    // The service records the consent asynchronously, so the servers report is
                    // polled until it shows the acceptance.
                    Assert.Contains("gdpr user: tos True consent ACCEPT", Until(game, "servers", a => a.Contains("consent ACCEPT")));
                    // The terms are already accepted, so the tutorial is played without
                    // acceptTerms.
                    PlayTutorial(game);

                    // privacy settings: consent switched off
                    game.Run("click settingsButton");
                    Assert.Contains("ConsentToggle (on)", game.Run("click settings_panel/privacySettingsButton"));
                    game.Play("toggle PrivacySettings/ConsentToggle", "click PrivacySettings/Ok");
                    Assert.Contains("consent DENY", Until(game, "servers", a => a.Contains("consent DENY")));

                    // show my data: a mistyped e-mail is refused, then the code mailed to the player is typed in
                    game.Play("click settings_panel/privacySettingsButton", "click PrivacySettings/ShowMyData");
                    // An address without "@" is refused inside the data view with an Error text.
                    screen = game.Play("type ShowMyData/Email me-at-example.com", "click ShowMyData/Submit");
                    Assert.Contains("Error=", Block(screen, "gdpr: ShowMyData"));
                    game.Play("type ShowMyData/Email me@example.com", "click ShowMyData/Submit");
                    Assert.Contains("[gdpr: Confirmation]", Until(game, "show", a => a.Contains("[gdpr: Confirmation]")));
                    // The confirmation code is taken from the mail that the servers report shows
                    // as sent to the address.
                    string code = Regex.Match(game.Run("servers"), @"mail to me@example\.com: .* code (\S+)").Groups[1].Value;
                    Assert.NotEmpty(code);
                    game.Play("type Confirmation/Code " + code, "click Confirmation/Submit");
                    Assert.Contains("[gdpr: Success]", Until(game, "show", a => a.Contains("[gdpr: Success]")));
                    game.Run("click Success/Ok");

                    // delete my data: asked twice, then the save is wiped and the game quits
                    game.Play("click settings_panel/privacySettingsButton", "click PrivacySettings/DeleteMyData", "click DeleteMyData/Yes");
                    // Deleting needs a second Yes on a confirmation view before the request is
                    // sent.
                    game.Run("click DeleteMyDataConfirmation/Yes");
                    Assert.Contains("[gdpr: DeletedData]", Until(game, "show", a => a.Contains("[gdpr: DeletedData]")));
                    Assert.Contains("gdpr user: deleted", game.Run("servers"));
                    Assert.Contains("the game quit", game.Run("click DeletedData/Ok"));
                    JObject strings = (JObject)Prefs(game.SaveFolder)["strings"];
                    Assert.Null(strings["sttg/user/userid"]);
                    // After deletion, both the user id and the player data are gone from the prefs
                    // strings.
                    Assert.Null(strings["Data/defaultPlayerData"]);
                }
            });
        }

        [Fact]
        public void PrivacySettingsOfflineShowTheConnectionErrorAndOutsideTheEeaOnlyTheTermsAreAsked() {
            // In a US locale only the terms notice is asked, with no consent screen after it.
            InLocale("en-US", () => {
                using (HostSession game = HostSession.Start()) {
                    string screen = game.Run("click Notice/Accept");
                    Assert.DoesNotContain("[gdpr:", screen);
                    game.Play("offline", "click settingsButton");
                    // Offline, the privacy button opens the error view instead of the settings
                    // view.
                    string error = Block(game.Run("click settings_panel/privacySettingsButton"), "gdpr: Error");
                    Assert.Contains("Body=\"No internet connection.", error);
                    Assert.DoesNotContain("ShowMyData", error);
                    // Once back online, the same button opens the privacy settings.
                    game.Play("click Error/Ok", "online");
                    Assert.Contains("[gdpr: PrivacySettings]", game.Run("click settings_panel/privacySettingsButton"));
                }
            });
        }

        [Fact]
        public void ABTestRegistersAtTheFirstStartIsRejectedWithoutAClientImplementationAndIsNotAskedAgainSoon() {
            using (HostSession game = HostSession.Start()) {
                // Either variant may be assigned, but the registration must end rejected.
                Assert.Matches("ab test: cm_crate_timer (control|fast_crates) REJECTED NO_CLIENT_TEST_INSTANCE_IMPL", Until(game, "servers", a => a.Contains("REJECTED")));
                game.Run("quit");
                string config = (string)Prefs(game.SaveFolder)["strings"]["sttg/abservice/config"];
                // A positive timestamp in the saved config shows that registration was called.
                Assert.True((long)JObject.Parse(config)["lastRegisterCalledTimestamp"] > 0);
                // A rejected test leaves no assignment stored.
                Assert.Null(Prefs(game.SaveFolder)["strings"]["sttg/abservice/abconfig"]);

                // A second start soon after must not register again, and the saved config must
                // stay exactly as the first session left it.
                using (HostSession again = HostSession.Start(game.SaveFolder)) {
                    string servers = again.Run("servers");
                    Assert.False(servers.Contains("ab test:"), servers);
                    again.Run("quit");
                }
                Assert.Equal(config, (string)Prefs(game.SaveFolder)["strings"]["sttg/abservice/config"]);
            }
        }

        [Fact]
        public void TrackerEventsReachTheCollectorWithTheContextPayloadAndWaitInTheBufferWhileOffline() {
            using (HostSession game = HostSession.Start()) {
                PlayTutorial(game, true);
                // These actions cover a purchase, an ad removal attempt, pause and resume, and
                // settings clicks, so that each event name checked below gets sent.
                game.Play("click shopButton", "click shop_panel_view/shopItemRoot/ShopItemController(Clone)[0]/buyButton", "key Escape",
                    "click removeAdsButton", "click remove_ads_popup/buyRemoveAdsButton", "wait 1", "click info_panel/closeButton", "key Escape",
                    "pause", "resume", "click settingsButton", "click settings_panel/SoundToggler");
                // The poll waits until a ui event is counted and is also the last one received, so
                // the payload read below belongs to a ui event.
                string servers = Until(game, "servers", a => Count(a, "ui") > 0 && a.Contains("last event: ui"));
                foreach (string name in new[] { "start", "tutorial_funnel", "merge", "ad_request", "econ_spend", "store_funnel", "endgame", "ui", "gdpr_funnel" }) {
                    Assert.True(Count(servers, name) > 0, name + " did not arrive:\n" + servers);
                }
                string payload = Regex.Match(servers, "last event: ui payload (.*)").Groups[1].Value;
                // Padding both sides with spaces makes each key match only as a whole word of the
                // payload.
                foreach (string key in new[] { "type", "screen", "coin", "gem", "xp_level", "world", "game_index" }) Assert.Contains(" " + key + " ", " " + payload + " ");

                int ui = Count(servers, "ui");
                // While offline, two more ui clicks must not reach the collector.
                game.Play("offline", "click settings_panel/MusicToggler", "click settings_panel/SoundToggler", "wait 2");
                Assert.Equal(ui, Count(game.Run("servers"), "ui"));
                game.Play("online", "click settings_panel/MusicToggler");
                // Back online, the two buffered events plus this click must arrive, making ui + 3.
                Assert.Equal(ui + 3, Count(Until(game, "servers", a => Count(a, "ui") == ui + 3), "ui"));
            }
        }

        /// <summary>Saves/offers-prestige with Greenland 5 XP short of level 20: a merge of its two Tents (8 XP) reaches it.</summary>
        [Fact]
        public void AHudButtonTheGameHidesCannotBePressedAndShowsWhenTheGameSetsItsValue() {
            // The saved XP text is patched before boot; the escaped quotes match the JSON string
            // stored inside the prefs.
            HostSession game = HostSession.Start(SavedFolder("offers-prestige", "\\\"Exp\\\":7985", "\\\"Exp\\\":6695"));
            try {
                if (game.Screen.Contains("[accumulated_currency_panel]")) game.Run("click accumulated_currency_panel/closeButton");
                Assert.DoesNotContain("prestigeButton", Line(game.Screen, "hud buttons:"));
                // A hidden button is not pressable, so the click reports nothing active.
                Assert.Contains("nothing active at prestigeButton", game.Run("click prestigeButton"));

                // Dragging the tent at (4,4) onto the one at (4,2) merges them and reaches level
                // 20.
                string screen = game.Run("drag 4 4 4 2");
                Assert.Contains("levelText=\"20\"", screen);
                // A level-up can bring the info panel, which is closed before the HUD buttons are
                // read.
                if (screen.Contains("[info_panel]")) screen = game.Run("click info_panel/closeButton");
                Assert.Contains(" prestigeButton", Line(screen, "hud buttons:"));
                Assert.Contains("[prestige_panel]", game.Run("click prestigeButton"));
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void HudTextsAndShopRowsFollowTheGameData() {
            using (HostSession game = HostSession.Start()) {
                // A new game shows 1K coins and 20 gems before any play.
                Assert.Matches("hud texts:.* coinsText=\"1K\"", game.Screen);
                Assert.Matches("hud texts:.* gemsText=\"20\"", game.Screen);
                string screen = PlayTutorial(game, true);
                Assert.Matches("hud texts:.* xpText=\"\\d+/\\d+\"", screen);
                Assert.Contains("shopItemRoot/ShopItemController(Clone)[1]/buyButton", game.Run("click shopButton"));
                // Buying shop row 0 changes the coins, and Escape closes the shop.
                screen = game.Play("click shop_panel_view/shopItemRoot/ShopItemController(Clone)[0]/buyButton", "key Escape");
                string coins = Shown(screen, "coinsText");
                Assert.NotEqual("1K", coins);
                // The coin text is escaped because it can contain a dot or a suffix, and it must
                // appear on the HUD line.
                Assert.Matches("hud texts:.* coinsText=\"" + Regex.Escape(coins) + "\"", screen);
            }
        }
    }
}
