/*
 * Holds the whole save game and keeps one IsDirty flag that tells whether anything changed since
 * it was loaded or last marked clean. Per-world values live in NewWorldData, indexed by the
 * integer value of WorldType, and most PlayerData accessors forward to that entry. Parts of the
 * save derive from PlayerDataNode, whose Set raises PropertyChanged; PlayerData attaches its
 * ProperyChanged handler to each part through Watch, so a change anywhere sets IsDirty.
 * PlayerData's own fields skip the event and set IsDirty directly. After JSON loading,
 * OnDeserialized reattaches the handler to every loaded part and clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using Game.Scripts.Data.GAchievement;
using Newtonsoft.Json;
using UnityEngine;

namespace BrataRen.CityMerge.Data
{
    /// <summary>A part of the save that raises PropertyChanged when one of its values changes.</summary>
    public abstract class PlayerDataNode : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged only when EqualityComparer&lt;T&gt;.Default
        /// sees a difference, so writing the same value again makes no event. For reference types
        /// such as List this is reference equality, so a new list with equal items still counts as
        /// a change.
        /// </summary>
        protected void Set<T>(ref T field, T value, string propertyName) {
            if (EqualityComparer<T>.Default.Equals(field, value)) {
                return;
            }
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName) {
            // Copying the delegate to a local means the null check and the call see the same set
            // of listeners even if one is removed in between.
            var handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>The whole save game: one PlayerNewWorldData per world plus the shared flags and offers.</summary>
    public class PlayerData
    {
        /// <summary>
        /// Smallest change of PrestigeBonus that PlayerNewWorldData treats as a new value when
        /// deciding whether to copy the current value into OldPrestigeBonus.
        /// </summary>
        public const double Tolerance = 0.0001;

        /// <summary>
        /// Backing field of IsDirty; the property is marked JsonIgnore, and OnDeserialized resets
        /// the flag to false after loading.
        /// </summary>
        private bool isDirty;
        [SerializeField] private double playerHardCurrency;
        [SerializeField] private BetterCrateType betterCrateType = BetterCrateType.Normal;
        [SerializeField] private bool purchasedBetterCratesBooster;
        [SerializeField] private double totalThirdWorldCurrency;
        [SerializeField] private bool isLastWinterData;
        [SerializeField] private WinterChestData winterChestData;
        [SerializeField] private StarterPackData starterPackData;
        [SerializeField] private WinterBadgeData winterBadgeData;
        [SerializeField] private WinterEventData winterEventData;
        [SerializeField] private bool purchasedDropIncreaseBooster;
        [SerializeField] private bool purchasedDropIncrease4XBooster;
        [SerializeField] private bool purchasedMoreMysteryBooster;
        [SerializeField] private bool purchasedMoreMysteryBooster75;
        [SerializeField] private bool purchasedStarterpack;
        [SerializeField] private bool purchasedCityPack;
        [SerializeField] private bool purchasedMayorOffer;
        [SerializeField] private bool localNotifications = true;
        [SerializeField] private bool isAskForLocalNotification;
        [SerializeField] private bool isShowStarterpack;
        [SerializeField] private bool isStarterpackActive;
        [SerializeField] private bool hasGiftBefore;
        [SerializeField] private bool audioEnabled = true;
        [SerializeField] private bool musicEnabled = true;
        [SerializeField] private int prestigeTutorial;
        [SerializeField] private long partyEndTime;

        public PlayerData() {
            // Subscribing here means achievements added before any load are watched and mark the
            // save dirty too.
            Achievements.CollectionChanged += OnAchievementsChanged;
        }

        /// <summary>Raised with the winter total whenever winter coins are earned.</summary>
        public event CurrencyChanged CurrencyChangedEvent;

        [JsonIgnore]
        public bool IsDirty {
            get { return isDirty; }
            set { isDirty = value; }
        }

        /// <summary>
        /// Read and written at index (int)worldType; every world accessor below expects an entry at
        /// that index, otherwise the List indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public List<PlayerNewWorldData> NewWorldData = new List<PlayerNewWorldData>();

        // One-world saves (before Sunset and Winter); DataProvider moves them into NewWorldData[0].
        public double PlayerSoftCurrency;
        public int Experience;
        public List<PlayerBuilding> playerBuildings = new List<PlayerBuilding>();
        public long MysteryBoxTime;
        public int RewardedState;
        public long RewardedVideoTime;

        public List<string> unlockedBuildingIds = new List<string>();
        public Dictionary<string, int> buildingPurchaseCount = new Dictionary<string, int>();
        public ObservableCollection<PlayerAchievementData> Achievements = new ObservableCollection<PlayerAchievementData>();

        /// <summary>
        /// Each setter goes through the private Set, which marks the save dirty only when the value
        /// really changes; node-typed properties such as WinterChestData use SetNode instead, so
        /// the dirty handler follows the new object.
        /// </summary>
        public double PlayerHardCurrency { get { return playerHardCurrency; } set { Set(ref playerHardCurrency, value); } }
        public BetterCrateType BetterCrateType { get { return betterCrateType; } set { Set(ref betterCrateType, value); } }
        public bool PurchasedBetterCratesBooster { get { return purchasedBetterCratesBooster; } set { Set(ref purchasedBetterCratesBooster, value); } }
        public double TotalThirdWorldCurrency { get { return totalThirdWorldCurrency; } set { Set(ref totalThirdWorldCurrency, value); } }
        public bool IsLastWinterData { get { return isLastWinterData; } set { Set(ref isLastWinterData, value); } }
        public WinterChestData WinterChestData { get { return winterChestData; } set { SetNode(ref winterChestData, value); } }
        public StarterPackData StarterPackData { get { return starterPackData; } set { SetNode(ref starterPackData, value); } }
        public WinterBadgeData WinterBadgeData { get { return winterBadgeData; } set { SetNode(ref winterBadgeData, value); } }
        public WinterEventData WinterEventData { get { return winterEventData; } set { SetNode(ref winterEventData, value); } }
        public bool PurchasedDropIncreaseBooster { get { return purchasedDropIncreaseBooster; } set { Set(ref purchasedDropIncreaseBooster, value); } }
        public bool PurchasedDropIncrease4XBooster { get { return purchasedDropIncrease4XBooster; } set { Set(ref purchasedDropIncrease4XBooster, value); } }
        public bool PurchasedMoreMysteryBooster { get { return purchasedMoreMysteryBooster; } set { Set(ref purchasedMoreMysteryBooster, value); } }
        public bool PurchasedMoreMysteryBooster75 { get { return purchasedMoreMysteryBooster75; } set { Set(ref purchasedMoreMysteryBooster75, value); } }
        public bool PurchasedStarterpack { get { return purchasedStarterpack; } set { Set(ref purchasedStarterpack, value); } }
        public bool PurchasedCityPack { get { return purchasedCityPack; } set { Set(ref purchasedCityPack, value); } }
        public bool PurchasedMayorOffer { get { return purchasedMayorOffer; } set { Set(ref purchasedMayorOffer, value); } }
        public bool LocalNotifications { get { return localNotifications; } set { Set(ref localNotifications, value); } }
        public bool IsAskForLocalNotification { get { return isAskForLocalNotification; } set { Set(ref isAskForLocalNotification, value); } }
        public bool IsShowStarterpack { get { return isShowStarterpack; } set { Set(ref isShowStarterpack, value); } }
        public bool IsStarterpackActive { get { return isStarterpackActive; } set { Set(ref isStarterpackActive, value); } }
        public bool HasGiftBefore { get { return hasGiftBefore; } set { Set(ref hasGiftBefore, value); } }
        public bool AudioEnabled { get { return audioEnabled; } set { Set(ref audioEnabled, value); } }
        public bool MusicEnabled { get { return musicEnabled; } set { Set(ref musicEnabled, value); } }
        public int PrestigeTutorial { get { return prestigeTutorial; } set { Set(ref prestigeTutorial, value); } }
        public long PartyEndTime { get { return partyEndTime; } set { Set(ref partyEndTime, value); } }

        /// <summary>Handler for the PropertyChanged events of the parts of the save: any change makes the save dirty.</summary>
        public void ProperyChanged(object sender, PropertyChangedEventArgs e) {
            IsDirty = true;
        }

        public int GetExperience(WorldType worldType) {
            return NewWorldData[(int)worldType].Exp;
        }

        public void IncreaseExperience(int exp, WorldType worldType) {
            NewWorldData[(int)worldType].Exp += exp;
        }

        public double GetPlayerCurrency(WorldType worldType) {
            return NewWorldData[(int)worldType].Currency;
        }

        /// <summary>
        /// Adds to the world's currency, and a negative amount spends it. Only a positive amount in
        /// the Third world also grows TotalThirdWorldCurrency and raises CurrencyChangedEvent with
        /// the new total, so spending never lowers that total. Example: total 200, earning 50 in
        /// Third gives 250 and the event carries 250; spending 30 lowers the world currency by 30
        /// while the total stays 250.
        /// </summary>
        public void IncreasePlayerCurrency(double amount, WorldType worldType) {
            NewWorldData[(int)worldType].Currency += amount;
            if (worldType == WorldType.Third && amount > 0) {
                TotalThirdWorldCurrency += amount;
                if (CurrencyChangedEvent != null) {
                    CurrencyChangedEvent(worldType, TotalThirdWorldCurrency);
                }
            }
        }

        /// <summary>
        /// Overwrites the world's currency without touching TotalThirdWorldCurrency or raising
        /// CurrencyChangedEvent, unlike IncreasePlayerCurrency.
        /// </summary>
        public void SetPlayerCurrency(double amount, WorldType worldType) {
            NewWorldData[(int)worldType].Currency = amount;
        }

        public long GetExtraDoubleGoldTime(WorldType worldType) {
            return NewWorldData[(int)worldType].ExtraDoubleGoldTime;
        }

        public void SetExtraDoubleGoldTime(WorldType worldType, long ticks) {
            NewWorldData[(int)worldType].ExtraDoubleGoldTime = ticks;
        }

        public bool HasMaxLevelBuilding(WorldType worldType) {
            // Crates are excluded through IsCrate even if they carry the IsMaxLevel flag.
            return NewWorldData[(int)worldType].Buildings.Any(b => b.IsMaxLevel && !b.IsCrate);
        }

        /// <summary>Saves a building or crate entity of the grid into its world.</summary>
        public void AddPlayerBuilding(Entitas.Entity entity) {
            var building = new PlayerBuilding();
            // Entities without a view component are saved with EntityId -1, and those without a
            // world component go to the First world.
            building.EntityId = entity.hasView ? entity.view.entityId : -1;
            building.WorldType = entity.hasWorld ? entity.world.WorldType : WorldType.First;
            if (entity.hasGrid) {
                building.GridPosition = entity.grid.gridPosition;
            }

            // Crates keep their crate id and, when the crate carries building data, that
            // building's type, level and id; without data those three stay at their defaults. A
            // crate whose id equals GIFT_BOX_SHOP_ID is typed Shop, every other crate Spawn.
            if (entity.hasCrate) {
                BuildingVO data = entity.crate.buildingData;
                building.IsCrate = true;
                building.CrateId = entity.crate.crateId;
                building.IsMysteryBox = entity.hasMysteryBox;
                building.MysteryBoxType = entity.crate.crateId == DataProvider.GIFT_BOX_SHOP_ID ? PlayerBuilding.MysteryType.Shop : PlayerBuilding.MysteryType.Spawn;
                if (data != null) {
                    building.Type = data.buildingType;
                    building.Level = data.level;
                    building.BuildingId = data.id;
                }
            } else {
                // Non-crate entities are read through entity.building with no has-check, so they
                // are expected to carry that component.
                building.Type = entity.building.buildingType;
                building.Level = entity.building.level;
                building.BuildingId = entity.building.id;
                if (entity.hasSoftCurrencyGenerator) {
                    // Seconds left until the generator's next spawn, measured against Time.time
                    // and clamped at zero: a next spawn at 105.5 with Time.time at 100 gives 5.5,
                    // and an overdue one gives 0.
                    building.CurrGenSpawnTimeRemaining = Mathf.Max(0f, entity.softCurrencyGenerator.nextSoftCurrGenTime - Time.time);
                }
                if (entity.hasPartyHouse) {
                    building.HavingFun = entity.partyHouse.HavingFun;
                }
                if (entity.hasFrozenHouse) {
                    building.FreezeCooldown = entity.frozenHouse.CoolDownTime;
                    building.FreezeBegin = entity.frozenHouse.BeginTime;
                    building.FreezeEnd = entity.frozenHouse.EndTime;
                }
                // IsMaxLevel is true only when the building's data is found and its maxMergeMult,
                // converted to int, equals 1; with no DataProvider service or no matching id it
                // stays false.
                DataProvider dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
                BuildingVO data = dataProvider != null ? dataProvider.GetBuildingById(building.BuildingId) : null;
                building.IsMaxLevel = data != null && (int)data.maxMergeMult == 1;
            }

            // The building goes into the list of the world it was tagged with and then gets the
            // dirty handler, so later changes to its properties mark the save dirty too.
            NewWorldData[(int)building.WorldType].Buildings.Add(building);
            Watch(building);
            IsDirty = true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) {
            // Runs after Newtonsoft.Json fills the object and attaches the dirty handler to every
            // world, every building in each world, the one-world playerBuildings list and each
            // achievement.
            foreach (PlayerNewWorldData world in NewWorldData) {
                Watch(world);
                foreach (PlayerBuilding building in world.Buildings) {
                    Watch(building);
                }
            }
            foreach (PlayerBuilding building in playerBuildings) {
                Watch(building);
            }
            // Removing before adding leaves exactly one subscription, even when deserialization
            // kept the collection instance the constructor already subscribed to.
            Achievements.CollectionChanged -= OnAchievementsChanged;
            Achievements.CollectionChanged += OnAchievementsChanged;
            foreach (PlayerAchievementData achievement in Achievements) {
                Watch(achievement);
            }
            // Cleared last, since setters run while the object was filled may have marked it
            // dirty, and a freshly loaded save must count as unchanged.
            IsDirty = false;
        }

        private void OnAchievementsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Only added achievements get watched, but any collection change, removals included,
            // marks the save dirty.
            if (e.NewItems != null) {
                foreach (PlayerAchievementData achievement in e.NewItems) {
                    Watch(achievement);
                }
            }
            IsDirty = true;
        }

        private void Watch(INotifyPropertyChanged node) {
            if (node != null) {
                // Removing before adding makes Watch safe to repeat: calling it twice on the same
                // node still leaves one subscription, so one change sets IsDirty through one call.
                // Null nodes are ignored.
                node.PropertyChanged -= ProperyChanged;
                node.PropertyChanged += ProperyChanged;
            }
        }

        private void Set<T>(ref T field, T value) {
            // Unlike PlayerDataNode.Set this raises no event; a real change only sets IsDirty.
            if (!EqualityComparer<T>.Default.Equals(field, value)) {
                field = value;
                IsDirty = true;
            }
        }

        private void SetNode<T>(ref T field, T value) where T : class, INotifyPropertyChanged {
            // Compares by reference. On a new object it detaches the handler from the old one, so
            // edits to a replaced node no longer mark the save dirty, then watches the new one;
            // assigning null detaches the old node and watches nothing.
            if (field == value) {
                return;
            }
            if (field != null) {
                field.PropertyChanged -= ProperyChanged;
            }
            field = value;
            Watch(value);
            IsDirty = true;
        }
    }

    /// <summary>The save of one world (0 Greenland, 1 Sunset, 2 Winter).</summary>
    public class PlayerNewWorldData : PlayerDataNode
    {
        [SerializeField] private double currency;
        [SerializeField] private int exp;
        [SerializeField] private string progressionPath;
        [SerializeField] private List<PlayerBuilding> buildings = new List<PlayerBuilding>();
        [SerializeField] private long mysteryBoxTime;
        [SerializeField] private int rewardedState;
        [SerializeField] private long rewardedVideoTime;
        [SerializeField] private bool hasRated;
        [SerializeField] private bool hasTownSwitchBonus;
        [SerializeField] private int prestigeState;
        [SerializeField] private double prestigeBonus = 1.0;
        [SerializeField] private double oldPrestigeBonus = 1.0;
        [SerializeField] private long extraDoubleGoldTime;

        public double Currency { get { return currency; } set { Set(ref currency, value, "Currency"); } }
        public int Exp { get { return exp; } set { Set(ref exp, value, "Exp"); } }
        public string ProgressionPath { get { return progressionPath; } set { Set(ref progressionPath, value, "ProgressionPath"); } }
        /// <summary>
        /// A null assignment is stored as a new empty list, so this setter never leaves Buildings
        /// null; since lists compare by reference, any new list raises a change.
        /// </summary>
        public List<PlayerBuilding> Buildings { get { return buildings; } set { Set(ref buildings, value ?? new List<PlayerBuilding>(), "Buildings"); } }
        public long MysteryBoxTime { get { return mysteryBoxTime; } set { Set(ref mysteryBoxTime, value, "MysteryBoxTime"); } }
        public int RewardedState { get { return rewardedState; } set { Set(ref rewardedState, value, "RewardedState"); } }
        public long RewardedVideoTime { get { return rewardedVideoTime; } set { Set(ref rewardedVideoTime, value, "RewardedVideoTime"); } }
        public bool HasRated { get { return hasRated; } set { Set(ref hasRated, value, "HasRated"); } }
        public bool HasTownSwitchBonus { get { return hasTownSwitchBonus; } set { Set(ref hasTownSwitchBonus, value, "HasTownSwitchBonus"); } }
        public int PrestigeState { get { return prestigeState; } set { Set(ref prestigeState, value, "PrestigeState"); } }

        /// <summary>Production multiplier earned by prestige; the value it replaces is kept in OldPrestigeBonus.</summary>
        public double PrestigeBonus {
            get { return prestigeBonus; }
            set {
                // When the new value differs by more than Tolerance, the current value is first
                // kept in OldPrestigeBonus: going from 1.0 to 1.5 leaves Old at 1.0 and
                // PrestigeBonus at 1.5. A change of 0.00005 keeps Old as it was, yet Set still
                // stores the new value because it compares exactly.
                if (Math.Abs(prestigeBonus - value) > PlayerData.Tolerance) {
                    OldPrestigeBonus = prestigeBonus;
                }
                Set(ref prestigeBonus, value, "PrestigeBonus");
            }
        }

        public double OldPrestigeBonus { get { return oldPrestigeBonus; } set { Set(ref oldPrestigeBonus, value, "OldPrestigeBonus"); } }
        public long ExtraDoubleGoldTime { get { return extraDoubleGoldTime; } set { Set(ref extraDoubleGoldTime, value, "ExtraDoubleGoldTime"); } }
    }

    /// <summary>A building or crate saved on the grid of a world.</summary>
    public class PlayerBuilding : PlayerDataNode
    {
        public enum MysteryType
        {
            Spawn,
            Shop
        }

        [SerializeField] private CityIntVector2 gridPosition;
        [SerializeField] private bool havingFun;
        [SerializeField] private long freezeCooldown;
        [SerializeField] private long freezeBegin;
        [SerializeField] private long freezeEnd;
        [SerializeField] private bool isMaxLevel;

        /// <summary>
        /// These plain fields, unlike the properties below, raise no PropertyChanged when assigned,
        /// so changing them on a watched building does not mark the save dirty.
        /// </summary>
        public int EntityId;
        public string BuildingId;
        public BuildingType Type;
        public int Level;
        public WorldType WorldType;
        public bool IsCrate;
        public string CrateId;
        public bool IsMysteryBox;
        public MysteryType MysteryBoxType;
        public float CurrGenSpawnTimeRemaining;

        public CityIntVector2 GridPosition { get { return gridPosition; } set { Set(ref gridPosition, value, "GridPosition"); } }
        public bool HavingFun { get { return havingFun; } set { Set(ref havingFun, value, "HavingFun"); } }
        public long FreezeCooldown { get { return freezeCooldown; } set { Set(ref freezeCooldown, value, "FreezeCooldown"); } }
        public long FreezeBegin { get { return freezeBegin; } set { Set(ref freezeBegin, value, "FreezeBegin"); } }
        public long FreezeEnd { get { return freezeEnd; } set { Set(ref freezeEnd, value, "FreezeEnd"); } }
        public bool IsMaxLevel { get { return isMaxLevel; } set { Set(ref isMaxLevel, value, "IsMaxLevel"); } }
    }
}
