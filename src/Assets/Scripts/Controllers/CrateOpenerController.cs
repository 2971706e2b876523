/*
 * Opens a crate when the player clicks it: input arrives through OnActionTrigger, a raycast picks
 * the crate object, and the matching entity's crate component is replaced by building properties
 * and a prefab. Ordinary crates open at once; mystery boxes are handed to the mystery panel, which
 * receives OpenCrateAndShowBuilding as its callback. Opening places the building, awards
 * experience, updates the crate count and unlock list, plays sound and effects, persists the map,
 * then raises the tutorial and crate-open events. Initialize must run before any click, since it
 * fetches the DataProvider and binds the receiver.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controls;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Data.GAchievement;
using UnityEngine;
using Entitas;
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services;
using BrataRen.Framework.Pooling;
using UnityEngine.EventSystems;
using System;

namespace BrataRen.CityMerge.Controllers {
    public class CrateOpenerController : IActionReceiver, IInitializeSystem {
        public delegate void TutorialOpenCrate();
        public static event TutorialOpenCrate OnTutorialCrateOpen;
        public event CrateOpenEvent CrateOpenEvent;

        DataProvider dataProvider;
        readonly World _world;
        GameDataContext gameDataContext;
        EventSystem currentEventSystem;

        public CrateOpenerController(World world, GameDataContext gameDataContext) {
            _world = world;
            this.gameDataContext = gameDataContext;
        }

        public void Initialize() {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            Singleton<InputManager>.Inst.BindReceiver( "LeftMouseDown", this );
        }

        public bool OnActionTrigger( string actionID, EventSystem current )
        {
            currentEventSystem = current; //Needed to check if it started on UI
            if( string.Equals( "LeftMouseDown", actionID ) ) {
                return HandleLeftMouseDown();
            }

            return false;
        }

        public bool OnActionEnd( string actionID, EventSystem current ) {
            return true;
        }

        bool HandleLeftMouseDown() {

            var crateGo = GetSelectedCrate();
            if (crateGo != null) {
                // The entity is looked up again from the view, and its world type is compared with
                // this controller's, so a click only opens crates that belong to this controller's
                // world.
                var entity = _world.WorldManager.GetEntityWithView(crateGo);
                if (entity != null && entity.hasCrate && entity.world.WorldType == _world.Type) {
                    var crateData = entity.crate;
                    BuildingVO buildingData = crateData.buildingData;
                    // The crate data is copied before RemoveCrate, because the component is gone
                    // afterwards.
                    bool wasPurchased = crateData.wasPurchased;
                    entity.RemoveCrate();

                    if( entity.hasShake ) {
                        entity.RemoveShake();
                    }

                    if (entity.hasMysteryBox) {
                        var mysteryBoxPanelController = _world.NavigationController.GetController<MysteryBoxPanelController>();
                        mysteryBoxPanelController.PassBuildingEntity(entity, _world.Type);
                        _world.NavigationController.PushView("mystery_panel");
                        // The crate is not opened here. OpenCrateAndShowBuilding is passed to the
                        // panel as its callback, while the unboxing achievement is counted
                        // immediately.
                        mysteryBoxPanelController.SetCallBack(OpenCrateAndShowBuilding);

                        AchievementManager.Instance.Update(AchievementType.UnboxMystery, _world.Type, 1);
                    }
                    else {
                        OpenCrateAndShowBuilding(wasPurchased, buildingData, entity, "crateOpenFX");

                        AchievementManager.Instance.Update(AchievementType.UnboxCrate, _world.Type, 1);
                    }

                    // Returns true both when the crate opened and when the panel took over. Clicks
                    // that miss, hit an object with no crate entity, or hit another world's crate
                    // return false.
                    return true;
                }
            }

            return false;
        }

        void OpenCrateAndShowBuilding(bool wasPurchasedOrMystery, BuildingVO buildingData, Entity entity, string fx) {
            buildingData.AddBuildingProperties(entity);
            buildingData.LoadBuildingPrefabForEntity(entity);

            _world.GridController.PositionEntity(entity, true);
            if (wasPurchasedOrMystery)
            {
                dataProvider.GainExperience(buildingData.expGainOnPurchase, _world.Type);
            }
            else
            {
                dataProvider.GainExperience(buildingData.expGain, _world.Type);
            }
            _world.GridController.TryUnlockCells();

            DecreaseCrateCount();
            AddUnlockedBuilding(entity, buildingData);
            AudioController.Inst.PlayEffect("crateOpened");
            // The experience effect appears only when expGain is positive, whichever amount was
            // awarded above.
            ShowFX(entity, fx, buildingData.expGain > 0);

            _world.WorldManager.PersistMapChanges();
            if(CrateOpenerController.OnTutorialCrateOpen != null)
            {
                CrateOpenerController.OnTutorialCrateOpen();
            }

            OnCrateOpenEvent(entity);
        }

        private void AddUnlockedBuilding(Entity entity, BuildingVO buildingData) {
            // The discovery panel is shown only for a first unlock, and even then not for level-0
            // residential buildings.
            if (dataProvider.AddUnlockedBuilding(entity.building.id, _world.Type)) { //Definitely new building
                if (entity.building.level > 0 || entity.building.buildingType != BuildingType.Residential) {
                    Sprite sprite = BuildingImageFactory.Instance.GetBuildingImage(buildingData.level, buildingData.worldType);
                    gameDataContext.SetDiscoveredBuilding(sprite, buildingData.displayName);
                    _world.NavigationController.PushView("new_building_panel");
                }
            }
        }

        void ShowFX(Entity entity, string fxId, bool showExpFX) {
            var fxGhost = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject(fxId);
            fxGhost.transform.position = entity.view.view.transform.position;

            if (entity.hasMysteryBox) {
                entity.RemoveMysteryBox();
            }

            if (showExpFX) {
                float movementTime = dataProvider.GetSingleData<GameConfig>("Data/gameConfig").expFXTime;
                GameObject expFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("xpFX");
                expFX.transform.position = entity.view.view.transform.position;
                // With expFXTime t, the orb reaches the experience bar pivot at t and is hidden at
                // 2t, while the XP icon pulses from t: it grows to double size in 0.15 s and
                // shrinks back in 0.15 s. For example, t = 0.5 gives a pulse from 0.5 to 0.8 s,
                // and the orb is hidden at 1.0 s.
                LeanTween.move(expFX, GameObject.FindGameObjectWithTag("ExperienceBarPivot").transform.position, movementTime)
                    .setOnComplete(() => {
                        LeanTween.delayedCall(movementTime, () => {
                            expFX.SetActive(false);
                        });
                    });
                LeanTween.delayedCall(movementTime, () => {
                    var icon = GameObject.FindGameObjectWithTag("XpIcon");
                    // Cancelling and resetting the scale first keeps pulses from crates opened in
                    // quick succession from stacking into a larger icon.
                    LeanTween.cancel(icon);
                    icon.transform.localScale = Vector3.one;
                    LeanTween.scale(icon, Vector3.one * 2.0f, 0.15f).setEase(LeanTweenType.easeOutCubic)
                    .setOnComplete(() => {
                        LeanTween.scale(icon, Vector3.one, 0.15f).setEase(LeanTweenType.easeInCubic);                       
                    });
                });
            }
        }

        void DecreaseCrateCount() {
            int crateCount = dataProvider.GetSingleData<int>("crate_count");
            crateCount--;
            dataProvider.OverrideData("crate_count", crateCount);
        }

        GameObject GetSelectedCrate() {
            Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
            RaycastHit hit;
            // The mask 1 << layer index limits the ray to the Crate layer, so colliders on other
            // layers are not hit.
            if( Physics.Raycast( ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer( "Crate" ) ) ) {
                var entity = _world.WorldManager.GetEntityWithView(hit.transform.gameObject);
                if (entity != null) {
                    // A crate on a temporarily locked cell, or a press that began over UI, counts
                    // as no selection. A hit with no registered entity is still returned, and
                    // HandleLeftMouseDown then rejects it.
                    if (_world.GridController.IsCellTempLocked(entity.grid.gridPosition) || Utils.IsUIObject(currentEventSystem)) {
                        return null;
                    }
                }
                return hit.transform.gameObject;
            }
            return null;
        }

        protected virtual void OnCrateOpenEvent(Entity building)
        {
            // Copying the delegate before the null check keeps a handler removed in between from
            // causing a call on null.
            var handler = CrateOpenEvent;
            if (handler != null)
            {
                handler(building);
            }
        }
    }
}
