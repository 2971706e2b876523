/*
 * Runs the mystery or gift box popup for a building entity that carries a mysteryBox component.
 * Callers pass the entity with PassBuildingEntity and a result callback with SetCallBack. When the
 * view appears, the panel shows a spinner; after a timed animation, RollBox picks a building for
 * the box's crate, remaps it by the purchased crate tiers and shows it. The player can pay hard
 * currency to respin or watch a rewarded video to spin again. When the view disappears, the rolled
 * building is applied to the entity and the callback fires.
 */
using System;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using System.Collections.Generic;
using Entitas;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI
{
    // Keep it simple, and use only 1 controller and view attached to this controller,
    // and more of these controllers and views can be created if more complex/specific features are required

    public class MysteryBoxPanelController : IUIController
    {
        private UINavigationController navigationController;
        private MysteryBoxPanelView panelView;
        private GameDataContext gameDataContext;
        private DataProvider dataProvider;
        /// <summary>
        /// Its mysteryBox crate id drives every roll, cost and title. It is set by
        /// PassBuildingEntity and must be set before the view appears, because OnViewAppear reads
        /// the crate id straight away.
        /// </summary>
        private Entity buildingEntity;
        /// <summary>
        /// Result of the latest roll; SpawnSelectedBuilding applies it to the entity.
        /// </summary>
        private BuildingVO building;
        /// <summary>
        /// Raw id from the last roll, stored before GetProperBuildingId remaps it and passed into
        /// the next roll. It is cleared when a new entity is passed and when the view disappears.
        /// </summary>
        private string previousBuildingId;
        /// <summary>
        /// Seconds per spin. It is halved when HasPurchasedMoreMystery is true, so 1.5 becomes
        /// 0.75.
        /// </summary>
        public float spinningAnimationLength = 1.5f;
        /// <summary>
        /// SpawnSelectedBuilding calls it with (true, building, entity, "mysteryOpenFX"). It is
        /// cleared on disappear, so it serves one popup only.
        /// </summary>
        private Action<bool, BuildingVO, Entity, string> callback;

        /// <summary>
        /// A paid respin sets it so that the next RollBox reports the gem spend. RollBox resets it,
        /// and so does OnViewDisappear.
        /// </summary>
        public bool hasRespinned;

        public MysteryBoxPanelController(UINavigationController navigationController, GameDataContext gameDataContext)
		{
            this.navigationController = navigationController;
            this.gameDataContext = gameDataContext;
            panelView = navigationController.GetRegisteredView<MysteryBoxPanelView>("mystery_panel");
            // The panel starts non-closable, and RollBox makes it closable once a result is shown.
            panelView.IsClosable = false;
            navigationController.RegisterController(this, "mystery_panel");
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			panelView.BindOnCloseButton(OnPanelClose);
            panelView.BindOnRewardedButton(OnRewarded);
            panelView.BindOnRespinButton(OnRespin);
        }

		private void OnPanelClose()
        {
            // Removing the pending load handler stops a video that finishes loading later from
            // playing after the popup is gone.
            CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
            var analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            string eventName = "ui";
            // _isMysteryBox comes from the last UpdateMysteryBoxUi call. A mystery box sends type
            // "mystery_box_take" with screen "mystery_box_take_popup".
            var type = _isMysteryBox ? "mystery_box_take" : "gift_box_take";
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"type", type},
                {"screen", type + "_popup"}
            };
            analytics.TrackEvent(eventName, parameters);
            navigationController.CloseView(panelView.viewId, false);
        }

        private void OnRespin()
        {
            // The cost depends on the crate id. When the player has less hard currency than that,
            // nothing is spent and the shop redirect view is pushed instead.
            int respinCost = dataProvider.GetMysteryBoxRespinCost(buildingEntity.mysteryBox.crateId);
            if (dataProvider.HasHardCurrency(respinCost))
            {
                // The flag is set before spinning so that RollBox, which runs after the animation
                // delay, can track this spend.
                hasRespinned = true;
                dataProvider.SpendHardCurrency(respinCost);
                ActivateSpinningOnPanel();
                StartSpinning();
            }
            else
            {
                navigationController.PushView("currency_redirect_shop_view");
                StoreFunnelTracker.screen = "mystery_panel";
            }
        }
        
        /// <summary>
        /// Reward callback for a watched video. It gives a free spin: no currency is spent and
        /// hasRespinned is left unchanged.
        /// </summary>
        private void OnGiveReward() 
        {
            ActivateSpinningOnPanel();
            StartSpinning();
        }
        
        private void OnRewarded()
        {
            Debug.Log("pressed rewarded button from mysteryBox");
            // A press while the ad manager is already processing does nothing except send the
            // analytics event below.
            if (!CityMergeServices.GetAdManager().IsProcessing())
            {
                if (CityMergeServices.GetAdManager().CanShowRewardedVideo())
                {
                    CityMergeServices.GetAdManager().AddFailedToPlayListener(OnRewardedFailedToPlay)
                        .ShowRewardedVideo(OnGiveReward); 
                }
                else
                {
                    // No video is ready, so the button shows a loading state, a 5-second timeout
                    // is armed, and a one-shot handler is registered for when a video loads. Any
                    // earlier handler is removed first, so only this one stays registered.
                    gameDataContext.SetRewardedButtonState("loadingVideo");
                    LeanTween.delayedCall(5, ChangeRewardedState);
                    CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                    CityMergeServices.GetAdManager().LoadVideoEventHandler += () =>
                    {
                        // The handler removes itself before anything else, so when
                        // ChangeRewardedState runs later it finds no handler and shows no error.
                        CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                        gameDataContext.SetRewardedButtonState("watchRewarded");
                        CityMergeServices.GetAdManager().AddFailedToPlayListener(OnRewardedFailedToPlay)
                            .ShowRewardedVideo(OnGiveReward);
                    };
                }
            }
            // Tracked on every press, whether a video was shown, requested or neither.
            var analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            string eventName = "ui";
            var type = _isMysteryBox ? "mystery_box" : "gift_box";
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"type", "rewarded_" + type},
                {"screen", type}
            };
            analytics.TrackEvent(eventName, parameters);
        }

        private void OnRewardedFailedToPlay()
        {
            ErrorPanelController.Show(navigationController, gameDataContext, true);
        }
        
        /// <summary>
        /// Timeout for OnRewarded. If the load handler is still registered after 5 seconds, no
        /// video loaded in time, so an error panel is shown, the handler is dropped and the button
        /// goes back to its watch state.
        /// </summary>
        private void ChangeRewardedState()
        {
            if (CityMergeServices.GetAdManager().HasLoadVideoEventHandler())
            {
                ErrorPanelController.Show(navigationController, gameDataContext, false);
                CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                gameDataContext.SetRewardedButtonState("watchRewarded");
            }
        }
        
        /// <summary>
        /// Switches to the spinning layout: the spinner is turned on, and the result image, lock
        /// button, close button and rewarded container are turned off. Hiding the close button also
        /// makes the view's CanClose return false during the spin.
        /// </summary>
        private void ActivateSpinningOnPanel()
        {
            panelView.spinning.SetActive(true);
            panelView.houseImage.SetActive(false);
            panelView.lockButton2.gameObject.SetActive(false);
            panelView.watchAdsText.gameObject.SetActive(true);
            panelView.closeButton.gameObject.SetActive(false);
            panelView.rewardedContainer.gameObject.SetActive(false);
            // This must run before SetMysteryBoxPanel so that _title matches the current crate.
            UpdateMysteryBoxUi();
            gameDataContext.SetMysteryBoxPanel(null, "Spinning...", String.Empty, _title);
        }
        
        private bool _isMysteryBox;
        private string _title;

        /// <summary>
        /// The crate counts as a mystery box only when its id equals one of the three mystery box
        /// spawn ids. Any other crate is treated as a gift box, with its own title, ribbon colour
        /// and title font size.
        /// </summary>
        private void UpdateMysteryBoxUi()
        {
            _isMysteryBox = buildingEntity.mysteryBox.crateId == DataProvider.MYSTERY_BOX_SPAWN_ID
                            || buildingEntity.mysteryBox.crateId == DataProvider.MYSTERY_BOX_SPAWN_ID2
                            || buildingEntity.mysteryBox.crateId == DataProvider.MYSTERY_BOX_SPAWN_ID75;
            
            _title = _isMysteryBox ? "MYSTERY BOX" : "GIFT BOX";
            ColorUtility.TryParseHtmlString(_isMysteryBox ? "#2D90ECFF" : "#D42D55FF",
                out var fontColor);

            panelView.ribbon.color = fontColor;
            panelView.title.fontSize = _isMysteryBox ? 70 : 90;
        }

        public void OnViewAppear()
        {
            // Reset on every appearance, because RollBox left it true after the previous popup.
            panelView.IsClosable = false;
            gameDataContext.SetRewardedButtonState("watchRewarded");
            ActivateSpinningOnPanel();
            StartSpinning();
        }

        /// <summary>
        /// Schedules RollBox after the spin time. Over the same time it tweens from 0 to 15 and
        /// plays a coin sound each time the integer part reaches a new even value (0, 2, 4 … 14).
        /// That gives at most eight sounds per spin, and fewer when a frame jumps past an even
        /// value.
        /// </summary>
        private void StartSpinning()
        {
            // The update lambda captures this variable, so each spin starts its own counter at -1
            // and the first update, at 0, already plays a sound.
            var previousValue = -1;
            var time = dataProvider.HasPurchasedMoreMystery() ? spinningAnimationLength * 0.5f : spinningAnimationLength;
            LeanTween.delayedCall(time, RollBox);
            LeanTween.value(0f, 15f, time).setOnUpdate((float value) => 
            {
                var intValue = (int) value;
                if (intValue % 2 == 0 && previousValue != intValue)
                {
                    previousValue = intValue;
                    AudioController.Inst.PlayEffect("goldGain", false, 1.5f);
                }
            });
        }

        public void OnViewDisappear()
        {
            // Order matters here: the building must be spawned before callback is cleared, or the
            // result would never reach the caller.
            previousBuildingId = string.Empty;
            SpawnSelectedBuilding();
            callback = null;
            hasRespinned = false;
        }
        
        /// <summary>
        /// Call this before the view appears. Clearing previousBuildingId makes the first roll for
        /// a new entity start with an empty previous id.
        /// </summary>
        public void PassBuildingEntity(Entity ent, WorldType worldType)
        {
            buildingEntity = ent;
            previousBuildingId = string.Empty;
        }
        
        public void SetCallBack(Action<bool, BuildingVO, Entity, string> callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Runs when the spin delay ends. The raw choice is stored as previousBuildingId before it
        /// is remapped, and the remapped id is the one looked up and shown.
        /// </summary>
        private void RollBox()
        {
            string chosenBuildingId = dataProvider.ChooseRandomBuildingFromMysteryBox(buildingEntity.mysteryBox.crateId, previousBuildingId, World.ActiveWorld);
            previousBuildingId = chosenBuildingId;
            chosenBuildingId = GetProperBuildingId(chosenBuildingId);
            building = dataProvider.GetBuildingById(chosenBuildingId);
            ShowUIResult();

            if (hasRespinned)
            {
                var cost = dataProvider.GetMysteryBoxRespinCost(buildingEntity.mysteryBox.crateId);
                EconomyTracker.TrackGemSpendForRespin(building.buildingType, building.id, building.level + 1, cost);
                hasRespinned = false;
            }

            // Only from this point can the navigation close the view; during the spin it stays
            // non-closable.
            panelView.IsClosable = true;
        }

        /// <summary>
        /// Raises a rolled id to a floor set by the purchased crate tiers. The list starts with
        /// levels 0 and 1 of the three residential lines, and the highest purchased tier N from
        /// four to seven adds levels 2 to N-1. The checks below then run in rising tier order, and
        /// each replaces an empty or listed id with level N-1 in the active world.
        /// </summary>
        private string GetProperBuildingId(string buildingId)
        {
            var ignoredBuildingType = new List<string>
            {
                "residential_0",
                "residential_1",
                "sunset_residential_0",
                "sunset_residential_1",
                "winter_residential_0",
                "winter_residential_1"
            };
            if (dataProvider.HasPurchasedTierSevenBetterCratesIncrease())
            {
                ignoredBuildingType.Add("residential_6");
                ignoredBuildingType.Add("sunset_residential_6");
                ignoredBuildingType.Add("winter_residential_6");
                ignoredBuildingType.Add("residential_5");
                ignoredBuildingType.Add("sunset_residential_5");
                ignoredBuildingType.Add("winter_residential_5");
                ignoredBuildingType.Add("residential_4");
                ignoredBuildingType.Add("sunset_residential_4");
                ignoredBuildingType.Add("winter_residential_4");
                ignoredBuildingType.Add("residential_3");
                ignoredBuildingType.Add("sunset_residential_3");
                ignoredBuildingType.Add("winter_residential_3");
                ignoredBuildingType.Add("residential_2");
                ignoredBuildingType.Add("sunset_residential_2");
                ignoredBuildingType.Add("winter_residential_2");
            }
            else if (dataProvider.HasPurchasedTierSixBetterCratesIncrease())
            {
                ignoredBuildingType.Add("residential_5");
                ignoredBuildingType.Add("sunset_residential_5");
                ignoredBuildingType.Add("winter_residential_5");
                ignoredBuildingType.Add("residential_4");
                ignoredBuildingType.Add("sunset_residential_4");
                ignoredBuildingType.Add("winter_residential_4");
                ignoredBuildingType.Add("residential_3");
                ignoredBuildingType.Add("sunset_residential_3");
                ignoredBuildingType.Add("winter_residential_3");
                ignoredBuildingType.Add("residential_2");
                ignoredBuildingType.Add("sunset_residential_2");
                ignoredBuildingType.Add("winter_residential_2");
            }
            else if (dataProvider.HasPurchasedTierFiveBetterCratesIncrease())
            {
                ignoredBuildingType.Add("residential_4");
                ignoredBuildingType.Add("sunset_residential_4");
                ignoredBuildingType.Add("winter_residential_4");
                ignoredBuildingType.Add("residential_3");
                ignoredBuildingType.Add("sunset_residential_3");
                ignoredBuildingType.Add("winter_residential_3");
                ignoredBuildingType.Add("residential_2");
                ignoredBuildingType.Add("sunset_residential_2");
                ignoredBuildingType.Add("winter_residential_2");
            }
            else if (dataProvider.HasPurchasedTierFourBetterCratesIncrease())
            {
                ignoredBuildingType.Add("residential_3");
                ignoredBuildingType.Add("sunset_residential_3");
                ignoredBuildingType.Add("winter_residential_3");
                ignoredBuildingType.Add("residential_2");
                ignoredBuildingType.Add("sunset_residential_2");
                ignoredBuildingType.Add("winter_residential_2");
            }
            // Tier three adds nothing to the list, so on its own it only lifts levels 0 and 1, or
            // an empty id, to level 2. Example with tiers three to five bought and six and seven
            // not: the list holds levels 0 to 4, and a rolled residential_1 becomes residential_2,
            // then residential_3, then residential_4. The tier six and seven checks are skipped,
            // so residential_4 is returned even though it is in the list.
            if (dataProvider.HasPurchasedTierThreeBetterCratesIncrease())
            {
                if (string.IsNullOrEmpty(buildingId) || ignoredBuildingType.Contains(buildingId))
                {
                    // For a world other than these three, the id is left as it was.
                    switch (World.ActiveWorld)
                    {
                        case WorldType.First:
                            buildingId = "residential_2";
                            break;
                        case WorldType.Second:
                            buildingId = "sunset_residential_2";
                            break;
                        case WorldType.Third:
                            buildingId = "winter_residential_2";
                            break;
                    }
                }
            }
            if (dataProvider.HasPurchasedTierFourBetterCratesIncrease())
            {
                if (string.IsNullOrEmpty(buildingId) || ignoredBuildingType.Contains(buildingId))
                {
                    switch (World.ActiveWorld)
                    {
                        case WorldType.First:
                            buildingId = "residential_3";
                            break;
                        case WorldType.Second:
                            buildingId = "sunset_residential_3";
                            break;
                        case WorldType.Third:
                            buildingId = "winter_residential_3";
                            break;
                    }
                }
            }
            if (dataProvider.HasPurchasedTierFiveBetterCratesIncrease())
            {
                if (string.IsNullOrEmpty(buildingId) || ignoredBuildingType.Contains(buildingId))
                {
                    switch (World.ActiveWorld)
                    {
                        case WorldType.First:
                            buildingId = "residential_4";
                            break;
                        case WorldType.Second:
                            buildingId = "sunset_residential_4";
                            break;
                        case WorldType.Third:
                            buildingId = "winter_residential_4";
                            break;
                    }
                }
            }
            if (dataProvider.HasPurchasedTierSixBetterCratesIncrease())
            {
                if (string.IsNullOrEmpty(buildingId) || ignoredBuildingType.Contains(buildingId))
                {
                    switch (World.ActiveWorld)
                    {
                        case WorldType.First:
                            buildingId = "residential_5";
                            break;
                        case WorldType.Second:
                            buildingId = "sunset_residential_5";
                            break;
                        case WorldType.Third:
                            buildingId = "winter_residential_5";
                            break;
                    }
                }
            }
            if (dataProvider.HasPurchasedTierSevenBetterCratesIncrease())
            {
                if (string.IsNullOrEmpty(buildingId) || ignoredBuildingType.Contains(buildingId))
                {
                    switch (World.ActiveWorld)
                    {
                        case WorldType.First:
                            buildingId = "residential_6";
                            break;
                        case WorldType.Second:
                            buildingId = "sunset_residential_6";
                            break;
                        case WorldType.Third:
                            buildingId = "winter_residential_6";
                            break;
                    }
                }
            }
            return buildingId;
        }

        /// <summary>
        /// Replaces the spinner with the result. When the rolled building is the crate's max, the
        /// lock button is shown instead of the watch-ads text. The image is chosen by the
        /// building's level and world type, and the respin cost is passed as text.
        /// </summary>
        private void ShowUIResult()
        {
            panelView.spinning.SetActive(false);
            panelView.houseImage.SetActive(true);
            panelView.closeButton.gameObject.SetActive(true);
            panelView.rewardedContainer.gameObject.SetActive(true);

            if (dataProvider.IsChosenMaxBuildingFromMysteryBox(buildingEntity.mysteryBox.crateId, building.id))
            {
                panelView.lockButton2.gameObject.SetActive(true);
                panelView.watchAdsText.gameObject.SetActive(false);
            }
            else
            {
                panelView.lockButton2.gameObject.SetActive(false);
                panelView.watchAdsText.gameObject.SetActive(true);
            }

            var sprite = BuildingImageFactory.Instance.GetBuildingImage(building.level, building.worldType);
            gameDataContext.SetMysteryBoxPanel(
                sprite,
                building.displayName,
                dataProvider.GetMysteryBoxRespinCost(buildingEntity.mysteryBox.crateId).ToString(),
                _title);

            AudioController.Inst.PlayEffect("landUnlocked", false, 1.5f);
        }

        /// <summary>
        /// Public, and also called by OnViewDisappear. It does nothing until a roll has produced a
        /// building, or once the entity no longer has its box. Removing the mysteryBox component
        /// first makes any later call do nothing, so the building is applied and the callback fired
        /// at most once per box.
        /// </summary>
        public void SpawnSelectedBuilding()
        {
            if (buildingEntity == null || building == null || !buildingEntity.hasMysteryBox) return;

            buildingEntity.RemoveMysteryBox();
            building.AddBuildingProperties(buildingEntity, false);
            
            callback?.Invoke(true, building, buildingEntity, "mysteryOpenFX");
        }
    }
}
