using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;
using static CityMerge.Tests.Screens;

namespace CityMerge.Tests {
    /// <summary>
    /// The city jobs played from the host: timed crate drops, opening crates, dragging, merging, level up and land unlock.
    /// Most start from Saves/city, a save the game wrote after play from the first start: Greenland at level 7 with 504 XP
    /// (26 short of level 8), three crates and a mystery box waiting (the most crates, 4), three Tents (2,4) (0,2) (1,0),
    /// two Huts (0,1) (3,0), two Cabins (3,2) (3,1), a Cottage (4,1) and a House (2,0); buildings up to the House discovered.
    /// </summary>
    public class CityJobsTests {
        /// <summary>
        /// Index level−1 holds the whole experience a level starts at. Level 7 starts at 380 and
        /// level 8 at 530, so the city save's 504 is 26 short of level 8.
        /// </summary>
        static readonly int[] LevelXp = { 0, 20, 50, 100, 170, 260, 380, 530, 720, 950, 1230, 1560, 1950, 2400, 2920, 3500 };

        /// <summary>Greenland's whole experience: the level's threshold plus the XP shown within the level.</summary>
        static int Xp(string screen) {
            // xpText reads "within/needed". At level 7, "124/150" gives 380 + 124 = 504.
            return LevelXp[int.Parse(Shown(screen, "levelText")) - 1] + int.Parse(Shown(screen, "xpText").Split('/')[0]);
        }

        static int CrateTimer(string screen) {
            // The timer may print decimals. The invariant culture keeps "17.5" readable under any
            // locale, and the cast drops the fraction.
            return (int)double.Parse(Timer(screen, "crate in"), CultureInfo.InvariantCulture);
        }

        /// <summary>The mark of cell x,y in the printed grid (# locked, . free, B, C, M).</summary>
        static char Mark(string screen, int x, int y) {
            // A row line begins "  y  " (five characters for a one-digit y), then one mark per
            // cell two characters apart. This holds only for rows 0 to 9.
            return Line(screen, "  " + y + "  ")[5 + 2 * x];
        }

