/*
 * Plays the shop and offer scenarios through a HostSession, which runs the game and answers each
 * text command with a text rendering of the screen. Assertions search that text for panel names,
 * shop rows, field values, timers and grid cells. Most tests start a new game and play the
 * tutorial; others start from a saved folder (SavedFolder or StartSaved) and delete it at the end.
 * Several tests quit so that the player and prefs files in the save folder can be read back.
 * Billing refuses purchases unless AnswerPaidForTests(true) is set, and each test turns it off
 * again in a finally block.
 */
using System.IO;
using Xunit;
using static CityMerge.Tests.Screens;

namespace CityMerge.Tests {
    /// <summary>The shop and offer jobs played from the host: building shop, free building for an ad, gift box, mystery box, gem shop, better crates, remove ads.</summary>
    public class ShopJobsTests {
        /// <summary>
        /// Path of the shop rows; an index in brackets picks the row, so Row + "[0]/buyButton" is
        /// the first row's buy button.
        /// </summary>
        const string Row = "shop_panel_view/shopItemRoot/ShopItemController(Clone)";
        /// <summary>
        /// The same row path for the gem shop opened by dropIncreaseButton.
        /// </summary>
        const string GemRow = "currency_shop_view/shopItemRoot/ShopItemController(Clone)";

        [Fact]
        public void TheShopSellsACrateAtARisingPriceListsEachTypeAndRefusesWithoutGold() {
            using (HostSession game = HostSession.Start()) {
                PlayTutorial(game, true);
                string screen = game.Run("click shopButton");
                // Prices appear in short form, e.g. 4500 as 4.5K; a building not yet reached shows
                // lockedMark.
                Assert.Contains("row #0 500 Tent\n", screen);
                Assert.Contains("row #2 4.5K Cabin lockedMark\n", screen);

                // One Tent bought: its price goes from 500 to 550, one crate is placed, and the
                // coins shown stay in 500–599.
                screen = game.Run("click " + Row + "[0]/buyButton");
                Assert.Contains("row #0 550 Tent\n", screen);
                Assert.Single(Cells(screen, "crate"));
                Assert.Matches(@"^5\d\d$", Shown(screen, "coinsText"));

                // Too few coins for the second Tent: the info panel says so and nothing drops.
                screen = game.Run("click " + Row + "[0]/buyButton");
                Assert.Contains("descriptionText=\"NOT ENOUGH GOLD!\"", screen);
                // Still one crate: the refused buy placed nothing.
                Assert.Single(Cells(screen, "crate"));

                // The services and commercial tabs list their own buildings; going back to
                // residential keeps the raised 550 price.
                screen = game.Play("click info_panel/closeButton", "toggle shop_panel_view/servicesTabButton");
                Assert.Contains("row #0 1K Well lockedMark\n", screen);
                Assert.Contains(" Stall\n", game.Run("toggle shop_panel_view/commercialTabButton"));
                Assert.Contains("row #0 550 Tent\n", game.Run("toggle shop_panel_view/residentialTabButton"));

                game.Run("quit");
                // Only the first Tent counts; the refused second buy does not add to the saved
                // count.
                Assert.Equal(1, (int)Player(game.SaveFolder)["buildingPurchaseCount"]["residential_0"]);
            }
        }

