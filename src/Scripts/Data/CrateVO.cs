/*
 * Holds the JSON-mapped records for crates, buildings, store items, game settings, progression,
 * spawn tables and mystery boxes, and turns crate and building records into Entitas game entities.
 * CrateVO and BuildingVO each create an entity in the shared game pool and attach components from
 * their fields. They then load a prefab from Resources, instantiate it as the entity's view and
 * attach the first Animator found on it. Both resolve DataProvider lazily from the ServiceLocator,
 * so it must be registered before any entity-building method runs.
 */
using System.Collections.Generic;
using Entitas;
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace BrataRen.CityMerge
{
    /// <summary>
    /// A crate definition: id and prefabPath are copied into the crate's components, and crateType
    /// decides whether a MysteryBox component is also added.
    /// </summary>
    public class CrateVO
    {
        /// <summary>
        /// Backing cache for the dataProvider property; null until the property is first read.
        /// </summary>
        private DataProvider _dataProvider;

        public string id;
        public string prefabPath;
        /// <summary>
        /// StringEnumConverter makes Json.NET read and write this enum as its member name rather
        /// than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public CrateType crateType;
        [JsonConverter(typeof(StringEnumConverter))]
        public BuildingType buildingType;

        /// <summary>
        /// Resolves DataProvider on first access and reuses the cached instance afterwards; if the
        /// lookup yields null, it is tried again on the next access.
        /// </summary>
        private DataProvider dataProvider
        {
            get
            {
                if (_dataProvider == null)
                {
                    _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
                }
                return _dataProvider;
            }
        }

        /// <summary>
        /// Rebuilds a saved crate: the building record is found from the saved type, world and
        /// level, and the saved grid position replaces the one from the building data.
        /// </summary>
        public Entity CrateEntityFromPlayerData(PlayerBuilding playerBuilding)
        {
            var buildingData = dataProvider.GetBuildingDataByTypeAndLevel(playerBuilding.Type, playerBuilding.WorldType, playerBuilding.Level, false);
            var entity = CreateEntity(buildingData, false);
            // CreateEntity adds a Grid when the new entity lacks one, so the else branch normally
            // runs; it overwrites only the position and keeps the dimensions from the building
            // data.
            if (!entity.hasGrid)
            {
                entity.AddGrid(buildingData.dimensions, playerBuilding.GridPosition);
            }
            else
            {
                entity.grid.gridPosition = playerBuilding.GridPosition;
            }

            return entity;
        }

        public Entity CreateEntity(BuildingVO buildingData, bool wasPurchased)
        {
            var entity = Pools.sharedInstance.game.CreateEntity();
            // The shake delay is read from the game config at "Data/gameConfig" on every call, not
            // cached.
            var crateShakeWaitTime = dataProvider.GetSingleData<GameConfig>("Data/gameConfig", null).crateShakeWaitTime;
            
            // Mystery boxes carry MysteryBox in addition to Crate;
            // BuildingVO.LoadBuildingPrefabForEntity checks MysteryBox first when picking a
            // prefab.
            if (crateType == CrateType.MysteryBox)
            {
                entity.AddMysteryBox(prefabPath, id);
            }

            entity.AddCrate(id, prefabPath, buildingData, wasPurchased);
            // The second value is an absolute time: with a 3 s wait at Time.time 10, the first
            // shake is due at 13.
            entity.AddShake(crateShakeWaitTime, Time.time + crateShakeWaitTime);

            // An existing Grid is kept; otherwise the building record's dimensions and default
            // position are used.
            if (!entity.hasGrid)
            {
                entity.AddGrid(buildingData.dimensions, buildingData.gridPosition);
            }

            LoadBuildingPrefabForEntity(entity, buildingData.worldType);
            return entity;
        }


        /// <summary>
        /// Swaps the entity's view for a fresh instance of this crate's prefab. The old view and
        /// Animator components are removed first because Entitas Add calls fail when the component
        /// is already present. The old view's entity id is carried over, or -1 is used when there
        /// was none.
        /// </summary>
        public Entity LoadBuildingPrefabForEntity(Entity entity, WorldArea.WorldType worldType)
        {
            int viewId = -1;
            if (entity.hasView)
            {
                viewId = entity.view.entityId;
                Object.Destroy(entity.view.view);
                entity.RemoveView();
            }

            if (entity.hasAnimator)
            {
                entity.RemoveAnimator();
            }

            // Loads this CrateVO's prefabPath, not a path stored on the entity; it must name a
            // GameObject under a Resources folder, or Instantiate receives null.
            var prefab = Resources.Load<GameObject>(prefabPath);
            var gameObject = Object.Instantiate(prefab);
            entity.AddView(gameObject, viewId);

            // World is only added when missing, so an entity keeps its existing world across
            // prefab reloads.
            if (!entity.hasWorld)
            {
                entity.AddWorld(worldType);
            }

            AddAnimator(entity);
            
            return entity;
        }

        private void AddAnimator(Entity entity)
        {
            // GetComponentInChildren also checks the root object; prefabs without an Animator
            // leave the entity without an Animator component.
            var animator = entity.view.view.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                entity.AddAnimator(animator);
            }
        }
    }


    /// <summary>
    /// One level of one building type, read from JSON, with the stats that become the entity's
    /// Building, Experience and SoftCurrencyGenerator components.
    /// </summary>
    public class BuildingVO
    {
        private DataProvider _dataProvider;

        [JsonConverter(typeof(StringEnumConverter))]
        public BuildingType buildingType;
        public string id;
        public string displayName;
        public string description;
        public string prefabPath;
        public string shopImage;
        public string shopImageLocked;
        public int level;
        public float softCurrencyGen;
        public float softCurrencyGenPeriod;
        public int expGain;
        public int expGainOnPurchase;
        public string purchaseUnlockCondition;
        public float baseUpgradeCost;
        public float upgradeCostIncreasePerPurchase;
        public float maxMergeMult;
        /// <summary>
        /// Footprint in grid cells, used for the Grid component.
        /// </summary>
        public CityIntVector2 dimensions;
        /// <summary>
        /// Default position, used only when the entity has no Grid yet.
        /// </summary>
        public CityIntVector2 gridPosition;

        public WorldArea.WorldType worldType;
        public int freezeTime;

        private DataProvider dataProvider
        {
            get
            {
                if (_dataProvider == null)
                {
                    _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
                }
                return _dataProvider;
            }
        }

        public Entity CreateEntity()
        {
            var entity = Pools.sharedInstance.game.CreateEntity();

            return AddBuildingProperties(entity);
        }

        /// <summary>
        /// Puts this record's building components onto an entity, removing any earlier Building,
        /// Experience, SoftCurrencyGenerator, PartyHouse or FrozenHouse first so the method can run
        /// on an entity that already carries them. Grid is not removed, so an existing position
        /// survives. The view is then reloaded.
        /// </summary>
        public Entity AddBuildingProperties(Entity entity, bool wasPurchased = false)
        {
            if (entity.hasBuilding)
            {
                entity.RemoveBuilding();
            }

            if (entity.hasExperience)
            {
                entity.RemoveExperience();
            }

            if (entity.hasSoftCurrencyGenerator)
            {
                entity.RemoveSoftCurrencyGenerator();
            }

            if (entity.hasPartyHouse)
            {
                entity.RemovePartyHouse();
            }

            if (entity.hasFrozenHouse)
            {
                entity.RemoveFrozenHouse();
            }

            entity.AddBuilding(buildingType, id, level, prefabPath);
            entity.AddExperience(expGain);
            // Party and frozen state always restart as off and zeroed.
            entity.AddPartyHouse(false);
            entity.AddFrozenHouse(0, 0, 0);
            if (!entity.hasGrid)
            {
                entity.AddGrid(dimensions, gridPosition);
            }


            // The first generation time is absolute: a period of 5 at Time.time 20 gives 25.
            entity.AddSoftCurrencyGenerator(softCurrencyGen, softCurrencyGenPeriod, UnityEngine.Time.time + softCurrencyGenPeriod);
            

            // Add a preloaded game object to the building
            LoadBuildingPrefabForEntity(entity);
            

            return entity;
        }

        /// <summary>
        /// Builds a normal building entity and then restores the saved timer: 2.5 s remaining at
        /// Time.time 100 gives a next generation at 102.5, replacing the full period set by
        /// AddBuildingProperties.
        /// </summary>
        public Entity CreateEntityFromPlayerBuilding(PlayerBuilding playerBuilding)
        {
            var entity = CreateEntity();
            entity.softCurrencyGenerator.nextSoftCurrGenTime = Time.time + playerBuilding.CurrGenSpawnTimeRemaining;
            
            return entity;
        }

        /// <summary>
        /// Picks the prefab path by priority: MysteryBox, then Crate, then Building. The old view
        /// is destroyed first and its id kept, as in CrateVO.
        /// </summary>
        public Entity LoadBuildingPrefabForEntity(Entity entity)
        {
            int viewId = -1;
            if (entity.hasView)
            {
                viewId = entity.view.entityId;
                Object.Destroy(entity.view.view);
                entity.RemoveView();
            }

            if (entity.hasAnimator)
            {
                entity.RemoveAnimator();
            }

            var path = string.Empty;
            if (entity.hasMysteryBox)
            {
                path = entity.mysteryBox.prefabPath;
            }
            else if (entity.hasCrate)
            {
                path = entity.crate.cratePrefabPath;
            }
            else
            {
                path = entity.building.prefabPath;
            }
            var prefab = Resources.Load<GameObject>(path);
            var gameObject = Object.Instantiate(prefab);
            entity.AddView(gameObject, viewId);

            if (!entity.hasWorld)
            {
                // A new World uses this record's worldType.
                entity.AddWorld(worldType);
            }

            AddAnimator(entity);
            
            return entity;
        }

        private void AddAnimator(Entity entity)
        {
            var animator = entity.view.view.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                entity.AddAnimator(animator);
            }
        }
    }

    /// <summary>
    /// A store entry from JSON, later filled in with data from a Google Play SKU.
    /// </summary>
    public class StoreItemData
    {
        public string id;
        public string title;
        public string iconPath;
        public double price;
        public string amount;
        public string amountFormatted;
        public bool isPurchased;
        public double amountMult;
        public bool isIAP;
        [JsonConverter(typeof(StringEnumConverter))]
        public StoreItemType type;
        public string currencyCode;
        [JsonConverter(typeof(StringEnumConverter))]
        public PriceCurrency priceCurrency;
        public int tierPrice;
        public string priceText;
        public string currencySymbol;
        public string currencyText;
        public bool includeInStore;
        public Prime31.GoogleSkuInfo storeData;
        public Prime31.GooglePurchase purchaseData;

        /// <summary>
        /// Only in-app purchases take the store's localized price text; other items keep the
        /// priceText from JSON. The currency code is copied into all three currency fields.
        /// </summary>
        public void PopulateFromStore(Prime31.GoogleSkuInfo androidSKU)
        {
            if (isIAP)
            {
                priceText = androidSKU.price;
            }

            currencySymbol = androidSKU.priceCurrencyCode;
            currencyText = androidSKU.priceCurrencyCode;
            currencyCode = androidSKU.priceCurrencyCode;
            storeData = androidSKU;
        }
    }

    /// <summary>
    /// These single-list wrappers match JSON files whose top level is an object holding one named
    /// array.
    /// </summary>
    public class StoreData
    {
        public List<StoreItemData> root;
    }


    public class BuildingData
    {
        public List<BuildingVO> buildingData;
    }

    public class CrateData
    {
        public List<CrateVO> root;
    }

    /// <summary>
    /// Loaded through DataProvider.GetSingleData from "Data/gameConfig"; CrateVO reads
    /// crateShakeWaitTime from it.
    /// </summary>
    public class GameConfig
    {
        public string appVersion;
        public CityIntVector2 gridSize;
        public CityVector2 gridStartPos;
        public string cellPrefabPath;
        public float cellSpacingFactor;
        public float cameraZoomOutTime;
        public float experienceTrailTime;
        public float maxOfflineTime;
        public int showDropIncreaseLevel;
        public string[] layerPriority;
        public float crateSpawnTime;
        public float fasterCratesTime;
        public int maxCrates;
        public bool spawnSpecialBuildings;
        public float crateShakeWaitTime;
        public float expFXTime;
        public float interstitialCoolDownTime;
        public float interstitialCoolDownTime2;
    }

    public class PlayerProgressionDataRoot
    {
        public List<PlayerProgressionData> playerProgressionData;
    }

    public class PlayerProgressionData
    {
        public int level;
        public int exp;
        public float cameraSize;
        public float cameraXPosition;
        public float cameraYPosition;
        /// <summary>
        /// Grid cells open to the player at this level.
        /// </summary>
        public CityIntVector2[] availableCells;
    }

    public class BuildingSpawnChanceRoot
    {
        public List<BuildingSpawnChance> buildingSpawnChance;
    }

    public class BuildingSpawnChance
    {
        public string mergeId;
        public float spawnChance;
    }

    public class BuildingSpawnResultRoot
    {
        public List<BuildingSpawnResult> buildingSpawnResult;
    }

    public class BuildingSpawnResult
    {
        public string mergeId;
        public string resultId;
        public float weight;
        public int minLevel;

    }


    public class MysteryBoxDataRoot
    {
        public List<MysteryBoxData> mysteryBoxData;
    }

    public class MysteryBoxData
    {
        public string crateId;
        public int unlockLevel;
        public int chance;
        public int chance2;
        public int chance3;
        public string prefabPath;
        public int respinCost;
        public int purchaseCost;
    }

    public class MysteryWeightDataRoot
    {
        public List<MysteryWeightData> mysteryWeightData;
    }

    public class MysteryWeightData
    {
        public string crateId;
        public string resultId;
        public float weight;
    }


    /// <summary>
    /// Grid positions listed for tutorial crates.
    /// </summary>
    public class TutorialCrates
    {
        public List<CityIntVector2> positions;
    }
}