        [Fact]
        public void CratesDropOnATimerUpToTheMostCratesAndATapOnTheBarTakesTimeOff() {
            HostSession game = StartSaved("city");
            try {
                // Four crates wait: the most; the timer stops and no crate drops.
                string screen = game.Run("wait 25");
                Assert.Contains("progressBarButton/maxCrates", screen);
                Assert.Equal(3, Cells(screen, "crate").Length);
                Assert.Single(Cells(screen, "mystery box"));

                // Opening a crate leaves room under the most, so the drop timer starts again; a
                // tick or two may pass before the screen is read.
                screen = game.Run("tap 1 4");
                Assert.DoesNotContain("progressBarButton/maxCrates", screen);
                int timer = CrateTimer(screen);
                Assert.InRange(timer, 17, 20);

                // Each tap on the bar: a second of play and a second off.
                screen = game.Play("click bottom_panel_view/progressBarButton", "click bottom_panel_view/progressBarButton");
                Assert.Equal(timer - 4, CrateTimer(screen));

                // The crate that drops may come as a mystery box (its spawn chance).
                screen = game.Run("wait " + (timer - 2));
                // The new crate brings the count back to four, the most.
                Assert.Equal(4, Cells(screen, "crate").Length + Cells(screen, "mystery box").Length);
                Assert.Contains("progressBarButton/maxCrates", screen);
                Assert.DoesNotContain("error:", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void ACrateOpensIntoItsBuildingWithXpAndAMysteryBoxOpensTheMysteryPanel() {
            string[] names = { "Tent", "Hut", "Cabin", "Cottage", "House", "Villa", "Townhouse", "Apartments" };
            int[] purchaseXp = { 1, 4, 9, 16, 25, 36, 49, 64 };
            HostSession game = StartSaved("city");
            try {
                int xp = Xp(game.Screen);
                // Opening a crate gives 2 XP, whatever it holds.
                string screen = game.Run("tap 3 3");
                Assert.Equal("  (3,3) building residential_0 level 0", Item(screen, 3, 3));
                Assert.Equal(xp + 2, Xp(screen));
                Assert.DoesNotContain("[new_building_panel]", screen);

                screen = game.Run("tap 1 2");
                Assert.Contains("[mystery_panel]", screen);
                Assert.Contains("nameText=\"Spinning...\"", screen);
                // The panel takes the taps while it spins: one on the grid closes nothing, and the box stays.
                screen = game.Run("tap 2 3");
                Assert.Contains("[mystery_panel]", screen);
                Assert.Equal("  (1,2) mystery box", Item(screen, 1, 2));
                screen = game.Run("wait 3");
                string name = Shown(screen, "nameText");
                // names is in residential order, so the index is both the id suffix and the level.
                int level = Array.IndexOf(names, name);
                Assert.True(level >= 0, "mystery roll " + name);

                // The rolled building lands on the box's cell; only one not yet discovered (past the House) shows the discovery panel.
                screen = game.Run("click mystery_panel/closeButton");
                // StartsWith, since the item line may carry marks after the level.
                Assert.StartsWith("  (1,2) building residential_" + level + " level " + level, Item(screen, 1, 2));
                // The mystery building adds its purchaseXp on top of the 2 XP from the crate.
                Assert.Equal(xp + 2 + purchaseXp[level], Xp(screen));
                // Index 4 is the House, the last building the save has discovered.
                if (level > 4) Assert.Contains("titleText=\"" + name + "\"", screen);
                else Assert.DoesNotContain("[new_building_panel]", screen);
                Assert.DoesNotContain("error:", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void ADragHighlightsMergePartnersAndMovesSwapsOrSnapsBack() {
            HostSession game = StartSaved("city");
            try {
                // This holds the Tent at (2,4) over (2,3). Only the other Tents, at (0,2) and
                // (1,0), are partners; the Hut at (0,1) is not.
                string screen = game.Run("hold 2 4 2 3");
                Assert.EndsWith("[merge partner]", Item(screen, 0, 2));
                Assert.EndsWith("[merge partner]", Item(screen, 1, 0));
                Assert.DoesNotContain("[merge partner]", Item(screen, 0, 1));

                // Released over an empty unlocked cell: it moves there.
                screen = game.Run("release");
                Assert.Equal("  (2,3) building residential_0 level 0", Item(screen, 2, 3));
                // The Tent's old cell is left free.
                Assert.Equal('.', Mark(screen, 2, 4));
                Assert.DoesNotContain("[merge partner]", screen);

                // Onto another building: the two swap.
                screen = game.Run("drag 4 1 3 0");
                Assert.Equal("  (4,1) building residential_1 level 1", Item(screen, 4, 1));
                Assert.Equal("  (3,0) building residential_3 level 3", Item(screen, 3, 0));
                Assert.Contains("Greenland Move 1 2/10", game.Run("click achievementsButton"));
                game.Run("click achievement_panel/closeButton");

                // Onto a locked cell: back to its own cell, the nearest unlocked one.
                Assert.Equal('#', Mark(screen, 5, 1));
                screen = game.Run("drag 4 1 5 1");
                Assert.Equal("  (4,1) building residential_1 level 1", Item(screen, 4, 1));
                Assert.Equal('#', Mark(screen, 5, 1));
                Assert.DoesNotContain("error:", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void MergingTwoEqualBuildingsMakesTheNextLevelWithXpComboSoundAndTheMergeAchievement() {
            const string MergeRow = "achievement_panel/achievementItemRoot/AchievementItemController(Clone)[3]/claimButton";
            HostSession game = StartSaved("city");
            try {
                string screen = game.Run("click achievementsButton");
                Assert.Contains("Greenland Merge 1 10/10", screen);
                screen = game.Run("click " + MergeRow);
                Assert.Contains("Greenland Merge 2 10/50", screen);
                // The baseline is taken after the claim, so any reward it gives is not counted as
                // merge XP.
                int xp = Xp(game.Run("click achievement_panel/closeButton"));

                screen = game.Run("drag 2 4 0 2");
                Assert.Equal("  (0,2) building residential_1 level 1", Item(screen, 0, 2));
                Assert.Equal("", Item(screen, 2, 4));
                // Merge XP here is twice the purchaseXp of the building made: a Hut (level 1)
                // gives 2 × 4 = 8.
                Assert.Equal(xp + 8, Xp(screen));
                // "merge" must be followed by a space or the end, so merge_combo2 does not match.
                Assert.Matches("effects since the last screen:.* merge( |$)", Line(screen, "audio:"));

                // A second merge right after: the combo sound.
                screen = game.Run("drag 3 2 3 1");
                Assert.Equal("  (3,1) building residential_3 level 3", Item(screen, 3, 1));
                // A Cottage gives 2 × 16 = 32.
                Assert.Equal(xp + 8 + 32, Xp(screen));
                Assert.Contains("merge_combo2", Line(screen, "audio:"));

                // 504 + 8 + 32 = 544 passes level 8's 530, so the level-up panel may be open and
                // would take the next drag.
                if (screen.Contains("[info_panel]")) game.Run("click info_panel/closeButton");
                // Past the combo's 3 s (real time) a merge begins a new combo: the next quick one is its second.
                System.Threading.Thread.Sleep(3100);
                // This merges the Hut at (0,1) with the Hut made at (0,2).
                Assert.Matches("effects since the last screen:.* merge( |$)", Line(game.Run("drag 0 1 0 2"), "audio:"));
                // This merges the save's Cottage with the one made at (3,1).
                Assert.Contains("merge_combo2", Line(game.Run("drag 4 1 3 1"), "audio:"));
                screen = game.Run("click achievementsButton");
                // The count goes from 10 to 14 after the four merges.
                Assert.Contains("Greenland Merge 2 14/50", screen);
                Assert.DoesNotContain("error:", screen);
            } finally {
                Delete(game);
            }
        }

        [Fact]
        public void LevelsUnlockLandZoomOutAndShowLevelUpAndSunsetOpensAtGreenlandLevelEightWinterAtFifteen() {
            using (HostSession game = HostSession.Start()) {
                game.Run(AcceptTerms);
                PlayTutorial(game);
                // 12 XP after the tutorial; four crates (2 XP each) make 20, level 2.
                string screen = game.Run("wait 85");
                Assert.Contains("levelText=\"1\" xpText=\"12/20\"", screen);
                // The camera size grows from 3.56 to 4.44 when land opens.
                Assert.Contains("camera: size 3.56", screen);
                Assert.Equal('#', Mark(screen, 2, 0));
                Assert.Equal('#', Mark(screen, 0, 2));
                Assert.Equal(4, Cells(screen, "crate").Length);
                TapCrates(game, screen);
                screen = game.Run("wait 1");
                // 12 + 4 × 2 = 20 reaches level 2, which starts at 20 and needs 30 more to reach
                // 50.
                Assert.Contains("levelText=\"2\" xpText=\"0/30\"", screen);
                Assert.Equal('.', Mark(screen, 2, 0));
                Assert.Equal('.', Mark(screen, 0, 2));
                Assert.Contains("camera: size 4.44", screen);
                Assert.Contains("titleText=\"LEVEL UP!\"", screen);
                Assert.Contains("MORE SPACE HAS BEEN UNLOCKED", screen);
            }

            HostSession city = StartSaved("city");
            try {
                string screen = city.Run("show");
                Assert.Equal('#', Mark(screen, 0, 0));
                Assert.DoesNotContain("changeSunsetWorldButton", Line(screen, "hud buttons:"));
                // Two Cabins make a Cottage: 32 XP, 536, level 8.
                screen = city.Run("drag 3 2 3 1");
                Assert.Contains("levelText=\"8\"", screen);
                Assert.Equal('.', Mark(screen, 0, 0));
                Assert.Equal('.', Mark(screen, 4, 0));
                Assert.Contains("titleText=\"NEW AREA\"", screen);
                Assert.Contains("MOONLAND UNLOCKED!", screen);
                // The world button appears only once the panel is closed.
                Assert.Contains("changeSunsetWorldButton", Line(city.Run("click info_panel/closeButton"), "hud buttons:"));
                Assert.DoesNotContain("error:", screen);
            } finally {
                Delete(city);
            }

            // Saves/city15: Greenland at level 14 with 2903 XP and two Huts (3,3) (5,3); their merge makes 2921, level 15.
            city = StartSaved("city15");
            try {
                string screen = city.Run("show");
                Assert.DoesNotContain("changeWinterWorldButton", Line(screen, "hud buttons:"));
                // Two Huts make a Cabin: 2 × 9 = 18, and 2903 + 18 = 2921 passes level 15's 2920.
                screen = city.Run("drag 3 3 5 3");
                Assert.Contains("levelText=\"15\"", screen);
                Assert.Contains("titleText=\"NEW AREA\"", screen);
                Assert.Contains("AZTECLAND UNLOCKED!", screen);
                Assert.Contains("changeWinterWorldButton", Line(city.Run("click info_panel/closeButton"), "hud buttons:"));
            } finally {
                Delete(city);
            }
        }
    }
}
