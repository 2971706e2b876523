/*
 * Boots the game's data layer inside the test process, without the host. DataBoot clears the
 * engine and may seed a save through the PlayerPrefs persistency service. It then resets, through
 * reflection, the static flags and instances that would keep an earlier boot alive, registers a
 * new gamedata context and runs the game's service start, returning the DataProvider from the
 * service locator. The seed has to be written before the services start, since they read the save
 * then. The tests cover data files and ids, each world's progression steps, purchase costs,
 * mystery box rolls and spawn chances, moving a one-world save into three worlds, and when the
 * save is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Core.App;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using UnityEngine;
using Xunit;

namespace CityMerge.Tests.Data
{
    static class DataBoot
    {
        /// <summary>
        /// The reset below needs these flags: the fields it writes are private statics.
        /// </summary>
        const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Static;

        /// A fresh engine on the save folder (new when null), the "gamedata" context as Main.CreateDataContext makes it,
        /// then the game's own service start; seed writes into the save before the game reads it.
        public static DataProvider Start(string folder = null, Action<IPersistencyService> seed = null)
        {
            EngineLoop.Reset();
            // Passing the folder of an earlier boot lets a second boot read what the first one
            // wrote.
            Application.persistentDataPath = folder ?? Directory.CreateTempSubdirectory("citymerge-data-").FullName;
            // The seed writes through a persistency service of its own and calls PersistData, so
            // the values are in the save folder before the game's services read it.
            if (seed != null) {
                PlayerPrefsPersistencyService store = new PlayerPrefsPersistencyService();
                seed(store);
                store.PersistData();
            }
            // Each reset makes the next Initialize and GameDataContext.Instance build anew instead
            // of keeping the state of the previous boot. The active world goes back to the first
            // one.
            typeof(GGApp).GetField("initialized", Statics).SetValue(null, false);
            typeof(CityMergeServices).GetField("isInitialized", Statics).SetValue(null, false);
            typeof(GameDataContext).GetField("_gameDataContext", Statics).SetValue(null, null);
            typeof(World).GetField("_activeWorld", Statics).SetValue(null, WorldType.First);
            // The old gamedata context is removed first so the new instance can be registered
            // under the same name.
            ContextManager.Inst.DeregisterContext("gamedata");

            GameDataContext gameDataContext = GameDataContext.Instance;
            ContextManager.Inst.RegisterContext(gameDataContext);
            ContextManager.Inst.RefreshContextComponents();
            bool started = false;
            CityMergeServices.Initialize(() => started = true);
            // Fails the boot if the service start has not run its callback by the time Initialize
            // returns.
            Assert.True(started);
            return ServiceLocator.Instance.GetService<DataProvider>();
        }

        public static PlayerData Player(this DataProvider data)
        {
            return data.GetSingleData<PlayerData>(DataProvider.PLAYER_DATA);
        }
    }

    public class DataTests
    {
        /// <summary>
        /// Indexed by world number 0 to 2, the same numbers the tests cast to WorldType.
        /// </summary>
        static readonly string[] ProgressionPaths = {
            DataProvider.PLAYER_PROGRESSION_DATA_PATH, DataProvider.SECOND_PLAYER_PROGRESSION_DATA_PATH, DataProvider.THIRD_PLAYER_PROGRESSION_DATA_PATH
        };

        static List<PlayerProgressionData> Steps(DataProvider data, int world)
        {
            return data.GetSingleData<PlayerProgressionDataRoot>(ProgressionPaths[world]).playerProgressionData;
        }

        [Fact]
        public void EveryDataFileAndTheDefaultPlayerLoadAndEveryIdTheCodeNamesResolves()
        {
            DataProvider data = DataBoot.Start();

            // Every public static string constant of DataProvider is checked by its kind. Values
            // starting with "Data/" are data paths that must load, and any other constant with
            // "_ID" in its name must name a crate.
            foreach (FieldInfo field in typeof(DataProvider).GetFields(BindingFlags.Public | BindingFlags.Static)) {
                string value = field.GetValue(null) as string;
                if (value != null && value.StartsWith("Data/")) {
                    Assert.True(data.GetSingleData<object>(value) != null, value + " not loaded");
                } else if (value != null && field.Name.Contains("_ID")) {
                    Assert.True(data.GetCrateDataById(value) != null, value + " has no crate");
                }
            }
            // These crate ids must also have mystery box data.
            foreach (string crateId in new[] { DataProvider.MYSTERY_BOX_SPAWN_ID, DataProvider.MYSTERY_BOX_SPAWN_ID2,
                    DataProvider.MYSTERY_BOX_SPAWN_ID75, DataProvider.GIFT_BOX_SHOP_ID }) {
                Assert.NotNull(data.GetMysteryBoxDataOfType(crateId));
            }
            foreach (string path in new[] { DataProvider.MYSTERY_WEIGHTS, DataProvider.MYSTERY_WEIGHTS2, DataProvider.MYSTERY_WEIGHTS3 }) {
                // Every result a weight table can roll must be a known building.
                foreach (MysteryWeightData weight in data.GetSingleData<MysteryWeightDataRoot>(path).mysteryWeightData) {
                    Assert.True(data.GetBuildingDataById(weight.resultId) != null, weight.resultId + " is no building");
                }
            }

            PlayerData player = data.Player();
            // A fresh player has three worlds, in the same order as the progression paths.
            Assert.Equal(ProgressionPaths, player.NewWorldData.Select(w => w.ProgressionPath));
            Assert.NotNull(player.WinterChestData);
            Assert.NotNull(player.StarterPackData);
            for (int world = 0; world < 3; world++) {
                Assert.Equal(1, data.GetRealPlayerLevel((WorldType)world));
            }
            // Step levels run one below the level the player sees, as the level-change test shows.
            // The first world's top step plus one must therefore reach the winter activation
            // level.
            Assert.True(Steps(data, 0).Max(s => s.level) + 1 >= World.WinterWorldActivationLevel);
        }

        [Theory]
        [InlineData(WorldType.Third)]
        public void TheLevelIsTheLastStepReachedAndEachStepOpensOnlyItsCells(WorldType type)
        {
            DataProvider data = DataBoot.Start();
            PlayerNewWorldData world = data.Player().NewWorldData[(int)type];
            // Setting world.Exp on the live player data is enough: the level checks below read it
            // directly, with no save or reload in between.
            List<PlayerProgressionData> steps = Steps(data, (int)type);
            string path = world.ProgressionPath;

            // The exp is set to each step's threshold in turn. For example, at i = 1 the level is
            // steps[1].level, only the last step counts as max, the cells of steps 0 and 1 are
            // open and those of later steps stay locked.
            for (int i = 0; i < steps.Count; i++) {
                int exp = steps[i].exp;
                world.Exp = exp;
                Assert.Equal(steps[i].level, data.GetPlayerLevel(type));
                Assert.Equal(i == steps.Count - 1, data.HasReachedMaxLevel(type));
                for (int j = 0; j < steps.Count; j++) {
                    foreach (CityIntVector2 cell in steps[j].availableCells) {
                        Assert.Equal(j <= i, data.IsCellUnlocked(exp, cell, path));
                    }
                }
                // One exp below a threshold falls back to the step before, so each threshold is
                // the first exp of its level.
                if (i > 0) {
                    world.Exp = exp - 1;
                    Assert.Equal(steps[i - 1].level, data.GetPlayerLevel(type));
                }
            }
        }

        [Fact]
        public void GainingExperiencePastAStepRaisesTheLevelOnce()
        {
            DataProvider data = DataBoot.Start();
            List<PlayerProgressionData> steps = Steps(data, 1);
            List<int[]> changes = new List<int[]>();
            data.PlayerLevelChangeHandler += (oldLevel, level, type) => changes.Add(new[] { oldLevel, level, (int)type });

            // A new player starts at zero exp, so this stops one short of step 1, and no level
            // change may fire.
            data.GainExperience(steps[1].exp - 1, WorldType.Second);
            Assert.Empty(changes);
            // The last point fires exactly one change, from step 0 to step 1 in the levels the
            // player sees (step level + 1). The exp kept equals the threshold itself.
            data.GainExperience(1, WorldType.Second);

            Assert.Equal(new[] { steps[0].level + 1, steps[1].level + 1, (int)WorldType.Second }, Assert.Single(changes));
            Assert.Equal(steps[1].exp, data.Player().GetExperience(WorldType.Second));
        }

        [Fact]
        public void ABuildingsPriceRisesByItsPercentageWithEachPurchase()
        {
            DataProvider data = DataBoot.Start();
            const string id = "residential_2";
            // The percentage becomes a factor: 15 would give 1.15. The expected cost after n
            // purchases is then base × rise^n, compared to 2 decimals.
            float rise = 1f + data.GetPercentageIncreasePerPurchase(id) / 100f;
            float cost = data.GetBasePurchaseCostOfBuildingId(id);
            Assert.True(rise > 1f && cost > 0f);

            for (int purchases = 0; purchases < 3; purchases++) {
                Assert.Equal(cost, data.GetPurchaseCostOfBuildingId(id), 2);
                data.AddBuildingIdPurchaseCount(id, 1);
                cost *= rise;
            }

            // The second residential costs 1730 once bought, then rises from 1500.
            float rise1 = 1f + data.GetPercentageIncreasePerPurchase("residential_1") / 100f;
            // The first purchase of residential_1 leaves its price at a fixed 1730, not base ×
            // rise. From the second purchase on, the price follows 1500 × rise² again.
            data.AddBuildingIdPurchaseCount("residential_1", 1);
            Assert.Equal(1730f, data.GetPurchaseCostOfBuildingId("residential_1"), 2);
            data.AddBuildingIdPurchaseCount("residential_1", 1);
            Assert.Equal(1500f * rise1 * rise1, data.GetPurchaseCostOfBuildingId("residential_1"), 2);
        }

        [Fact]
        public void AMysteryBoxRollsByWeightAmongUnlockedBuildingsAndARespinOnlyRollsHigher()
        {
            DataProvider data = DataBoot.Start();
            string crate = DataProvider.MYSTERY_BOX_SPAWN_ID;
            string[] unlocked = { "residential_0", "residential_1", "residential_2", "residential_3" };
            // The rolls are limited to the buildings the player has unlocked, so the expected
            // weights are taken only for this crate and these four ids. The count check below
            // makes sure each of them has a weight entry.
            data.Player().unlockedBuildingIds.AddRange(unlocked);
            Dictionary<string, float> weights = data.GetSingleData<MysteryWeightDataRoot>(DataProvider.MYSTERY_WEIGHTS).mysteryWeightData
                .Where(w => w.crateId == crate && unlocked.Contains(w.resultId)).ToDictionary(w => w.resultId, w => w.weight);
            Assert.Equal(unlocked.Length, weights.Count);
            // A fixed seed makes the 20000 rolls, and so the shares, the same on every run.
            UnityEngine.Random.InitState(11);

            AssertShares(data, crate, string.Empty, weights);
            // After residential_1, a respin may only roll a higher unlocked building:
            // residential_2 or residential_3, weighted as before.
            AssertShares(data, crate, "residential_1",
                weights.Where(w => w.Key == "residential_2" || w.Key == "residential_3").ToDictionary(w => w.Key, w => w.Value));
            // residential_3 is the highest unlocked building, so nothing is higher and the roll
            // comes back empty.
            Assert.Equal(string.Empty, data.ChooseRandomBuildingFromMysteryBox(crate, "residential_3", WorldType.First));
            Assert.True(data.IsChosenMaxBuildingFromMysteryBox(crate, "residential_3"));
            Assert.False(data.IsChosenMaxBuildingFromMysteryBox(crate, "residential_2"));
        }

        static void AssertShares(DataProvider data, string crate, string previous, Dictionary<string, float> weights)
        {
            // Each share must fall within 0.02 of weight over total. With weights 4, 3, 2 and 1,
            // residential_0 expects 0.40, which is between 7600 and 8400 of the 20000 rolls.
            const int rolls = 20000;
            Dictionary<string, int> counts = weights.Keys.ToDictionary(k => k, k => 0);
            for (int i = 0; i < rolls; i++) {
                string result = data.ChooseRandomBuildingFromMysteryBox(crate, previous, WorldType.First);
                Assert.True(counts.ContainsKey(result), "rolled " + result + " after '" + previous + "'");
                counts[result]++;
            }
            float total = weights.Values.Sum();
            foreach (KeyValuePair<string, float> weight in weights) {
                Assert.InRange(counts[weight.Key] / (float)rolls, weight.Value / total - 0.02f, weight.Value / total + 0.02f);
            }
        }

        [Fact]
        public void TheMysteryBoxSpawnChanceOpensAtItsLevelAndRisesWithTheBooster()
        {
            DataProvider data = DataBoot.Start();
            string crate = DataProvider.MYSTERY_BOX_SPAWN_ID;
            MysteryBoxData box = data.GetMysteryBoxDataOfType(crate);
            // The first step whose level equals the box's unlock level. Its exp is where spawning
            // begins.
            PlayerProgressionData opening = Steps(data, 0).First(s => s.level == box.unlockLevel);
            UnityEngine.Random.InitState(5);
            // 10000 rolls, so hits / 100 is a percentage. A chance of 10 accepts between 850 and
            // 1150 hits.
            Func<int> hits = () => Enumerable.Range(0, 10000).Count(i => data.RollForMysteryBox(crate, WorldType.First));

            // One exp below the opening step, no roll may spawn a box.
            data.Player().NewWorldData[0].Exp = opening.exp - 1;
            Assert.Equal(0, hits());
            data.Player().NewWorldData[0].Exp = opening.exp;
            Assert.InRange(hits() / 100f, box.chance - 1.5f, box.chance + 1.5f);
            // The booster switches the spawn chance from chance to chance2.
            data.Player().PurchasedMoreMysteryBooster = true;
            Assert.InRange(hits() / 100f, box.chance2 - 1.5f, box.chance2 + 1.5f);
        }

        [Fact]
        public void AnOldOneWorldSaveMovesIntoThreeWorlds()
        {
            // A save with single-world fields at the top level. The seed also sets the Stepfff
            // key, the same key the persistence test sets before any save is written.
            const string oldSave = "{\"PlayerSoftCurrency\":1234.5,\"Experience\":120,\"MysteryBoxTime\":99,\"RewardedState\":2," +
                "\"RewardedVideoTime\":77,\"PurchasedBetterCratesBooster\":true,\"unlockedBuildingIds\":[\"residential_2\"]," +
                "\"playerBuildings\":[{\"EntityId\":5,\"BuildingId\":\"residential_2\",\"Level\":2,\"GridPosition\":{\"x\":1,\"y\":2}}]}";
            DataProvider data = DataBoot.Start(null, db => {
                db.SetString(DataProvider.PLAYER_DATA, oldSave);
                db.SetBool("Stepfff", true);
            });
            PlayerData player = data.Player();

            Assert.Equal(ProgressionPaths, player.NewWorldData.Select(w => w.ProgressionPath));
            PlayerNewWorldData first = player.NewWorldData[0];
            Assert.Equal(1234.5, first.Currency);
            Assert.Equal(120, first.Exp);
            // Equality on object arrays compares each pair by its own Equals, so the two times
            // must come back as long and the state as int. An int 99 would not equal 99L.
            Assert.Equal(new object[] { 99L, 2, 77L }, new object[] { first.MysteryBoxTime, first.RewardedState, first.RewardedVideoTime });
            PlayerBuilding building = Assert.Single(first.Buildings);
            Assert.Equal(new CityIntVector2(1, 2), building.GridPosition);
            foreach (PlayerNewWorldData other in player.NewWorldData.Skip(1)) {
                Assert.Equal(0, other.Currency);
                Assert.Equal(0, other.Exp);
                Assert.Empty(other.Buildings);
            }
            // The old booster flag becomes the tier-two crate type and is then cleared.
            Assert.Equal(BetterCrateType.TierTwo, player.BetterCrateType);
            Assert.False(player.PurchasedBetterCratesBooster);
            Assert.NotNull(player.WinterChestData);
            Assert.NotNull(player.StarterPackData);
            // The level comes from the moved exp: the last first-world step at or below 120.
            Assert.Equal(Steps(data, 0).Last(s => s.exp <= 120).level, data.GetPlayerLevel(WorldType.First));

            // Changes to the moved worlds still reach the save.
            data.PersistPlayerData();
            player.NewWorldData[2].Currency = 8;
            // After a write, a change in another moved world still marks the player dirty, so the
            // next PersistPlayerData would write it.
            Assert.True(player.IsDirty);
        }

        [Fact]
        public void PersistDataWritesOnlyADirtySaveAfterTheTutorialAndANewProviderReadsItBack()
        {
            // The boot gets its own folder so that a second boot can read back the same save.
            string folder = Directory.CreateTempSubdirectory("citymerge-data-").FullName;
            DataProvider data = DataBoot.Start(folder);
            IPersistencyService db = ServiceLocator.Instance.GetService<IPersistencyService>();
            PlayerData player = data.Player();
            player.PlayerHardCurrency = 3;
            data.PersistPlayerData();
            // Before Stepfff is set, PersistPlayerData writes nothing, even with a change pending.
            Assert.False(db.HasKey(DataProvider.PLAYER_DATA));

            db.SetBool("Stepfff", true);
            data.PersistPlayerData();
            // Once the key is set, the same call writes the save and clears the dirty flag.
            Assert.False(player.IsDirty);
            string written = db.GetString(DataProvider.PLAYER_DATA, null);
            Assert.NotNull(written);

            player.Experience = 999;
            data.PersistPlayerData();
            // The save stays equal after setting Experience on the player, so that change does not
            // reach what PersistPlayerData writes.
            Assert.Equal(written, db.GetString(DataProvider.PLAYER_DATA, null));

            player.PlayerHardCurrency = 42;
            player.NewWorldData[1].Currency = 55;
            data.PersistPlayerData();
            Assert.False(player.IsDirty);
            // Hard currency and a second-world currency do mark the player dirty and change the
            // written save.
            Assert.NotEqual(written, db.GetString(DataProvider.PLAYER_DATA, null));

            // The static reset in DataBoot makes this a new provider that reads from the save
            // folder, not from the previous boot's memory.
            DataProvider reloaded = DataBoot.Start(folder);
            Assert.NotSame(data, reloaded);
            PlayerData read = reloaded.Player();
            Assert.Equal(42, read.PlayerHardCurrency);
            Assert.Equal(55, read.NewWorldData[1].Currency);
            Assert.Equal(player.NewWorldData[0].Currency, read.NewWorldData[0].Currency);
            Assert.Equal(3, read.NewWorldData.Count);
        }
    }
}
