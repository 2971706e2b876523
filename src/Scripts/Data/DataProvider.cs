/*
 * Central store for the game's static JSON tables and the saved player record, plus the rules that
 * turn them into costs, levels, camera settings, mystery box rolls and booster flags. Awake
 * deserializes every table from Resources into one dictionary keyed by its path. RegisterProvider
 * then loads or seeds the player record under PLAYER_DATA in that same dictionary, and
 * TestForNewWorld migrates it. Every later getter finds data with GetSingleData and mutates the
 * shared PlayerData object in place. Writes go through PersistData, which checks a saved flag and
 * the record's dirty state, or through PersistSingleData, which checks neither. Awake and
 * RegisterProvider must both run before any player or table lookup.
 */
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Data;
using Game.Scripts.Data.GAchievement;
using BrataRen.CityMerge.Tutorial;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrataRen.CityMerge.Data
{
    public class DataProvider : IProvider, IHasOPDependency<IPersistencyService>, IService
    {
        /// <summary>
        /// Each path constant is a Resources path to a JSON TextAsset and is also the key under
        /// which the deserialized object is stored in loadedData.
        /// </summary>
        public const string BUILDING_DATA_PATH = "Data/Buildings/building_data";
        public const string WINTER_PRIZE_DATA_PATH = "Data/Buildings/winterPrizeData";

        public const string BUILDING_SPAWN_CHANCE_PATH = "Data/Buildings/building_spawn_chance_data";
        public const string BUILDING_SPAWN_RESULT_PATH = "Data/Buildings/building_spawn_result_data";

        /// <summary>
        /// Loaded as a BuildingSpawning object in Awake; no method in this class reads it back.
        /// </summary>
        public const string BUILDING_SPAWNING_PATH = "Data/buildingSpawning";

        /// <summary>
        /// The three progression tables are selected per world, either directly by world type or
        /// through the ProgressionPath stored in each PlayerNewWorldData.
        /// </summary>
        public const string PLAYER_PROGRESSION_DATA_PATH = "Data/player_progression_data";
        public const string SECOND_PLAYER_PROGRESSION_DATA_PATH = "Data/second_player_progression_data";
        public const string THIRD_PLAYER_PROGRESSION_DATA_PATH = "Data/third_player_progression_data";


        public const string TUTORIAL_CRATES_PATH = "Data/tutorial_crates";
        public const string GAME_CONFIG_PATH = "Data/gameConfig";

        public const string SECOND_WORLD_CONFIG_PATH = "Data/second_world_data";
        public const string THIRD_WORLD_CONFIG_PATH = "Data/third_world_data";

        /// <summary>
        /// Used twice: as the Resources path of the default player record, and as the persistence
        /// key and loadedData key of the live player record.
        /// </summary>
        public const string PLAYER_DATA = "Data/defaultPlayerData";
        /// <summary>
        /// A loadedData key, not a path; Awake stores the boxed int 0 under it.
        /// </summary>
        public const string CRATE_COUNT = "crate_count";
        public const string TUTORIAL_DATA_PATH = "Data/tutorial";

        public const string AUDIO_EVENT_PATH = "Data/audio_event_map";

        /// <summary>
        /// Mystery box definitions, with unlock level, roll chances, respin cost and prefab, are
        /// shared by all worlds. Only the weight tables below are split per world.
        /// </summary>
        public const string MYSTERY_BOX = "Data/mystery_box_data";
        public const string MYSTERY_WEIGHTS = "Data/mystery_weight_data";

        public const string MYSTERY_WEIGHTS2 = "Data/mystery_weight_data2";
        public const string MYSTERY_WEIGHTS3 = "Data/mystery_weight_data3";

        /// <summary>
        /// Crate ids matched against CrateVO.id and MysteryBoxData.crateId; some are also used to
        /// map crates saved by older app versions.
        /// </summary>
        public static string MYSTERY_BOX_SPAWN_ID = "mystery_box_spawn";
        public static string MYSTERY_BOX_SPAWN_ID2 = "mystery_box_spawn2";
        public static string MYSTERY_BOX_SPAWN_ID75 = "mystery_box_spawn75";
        public static string GIFT_BOX_SHOP_ID = "mystery_box_shop";
        public static string MOVIE_BOX_SPAWN_ID = "movie_box_spawn";
        public static string CRATE_NORMAL_RESIDENTIAL_ID = "crate_normal_residential";

        public static string CRATE_NORMAL_RESIDENTIAL_ID2 = "crate_normal_residential2";
        public static string CRATE_NORMAL_RESIDENTIAL_ID3 = "crate_normal_residential3";
        public static string CRATE_NORMAL_RESIDENTIAL_ID4 = "crate_normal_residential4";
        public static string CRATE_NORMAL_RESIDENTIAL_ID5 = "crate_normal_residential5";
        public static string CRATE_NORMAL_RESIDENTIAL_ID6 = "crate_normal_residential6";
        public static string CRATE_NORMAL_RESIDENTIAL_ID7 = "crate_normal_residential7";
        public static string CRATE_NORMAL_RESIDENTIAL_SUNSET_ID = "crate_normal_residential_sunset";
        public static string CRATE_NORMAL_RESIDENTIAL_WINTER_ID = "crate_normal_residential_winter";

        public const string STORE_ITEM_PATH = "Data/shop_data";
        public const string CRATE_DATA_PATH = "Data/crate_data";

        public static string ACHIEVEMENTS_PATH = "Data/achievements";



        /// <summary>
        /// Holds every loaded object keyed by path or key. Values are boxed, and lookups recover
        /// them by type test, so a key stored with the wrong type reads as missing.
        /// </summary>
        private Dictionary<string, object> loadedData;

        /// <summary>
        /// Persistence backend set in RegisterProvider; it is null until then, so player-data
        /// methods must not run earlier.
        /// </summary>
        private IPersistencyService database;
        private GameDataContext gameDataContext;
        /// <summary>
        /// Game time (Time.time) at which the queued player-data write is allowed to run; only
        /// meaningful while playerDataDirty is true.
        /// </summary>
        private float nextPlayerDataWriteTime;
        /// <summary>
        /// In-memory copy of the SPAWN_SPECIAL_BUILDINGS persisted flag; SetCanSpawnSpecialBuilding
        /// updates both.
        /// </summary>
        private bool spawnSpecialBuildings;
        /// <summary>
        /// True while a debounced player-data write is pending; Update clears it after writing.
        /// </summary>
        private bool playerDataDirty;

        /// <summary>
        /// Persistence key for the special-building spawn flag.
        /// </summary>
        public static string SPAWN_SPECIAL_BUILDINGS = "spawnSpecialBuildings";

        public AudioEventMapData audioEventMap;

        public DataProvider() {
            // Created here rather than in Awake so that RegisterProvider can add the player record
            // whichever of the two runs first.
            loadedData = new Dictionary<string, object>();
        }

        /// <summary>
        /// Resolved lazily from ContextManager on first use and cached, so the "gamedata" context
        /// only has to exist by the time a method first touches it.
        /// </summary>
        private GameDataContext DataContext {
            get {
                if (gameDataContext == null) {
                    gameDataContext = (GameDataContext)ContextManager.Inst["gamedata"];
                }
                return this.gameDataContext;
            }
        }
        public MergeCityNavigationController NavigationController { get; set; }

        #region Default methods

        /// <summary>
        /// Reads the spawn flag with a default of true and writes it back, so the key exists
        /// afterwards. The final PersistData call flushes the write.
        /// </summary>
        void SetupDefaultData() {
            IPersistencyService persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
            spawnSpecialBuildings = persistencyService.GetBool(SPAWN_SPECIAL_BUILDINGS, true);
            persistencyService.SetBool(SPAWN_SPECIAL_BUILDINGS, spawnSpecialBuildings, false);
            persistencyService.PersistData();
        }

        /// <summary>
        /// Keeps the backend and immediately loads or seeds the player record. Everything that
        /// calls GetSingleData&lt;PlayerData&gt;(PLAYER_DATA) depends on this having happened.
        /// </summary>
        public void RegisterProvider(IPersistencyService database) {
            this.database = database;
            LoadPlayerData(PLAYER_DATA);
        }

        /// <summary>
        /// Each call throws if its asset is missing. Because loadedData.Add rejects duplicate keys,
        /// calling Awake a second time without Destroy throws on the first path.
        /// </summary>
        public void Awake() {
            LoadSingleData<GameConfig>(GAME_CONFIG_PATH);
            // The second and third world configs are deserialized with the same GameConfig type
            // and kept under their own paths.
            LoadSingleData<GameConfig>(SECOND_WORLD_CONFIG_PATH);
            LoadSingleData<GameConfig>(THIRD_WORLD_CONFIG_PATH);

            LoadSingleData<BuildingData>(BUILDING_DATA_PATH);
            LoadSingleData<WinterPrizeDataList>(WINTER_PRIZE_DATA_PATH);
            LoadSingleData<BuildingSpawnChanceRoot>(BUILDING_SPAWN_CHANCE_PATH);
            LoadSingleData<BuildingSpawnResultRoot>(BUILDING_SPAWN_RESULT_PATH);
            LoadSingleData<BuildingSpawning>(BUILDING_SPAWNING_PATH);
            
            LoadSingleData<PlayerProgressionDataRoot>(PLAYER_PROGRESSION_DATA_PATH);
            LoadSingleData<PlayerProgressionDataRoot>(SECOND_PLAYER_PROGRESSION_DATA_PATH);
            LoadSingleData<PlayerProgressionDataRoot>(THIRD_PLAYER_PROGRESSION_DATA_PATH);

            LoadSingleData<TutorialDataRoot>(TUTORIAL_DATA_PATH);
            LoadSingleData<AudioEventMapData>(AUDIO_EVENT_PATH);
            LoadSingleData<TutorialCrates>(TUTORIAL_CRATES_PATH);

            LoadSingleData<MysteryBoxDataRoot>(MYSTERY_BOX);
            LoadSingleData<MysteryWeightDataRoot>(MYSTERY_WEIGHTS);

            LoadSingleData<MysteryWeightDataRoot>(MYSTERY_WEIGHTS2);
            LoadSingleData<MysteryWeightDataRoot>(MYSTERY_WEIGHTS3);


            LoadSingleData<StoreData>(STORE_ITEM_PATH);
            LoadSingleData<CrateData>(CRATE_DATA_PATH);

            LoadSingleData<AchievementList>(ACHIEVEMENTS_PATH);




            // Seeds the counter entry; GetSingleData<int>(CRATE_COUNT) returns it as 0.
            loadedData.Add(CRATE_COUNT, 0);
        }

        /// <summary>
        /// Reads the flag with a default of false. When the key has never been written, this
        /// differs from SetupDefaultData and ToggleSpawnSpecialBuildings, which treat a missing key
        /// as true.
        /// </summary>
        public void Start() {
            IPersistencyService persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
            spawnSpecialBuildings = persistencyService.GetBool(SPAWN_SPECIAL_BUILDINGS, false);
        }

        /// <summary>
        /// After this, loadedData is null, so every getter and loader throws until a new instance
        /// is created.
        /// </summary>
        public void Destroy() {
            loadedData.Clear();
            loadedData = null;
        }

        /// <summary>
        /// Deserializes one JSON asset into T with Newtonsoft and caches it under the path. A
        /// missing asset throws a UnityException, and a path that is already loaded throws from
        /// Dictionary.Add.
        /// </summary>
        public T LoadSingleData<T>(string path) {
            TextAsset asset = Resources.Load<TextAsset>(path);
            if (asset != null) {
                T root = JsonConvert.DeserializeObject<T>(asset.text);
                loadedData.Add(path, root);
                return root;
            } else {
                throw new UnityException("File not found: " + path);
            }
        }

        /// <summary>
        /// Deserializes every TextAsset under the folder in the order Resources returns them, and
        /// caches the array under the folder path. GetDataArray reads it back.
        /// </summary>
        public T[] LoadMultipleData<T>(string folderPath) {
            TextAsset[] assets = Resources.LoadAll<TextAsset>(folderPath);
            if (assets != null) {
                T[] data = new T[assets.Length];
                for (int i = 0; i < assets.Length; i++) {
                    data[i] = JsonConvert.DeserializeObject<T>(assets[i].text);
                }
                loadedData.Add(folderPath, data);
                return data;
            } else {
                throw new UnityException("Directory not found: " + folderPath);
            }
        }

        /// <summary>
        /// Scans the dictionary for an exact, case-sensitive key match and returns the value only
        /// if it is a T. A missing key, a null value or a type mismatch all yield def. For example,
        /// asking for GetSingleData&lt;StoreData&gt;(PLAYER_DATA) returns null.
        /// </summary>
        public T GetSingleData<T>(string path, T def = default(T)) {
            foreach (KeyValuePair<string, object> pair in loadedData) {
                if (String.Equals(path, pair.Key)) {
                    if (pair.Value is T) {
                        return (T)pair.Value;
                    }
                }
            }
            return def;
        }

        /// <summary>
        /// Array counterpart of GetSingleData. It only matches values stored as T[] (from
        /// LoadMultipleData), so a single object under the same key yields def.
        /// </summary>
        public T[] GetDataArray<T>(string path, T[] def = null) {
            foreach (KeyValuePair<string, object> pair in loadedData) {
                if (String.Equals(path, pair.Key)) {
                    if (pair.Value is T[]) {
                        return (T[])pair.Value;
                    }
                }
            }
            return def;
        }

        /// <summary>
        /// Writes nothing unless the persisted bool "Stepfff" is true. For a PlayerData value, it
        /// also skips the write unless IsDirty is set, and clears IsDirty after a successful write.
        /// Any other value is serialized and written on every call that passes the first check.
        /// </summary>
        public void PersistData(string key, object value) {
            bool step = database.GetBool("Stepfff", false);
            if (!step)
            {
                return;
            }
            
            // The as-cast makes the dirty check apply only to PlayerData; other types go straight
            // to serialization.
            PlayerData playerData = value as PlayerData;
            if (playerData != null && !playerData.IsDirty)
            {
                return;
            }

            string data = JsonConvert.SerializeObject(value);
            database.SetString(key, data, false);
            database.PersistData();

            // Cleared only after the backend write, so a throw during serialization leaves the
            // record marked dirty for the next attempt.
            if (playerData != null)
            {
                playerData.IsDirty = false;
            }
        }

        /// <summary>
        /// Serializes whatever GetSingleData returns, including null for a missing key, and writes
        /// it unconditionally. Unlike PersistData, it ignores both the "Stepfff" flag and IsDirty.
        /// </summary>
        public void PersistSingleData<T>(string key) {
            T data = GetSingleData<T>(key);
            string jsonData = JsonConvert.SerializeObject(data);

            database.SetString(key, jsonData, false);
            database.PersistData();
        }

        /// <summary>
        /// There are two paths. A saved record is deserialized, migrated and pushed into the data
        /// context. Otherwise the default record from Resources is loaded, migrated and handed to
        /// PersistData.
        /// </summary>
        private void LoadPlayerData(string key) {
            if (IsDataSaved(key)) {
                string jsonData = database.GetString(key, string.Empty);
                // A key that exists but holds an empty string is treated as corruption and aborts
                // loading, rather than falling back to defaults.
                if (string.IsNullOrEmpty(jsonData)) {
                    throw new UnityException("Something went wrong with the loading of the player data, sorry");
                }

                PlayerData playerData = JsonConvert.DeserializeObject<PlayerData>(jsonData);
                // Must be added before TestForNewWorld, which fetches the record from loadedData
                // rather than taking it as a parameter.
                loadedData.Add(key, playerData);
                TestForNewWorld();

                // Only the first world's currency and experience are pushed to the data context
                // here; other worlds are set when their values change.
                DataContext.SetCurrPlayerSoftCurrency(playerData.GetPlayerCurrency(WorldType.First), WorldType.First);
                DataContext.SetCurrPlayerExperience(playerData.GetExperience(WorldType.First), WorldType.First);
            }
            else {
                // LoadSingleData both reads the defaults and registers them under PLAYER_DATA, so
                // TestForNewWorld finds them the same way as a saved record.
                PlayerData root = LoadSingleData<PlayerData>(key);
                TestForNewWorld();
                PersistData(key, root);
            }
        }

        /// <summary>
        /// Upgrades the player record in place to the current shape. It builds per-world entries,
        /// moves a legacy booster flag to BetterCrateType and creates missing winter and starter
        /// pack objects. It also wires each nested object's PropertyChanged to the record's
        /// handler. It runs on every load, so each step checks whether its work is already done.
        /// </summary>
        private void TestForNewWorld()
        {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            // An empty world list marks a record that predates per-world data. The legacy
            // top-level fields become world one, and world two starts empty.
            if (playerData.NewWorldData.Count == 0)
            {
                PlayerNewWorldData firstWorldData = new PlayerNewWorldData() { Currency = playerData.PlayerSoftCurrency, Exp = playerData.Experience, ProgressionPath = PLAYER_PROGRESSION_DATA_PATH, 
                    Buildings = playerData.playerBuildings, MysteryBoxTime = playerData.MysteryBoxTime, RewardedState = playerData.RewardedState, RewardedVideoTime = playerData.RewardedVideoTime };
                playerData.NewWorldData.Add(firstWorldData);
                firstWorldData.PropertyChanged += playerData.ProperyChanged;

                PlayerNewWorldData secondWorldData = new PlayerNewWorldData() { Currency = 0, Exp = 0, ProgressionPath = SECOND_PLAYER_PROGRESSION_DATA_PATH, Buildings = new List<PlayerBuilding>(), 
                    MysteryBoxTime = 0, RewardedState = 0, RewardedVideoTime = 0};
                playerData.NewWorldData.Add(secondWorldData);
                secondWorldData.PropertyChanged += playerData.ProperyChanged;
            }
            // The legacy boolean booster becomes TierTwo only if no tier is set yet, so an
            // existing higher tier is kept.
            if (playerData.BetterCrateType == BetterCrateType.None && playerData.PurchasedBetterCratesBooster)
            {
                playerData.BetterCrateType = BetterCrateType.TierTwo;
            }
            // Cleared on every load so the legacy conversion cannot run twice. PersistPlayerData
            // writes only if the record is dirty and "Stepfff" is set.
            playerData.PurchasedBetterCratesBooster = false;
            PersistPlayerData();

            // Runs after the save above, so an added third world stays in memory until the next
            // player-data write. A fresh record reaches here with two worlds and also gets one.
            if (playerData.NewWorldData.Count == 2)
            {
                PlayerNewWorldData thirdWorldData = new PlayerNewWorldData() { Currency = 0, Exp = 0, ProgressionPath = THIRD_PLAYER_PROGRESSION_DATA_PATH, 
                    Buildings = new List<PlayerBuilding>(), MysteryBoxTime = 0, RewardedState = 0, RewardedVideoTime = 0};
                thirdWorldData.PropertyChanged += playerData.ProperyChanged;
                playerData.NewWorldData.Add(thirdWorldData);
            }

            // Seeds the running third-world total from the current third-world balance when it is
            // zero or negative. This reads index 2, so it relies on the third world existing at
            // this point.
            if (playerData.TotalThirdWorldCurrency <= 0.0)
            {
                playerData.TotalThirdWorldCurrency = playerData.NewWorldData[2].Currency;
            }

            // IsLastWinterData gates replacing the winter chest with a fresh initialised one. Once
            // it is true, the loaded chest is kept and only re-subscribed.
            if (!playerData.IsLastWinterData)
            {
                playerData.WinterChestData = new WinterChestData();
                playerData.WinterChestData.Init();
            }
            playerData.WinterChestData.PropertyChanged += playerData.ProperyChanged;

            // A null StarterPackData marks a record that has not had this block applied. It is
            // where IsLastWinterData becomes true, so the winter objects are reset at most once
            // per record.
            if (playerData.StarterPackData == null)
            {
                playerData.StarterPackData = new StarterPackData();
                if (!playerData.IsLastWinterData)
                {
                    playerData.WinterBadgeData = new WinterBadgeData();
                }
                playerData.WinterBadgeData.PropertyChanged += playerData.ProperyChanged;
                Debug.Log("Test dataları eklendi!");
                playerData.IsLastWinterData = true;
            }
            playerData.StarterPackData.PropertyChanged += playerData.ProperyChanged;
        }

        /// <summary>
        /// True when the backend has any value under the key, even an empty one.
        /// </summary>
        public bool IsDataSaved(string key) {
            return database.HasKey(key);
        }

        /// <summary>
        /// Replaces a value only when the key already exists and holds a T; otherwise nothing is
        /// added. The break right after changing the dictionary ends the enumeration before the
        /// modified collection would be iterated again.
        /// </summary>
        public void OverrideData<T>(string key, T value) {
            foreach (KeyValuePair<string, object> pair in loadedData) {
                if (String.Equals(key, pair.Key)) {
                    if (pair.Value is T) {
                        loadedData.Remove(key);
                        loadedData.Add(key, value);
                        break;
                    }
                }
            }
        }

        #endregion

        #region Custom methods for specific data

        /// <summary>
        /// Adds amount to the stored count, creating the entry on first purchase, then marks the
        /// record dirty and persists. The count drives GetPurchaseCostOfBuildingId.
        /// </summary>
        public void AddBuildingIdPurchaseCount(string buildingId, int amount) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            if (!playerData.buildingPurchaseCount.ContainsKey(buildingId)) {
                playerData.buildingPurchaseCount.Add(buildingId, amount);
            } else {
                playerData.buildingPurchaseCount[buildingId] += amount;
            }

            playerData.IsDirty = true;
            PersistData(DataProvider.PLAYER_DATA, playerData);
        }

        /// <summary>
        /// Marks the record dirty but does not write; the change is saved by the next PersistData
        /// of the player record.
        /// </summary>
        public void RemoveAllPurchasedBuildings()
        {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.buildingPurchaseCount.Clear();
            playerData.IsDirty = true;
        }

        public void RemoveAllUnlockedBuildings()
        {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.unlockedBuildingIds.Clear();
            playerData.IsDirty = true;
        }

        /// <summary>
        /// Compounds the per-purchase percentage once per past purchase. For example, a base of
        /// 1000 with 10% and two purchases gives 1000 → 1100 → 1210. An unknown id has base 0 and
        /// stays 0.
        /// </summary>
        public float GetPurchaseCostOfBuildingId(string buildingId) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);

            float baseCost = GetBasePurchaseCostOfBuildingId(buildingId);
            if (!playerData.buildingPurchaseCount.ContainsKey(buildingId)) {
                return baseCost;
            }

            int timesPurchased = playerData.buildingPurchaseCount[buildingId];
            if (timesPurchased == 0) {
                return baseCost;
            }

            float percentIncrease = GetPercentageIncreasePerPurchase(buildingId);
            float currentCost = baseCost;
            for (int i = 0; i < timesPurchased; i++) {
                currentCost += (currentCost * (percentIncrease / 100f));
            }

            // For "residential_1", the compounded value above is replaced. One purchase gives a
            // flat 1730. Otherwise the compounding restarts from 1500, so two purchases at 10%
            // give 1500 → 1650 → 1815.
            if (buildingId == "residential_1") {
                if (timesPurchased == 1) {
                    currentCost = 1730;
                } else {
                    currentCost = 1500;
                    for (int i = 0; i < timesPurchased; i++) {
                        currentCost += (currentCost * (percentIncrease / 100f));
                    }
                }
            }

            return currentCost;
        }

        /// <summary>
        /// True when no unlocked, condition-met building of the same type in the active world costs
        /// more than this one; false when that type has no purchasable buildings. For example,
        /// costs of 500 for this building and 300 and 400 for others return true; any other costing
        /// 600 returns false.
        /// </summary>
        public bool IsExpensiveBuilding(string buildingId, BuildingType type) {
            float purchaseCost = GetPurchaseCostOfBuildingId(buildingId);
            List<BuildingVO> purchasableBuildings = GetAllPurchasableBuildingsOfType(type);
            if (purchasableBuildings.Count > 0) {
                foreach (BuildingVO purchasableBuilding in purchasableBuildings) {
                    if (IsBuildingUnlocked(purchasableBuilding.id) && HasMetPurchaseConditionForBuildingId(purchasableBuilding.id)) {
                        float otherBuildingPurchaseCost = GetPurchaseCostOfBuildingId(purchasableBuilding.id);
                        if (purchaseCost < otherBuildingPurchaseCost) {
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        public bool GetCanSpawnSpecialBuilding() {
            return spawnSpecialBuildings;
        }

        public void SetCanSpawnSpecialBuilding(bool canSpawn) {
            spawnSpecialBuildings = canSpawn;
            IPersistencyService persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
            persistencyService.SetBool(SPAWN_SPECIAL_BUILDINGS, spawnSpecialBuildings, false);
            persistencyService.PersistData();
        }

        /// <summary>
        /// Reads the persisted value, with a missing key treated as true, rather than the cached
        /// field, and stores the opposite in both places.
        /// </summary>
        public void ToggleSpawnSpecialBuildings() {
            IPersistencyService persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
            bool spawn = persistencyService.GetBool(SPAWN_SPECIAL_BUILDINGS, true);
            SetCanSpawnSpecialBuilding(!spawn);
        }

        /// <summary>
        /// Level is sampled before and after adding experience, so a level change fires
        /// OnPlayerLevelChangeHandler once with the real (1-based) levels. The write uses
        /// PersistSingleData, so it bypasses the "Stepfff" and dirty checks that PersistData
        /// applies.
        /// </summary>
        public void GainExperience(int expGain, WorldType type) {
            int oldLevel = GetRealPlayerLevel(type);

            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.IncreaseExperience(expGain, type);
            DataContext.SetCurrPlayerExperience(playerData.GetExperience(type), type);
            PersistSingleData<PlayerData>(PLAYER_DATA);

            // Once the world's experience passes 75 and its level is above 0, the notification
            // prompt flag is set and persisted, only once.
            if ((playerData.GetExperience(type) > 75) && GetPlayerLevel(type) > 0 && !GetIsAskForLocalNotification())
            {
                SetIsAskForLocalNotification(true);
            }

            int newLevel = GetRealPlayerLevel(type);
            if (oldLevel != newLevel) {
                OnPlayerLevelChangeHandler(oldLevel, newLevel, type);
            }

            int exp = playerData.GetExperience(type);
            // Each world shows the rate view once, when its experience first exceeds 5000.
            // HasRated is set only in memory and saved with the next player-data write.
            if (!playerData.NewWorldData[(int)type].HasRated) {
                if (exp > 5000)
                {
                    NavigationController.PushView("rate_us");
                    Debug.Log("------$$$$$ Show Rate "+type+" " + playerData.NewWorldData[(int)type].Exp);
                    playerData.NewWorldData[(int)type].HasRated = true;
                }
            }
            else
            {
                Debug.Log("------$$$$$ Show Rate " + type + " " + playerData.NewWorldData[(int)type].Exp);
            }

            // The starter pack trigger always looks at first-world experience, whatever world
            // gained it. The pack starts only when the crate tier is below TierThree, which relies
            // on the enum's numeric order.
            if (playerData.GetExperience(WorldType.First) > 400 && !GetIsShowStarterPack())
            {
                BetterCrateType betterCrateType = GetSingleData<PlayerData>(PLAYER_DATA).BetterCrateType;
                SetIsShowStarterPack(true);
                bool showStarter = (int) betterCrateType < (int)BetterCrateType.TierThree;
                if (showStarter)
                {
                    Game.Scripts.Controllers.StarterPackController.Instance.Start();
                }
            }
        }

        /// <summary>
        /// Must be called regularly by the owner; it performs the debounced write once the delay
        /// set by QueuePlayerDataWrite has passed.
        /// </summary>
        public void Update()
        {
            if (playerDataDirty && Time.time >= nextPlayerDataWriteTime)
            {
                PersistPlayerData();
                playerDataDirty = false;
            }
        }

        /// <summary>
        /// Schedules one write 0.5 seconds after the first change. Further calls while a write is
        /// pending do not push the deadline back, so a burst of changes produces a single write.
        /// </summary>
        private void QueuePlayerDataWrite()
        {
            if (playerDataDirty)
                return;

            playerDataDirty = true;
            nextPlayerDataWriteTime = Time.time + 0.5f; // 500ms later
        }

        /// <summary>
        /// Goes through PersistData, so it writes only when the record is dirty and the "Stepfff"
        /// flag is set.
        /// </summary>
        public void PersistPlayerData()
        {
            PlayerData playerData = GetSingleData<PlayerData>(DataProvider.PLAYER_DATA);
            PersistData(DataProvider.PLAYER_DATA, playerData);

        }


        /// <summary>
        /// The currency change is saved through the debounced queue rather than immediately; the
        /// data context is updated at once.
        /// </summary>
        public void AddSoftCurrency(double amount, WorldType type) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.IncreasePlayerCurrency(amount, type);
            
            QueuePlayerDataWrite();

            DataContext.SetCurrPlayerSoftCurrency(playerData.GetPlayerCurrency(type), type);
        }

        /// <summary>
        /// Same debounced path as AddSoftCurrency, but overwrites the balance instead of adding.
        /// </summary>
        public void SetPlayerSoftCurrency(double amount, WorldType type) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.SetPlayerCurrency(amount, type);

            QueuePlayerDataWrite();
            DataContext.SetCurrPlayerSoftCurrency(playerData.GetPlayerCurrency(type), type);
        }

        public double GetPlayerSoftCurrency(WorldType type) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            return playerData.GetPlayerCurrency(type);
        }

        public double GetPlayerHardCurrency() {
            return GetSingleData<PlayerData>(PLAYER_DATA).PlayerHardCurrency;
        }

        public DateTime GetPlayerMysteryBoxTime(WorldType worldType)
        {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            // The stored value is a tick count, rebuilt as a DateTime with unspecified kind.
            return new DateTime(playerData.NewWorldData[(int)worldType].MysteryBoxTime);
        }

        public void SetPlayerMysteryBoxTime(DateTime mysteryBoxTime, WorldType worldType)
        {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            // Stored as ticks and not persisted here; it is saved with the next player-data write.
            playerData.NewWorldData[(int)worldType].MysteryBoxTime = mysteryBoxTime.Ticks;
        }

        /// <summary>
        /// Refuses without changing anything when the balance is below amount, so spending exactly
        /// the balance is allowed. Otherwise it deducts through IncreasePlayerCurrency with a
        /// negative value and persists.
        /// </summary>
        public bool SpendGold(double amount, WorldType type) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            if (playerData.GetPlayerCurrency(type) < amount) {
                return false;
            }

            playerData.IncreasePlayerCurrency(-amount, type);
            DataContext.SetCurrPlayerSoftCurrency(playerData.GetPlayerCurrency(type), type);
            PersistData(PLAYER_DATA, playerData);
            return true;
        }

        public bool SpendHardCurrency(double amount) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            if (playerData.PlayerHardCurrency < amount) {
                return false;
            }

            playerData.PlayerHardCurrency -= amount;
            DataContext.SetCurrPlayerHardCurrency(playerData.PlayerHardCurrency);
            PersistData(PLAYER_DATA, playerData);
            return true;
        }

        /// <summary>
        /// Overwrites the gem balance. Unlike the debounced soft-currency path, it persists
        /// immediately and then updates the data context.
        /// </summary>
        public void SetPlayerHardCurrency(double amount) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.PlayerHardCurrency = amount;
            PersistData(PLAYER_DATA, playerData);
            DataContext.SetCurrPlayerHardCurrency(playerData.PlayerHardCurrency);
        }

        public void AddHardCurrency(double amount) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.PlayerHardCurrency += amount;
            PersistData(PLAYER_DATA, playerData);
            DataContext.SetCurrPlayerHardCurrency(playerData.PlayerHardCurrency);
        }

        public bool HasHardCurrency(double amount) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            if (playerData.PlayerHardCurrency < amount) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The defaults are 90 for level 6 and below and 60 above. For new users, the saved
        /// "ad_cooldown" group replaces the pair, and unknown or empty groups keep the defaults.
        /// The level check always uses the first world; for example, group "faster" at level 7
        /// returns 30.
        /// </summary>
        public float GetCoolDownTime()
        {
            WorldType worldType = WorldType.First;
            float normalCoolDown = 90;
            float faserCoolDown = 60;
            if (database.GetBool("isNewUser", false))
            {
                string abTestCooldown = database.GetString("ad_cooldown", string.Empty);
                Debug.Log("??????? coolddown ab test : "+ abTestCooldown);
                switch (abTestCooldown)
                {
                    case "control":
                        normalCoolDown = 90;
                        faserCoolDown = 60;
                        break;
                    case "slow":
                        normalCoolDown = 90;
                        faserCoolDown = 120;
                        break;
                    case "fast":
                        normalCoolDown = 60;
                        faserCoolDown = 60;
                        break;
                    case "faster":
                        normalCoolDown = 90;
                        faserCoolDown = 30;
                        break;
                    default:
                        normalCoolDown = 90;
                        faserCoolDown = 60;
                        break;
                }
            }

            if (GetPlayerLevel(worldType) > 6)
            {
                return faserCoolDown;
            }
            else
            {
                return normalCoolDown;
            }
        }

        /// <summary>
        /// Returns the first matching item's price, or 0 when the id is unknown.
        /// </summary>
        public double GetCostForShopItem(string itemId) {
            StoreData storeData = GetSingleData<StoreData>(STORE_ITEM_PATH);
            foreach (StoreItemData item in storeData.root) {
                if (item.id == itemId) {
                    return item.price;
                }
            }
            return 0;
        }

        public PriceCurrency GetItemCurrencyType(string itemId) {
            StoreData storeData = GetSingleData<StoreData>(STORE_ITEM_PATH);
            foreach (StoreItemData item in storeData.root) {
                if (item.id == itemId) {
                    return item.priceCurrency;
                }
            }
            return PriceCurrency.Unknown;
        }

        /// <summary>
        /// Only gem-priced items can pass. Items priced in any other currency, and unknown ids,
        /// return false.
        /// </summary>
        public bool CanPurchaseStoreItem(string itemId) {
            StoreData storeData = GetSingleData<StoreData>(STORE_ITEM_PATH);
            foreach (StoreItemData item in storeData.root) {
                if (item.id == itemId && item.priceCurrency == PriceCurrency.Gem) {
                    return HasHardCurrency(item.price);
                }
            }
            return false;
        }

        private bool IsUndiscoveredBuilding(string buildingId) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            // A null list counts as undiscovered.
            return (playerData.unlockedBuildingIds == null || !playerData.unlockedBuildingIds.Contains(buildingId));
        }

        /// <summary>
        /// Returns true only for a first unlock. It then saves the record and reports one Discover
        /// achievement step for the given world, so repeated calls for the same id report nothing.
        /// </summary>
        public bool AddUnlockedBuilding(string buildingId, WorldType worldType) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            if (IsUndiscoveredBuilding(buildingId)) {
                playerData.unlockedBuildingIds.Add(buildingId);
                playerData.IsDirty = true;
                PersistData(DataProvider.PLAYER_DATA, playerData);

                AchievementManager.Instance.Update(AchievementType.Discover, worldType, 1, "native");
                return true;
            }
            return false;
        }

        public bool IsBuildingUnlocked(string id) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            if (playerData.unlockedBuildingIds != null && playerData.unlockedBuildingIds.Count > 0) {
                return playerData.unlockedBuildingIds.Contains(id);
            }
            return false;
        }
        
        public BuildingVO GetBuildingById(string id) {
            BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            if (root != null) {
                foreach (BuildingVO building in root.buildingData) {
                    if (string.Equals(id, building.id)) {
                        return building;
                    }
                }
            }
            return null;
        }

        public bool CanPurchaseAnyBuilding()
        {
            // Compares against the active world's balance but checks every unlocked id in any
            // world. Costs of 0, including unknown ids, are skipped.
            double playerMoney = GetPlayerSoftCurrency(World.ActiveWorld);
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            foreach (string id in playerData.unlockedBuildingIds) {
                float cost = GetPurchaseCostOfBuildingId(id);
                if (cost > 0 && cost <= playerMoney) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first definition in table order that matches type, level and world, or null
        /// when none does.
        /// </summary>
        public BuildingVO GetBuildingDataByTypeAndLevel(BuildingType type, WorldType worldType, int level, bool isCrate = false) {
            BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            if (root != null) {
                foreach (BuildingVO building in root.buildingData) {
                    if ( building.buildingType == type && building.level == level && building.worldType == worldType) {
                        return building;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetBuildingDataByTypeAndLevel, but builds a new entity from the match.
        /// </summary>
        public Entitas.Entity GetBuildingByTypeAndLevel(BuildingType type, WorldType worldType, int level, bool isCrate = false) {
            BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            if (root != null) {
                foreach (BuildingVO building in root.buildingData) {
                    if ( building.buildingType == type && building.level == level && building.worldType == worldType ) {
                        return building.CreateEntity();
                    }
                }
            }

            return null;
        }

        public Entitas.Entity CreateBuildingFromPlayerData(PlayerBuilding playerBuilding) {
            // crate buildings has levels too, but we are storing crate id to determine levels,
            if (playerBuilding.IsCrate) {
                CrateVO crate = GetCrateDataById(playerBuilding.CrateId);
                if (crate != null) {
                    return crate.CrateEntityFromPlayerData(playerBuilding);
                } else {
                    return UpgradeDataFromOlderVersions(playerBuilding);
                }
            } else {
                BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
                if (root != null) {
                    foreach (BuildingVO building in root.buildingData) {
                        if (building.buildingType == playerBuilding.Type &&
                            building.level == playerBuilding.Level && building.worldType == playerBuilding.WorldType) {
                            return building.CreateEntityFromPlayerBuilding(playerBuilding);
                        }
                    }
                }
            }

            return null;
        }

        private Entitas.Entity UpgradeDataFromOlderVersions(PlayerBuilding playerBuilding) {
            VersionManager vm = new VersionManager();
            vm.Init();
            // Saves from before 1.2.0 stored no crate id. Mystery boxes map to the spawn or shop
            // id by their type, and plain crates map to the normal residential crate.
            if (vm.HasVersionLess("1.2.0")) {
                string crateId = string.Empty;
                if (playerBuilding.IsMysteryBox) {
                    crateId = playerBuilding.MysteryBoxType.Equals(PlayerBuilding.MysteryType.Spawn) ?
                        MYSTERY_BOX_SPAWN_ID : GIFT_BOX_SHOP_ID;
                } else if (playerBuilding.IsCrate) {
                    crateId = CRATE_NORMAL_RESIDENTIAL_ID;
                }
                CrateVO crate = GetCrateDataById(crateId);
                return crate.CrateEntityFromPlayerData(playerBuilding);
            }
            throw new UnityException(string.Format("Incompatibility error, data is not compatible with {0}", VersionManager.APP_VERSION));
        }

        public BuildingVO GetBuildingDataById(string id) {
            BuildingData data = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            // Returns null when no definition has the id.
            return data.buildingData.Find(o => o.id.Equals(id));
        }

        public List<BuildingVO> GetBuildingList() {
            BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            return root.buildingData;
        }

        /// <summary>
        /// Purchasable means a positive base cost, limited to the currently active world; the
        /// overload below takes the world explicitly.
        /// </summary>
        public List<BuildingVO> GetAllPurchasableBuildingsOfType(BuildingType type) {
            List<BuildingVO> allRelevantBuildings = new List<BuildingVO>();
            BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            if (root != null) {
                foreach (BuildingVO building in root.buildingData) {
                    if (building.buildingType == type && building.baseUpgradeCost > 0 && building.worldType == World.ActiveWorld) {
                        allRelevantBuildings.Add(building);
                    }
                }
            }

            return allRelevantBuildings;
        }

        public List<BuildingVO> GetAllPurchasableBuildingsOfType(BuildingType type, WorldType worldType) {
            List<BuildingVO> allRelevantBuildings = new List<BuildingVO>();
            BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            if (root != null) {
                foreach (BuildingVO building in root.buildingData) {
                    if (building.buildingType == type && building.baseUpgradeCost > 0 && building.worldType == worldType) {
                        allRelevantBuildings.Add(building);
                    }
                }
            }

            return allRelevantBuildings;
        }

        /// <summary>
        /// A building's purchase condition is the id of another building that must be unlocked. An
        /// unknown building or a null condition never matches, so the result is false.
        /// </summary>
        public bool HasMetPurchaseConditionForBuildingId(string buildingId) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            string unlockCondition = GetPurchaseUnlockConditionForBuildingId(buildingId);
            foreach (string id in playerData.unlockedBuildingIds) {
                if (id.Equals(unlockCondition)) {
                    return true;
                }
            }
            return false;
        }

        public string GetPurchaseUnlockConditionForBuildingId(string buildingId) {
            BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            if (root != null) {
                foreach (BuildingVO building in root.buildingData) {
                    if (building.id.Equals(buildingId)) {
                        return building.purchaseUnlockCondition;
                    }
                }
            }
            return null;
        }

        public List<BuildingVO> GetAllBuildingsOfType(BuildingType type) {
            List<BuildingVO> allRelevantBuildings = new List<BuildingVO>();
            BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            if (root != null) {
                foreach (BuildingVO building in root.buildingData) {
                    if (building.buildingType == type) {
                        allRelevantBuildings.Add(building);
                    }
                }
            }

            return allRelevantBuildings;
        }

        /// <summary>
        /// Returns 0 for an unknown id, which GetPurchaseCostOfBuildingId then treats as a free or
        /// unavailable building.
        /// </summary>
        public float GetBasePurchaseCostOfBuildingId(string id) {
            BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            if (root != null) {
                foreach (BuildingVO building in root.buildingData) {
                    if (building.id.Equals(id)) {
                        return building.baseUpgradeCost;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns -1 when the id is unknown.
        /// </summary>
        public int GetBuildingLevel(string id) {
            BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            if (root != null) {
                foreach (BuildingVO building in root.buildingData) {
                    if (building.id.Equals(id)) {
                        return building.level;
                    }
                }
            }

            return -1;
        }

        public float GetPercentageIncreasePerPurchase(string buildingId) {
            BuildingData root = GetSingleData<BuildingData>(BUILDING_DATA_PATH);
            if (root != null) {
                foreach (BuildingVO building in root.buildingData) {
                    if (building.id.Equals(buildingId)) {
                        return building.upgradeCostIncreasePerPurchase;
                    }
                }
            }
            return 0;
        }

        #region Progression data

        #region Cell availability data

        public bool IsCellUnlocked(int playerExp, int x, int y, string path) {
            return IsCellUnlocked(playerExp, new CityIntVector2(x, y), path);
        }

        /// <summary>
        /// Entries unlock cumulatively. A cell is open if any entry whose experience threshold is
        /// at or below playerExp lists it, whatever that entry's order in the table.
        /// </summary>
        public bool IsCellUnlocked(int playerExp, CityIntVector2 coordinates, string path) {
            List<PlayerProgressionData> list = GetSingleData<PlayerProgressionDataRoot>(path).playerProgressionData;
            foreach (PlayerProgressionData data in list) {
                if (data.exp <= playerExp) {
                    foreach (CityIntVector2 coord in data.availableCells) {
                        if (coord == coordinates) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Always reads the first world's table and collects cells from every reached entry, so a
        /// cell listed in more than one entry appears more than once.
        /// </summary>
        public List<CityIntVector2> GetUnlockedCellCoord(int playerExp) {
            List<CityIntVector2> allUnlockedCoords = new List<CityIntVector2>();
            List<PlayerProgressionData> list = GetSingleData<PlayerProgressionDataRoot>(PLAYER_PROGRESSION_DATA_PATH).playerProgressionData;
            foreach (PlayerProgressionData data in list) {
                if (data.exp <= playerExp) {
                    foreach (CityIntVector2 coord in data.availableCells) {
                        allUnlockedCoords.Add(coord);
                    }
                }
            }
            return allUnlockedCoords;
        }
        #endregion

        #region Camera/World settings

        /// <summary>
        /// Starts from the first entry and keeps the last entry in table order whose threshold is
        /// reached. With thresholds 0, 100 and 300 and an experience of 150, the second entry's
        /// size is returned. The table needs at least one entry.
        /// </summary>
        public float GetCameraSize(WorldType worldType) {
            string path = string.Empty;
            switch (worldType) {
                case WorldType.First:
                    path = PLAYER_PROGRESSION_DATA_PATH;
                    break;
                case WorldType.Second:
                    path = SECOND_PLAYER_PROGRESSION_DATA_PATH;
                    break;
                case WorldType.Third:
                    path = THIRD_PLAYER_PROGRESSION_DATA_PATH;
                    break;
            }
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            List<PlayerProgressionData> list = GetSingleData<PlayerProgressionDataRoot>(path).playerProgressionData;
            float cameraSize = list[0].cameraSize;
            foreach(PlayerProgressionData data in list) {
                if (data.exp <= playerData.GetExperience( worldType ) ) {
                    cameraSize = data.cameraSize;
                }
            }
            return cameraSize;
        }

        /// <summary>
        /// Same selection as GetCameraSize, applied to the vertical camera position.
        /// </summary>
        public float GetCameraYPosition( WorldType worldType) {
            string path = string.Empty;
            switch (worldType) {
                case WorldType.First:
                    path = PLAYER_PROGRESSION_DATA_PATH;
                    break;
                case WorldType.Second:
                    path = SECOND_PLAYER_PROGRESSION_DATA_PATH;
                    break;
                case WorldType.Third:
                    path = THIRD_PLAYER_PROGRESSION_DATA_PATH;
                    break;
            }
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            List<PlayerProgressionData> list = GetSingleData<PlayerProgressionDataRoot>(path).playerProgressionData;
            float cameraYPosition = list[0].cameraYPosition;
            foreach(PlayerProgressionData data in list) {
                if (data.exp <= playerData.GetExperience(worldType) ) {
                    cameraYPosition = data.cameraYPosition;
                }
            }
            return cameraYPosition;
        }

        /// <summary>
        /// Same selection as GetCameraSize, applied to the horizontal camera position.
        /// </summary>
        public float GetCameraXPosition(WorldType worldType) {
            string path = string.Empty;
            switch (worldType) {
                case WorldType.First:
                    path = PLAYER_PROGRESSION_DATA_PATH;
                    break;
                case WorldType.Second:
                    path = SECOND_PLAYER_PROGRESSION_DATA_PATH;
                    break;
                case WorldType.Third:
                    path = THIRD_PLAYER_PROGRESSION_DATA_PATH;
                    break;
            }
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            List<PlayerProgressionData> list = GetSingleData<PlayerProgressionDataRoot>(path).playerProgressionData;
            float cameraXPosition = list[0].cameraXPosition;
            foreach(PlayerProgressionData data in list) {
                if (data.exp <= playerData.GetExperience(worldType) ) {
                    cameraXPosition = data.cameraXPosition;
                }
            }
            return cameraXPosition;
        }

        #endregion

        /// <summary>
        /// Uses the progression table named in the world's own data. It returns the level of the
        /// last entry in table order whose threshold is reached, or 0 when none is. The result is
        /// 0-based; GetRealPlayerLevel adds one.
        /// </summary>
        public int GetPlayerLevel(WorldType type) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            string path = playerData.NewWorldData[(int)type].ProgressionPath;
            List<PlayerProgressionData> list = GetSingleData<PlayerProgressionDataRoot>(path).playerProgressionData;
            int presetlevel = 0;
            foreach (PlayerProgressionData data in list) {
                if (data.exp <= playerData.GetExperience(type)) {
                    presetlevel = data.level;
                }
            }
            return presetlevel;
        }

        public int GetRealPlayerLevel(WorldType type) {
            return GetPlayerLevel(type) + 1;
        }

        /// <summary>
        /// Compares against the level of the last table entry, so the table is expected to end with
        /// its highest level.
        /// </summary>
        public bool HasReachedMaxLevel(WorldType type) {
            int playerLevel = GetPlayerLevel(type);
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            string path = playerData.NewWorldData[(int)type].ProgressionPath;
            List<PlayerProgressionData> list = GetSingleData<PlayerProgressionDataRoot>(path).playerProgressionData;
            return playerLevel == list[list.Count - 1].level;
        }

        /// <summary>
        /// Returns the threshold of the last entry with that level, or -1 when no entry has it. The
        /// level is compared against the table's own level field, not against GetRealPlayerLevel.
        /// </summary>
        public int GetExperienceRequired(int level, WorldType worldType) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            string path = playerData.NewWorldData[(int)worldType].ProgressionPath;
            List<PlayerProgressionData> list = GetSingleData<PlayerProgressionDataRoot>(path).playerProgressionData;
            int exp = -1;
            foreach (PlayerProgressionData data in list) {
                if (data.level == level) {
                    exp = data.exp;
                }
            }
            return exp;
        }

        #endregion

        #region Audio

        public AudioEventMapData GetAudioEventMap() {
            return GetSingleData<AudioEventMapData>(AUDIO_EVENT_PATH);
        }

        #endregion

        #region Mystery boxes

        /// <summary>
        /// Compares the crate's unlock level with the 0-based level from GetPlayerLevel. An unknown
        /// crate id returns false.
        /// </summary>
        public bool HasUnlockedMysteryBox(string crateId, WorldType worldType) {
            int playerLevel = GetPlayerLevel(worldType);
            List<MysteryBoxData> list = GetSingleData<MysteryBoxDataRoot>(MYSTERY_BOX).mysteryBoxData;
            foreach (MysteryBoxData data in list) {
                if (data.crateId.Equals(crateId)) {
                    return (data.unlockLevel <= playerLevel);
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the last weight entry in table order for this crate whose result building has its
        /// purchase condition met. It uses the active world's table, not a passed world.
        /// </summary>
        public bool IsChosenMaxBuildingFromMysteryBox(string crateId, string buildingId) {
            string path = string.Empty;
            switch (World.ActiveWorld) {
                case WorldType.First:
                    path = MYSTERY_WEIGHTS;
                    break;
                case WorldType.Second:
                    path = MYSTERY_WEIGHTS2;
                    break;
                case WorldType.Third:
                    path = MYSTERY_WEIGHTS3;
                    break;
            }
            List<MysteryWeightData> list = GetSingleData<MysteryWeightDataRoot>(path).mysteryWeightData;
            string maxId = string.Empty;
            foreach (MysteryWeightData data in list) {
                if (data.crateId.Equals(crateId) && HasMetPurchaseConditionForBuildingId(data.resultId)) {
                    maxId = data.resultId;
                }
            }

            return string.Equals(maxId, buildingId);
        }

        /// <summary>
        /// The chance is a percentage against an integer from 0 to 99. A chance of 10 succeeds for
        /// 10 of the 100 values. The 75 booster's chance3 takes priority over chance2; otherwise
        /// the base chance is used.
        /// </summary>
        public bool RollForMysteryBox(string crateId, WorldType worldType) {
            if (HasUnlockedMysteryBox(crateId, worldType)) {
                List<MysteryBoxData> list = GetSingleData<MysteryBoxDataRoot>(MYSTERY_BOX).mysteryBoxData;
                foreach (MysteryBoxData data in list) {
                    if (data.crateId.Equals(crateId)) {
                        int rng = UnityEngine.Random.Range(0, 100);
                        if (HasPurchasedMoreMystery75())
                        {
                            return rng < data.chance3;
                        }
                        if (HasPurchasedMoreMystery())
                        {
                            return rng < data.chance2;
                        }
                        return rng < data.chance;
                        
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The weight table comes from World.ActiveWorld, not from the worldType argument. With no
        /// previous building, every entry whose condition is met is eligible. Otherwise only
        /// entries after the previous building's entry in table order are eligible, so a respin can
        /// only move to later results.
        /// </summary>
        public string ChooseRandomBuildingFromMysteryBox(string crateId, string previousBuildingId, WorldType worldType) {
            string path = string.Empty;
            switch (World.ActiveWorld) {
                case WorldType.First:
                    path = MYSTERY_WEIGHTS;
                    break;
                case WorldType.Second:
                    path = MYSTERY_WEIGHTS2;
                    break;
                case WorldType.Third:
                    path = MYSTERY_WEIGHTS3;
                    break;
            }
            List<MysteryWeightData> list = GetSingleData<MysteryWeightDataRoot>(path).mysteryWeightData;
            List<MysteryWeightData> resultList = new List<MysteryWeightData>();
            bool isValid = string.IsNullOrEmpty(previousBuildingId);
            for (int i = 0; i < list.Count; i += 1) {
                MysteryWeightData data = list[i];
                if (data.crateId.Equals(crateId)) {
                    if (isValid && HasMetPurchaseConditionForBuildingId(data.resultId)) {
                        resultList.Add(data);
                    } else if (String.Equals(previousBuildingId, data.resultId)) {
                        isValid = true;
                    }
                }

            }

            // Weighted pick, for example weights 2, 3 and 5 give a total of 10. A roll of 4.2
            // passes the running sums 2 and 5 and returns the second entry. An empty candidate
            // list returns an empty string.
            float totalWeight = 0;
            foreach (MysteryWeightData data in resultList) {
                totalWeight += data.weight;
            }
            float crateRandom = UnityEngine.Random.Range(0f, totalWeight);
            totalWeight = 0;
            foreach (MysteryWeightData data in resultList) {
                totalWeight += data.weight;
                if (totalWeight > crateRandom) {
                    return data.resultId;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the prefab path of the first box definition, or an empty string when there are
        /// none.
        /// </summary>
        public string GetMysteryBoxPrefabPath() {
            List<MysteryBoxData> list = GetSingleData<MysteryBoxDataRoot>(MYSTERY_BOX).mysteryBoxData;
            foreach (MysteryBoxData data in list) {
                return data.prefabPath;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns -1 when the crate id is unknown.
        /// </summary>
        public int GetMysteryBoxRespinCost(string crateId) {
            List<MysteryBoxData> list = GetSingleData<MysteryBoxDataRoot>(MYSTERY_BOX).mysteryBoxData;
            foreach (MysteryBoxData data in list) {
                if (data.crateId.Equals(crateId)) {
                    return data.respinCost;
                }
            }

            return -1;
        }

        public int GetMysteryBoxShopCost() {
            List<MysteryBoxData> list = GetSingleData<MysteryBoxDataRoot>(MYSTERY_BOX).mysteryBoxData;
            foreach (MysteryBoxData data in list)
            {
                if (data.crateId.Equals(GIFT_BOX_SHOP_ID))
                {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Matches with ==, which compares string contents, and returns null when nothing matches.
        /// </summary>
        public MysteryBoxData GetMysteryBoxDataOfType(string crateId) {
            List<MysteryBoxData> list = GetSingleData<MysteryBoxDataRoot>(MYSTERY_BOX).mysteryBoxData;
            foreach (MysteryBoxData data in list) {
                if (data.crateId == crateId) {
                    return data;
                }
            }
            return null;
        }

        #endregion

        #region Boosters

        /// <summary>
        /// Requires both drop boosters, both mystery boosters and any crate tier other than None.
        /// </summary>
        public bool HasPurchasedAllBoosters()
        {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            if (playerData.PurchasedDropIncreaseBooster && playerData.PurchasedDropIncrease4XBooster &&
                playerData.BetterCrateType != BetterCrateType.None && playerData.PurchasedMoreMysteryBooster && playerData.PurchasedMoreMysteryBooster75)
            {
                return true;
            }
            return false;
        }

        public bool HasPurchasedDropIncrease() {
            return GetSingleData<PlayerData>(PLAYER_DATA).PurchasedDropIncreaseBooster;
        }

        public bool HasPurchasedDropIncrease4X()
        {
            return GetSingleData<PlayerData>(PLAYER_DATA).PurchasedDropIncrease4XBooster;
        }

        /// <summary>
        /// None of these booster setters persist; the flags are saved with the next player-data
        /// write.
        /// </summary>
        public void SetPurchasedDropIncrease(bool value) {
            GetSingleData<PlayerData>(PLAYER_DATA).PurchasedDropIncreaseBooster = value;
        }

        /// <summary>
        /// Setting the 4X booster also grants the plain drop booster and refreshes the starter pack
        /// button state.
        /// </summary>
        public void SetPurchasedDropIncrease4X(bool value)
        {
            GetSingleData<PlayerData>(PLAYER_DATA).PurchasedDropIncrease4XBooster = value;
            if (value)
            {
                GetSingleData<PlayerData>(PLAYER_DATA).PurchasedDropIncreaseBooster = true;
                DataContext.UpdateStarterpackButtonActive();
            }
        }

        public bool HasPurchasedMoreMystery() {
            return GetSingleData<PlayerData>(PLAYER_DATA).PurchasedMoreMysteryBooster;
        }

        public bool HasPurchasedMoreMystery75()
        {
            return GetSingleData<PlayerData>(PLAYER_DATA).PurchasedMoreMysteryBooster75;
        }


        /// <summary>
        /// Setting the 75 booster also grants the plain mystery booster, matching the priority
        /// order used in RollForMysteryBox.
        /// </summary>
        public void SetPurchasedMoreMystery75(bool value)
        {
            GetSingleData<PlayerData>(PLAYER_DATA).PurchasedMoreMysteryBooster75 = value;
            if (value)
            {
                GetSingleData<PlayerData>(PLAYER_DATA).PurchasedMoreMysteryBooster = true;
                DataContext.UpdateStarterpackButtonActive();
            }
        }

        public bool HasPurchasedAllStarterpack() {
            PlayerData data = GetSingleData<PlayerData>(PLAYER_DATA);
            return data.PurchasedStarterpack && data.PurchasedCityPack && data.PurchasedMayorOffer;
        }

        public bool HasPurchasedStarterpack() {
            return GetSingleData<PlayerData>(PLAYER_DATA).PurchasedStarterpack;
        }

        /// <summary>
        /// The state change happens only on the false → true transition, which is why the old value
        /// is read before it is overwritten.
        /// </summary>
        public void SetPurchasedStarterpack(bool value) {
            if (value && !GetSingleData<PlayerData>(PLAYER_DATA).PurchasedStarterpack)
            {
                GetSingleData<PlayerData>(PLAYER_DATA).StarterPackData.State = Game.Scripts.Controllers.StarterPackState.LastChanceCooldown;
            }
            GetSingleData<PlayerData>(PLAYER_DATA).PurchasedStarterpack = value;
        }

        public bool HasPurchasedCityPack() {
            return GetSingleData<PlayerData>(PLAYER_DATA).PurchasedCityPack;
        }

        public void SetPurchasedCityPack(bool value) {
            GetSingleData<PlayerData>(PLAYER_DATA).PurchasedCityPack = value;
        }

        public bool HasPurchasedMayorOffer() {
            return GetSingleData<PlayerData>(PLAYER_DATA).PurchasedMayorOffer;
        }

        public void SetPurchasedMayorOffer(bool value) {
            GetSingleData<PlayerData>(PLAYER_DATA).PurchasedMayorOffer = value;
        }

        /// <summary>
        /// Tier checks use exact equality, so a player on TierThree does not count as having
        /// TierTwo.
        /// </summary>
        public bool HasPurchasedTierTwoBetterCratesIncrease() {
            return GetSingleData<PlayerData>(PLAYER_DATA).BetterCrateType == BetterCrateType.TierTwo;
        }

        public bool HasPurchasedTierThreeBetterCratesIncrease() {
            return GetSingleData<PlayerData>(PLAYER_DATA).BetterCrateType == BetterCrateType.TierThree;
        }

        public bool HasPurchasedTierFourBetterCratesIncrease()
        {
            return GetSingleData<PlayerData>(PLAYER_DATA).BetterCrateType == BetterCrateType.TierFour;
        }

        public bool HasPurchasedTierFiveBetterCratesIncrease()
        {
            return GetSingleData<PlayerData>(PLAYER_DATA).BetterCrateType == BetterCrateType.TierFive;
        }

        public bool HasPurchasedTierSixBetterCratesIncrease()
        {
            return GetSingleData<PlayerData>(PLAYER_DATA).BetterCrateType == BetterCrateType.TierSix;
        }

        public bool HasPurchasedTierSevenBetterCratesIncrease()
        {
            return GetSingleData<PlayerData>(PLAYER_DATA).BetterCrateType == BetterCrateType.TierSeven;
        }

        #endregion

        #region Crates

        /// <summary>
        /// Returns the first crate in table order whose building type matches.
        /// </summary>
        public CrateVO GetCrateDataForBuildingType(BuildingVO buildingData) {
            CrateData data = GetSingleData<CrateData>(CRATE_DATA_PATH);
            foreach (CrateVO crate in data.root) {
                if (crate.buildingType == buildingData.buildingType) {
                    return crate;
                }
            }
            return null;
        }

        /// <summary>
        /// Null or empty ids return null without a table lookup.
        /// </summary>
        public CrateVO GetCrateDataById(string id) {
            if (string.IsNullOrEmpty(id)) {
                return null;
            }
            CrateData data = GetSingleData<CrateData>(CRATE_DATA_PATH);
            foreach (CrateVO crate in data.root) {
                if (String.Equals(crate.id, id)) {
                    return crate;
                }
            }
            return null;
        }

        #endregion

        #region Local notification

        /// <summary>
        /// The notification and starter pack setters persist through PersistData, so the dirty and
        /// "Stepfff" checks apply.
        /// </summary>
        public void SetLocalNotificationsEnabled(bool enabled) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.LocalNotifications = enabled;
            PersistData(PLAYER_DATA, playerData);
        }

        public bool GetLocalNotificationsEnabled() {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            return playerData.LocalNotifications;
        }

        public void SetIsAskForLocalNotification(bool enabled) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.IsAskForLocalNotification = enabled;
            PersistData(PLAYER_DATA, playerData);
        }

        public bool GetIsAskForLocalNotification() {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            return playerData.IsAskForLocalNotification;
        }

        public bool GetIsShowStarterPack()
        {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            return playerData.IsShowStarterpack;
        }

        public void SetIsShowStarterPack(bool enabled)
        {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.IsShowStarterpack = enabled;
            PersistData(PLAYER_DATA, playerData);
        }

        public bool GetIsStarterPackActive()
        {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            return playerData.IsStarterpackActive;
        }

        public void SetIsStarterpackActive(bool enabled)
        {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.IsStarterpackActive = enabled;
            PersistData(PLAYER_DATA, playerData);
        }

        #endregion

        #region Event & dev tools

        /// <summary>
        /// Each newly unlocked building is saved and reported as a Discover achievement for its own
        /// world. The final PersistData writes only if the record is still dirty.
        /// </summary>
        public void UnlockAllBuildingsOfType(BuildingType type) {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            List<BuildingVO> allBuildingOfType = GetAllBuildingsOfType(type);
            foreach (var building in allBuildingOfType) {
                AddUnlockedBuilding(building.id, building.worldType);
            }

            PersistData(PLAYER_DATA, playerData);
        }

        /// <summary>
        /// Walks the enum values 0 to BuildingType.Max - 1 and casts each one back to the enum.
        /// </summary>
        public void UnlockAllBuildingsOfAllTypes() {
            for (int i = 0; i < (int)BuildingType.Max; i++) {
                UnlockAllBuildingsOfType((BuildingType)i);
            }
        }

        /// <summary>
        /// Wipes the backend store and PlayerPrefs, but leaves the in-memory tables and player
        /// record as they are.
        /// </summary>
        public void ClearPlayerData() {
            database.DeleteAll();
            database.PersistData();

            PlayerPrefs.DeleteAll();
        }

        #endregion

        #region Gift

        /// <summary>
        /// Set only in memory; it is saved with the next player-data write.
        /// </summary>
        public void SetPlayerRewardedVideoFlag() {
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            playerData.HasGiftBefore = true;
        }

        #endregion

        #region Level up

        /// <summary>
        /// Levels here are the 1-based real levels from GainExperience. Subscribers are notified
        /// first, then leaving level 1 in the second world enables the rewarded crate timer, and in
        /// the third world enables double gold production.
        /// </summary>
        public virtual void OnPlayerLevelChangeHandler(int oldLevel, int level, WorldType worldtype) {
            if (PlayerLevelChangeHandler != null)
            {
                PlayerLevelChangeHandler(oldLevel, level, worldtype);
            }

            if (worldtype == WorldType.Second && oldLevel == 1)
            {
                DataContext.UpdateCrateTimerRewardedActive(true);
            }

            if (worldtype == WorldType.Third && oldLevel == 1) {
                DataContext.UpdateDoubleGoldProductionActive(true, WorldType.Third);
            }
        }

        public event PlayerLevelChangeHandler PlayerLevelChangeHandler;

        #endregion

        #region DEV tools

        public void EnableRemoveAds() {
            // Stores the flag in the backend and hides the current banner; IsRemoveAds reads the
            // same key.
            database.SetBool("RemoveAds", true, false);
            CityMergeServices.GetAdManager().HideBanner();
        }

        public bool IsRemoveAds() {
            return database.GetBool("RemoveAds", false);
        }

        #endregion

        /// <summary>
        /// Stored directly in the backend as a float under its own key rather than in the player
        /// record. A missing key reads as 0.
        /// </summary>
        public float GetFasterCrateRemainingTime() {
            return database.GetFloat("fasterCratesRemainingTime", 0);
        }

        public void SaveFasterCrateRemainingTime( float value ) {
            database.SetFloat("fasterCratesRemainingTime", value, false);
        }

        /// <summary>
        /// Highest level among unlocked buildings belonging to the given world, or 0 when none
        /// belong to it.
        /// </summary>
        public int GetActiveMaxBuildingLevel(WorldType worldType) {
            int maxLevel = 0;
            PlayerData playerData = GetSingleData<PlayerData>(PLAYER_DATA);
            foreach (string id in playerData.unlockedBuildingIds) {
                BuildingVO data = GetBuildingDataById(id);
                int buildingLevel = data.level;
                if (buildingLevel > maxLevel && data.worldType == worldType) {
                    maxLevel = buildingLevel;
                }
            }
            return maxLevel;
        }

        /// <summary>
        /// Searches every world's buildings and updates only the first one with that entity id. The
        /// change stays in memory until the next player-data write.
        /// </summary>
        public void UpdateDataGridPositions(int id, int x, int y) {
            PlayerData data = GetSingleData<PlayerData>(PLAYER_DATA);
            foreach (PlayerNewWorldData playerNewWorldData in data.NewWorldData) {
                foreach (PlayerBuilding playerBuilding in playerNewWorldData.Buildings) {
                    if (playerBuilding.EntityId == id) {
                        playerBuilding.GridPosition = new CityIntVector2(x, y);
                        return;
                    }

                }
            }
        }

        public PlayerBuilding GetPlayerBuilding(string buildingId, WorldType worldType) {
            PlayerData data = GetSingleData<PlayerData>(PLAYER_DATA);
            List<PlayerBuilding> playerBuildings = data.NewWorldData[(int)worldType].Buildings;
            // Returns the first building in that world with the id, or null.
            return playerBuildings.FirstOrDefault(pb => pb.BuildingId == buildingId);
        }

        public void SetTownSwitchBonus(WorldType type, bool value)
        {
            PlayerData playerData = GetSingleData<PlayerData>(DataProvider.PLAYER_DATA);
            // Saved immediately through PersistPlayerData, which still applies the dirty and
            // "Stepfff" checks.
            playerData.NewWorldData[(int)type].HasTownSwitchBonus = value;
            PersistPlayerData();
        }

        #endregion
    }
}