        [Fact]
        public void ANewBuildingToBuyIsMarkedNewAndARewardedAdGivesTheOfferedBuildingFreeInACrate() {
            using (HostSession game = HostSession.Start()) {
                PlayTutorial(game, true);
                // A third building to buy (a Cabin from two Huts) is marked NEW and opens the ad offer in the shop.
                string screen = game.Play("click shopButton", "click " + Row + "[0]/buyButton", "click shop_panel_view/closeButton", "wait 20");
                string[] crates = Cells(screen, "crate");
                Assert.Equal(2, crates.Length);
                // Taps open both crates, and the drag merges them; an info panel shows only on
                // some runs, so it is closed only when present.
                game.Play("tap " + crates[0], "tap " + crates[1], "drag " + crates[0] + " " + crates[1]);
                if (game.Screen.Contains("[info_panel]")) game.Run("click info_panel/closeButton");
                // Moving the merged building to cell 3 2 brings up the new building panel for the
                // Cabin.
                screen = game.Run("drag " + crates[1] + " 3 2");
                Assert.Contains("titleText=\"Cabin\"", screen);
                game.Run("click new_building_panel/closeButton");
                if (game.Screen.Contains("[info_panel]")) game.Run("click info_panel/closeButton");
                screen = game.Play("wait 6", "click shopButton");
                Assert.Contains("row #0 550 Tent\n", screen);
                Assert.Contains("row #1 1.5K Hut\n", screen);
                Assert.Contains("row #2 4.5K NEW Cabin\n", screen);
                // The ad offer sits only on the first row at this point.
                Assert.Contains(Row + "[0]/rewardedButton", screen);
                Assert.DoesNotContain(Row + "[1]/rewardedButton", screen);
                int cratesBefore = Cells(screen, "crate").Length;

                screen = game.Run("click " + Row + "[0]/rewardedButton");
                Assert.DoesNotContain("[shop_panel_view]", screen);
                Assert.Contains("titleText=\"SUCCESS!\"", screen);
                Assert.Contains("descriptionText=\"You just received your   FREE Tent\"", screen);
                Assert.InRange(Cells(screen, "crate").Length, cratesBefore + 1, cratesBefore + 2); // a timed crate may land in the same second

                // Seen once, NEW goes; the offer moves on to the next building, and the free Tent counts as a purchase.
                screen = game.Play("click info_panel/closeButton", "click shopButton");
                // The free Tent raises the price as a paid buy does: 500, then 550, then 605.
                Assert.Contains("row #0 605 Tent\n", screen);
                Assert.Contains("row #1 1.5K Hut\n", screen);
                // The offer has moved on to the Hut row.
                Assert.Contains(Row + "[1]/rewardedButton", screen);
                Assert.Contains("row #2 4.5K Cabin\n", screen);
                Assert.DoesNotContain("error:", screen);
            }
        }

