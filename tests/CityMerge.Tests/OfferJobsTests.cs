/*
 * Plays offer, ad, event and popup features through text commands on a HostSession and asserts on
 * the screen text each command returns. The Screens helpers parse HUD numbers, timers and lines
 * out of that text. Tests that boot a saved city get a temporary copy of its prefs, and they call
 * Delete in finally so the copy is removed even when an assertion fails. Fresh games are disposed
 * by using. Every check on the saved player data comes after a "quit" command, and it reads
 * PlayerPrefs.json from the session's SaveFolder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using static CityMerge.Tests.Screens;

namespace CityMerge.Tests {
    /// <summary>
    /// The offer, ad, event and popup jobs played from the host. Some start from a save the game wrote after play from
    /// the first start: Saves/offers (Greenland at 398 XP, the tutorial done, the starter pack not yet started) and
    /// Saves/worlds (Greenland at level 15, Sunset and Winter open).
    /// </summary>
    public class OfferJobsTests {
        /// <summary>A fresh game with its tutorial played (the double gold button shows once it is over): one house earns gold.</summary>
        static HostSession StartWithAHouse() {
            HostSession game = HostSession.Start();
            // With acceptTerms true, PlayTutorial clicks the terms notice first and then asserts
            // that no "tutorial:" line remains, so a test that builds on this game fails here if
            // the tutorial did not finish.
            PlayTutorial(game, true);
            return game;
        }

        /// <summary>
        /// Plays on as a player would until the view opens: opens a mystery box (its spin, then close), else taps the
        /// crates and merges two equal buildings, else waits for the next crate.
        /// </summary>
        static string PlayUntil(HostSession game, string view, int rounds) {
            // Starts from the current screen so that a view already open ends the loop before any
            // play is spent.
            string screen = game.Run("show");
            // The round limit caps the play when the view never opens; the screen is still
            // returned, and the caller's assertion reports the miss.
            for (int i = 0; i < rounds && !screen.Contains("[" + view + "]"); i++) {
                // Grid lines are indented two spaces and start with "(x,y)"; only the first
                // mystery box on the screen is taken each round.
                Match box = Regex.Match(screen, @"^  \((\d+),(\d+)\) mystery box", RegexOptions.Multiline);
                if (box.Success) {
                    // The 4 s wait lets the box's spin finish before the screen is read again.
                    screen = game.Play("tap " + box.Groups[1].Value + " " + box.Groups[2].Value, "wait 4");
                    // The mystery panel is closed only when the wanted view did not open with it,
                    // so a target brought up by the box stays on screen for the loop check.
                    if (screen.Contains("[mystery_panel]") && !screen.Contains("[" + view + "]")) screen = game.Run("click mystery_panel/closeButton");
                    // A round that opened a box skips crates and merges, so each round spends at
                    // most one box.
                    continue;
                }
                // TapCrates returns the screen after its last tap, which is the screen the merge
                // search below reads.
                screen = TapCrates(game, screen);
                // Group 3 holds the whole "building X level N" text, and the backreference \3
                // followed by \n accepts a later cell only when its text is identical: for "(1,2)
                // building residential_0 level 1" followed later by "(3,2) building residential_0
                // level 1", the drag is "3 2 1 2".
                Match pair = Regex.Match(screen, @"^  \((\d+),(\d+)\) (building \S+ level \d+)\n(?:.*\n)*?  \((\d+),(\d+)\) \3\n", RegexOptions.Multiline);
                // The later cell is dragged onto the earlier one; with no equal pair on the grid,
                // 10 s of game time passes instead so that new crates can arrive.
                screen = pair.Success
                    ? game.Run("drag " + pair.Groups[4].Value + " " + pair.Groups[5].Value + " " + pair.Groups[1].Value + " " + pair.Groups[2].Value)
                    : game.Run("wait 10");
            }
            return screen;
        }

        [Fact]
        public void PastFourHundredXpTheStarterPackOpensAndTheUnpaidPurchaseFails() {
            HostSession game = StartSaved("offers");
            try {
                string screen = game.Screen;
                // Before any play the starter pack has no timer, so Timer returns its "-" for a
                // missing text.
                Assert.Equal("-", Timer(screen, "starter pack"));
                // At most 8 rounds, each of 12 s of game time followed by tapping any crates, so
                // about 96 s of play is allowed for the city to pass 400 XP.
                for (int i = 0; i < 8 && !screen.Contains("[starter_pack_panel]"); i++) screen = TapCrates(game, game.Run("wait 12"));
                Assert.Contains("[starter_pack_panel]", screen);
                // A timer starting with "23:59:" shows that the pack's countdown began within the
                // last minute of a 24-hour span.
                Assert.StartsWith("23:59:", Timer(screen, "starter pack"));

                // The assertions cover the click sound and the failure dialog; no purchase
                // completes.
                screen = game.Run("click starter_pack_panel/buyButton");
                Assert.Contains("button_click", Line(screen, "audio:"));
                Assert.Contains("titleText=\"Purchase Failed!\"", screen);
                // The info panel sits above the pack panel, so it is closed first and then the
                // pack panel is cancelled.
                screen = game.Play("click info_panel/closeButton", "click starter_pack_panel/CancelButton");
                Assert.DoesNotContain("[starter_pack_panel]", screen);
                Assert.DoesNotContain("[info_panel]", screen);

                // The game quits before its save is read, so the checks below see the state the
                // session left.
                game.Run("quit");
                JObject pack = (JObject)Player(game.SaveFolder)["StarterPackData"];
                // A failed purchase leaves the pack in state 0 and still marked to show.
                Assert.Equal(0, (int)pack["State"]);
                Assert.True((bool)pack["IsShowStarterPack"]);
                // screen is the last view captured before the quit, so this check covers the whole
                // purchase flow.
                Assert.DoesNotContain("error:", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void ARewardedAdForDoubleGoldAfterIdlePlayAddsItsFullTimeUpToEightHoursAndDoublesGoldPerSecond() {
            using (HostSession game = StartWithAHouse()) {
                // Ten minutes of game time let the house build up a production rate that is read
                // before any ad.
                string screen = game.Run("wait 600");
                // Hud also asserts that world First is the world shown.
                double gold = Hud(screen, "First", "gold/s");
                Assert.True(gold > 0);

                screen = game.Run("click doubleGoldButton");
                Assert.Contains("[double_gold_production_panel]", screen);
                screen = game.Play("click double_gold_production_panel/doubleProductionRewardedButton", "wait 2");
                // One ad puts a little over two hours on the timer; the last digit is left open
                // because the seconds keep ticking through the 2 s wait.
                Assert.Matches(@"^02:04:5\d$", Shown(screen, "doubleGoldTimeText"));
                // The rate must be exactly twice the idle rate, compared to 3 decimal places.
                Assert.Equal(gold * 2, Hud(screen, "First", "gold/s"), 3);

                // Three more ads at about 2 h each would bring the total to roughly 8 h 16 min,
                // which is past the 8-hour cap.
                screen = game.Play("click double_gold_production_panel/doubleProductionRewardedButton",
                    "click double_gold_production_panel/doubleProductionRewardedButton",
                    "click double_gold_production_panel/doubleProductionRewardedButton");
                // The capped timer reads 08:00:00, or a few seconds less if frames ran after the
                // last click.
                Assert.Matches(@"^(08:00:00|07:59:5\d)$", Shown(screen, "doubleGoldTimeText"));
                Assert.DoesNotContain("error:", screen);
            }
        }

        [Fact]
        public void OfflineNoRewardedVideoComesAndTheErrorPanelSaysSoWithoutAReward() {
            using (HostSession game = StartWithAHouse()) {
                // Going offline before the click means that the ad request cannot be served; the 6
                // s wait gives the request time to fail.
                string screen = game.Play("offline", "click doubleGoldButton",
                    "click double_gold_production_panel/doubleProductionRewardedButton", "wait 6");
                Assert.Contains("[error_panel]", screen);
                Assert.Contains("no videos available", screen);
                // An empty or unset timer passes; only a reading from 01 to 09 hours, the sign of
                // an added reward, fails.
                Assert.DoesNotMatch(@"^0[1-9]:", Shown(screen, "doubleGoldTimeText"));
            }
        }

        [Fact]
        public void ARewardedAdForFasterCratesHalvesTheSunsetCrateTimeForTenMinutes() {
            HostSession game = StartSaved("worlds");
            try {
                // Entering Sunset can show its accumulated currency panel, which is closed below.
                string screen = game.Play("click changeSunsetWorldButton", "wait 1");
                if (screen.Contains("[accumulated_currency_panel]")) screen = game.Run("click accumulated_currency_panel/closeButton");
                // Tapping the Sunset crates can bring a level-up info panel, which would cover the
                // HUD button. The screen returned by the taps is not kept, because the next line
                // replaces it.
                if (TapCrates(game, screen).Contains("[info_panel]")) game.Run("click info_panel/closeButton");
                // Closing the popup without watching must leave no boost, which is checked by the
                // missing timer below.
                screen = game.Play("click sunsetCrateTimerRewardedButton", "click faster_crates_popup/closeButton");
                Assert.DoesNotContain("[faster_crates_popup]", screen);
                Assert.Equal("-", Timer(screen, "sunset crates"));

                screen = game.Play("click sunsetCrateTimerRewardedButton", "click faster_crates_popup/fasterCratesRewardedButton");
                Assert.DoesNotContain("[faster_crates_popup]", screen);
                // A fresh boost shows 10:00, or 09:5x if a few seconds passed before the screen
                // was read.
                Assert.Matches("^(10:00|09:5[0-9])$", Timer(screen, "sunset crates"));
                // Six waits of 3 s each sample the next-crate countdown while the boost runs.
                for (int i = 0; i < 6; i++) {
                    screen = game.Run("wait 3");
                    string crateIn = Timer(screen, "crate in");
                    // The countdown text is parsed with the invariant culture because it uses a
                    // dot, and it must stay at or below 12.5 s; "-" means that no crate timer is
                    // shown at that moment.
                    Assert.True(crateIn == "-" || double.Parse(crateIn, CultureInfo.InvariantCulture) <= 12.5, crateIn);
                }
                // After 18 s the boost reads 10:00 − 0:18 = 09:42, so the display starts with
                // "09:4".
                Assert.StartsWith("09:4", Timer(screen, "sunset crates"));
                // The Winter crates run on the same faster timer.
                Assert.StartsWith("09:4", Shown(game.Run("click changeWinterWorldButton"), "winterCrateTimerText"));
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void TheStartingDiamondsGoAtTheFirstProductionWithoutCoinsOrPanel() {
            using (HostSession game = HostSession.Start()) {
                // A new game starts with 20 gems before the terms are accepted.
                Assert.Contains("gemsText=\"20\"", game.Screen);
                // The terms, one tutorial step, then a tap on cell (1,2) start the first
                // production; the waits let the screen settle.
                string screen = game.Play(AcceptTerms, Next, "wait 5", "tap 1 2", "wait 2");
                Assert.True(Hud(screen, "First", "gold/s") > 0);
                Assert.Contains("gemsText=\"0\"", screen);
                Assert.DoesNotContain("[diamond_panel]", screen);
                // "1K" parses to 1000 in Hud, so the coins are unchanged by the first production.
                Assert.Equal(1000, Hud(screen, "First", "coins"));
            }
        }

        [Fact]
        public void AfterAnInterstitialOnAWorldChangeTheTownSwitchBonusPaysProduction() {
            HostSession game = StartSaved("worlds");
            try {
                string screen = game.Play("click changeSunsetWorldButton", "wait 1");
                // Only the welcome panel of Sunset is closed here; the screen is taken again on
                // the next line.
                if (screen.Contains("[accumulated_currency_panel]")) game.Run("click accumulated_currency_panel/closeButton");
                // The bonus button has to appear on each return to the main world and not while
                // Sunset is shown; the round trip is done twice.
                screen = game.Play("click changeMainWorldButton", "wait 1");
                Assert.Contains(" townSwitchBonusButton", Line(screen, "hud buttons:"));
                screen = game.Play("click changeSunsetWorldButton", "wait 1");
                Assert.DoesNotContain(" townSwitchBonusButton", Line(screen, "hud buttons:"));
                screen = game.Play("click changeMainWorldButton", "wait 1");
                Assert.Contains(" townSwitchBonusButton", Line(screen, "hud buttons:"));

                // Coins and rate are read just before the claim so that the gain can be measured
                // in seconds of production.
                double coins = Hud(screen, "First", "coins"), gold = Hud(screen, "First", "gold/s");
                screen = game.Run("click townSwitchBonusButton");
                // The gain must lie between 19 and 26 seconds' worth of gold per second; for a
                // rate of 2 that is 38 to 52 coins.
                Assert.InRange(Hud(screen, "First", "coins") - coins, 19 * gold, 26 * gold);
                Assert.DoesNotContain(" townSwitchBonusButton", Line(screen, "hud buttons:"));
                // After the claim, a further round trip between the worlds must not bring the
                // button back.
                screen = game.Play("click changeSunsetWorldButton", "wait 1", "click changeMainWorldButton", "wait 1");
                Assert.DoesNotContain(" townSwitchBonusButton", Line(screen, "hud buttons:"));
                Assert.DoesNotContain("error:", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void AClaimedAchievementPaysItsRewardAndTheNextOfTheChainTakesItsPlace() {
            HostSession game = StartSaved("offers");
            try {
                string screen = game.Run("click achievementsButton");
                // Row 0 is incomplete at 0/3, while rows 1 and 3 are complete.
                Assert.Contains("row #0 Greenland Buy 1 0/3", screen);
                Assert.Contains("row #1 Greenland Discover 1 5/5", screen);
                Assert.Contains("row #3 Greenland Merge 1 10/10", screen);
                // {0} is filled with the row index to reach the claim button of that row's clone.
                const string Row = "click achievement_panel/achievementItemRoot/AchievementItemController(Clone)[{0}]/claimButton";

                double coins = Hud(screen, "First", "coins");
                // Claiming an incomplete row leaves it at 0/3; the gain is kept under 1000 because
                // idle production can still add some coins.
                screen = game.Run(string.Format(Row, 0));
                Assert.Contains("row #0 Greenland Buy 1 0/3", screen);
                Assert.True(Hud(screen, "First", "coins") - coins < 1000);

                coins = Hud(screen, "First", "coins");
                screen = game.Run(string.Format(Row, 1));
                // The claimed Discover 1 row is replaced by Discover 2 at the same index, and the
                // 5 already counted carries over toward 10.
                Assert.Contains("row #1 Greenland Discover 2 5/10", screen);
                // The message shows the HUD line and the earlier coin count, so a failure shows
                // both values.
                Assert.True(Hud(screen, "First", "coins") - coins >= 1000, Line(screen, "hud texts:") + " after " + coins);
                // The badge stays while completed rows such as row 3 are still unclaimed.
                Assert.Contains("achievementsButton/newBadge", Line(screen, "hud shows:"));

                // With rows 3, 5 and 6 claimed, no completed row is left, so the badge goes.
                screen = game.Play(string.Format(Row, 3), string.Format(Row, 5), string.Format(Row, 6));
                Assert.Contains("row #5 Greenland Tap 2 20/100", screen);
                Assert.DoesNotContain("achievementsButton/newBadge", Line(screen, "hud shows:"));
                screen = game.Play("click achievement_panel/closeButton", "click bottom_panel_view/progressBarButton", "click achievementsButton");
                // One tap has been counted between the two readings, so the Tap 2 row moves from
                // 20/100 to 21/100 once the panel is reopened.
                Assert.Contains("row #5 Greenland Tap 2 21/100", screen);
                Assert.DoesNotContain("error:", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void PrestigeResetsTheWorldsForALastingTenPercentProductionBonus() {
            HostSession game = StartSaved("offers-prestige");
            try {
                // The first attempt opens the warning and cancels it, which must leave the level
                // at 20.
                string screen = game.Play("click prestigeButton", "click prestige_panel/DoItButton");
                Assert.Contains("titleText=\"YOU SURE!\"", screen);
                screen = game.Run("click warning_panel/Cancel");
                Assert.Contains("button_click", Line(screen, "audio:"));
                Assert.Contains("levelText=\"20\"", Line(screen, "hud texts:"));

                screen = game.Play("click prestigeButton", "click prestige_panel/DoItButton", "click warning_panel/Accept");
                Assert.Contains("[prestige_accept_panel]", screen);
                // The boost goes from none to 10% on the first prestige.
                Assert.Contains("Production Boosted! 0.00% -> 10.00%", screen);
                Assert.Contains("coinsText=\"0\" levelText=\"1\" xpText=\"0/20\"", screen);
                // No line indented "  (" remains, which means that the grid holds no cell at all.
                Assert.DoesNotContain("  (", screen);

                screen = game.Play("click prestige_accept_panel/AcceptButton", "click PrestigeBadgeButton");
                Assert.Contains("Current Production Boost +  10.00%", screen);
                screen = game.Run("click prestige_info_panel/CloseButton");
                // At most 4 rounds of 20 s plus crate taps are allowed until some building appears
                // on the grid.
                for (int i = 0; i < 4 && !screen.Contains(") building "); i++) screen = TapCrates(game, game.Run("wait 20"));
                // The first house's type index, 0 to 2, selects its base rate below.
                Match house = Regex.Match(screen, @"^  \(\d+,\d+\) building residential_([012]) ", RegexOptions.Multiline);
                Assert.True(house.Success, screen);
                // The base gold per second for residential_0, _1 and _2 is 0.4, 1.0 and 2.5.
                double[] perSecond = { 2.0 / 5, 5.0 / 5, 12.5 / 5 };
                // The boost multiplies that base by 1.1; for residential_1, 1.0 × 1.1 = 1.1.
                Assert.Equal(1.1 * perSecond[int.Parse(house.Groups[1].Value)], Hud(screen, "First", "gold/s"), 3);
                game.Run("quit");
                // World 0 of the saved data must record one prestige.
                Assert.Equal(1, (int)Player(game.SaveFolder)["NewWorldData"][0]["PrestigeState"]);
                // The Winter city is reset with the others: its 9 tents go.
                Assert.Empty((JArray)Player(game.SaveFolder)["NewWorldData"][2]["Buildings"]);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void PastFiveThousandXpRateUsOpensAndLikeOpensTheStorePage() {
            HostSession game = StartSaved("offers-rate");
            // The real console writer is kept so that it can be restored after the output is
            // captured.
            TextWriter console = Console.Out;
            try {
                // Up to 60 rounds of PlayUntil's play are allowed for the XP to pass the threshold
                // in the test name.
                string screen = PlayUntil(game, "rate_us", 60);
                Assert.Contains("[rate_us]", screen);
                StringWriter output = new StringWriter();
                // The like button's OpenURL is written to the console, so the console is
                // redirected to a buffer only for that click.
                Console.SetOut(output);
                screen = game.Run("click rate_us/likeButton");
                // The writer is restored right away; the finally block restores it again in case
                // the click throws.
                Console.SetOut(console);
                Assert.DoesNotContain("[rate_us]", screen);
                Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=", output.ToString());
                game.Run("quit");
                // The first world's saved data records that the player rated.
                Assert.True((bool)Player(game.SaveFolder)["NewWorldData"][0]["HasRated"]);
            } finally {
                Console.SetOut(console);
                Delete(game);
            }
        }
        [Fact]
        public void AfterTheWinterEventEndedItsPanelShowsAndGoingOfflineToWinterGivesTheEventError() {
            // The saved event end time is replaced by a smaller value so that the city boots with
            // the event already over; the backslashes match quotes escaped inside the saved JSON
            // string.
            HostSession game = HostSession.Start(SavedFolder("worlds", "EventEndTime\\\":2000000000", "EventEndTime\\\":1546300800"));
            try {
                Assert.Matches("shows: ended", game.Screen);
                // offline, the connection check gives up only after 10 s of game time: waited out, so a slow machine still sees the error
                Assert.Contains("button_click", Line(game.Play("click accumulated_currency_panel/closeButton", "offline", "click event_panel/GoButton"), "audio:"));
                string screen = game.Run("wait 10");
                Assert.Contains("[event_error_panel]", screen);
                // The error leaves the player in the main world rather than in Winter.
                Assert.Contains("world=First", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void ThousandWinterCoinsReachTheBronzeChestWhoseBonusIsClaimedOnce() {
            HostSession game = StartSaved("offers-rate");
            try {
                string screen = game.Play("click changeWinterWorldButton", "wait 1");
                // The Winter city starts this save with no coins, and its chest bonus button is
                // hidden.
                Assert.Equal(0, Hud(screen, "Third", "coins"));
                Assert.DoesNotContain("winterChestBonusButton", Line(screen, "hud buttons:"));
                screen = game.Run("click bottom_panel_view/winterChestButton");
                Assert.Contains("bronzeTargetText=\"1K\"", screen);
                Assert.Contains("silverTargetText=\"10K\"", screen);
                Assert.Contains("goldTargetText=\"100K\"", screen);

                Assert.Contains("button_click", Line(game.Run("click winter_chest_panel/CloseButton"), "audio:"));
                // Doubling Winter production and tapping its crates speeds up the climb to 1K
                // coins.
                screen = TapCrates(game, game.Play("click winterlandDoubleGoldProduction",
                    "click double_gold_production_panel/doubleProductionRewardedButton", "click double_gold_production_panel/closeButton"));
                // At most 30 waits of 20 s, that is 600 s of game time, are allowed for the bronze
                // prize panel to appear.
                for (int i = 0; i < 30 && !screen.Contains("[new_winter_chest_info_panel]"); i++) screen = game.Run("wait 20");
                Assert.Contains("[new_winter_chest_info_panel]", screen);
                Assert.Contains("chestText=\"BRONZE PRIZE REACHED!\"", screen);
                screen = game.Run("click new_winter_chest_info_panel/CloseButton");
                double coins = Hud(screen, "Third", "coins");
                screen = game.Run("click winterChestBonusButton");
                Assert.True(Hud(screen, "Third", "coins") - coins > 100, Line(screen, "hud texts:") + " after " + coins);
                // A second click finds no active button, which proves that the bonus pays only
                // once.
                Assert.Contains("nothing active at winterChestBonusButton", game.Run("click winterChestBonusButton"));

                screen = game.Run("click bottom_panel_view/winterChestButton");
                // Once bronze is claimed, the chest panel shows silver as the next badge and no
                // bronze button.
                Assert.Contains("badgeText=\"Winterland Silver\"", screen);
                Assert.DoesNotContain("winter_chest_panel/BronzeButton", screen);
                Assert.DoesNotContain("error:", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void TheDoubledPopupCrownsTheSecondDoublingOfTheOfflineEarnings() {
            // closeWelcome is false so that the offline earnings panel stays open for the test.
            HostSession game = StartSaved("worlds", false);
            try {
                Assert.Contains("[accumulated_currency_panel]", game.Screen);
                // The first doubling asks for a second one and does not yet show the doubled
                // popup.
                string screen = game.Run("click accumulated_currency_panel/doubleOfflineGainRewardedButton");
                Assert.Contains("titleText=\"DOUBLE IT AGAIN?\"", screen);
                Assert.DoesNotContain("[doubled_panel]", screen);
                screen = game.Run("click accumulated_currency_panel/extraDoubleOfflineGainRewardedButton");
                Assert.Contains("[doubled_panel]", screen);
                // Closing the doubled popup also removes the earnings panel under it.
                screen = game.Run("click doubled_panel/closeButton");
                Assert.DoesNotContain("[doubled_panel]", screen);
                Assert.DoesNotContain("[accumulated_currency_panel]", screen);
                Assert.DoesNotContain("error:", screen);
            } finally {
                Delete(game);
            }
        }
    }
}
