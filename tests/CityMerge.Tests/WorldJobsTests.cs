using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using static CityMerge.Tests.Screens;

namespace CityMerge.Tests {
    /// <summary>
    /// The world jobs played from the host: passive gold, world switch, party house, frozen houses, crate shake, offline
    /// earnings, local notifications, audio. Most start from Saves/worlds, a save the game wrote after play from the first
    /// start: Greenland at level 15 (Sunset and Winter open) with buildings and crates, a Sunset party around a level-2
    /// house, four Winter tents. It was written minutes to days before the test runs, so every start on it comes back
    /// from more than the two minutes that give offline earnings.
    /// </summary>
    public class WorldJobsTests {
        [Fact]
        public void EachBuildingEarnsItsGoldPerPeriodAndTheHudShowsGoldPerSecondPerWorld() {
            HostSession game = StartSaved("worlds", false);
            try {
                string screen = game.Run("click accumulated_currency_panel/closeButton");
                // Greenland: levels 7, 5, 3, 2 and 1 make (1220.7 + 195.31 + 31.25 + 12.5 + 5) every 5 s; its crates and mystery box earn nothing.
                Assert.Equal(292.95, Hud(screen, "First", "gold/s"), 2);
                Assert.Contains("crate", screen);
                double before = Hud(screen, "First", "coins");
                double after = Hud(game.Run("wait 10"), "First", "coins");
                // About 2930 in 10 s; the range allows for the wait running long or short.
                Assert.InRange(after - before, 2500, 3500);
                // A switch brings up the welcome-back panel, which is closed before the next
                // switch.
                Assert.True(Hud(game.Play("click changeSunsetWorldButton", "wait 2"), "Second", "gold/s") > 0);
                Assert.True(Hud(game.Play("click accumulated_currency_panel/closeButton", "click changeWinterWorldButton", "wait 2"), "Third", "gold/s") > 0);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void TheWorldButtonsSwitchWorldWithTheTransitionPanelMusicAndCamera() {
            HostSession game = StartSaved("worlds", false);
            try {
                game.Run("click accumulated_currency_panel/closeButton");
                string screen = game.Run("click changeSunsetWorldButton");
                Assert.Contains("world=Second", screen);
                Assert.Contains("shows: sunsetland", screen);
                Assert.Contains("grid Second 6x6", screen);
                Assert.Contains("music music_sunset (playing)", screen);
                game.Run("wait 2");
                screen = game.Run("click accumulated_currency_panel/closeButton");
                // The transition panel is gone after 2 s.
                Assert.DoesNotContain("[transitions_panel]", screen);

                // The button of the world on screen does nothing.
                screen = game.Play("click changeSunsetWorldButton", "wait 1");
                Assert.Contains("world=Second", screen);
                Assert.DoesNotContain("[transitions_panel]", screen);

                // The camera is on the Sunset grid: a tap on its crate opens it (and the level up that it brings is shown).
                screen = game.Run("tap 2 2");
                Assert.Contains("building sunset_residential_0 level 0", Item(screen, 2, 2));
                // The level-up info panel covers the HUD, so the world button is not reached until
                // the panel closes.
                Assert.Contains("changeWinterWorldButton is under info_panel", game.Run("click changeWinterWorldButton"));
                game.Run("click info_panel/closeButton");

                screen = game.Run("click changeWinterWorldButton");
                Assert.Contains("world=Third", screen);
                Assert.Contains("shows: winterland", screen);
                Assert.Contains("music music_winter (playing)", screen);
                if (game.Run("wait 2").Contains("[accumulated_currency_panel]")) game.Run("click accumulated_currency_panel/closeButton");
                // Winter shows its chest panel on arrival, and it must close before the next
                // click.
                game.Run("click new_winter_chest_info_panel/CloseButton");

                screen = game.Run("click changeMainWorldButton");
                Assert.Contains("world=First", screen);
                Assert.Contains("shows: greenland", screen);
                Assert.Contains("music music_greenland (playing)", screen);
                Assert.Contains("grid First 6x6", screen);
                screen = game.Run("wait 1");
                // On Greenland the HUD lists only the other two worlds' buttons.
                Assert.Contains(" changeSunsetWorldButton changeWinterWorldButton", Line(screen, "hud buttons:"));
                Assert.DoesNotContain("changeMainWorldButton", Line(screen, "hud buttons:"));
            } finally {
                Delete(game);
            }

            // A new city has no world buttons: Sunset opens at Greenland level 8, Winter at 15.
            using (HostSession fresh = HostSession.Start()) {
                Assert.DoesNotContain("World", Line(fresh.Screen, "hud buttons:"));
                Assert.Contains("nothing active at changeSunsetWorldButton", fresh.Run("click changeSunsetWorldButton"));
                Assert.Contains("world=First", fresh.Screen);
            }
        }

        [Fact]
        public void TheHighestSunsetBuildingPartiesAndTheBuildingsInItsAuraProduceDouble() {
            HostSession game = StartSaved("worlds", false);
            try {
                game.Run("click accumulated_currency_panel/closeButton");
                game.Play("click changeSunsetWorldButton", "wait 1");
                string screen = game.Run("wait 2");
                if (screen.Contains("[accumulated_currency_panel]")) screen = game.Run("click accumulated_currency_panel/closeButton");
                // The level-2 house at (3,1) parties: it and the tents at (2,1) and (3,2) beside it make double; (1,2) is outside.
                Assert.Contains("building sunset_residential_2 level 2 party", Item(screen, 3, 1));
                Assert.Contains("party", Item(screen, 2, 1));
                Assert.Contains("party", Item(screen, 3, 2));
                Assert.DoesNotContain("party", Item(screen, 1, 2, true));
                // The party house's 3.75 and the two tents' 0.6 double, while the tent outside
                // stays at 0.6: 7.5 + 2.4 + 0.6 = 10.5.
                Assert.Equal(2 * 3.75 + 2 * 1.2 + 0.6, Hud(screen, "Second", "gold/s"), 2);

                // A tent moved into the aura joins the party; the save keeps who has fun.
                screen = game.Run("drag 1 2 2 0");
                Assert.Contains("building sunset_residential_0 level 0 party", Item(screen, 2, 0));
                // 7.5 + 3 × 1.2 = 11.1.
                Assert.Equal(2 * 3.75 + 3 * 1.2, Hud(screen, "Second", "gold/s"), 2);
                game.Run("quit");
                JArray sunset = (JArray)Player(game.SaveFolder)["NewWorldData"][1]["Buildings"];
                // First throws when nothing stands at (2,0).
                JToken moved = sunset.First(b => (int)b["GridPosition"]["x"] == 2 && (int)b["GridPosition"]["y"] == 0);
                Assert.True((bool)moved["HavingFun"]);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void WinterHousesFreezeAfterTheCoolDownProduceHalfAndAMergeBreaksTheIce() {
            HostSession game = StartSaved("worlds", false);
            try {
                game.Run("click accumulated_currency_panel/closeButton");
                game.Play("click changeWinterWorldButton", "wait 1");
                string screen = game.Run("wait 2");
                if (screen.Contains("[accumulated_currency_panel]")) screen = game.Run("click accumulated_currency_panel/closeButton");
                if (screen.Contains("[new_winter_chest_info_panel]")) screen = game.Run("click new_winter_chest_info_panel/CloseButton");
                // Away longer than the 2 h offline cap, a frozen tent earns within it too: four tents (4 per 5 s, 10%, the ice counted double) bring at most 2.88K to the 44 saved.
                Assert.InRange(Hud(screen, "Third", "coins"), 44, 2924 + 50);
                // The save is older than a cool-down (2 min) and a tent's freeze (300 s): at least one tent is frozen.
                string[] tents = Regex.Matches(screen, @"^  \((\d),(\d)\) building winter_residential_0 level 0(.*)$", RegexOptions.Multiline)
                    .Cast<Match>().Select(m => m.Groups[1].Value + " " + m.Groups[2].Value + m.Groups[3].Value).ToArray();
                Assert.Equal(4, tents.Length);
                // Each entry reads "x y" plus any suffix, e.g. "2 1 frozen"; its first three
                // characters are the cell, so only one-digit coordinates work.
                string[] frozen = tents.Where(t => t.EndsWith(" frozen")).ToArray();
                Assert.NotEmpty(frozen);
                // A tent makes 0.8/s, or 0.4 frozen: with one frozen, 3 × 0.8 + 0.4 = 2.8.
                Assert.Equal(0.8 * (4 - frozen.Length) + 0.4 * frozen.Length, Hud(screen, "Third", "gold/s"), 2);

                // Merging a frozen tent breaks the ice: the new hut is not frozen and makes its full 10 per 5 s.
                string ice = frozen[0].Substring(0, 3);
                string other = tents.Select(t => t.Substring(0, 3)).First(t => t != ice);
                screen = game.Run("drag " + ice + " " + other);
                // Turns the digits of "x y" back into ints for Item.
                string hut = Item(screen, other[0] - '0', other[2] - '0');
                Assert.Contains("building winter_residential_1 level 1", hut);
                Assert.DoesNotContain("frozen", hut);
                // The merge plays one of break1 to break3.
                Assert.Matches("effects since the last screen: .*break[123]", Line(screen, "audio:"));
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void AWaitingCrateShakesEveryShakeWaitTimeAndStopsOnceOpened() {
            using (HostSession game = HostSession.Start()) {
                string screen = game.Play(AcceptTerms, Next, "wait 1");
                Assert.Contains("(1,2) crate", screen);
                Assert.DoesNotContain("shaking", Item(screen, 1, 2, true));
                screen = game.Run("wait 5");
                // Left unopened for 5 s, the crate shakes, and the next shake is due within 5 s.
                Assert.Contains("shaking", Item(screen, 1, 2));
                double next = double.Parse(Regex.Match(Item(screen, 1, 2), @"next shake in ([0-9.]+)s").Groups[1].Value, CultureInfo.InvariantCulture);
                Assert.InRange(next, 0, 5);
                screen = game.Run("tap 1 2");
                // "shak" catches both the shaking mark and the next-shake timer.
                Assert.DoesNotContain("shak", Item(screen, 1, 2, true));
            }
        }

        [Fact]
        public void ComingBackGivesTheCoinsEarnedAwayAndARewardedAdDoublesThem() {
            HostSession game = StartSaved("worlds", false);
            try {
                string screen = game.Screen;
                Assert.Contains("titleText=\"WELCOME BACK\"", screen);
                Match earned = Regex.Match(screen, "descriptionText=\"You earned : ([0-9.]+K?)\"");
                Assert.True(earned.Success, screen);
                double coins = Hud(screen, "First", "coins");

                screen = game.Run("click accumulated_currency_panel/doubleOfflineGainRewardedButton");
                Assert.Contains("titleText=\"DOUBLE IT AGAIN?\"", screen);
                // "1.5K" becomes 1500. The range allows for the rounding of the shown figure and
                // for gold earned in the meantime.
                double amount = double.Parse(earned.Groups[1].Value.TrimEnd('K'), CultureInfo.InvariantCulture) * (earned.Groups[1].Value.EndsWith("K") ? 1e3 : 1);
                Assert.InRange(Hud(screen, "First", "coins") - coins, amount * 0.98, amount * 1.02 + 1500);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void ABriefPauseGivesNoOfflineEarnings() {
            HostSession game = StartSaved("worlds", false);
            try {
                game.Run("click accumulated_currency_panel/closeButton");
                // The pause and resume come at once, well under the two minutes that give offline
                // earnings.
                game.Run("pause");
                string screen = game.Run("resume");
                Assert.DoesNotContain("[accumulated_currency_panel]", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void APauseSchedulesTheLocalNotificationsOnceThePlayerHasBeenAskedForThem() {
            HostSession game = StartSaved("worlds", false);
            try {
                game.Run("click accumulated_currency_panel/closeButton");
                // Doubled gold production adds the DoubleCoinExpired notice.
                game.Play("click doubleGoldButton", "click double_gold_production_panel/doubleProductionRewardedButton");
                string line = Line(game.Run("pause"), "notifications:");
                // Times that depend on play, such as LandFull and the rest of the double gold, are
                // matched by prefix only.
                string[] ids = { "Day1Retention in 24:00", "Day7Retention in 168:00", "LandFull in ", "MaxGoldAway in 2:00", "DoubleCoinExpired in 2:0" };
                foreach (string id in ids) Assert.Contains(id, line);
                // The next pause schedules them anew in place of the earlier ones.
                game.Run("resume");
                // Still five entries: the new schedule replaced the old one, with none doubled.
                Assert.Equal(ids.Length, Line(game.Run("pause"), "notifications:").Split("; ").Length);
            } finally {
                Delete(game);
            }

            // A new player (under 75 XP) has not been asked yet: nothing is scheduled.
            using (HostSession fresh = HostSession.Start()) {
                Assert.Contains("notifications: none", fresh.Run("pause"));
            }
        }

        [Fact]
        public void EffectsAndMusicPlayFromTheAudioMapAndTheSettingsMuteThem() {
            HostSession game = StartSaved("worlds", false);
            try {
                string screen = game.Run("click accumulated_currency_panel/closeButton");
                Assert.Contains("music music_greenland (playing)", screen);
                // (2,1) holds a crate in this save, and opening it plays crate_open.
                screen = game.Run("tap 2 1");
                Assert.Contains("crate_open", Line(screen, "audio:"));

                game.Play("click settingsButton", "click settings_panel/SoundToggler", "click settings_panel/MusicToggler");
                screen = game.Run("key Escape");
                // With both toggles off, the music stops.
                Assert.Contains("(stopped)", Line(screen, "audio:"));
                screen = game.Run("tap 0 3");
                // "-" means no effect played after the tap.
                Assert.Contains("effects since the last screen: -", Line(screen, "audio:"));
            } finally {
                Delete(game);
            }
        }
    }
}