        /// <summary>
        /// Saves/shops: a city the game saved after play from the first start (tutorial done, level 1), its nine open cells
        /// taken by four houses and five crates.
        /// </summary>
        [Fact]
        public void OnAFullCityTheShopAndTheGiftBoxSayNotEnoughLandAndTakeNothing() {
            string folder = SavedFolder("shops");
            try {
                using (HostSession game = HostSession.Start(folder)) {
                    if (game.Screen.Contains("[accumulated_currency_panel]")) game.Run("click accumulated_currency_panel/closeButton");
                    string screen = game.Run("click shopButton");
                    // From the grid section on, the test takes "# . " as an open cell, and finds
                    // none.
                    Assert.DoesNotContain("# . ", screen.Substring(screen.IndexOf("grid First")));
                    Assert.Contains("row #0 550 Tent\n", screen);

                    screen = game.Run("click " + Row + "[0]/buyButton");
                    Assert.Contains("descriptionText=\"NOT ENOUGH LAND!\"", screen);
                    Assert.Contains("row #0 550 Tent\n", screen);

                    screen = game.Play("click info_panel/closeButton", "click shop_panel_view/mysteryBoxButton");
                    Assert.Contains("descriptionText=\"NOT ENOUGH LAND!\"", screen);
                    // The refused gift leaves the box FREE, with no countdown started.
                    Assert.Equal("FREE", Timer(screen, "gift box"));
                    Assert.Empty(Cells(screen, "mystery box"));
                    Assert.Equal(5, Cells(screen, "crate").Length);
                    game.Run("quit");
                }
                // Still 1, as in the saved city: the refused buy is not counted.
                Assert.Equal(1, (int)Player(folder)["buildingPurchaseCount"]["residential_0"]);
            } finally {
                // Cleanup is best effort; an IOException from a file still in use is ignored so it
                // cannot fail the test.
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void TheFreeGiftBoxDropsAGiftCrateAndThenCountsDownTwoHours() {
            using (HostSession game = HostSession.Start()) {
                PlayTutorial(game, true);
                Assert.Equal("FREE", Timer(game.Run("click shopButton"), "gift box"));
                string screen = game.Run("click shop_panel_view/mysteryBoxButton");
                Assert.Contains("titleText=\"SUCCESS!\"", screen);
                Assert.Contains("You just received your free gift box.", screen);
                Assert.Single(Cells(screen, "mystery box"));
                // Two hours less the seconds since the claim.
                Assert.Matches(@"^01:59:5\d$", Timer(screen, "gift box"));

                // Claimed: the gift button gives way to the countdown, so a second gift cannot be taken.
                screen = game.Play("click info_panel/closeButton", "click shop_panel_view/mysteryBoxButton");
                // With the gift button gone the click has no target, and the countdown button
                // shows instead.
                Assert.Contains("nothing active at shop_panel_view/mysteryBoxButton", screen);
                Assert.Contains("shop_panel_view/mysteryBoxCountDownButton", screen);
                Assert.Single(Cells(screen, "mystery box"));

                game.Run("quit");
                // The saved ticks are compared with UtcNow, so the test reads them as the UTC end
                // of the countdown, 1.9 to 2.0 hours ahead.
                long claimTicks = (long)Player(game.SaveFolder)["NewWorldData"][0]["MysteryBoxTime"];
                double hours = (new System.DateTime(claimTicks) - System.DateTime.UtcNow).TotalHours;
                Assert.InRange(hours, 1.9, 2.0);
            }
        }

        [Fact]
        public void TheMysteryPanelRollsRespinsHigherForAnAdSendsAGemRespinWithoutGemsToTheShopAndPlacesTheBuilding() {
            const string Respin = "mystery_panel/rewardedContainer/watchAdsText/";
            using (HostSession game = HostSession.Start()) {
                PlayTutorial(game, true);
                string screen = game.Play("click shopButton", "click shop_panel_view/mysteryBoxButton", "click info_panel/closeButton", "click shop_panel_view/closeButton");
                string box = Assert.Single(Cells(screen, "mystery box"));
                // A fixed seed, so the first roll is a Tent.
                game.Seed(2);
                screen = game.Run("tap " + box);
                Assert.Contains("nameText=\"Spinning...\"", screen);
                Assert.Contains("title=\"GIFT BOX\"", screen);
                // While the spin runs the panel shows no close button.
                Assert.DoesNotContain("mystery_panel/closeButton", screen);

                screen = game.Run("wait 2");
                Assert.Contains("nameText=\"Tent\"", screen);
                Assert.Contains("costText=\"3\"", screen);

                // No gems for a respin: the gem shop is offered instead, and the roll stays.
                screen = game.Run("click " + Respin + "respinButton");
                // The gem respin costs 3 and the player has 0, so the redirect to the gem shop
                // opens.
                Assert.Contains("gemsText=\"0\"", screen);
                Assert.Contains("[currency_redirect_shop_view]", screen);
                Assert.Contains("[currency_shop_view]", game.Run("click currency_redirect_shop_view/shopButton"));
                Assert.Contains("nameText=\"Tent\"", game.Run("click currency_shop_view/closeButton"));

                // A respin for an ad rolls only higher: after the Tent only the Hut is left, the top roll, so the respin locks.
                game.Run("click " + Respin + "rewardedButton");
                screen = game.Run("wait 2");
                Assert.Contains("nameText=\"Hut\"", screen);
                // The respin controls are gone once the top roll is reached.
                Assert.DoesNotContain(Respin, screen);

                screen = game.Run("click mystery_panel/closeButton");
                Assert.DoesNotContain("[mystery_panel]", screen);
                // Cell "x y" from Cells appears as "(x,y)" in the building line: the Hut is placed
                // where the box was.
                Assert.Contains("(" + box.Replace(' ', ',') + ") building residential_1 level 1", screen);
                Assert.DoesNotContain("error:", screen);
            }
        }

        [Fact]
        public void TheGemShopListsItsOfferUnpaidBillingRefusesItAndAPaidPurchaseIsAppliedAndMarkedAsRevenueCheaterWhenTheServerRefusesItsReceipt() {
            HostSession game = StartSaved("offers");
            try {
                // The Better Crates offer is the second gem shop row at $2.99.
                string screen = game.Play("click dropIncreaseButton", "wait 1");
                Assert.Contains("row #1 $2.99 BETTER CRATES LVL 2\n", screen);
                screen = game.Play("click " + GemRow + "[1]/buyButton", "wait 1");
                Assert.Contains("titleText=\"Purchase Failed!\"", screen);
                screen = game.Run("click info_panel/closeButton");
                Assert.Contains("[currency_shop_view]", screen);

                // Billing answers paid only inside this try, and the finally block turns it off
                // again.
                game.AnswerPaidForTests(true);
                try {
                    screen = game.Play("click " + GemRow + "[1]/buyButton", "wait 1");
                    Assert.Contains("descriptionText=\"PURCHASED PERMANENT BETTER CRATES\"", screen);
                    Assert.DoesNotContain("[currency_shop_view]", screen);
                } finally {
                    game.AnswerPaidForTests(false);
                }
                screen = game.Play("click info_panel/closeButton", "click dropIncreaseButton", "wait 1");
                Assert.Contains("BETTER CRATES LVL 3", screen);
                // The purchase is applied in the game even though the server refused its one
                // receipt; the prefs get revenue_cheater set to 1.
                Assert.Contains("  receipts 1 received, all refused", game.Run("servers"));

                game.Run("quit");
                Assert.Equal(1, (int)Player(game.SaveFolder)["BetterCrateType"]);
                Assert.Equal(1, (int)Prefs(game.SaveFolder)["ints"]["revenue_cheater"]);
            } finally {
                // Sessions from StartSaved are not in a using block, so Delete runs in finally.
                Delete(game);
            }
        }

        [Fact]
        public void BetterCratesUpgradeTheWaitingCratesAndTheLowerBuildings() {
            HostSession game = StartSaved("offers");
            try {
                // Past level 3 a timed crate may come as a mystery box: a seed under which the one waited for is a crate.
                game.Seed(1);
                string screen = game.Play("click shopButton", "click " + Row + "[0]/buyButton", "click shop_panel_view/closeButton", "wait 1");
                string bought = Assert.Single(Cells(screen, "crate"));
                screen = game.Run("tap " + bought);
                // The bought crate holds the lowest residential building at level 0.
                Assert.Contains("(" + bought.Replace(' ', ',') + ") building residential_0 level 0", screen);
                // Waits for one timed crate to drop and stay unopened.
                screen = game.Run("wait 21");
                string waiting = Assert.Single(Cells(screen, "crate"));

                game.AnswerPaidForTests(true);
                try {
                    game.Play("click dropIncreaseButton", "wait 1", "click " + GemRow + "[1]/buyButton", "wait 1");
                } finally {
                    game.AnswerPaidForTests(false);
                }
                screen = game.Run("click info_panel/closeButton");
                // After the upgrade, both the placed building and the still-closed crate hold
                // residential_1 at level 1.
                Assert.Contains("(" + bought.Replace(' ', ',') + ") building residential_1 level 1", screen);
                screen = game.Run("tap " + waiting);
                Assert.Contains("(" + waiting.Replace(' ', ',') + ") building residential_1 level 1", screen);
                Assert.DoesNotContain("residential_0", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void RemoveAdsIsRefusedByUnpaidBillingAndAPaidPurchaseTurnsAdsOff() {
            using (HostSession game = HostSession.Start()) {
                PlayTutorial(game, true);
                string screen = game.Play("click removeAdsButton", "wait 1");
                Assert.Contains("[remove_ads_popup]", screen);
                // The popup shows its price before billing is asked.
                Assert.Contains("priceText=\"$3.99\"", screen);
                screen = game.Play("click remove_ads_popup/buyRemoveAdsButton", "wait 1");
                Assert.Contains("titleText=\"Purchase Failed!\"", screen);

                game.AnswerPaidForTests(true);
                try {
                    screen = game.Play("click info_panel/closeButton", "click remove_ads_popup/buyRemoveAdsButton", "wait 1");
                } finally {
                    game.AnswerPaidForTests(false);
                }
                Assert.Contains("descriptionText=\"PURCHASED REMOVE ADS\"", screen);
                Assert.DoesNotContain("[remove_ads_popup]", screen);

                game.Run("quit");
                // The remove-ads purchase is saved as a prefs int of 1.
                Assert.Equal(1, (int)Prefs(game.SaveFolder)["ints"]["RemoveAds"]);
            }
        }
    }
}
