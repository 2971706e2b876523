/*
 * Drives the main screen's navigation buttons, switching between the three worlds and opening
 * panels by pushing named views onto the inherited view stack. World switches go through
 * GoGreenLand, OnChangeSunsetWorldButtonPressed or GoStraightToWinter, which set
 * World.ActiveWorld, swap the background, restore the town-switch bonus button from the cached
 * _playerData and may call ShowInterstitialWhenWorldChange. That method and the shop button share
 * lastAdShowTime, so an interstitial shown from either path restarts the cooldown for both. Bonus
 * buttons pay out soft currency through DataProvider and then run PlayWorldChangeBonusAnimation,
 * which flies pooled effects toward the tagged currency icon.
 */
using System;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controls;
using BrataRen.CityMerge.Trackers;
using Game.Scripts.Controllers;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Controllers.UI.Panels;
using Game.Scripts.Data;
using Game.Scripts.Utils;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using World = BrataRen.CityMerge.WorldArea.World;


namespace BrataRen.CityMerge.UI
{
    /// <summary>
    /// Also receives the LeftMouseDown and LeftMouseUp input actions bound in OnStart, so that a
    /// tap on empty screen closes the current view.
    /// </summary>
    public class MergeCityNavigationController : UINavigationController, IActionReceiver
    {
        public Button shopButton;
        public Button removeAdsButton;
        public Button settingsButton;
        public Button dropIncreaseButton;
        public Button sunsetCrateTimerRewardedButton;
        public Button winterlandDoubleGoldProduction;
        public Button achievementsButton;
        public Button winterChestButton;
        public Button townSwitchBonusButton;
        public Button winterChestBonusButton;
        public GameObject dropIncreaseIndicator;
        public GameObject dropIncreaseIndicator4X;
        public GameObject mysteryBoxIndicator;
        public GameObject mysteryBoxIndicator75;
        public Image betterCratesImage;
        public Image betterSunsetCratesImage;
        public Image betterWinterCratesImage;
        public Button changeMainWorldButton;
        public Button changeSunsetWorldButton;
        public Button changeWinterWorldButton;
        public Button prestigeButton;
        public Button StarterPackButton;
        public Button PrestigeBadgeButton;
        public GameObject backgroundMain;
        public GameObject backgroundSunset;
        public GameObject BackgroundWinter;
        public RectTransform LogoRectTransform;
        public RectTransform StarterPackContainer;
        public Button doubleGoldButton;
        public Camera cam;
        /// <summary>
        /// Set on LeftMouseDown and cleared on every LeftMouseUp, so a release only counts as a tap
        /// if its press was seen first.
        /// </summary>
        private bool leftMouseDown;
        public GameDataContext gameDataContext;
        public DataProvider dataProvider;
        public IPersistencyService database;

        /// <summary>
        /// Written in OnStart and RestartCoolDown; the cooldown checks in this class call
        /// dataProvider.GetCoolDownTime() directly instead.
        /// </summary>
        private float coolDownTime;

        /// <summary>
        /// Time.time of the last interstitial shown, or of the last free bonus grant under
        /// remove-ads; both the shop path and the world-change path read and write it. Example:
        /// cooldown 60, lastAdShowTime 100, Time.time 150 gives 150 &lt; 160, so no ad is
        /// attempted.
        /// </summary>
        private float lastAdShowTime;

        /// <summary>
        /// Loaded once in OnStart; every world-switch method reads HasTownSwitchBonus from it, so
        /// those methods need OnStart to have run first.
        /// </summary>
        private PlayerData _playerData;

        public ConnectionController ConnectionController { get; set; }

        private bool _dontShowInterstitial;

        /// <summary>
        /// Lets the first shop opening of this session try an interstitial without waiting for the
        /// cooldown.
        /// </summary>
        private bool firstOpen = true;
        /// <summary>
        /// Lets the first eligible world change of this session bypass the cooldown; it is cleared
        /// only inside the FirstChangedWorld branch of ShowInterstitialWhenWorldChange.
        /// </summary>
        private bool firstWorldChange = true;

        public override void OnStart() {
            // A match value of 1 makes the CanvasScaler scale the UI by screen height only.
            gameObject.GetComponent<CanvasScaler>().matchWidthOrHeight = 1f;

            shopButton.onClick.AddListener(OnShopButtonPressed);
            settingsButton.onClick.AddListener(OnSettingsButtonPressed);
            dropIncreaseButton.onClick.AddListener(OnDropIncreaseButtonPressed);
            // doubleGoldButton and winterlandDoubleGoldProduction share one handler and open the
            // same panel.
            doubleGoldButton.onClick.AddListener(OnDoubleGoldButtonPressed);
            changeMainWorldButton.onClick.AddListener(OnChangeMainWorldButtonPressed);
            changeSunsetWorldButton.onClick.AddListener(OnChangeSunsetWorldButtonPressed);
            changeWinterWorldButton.onClick.AddListener(OnChangeWinterWorldButtonPressed);
            sunsetCrateTimerRewardedButton.onClick.AddListener(OnSunsetCrateTimerRewardedButtonPressed);
            winterlandDoubleGoldProduction.onClick.AddListener(OnDoubleGoldButtonPressed);
            StarterPackButton.onClick.AddListener(OnStarterPackButtonPressed);
            achievementsButton.onClick.AddListener(OnAchievementsButtonPressed);
            winterChestButton.onClick.AddListener(OnWinterChestButtonPressed);
            removeAdsButton.onClick.AddListener(OnClickRemoveAdsButton);
            townSwitchBonusButton.onClick.AddListener(OnClickTownSwitchBonusButton);
            winterChestBonusButton.onClick.AddListener(OnClickWinterChestBonusButton);

            prestigeButton.onClick.AddListener(OnClickPrestigeButton);
            PrestigeBadgeButton.onClick.AddListener(OnClickPrestigeBadgeButton);

            // Both actions are routed to OnActionTrigger, which needs the pair to detect a
            // complete tap.
            InputManager.Inst.BindReceiver("LeftMouseDown", this);
            InputManager.Inst.BindReceiver("LeftMouseUp", this);
            // The context and services must be resolved here, before
            // CheckProgressButtonIndicatorState and the player data lookup below, which both use
            // dataProvider.
            gameDataContext = (GameDataContext) ContextManager.Inst["gamedata"];
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            database = ServiceLocator.Instance.GetService<IPersistencyService>();
            dataProvider.NavigationController = this;
            CheckProgressButtonIndicatorState();
            coolDownTime = dataProvider.GetCoolDownTime();
            gameDataContext.SetWinterChestBonusButton(false);
            // Initial button layout matches Greenland being the current world: its own button
            // slides out and the two others slide in; the town-switch button slides to x 150 until
            // the player data check below decides.
            ButtonAnimation(changeMainWorldButton, false, 19);
            ButtonAnimation(changeSunsetWorldButton, true);
            ButtonAnimation(changeWinterWorldButton, true);
            ButtonAnimation(townSwitchBonusButton, false, 150);

            _playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            // NewWorldData is indexed by the integer value of the active WorldType, so it needs an
            // entry for every world that can be active.
            if(_playerData.NewWorldData[(int)World.ActiveWorld].HasTownSwitchBonus){
                gameDataContext.SetTownSwitchState("greenlandBonus");
                ButtonAnimation(townSwitchBonusButton, true, 19f);
            }
            else{
                gameDataContext.SetTownSwitchState("disableBonus");
                ButtonAnimation(townSwitchBonusButton, false, 150);
            }
        }

        private void OnClickPrestigeBadgeButton()
        {
            PushView("prestige_info_panel");
        }

        private void OnClickPrestigeButton() {
            PushView("prestige_panel");
            // Records that the prestige tutorial has been seen; the flag is only ever set to true
            // here.
            if (!database.GetBool("prestigeTutorial", false))
            {
                database.SetBool("prestigeTutorial", true);
            }

            gameDataContext.UpdatePrestigeButtonAnimation(false);
        }

        public void Init() {
            Start();
        }

        private void OnClickRemoveAdsButton() {
            PushView("remove_ads_popup");
        }

        private void OnShopButtonPressed() {
            gameDataContext.SetItemsAvailableInShop(BuildingType.Residential);
            // The shop view name gets a per-world suffix from World.GetWorldTypeString, so each
            // world opens its own shop panel.
            var shopPanel = "shop_panel_view"+World.GetWorldTypeString("_");
            PushView(shopPanel);
            
            // Attempts an ad only after the cooldown or on the first shop opening of the session;
            // when the ad manager cannot show one yet it is asked to prepare one for the next
            // attempt.
            if (Time.time >= lastAdShowTime+dataProvider.GetCoolDownTime() || firstOpen)
            {
                if (CityMergeServices.GetAdManager().CanShowInterstitial())
                {
                    
                    Debug.Log("Restart cool down : "+Time.time+"-"+lastAdShowTime);
                    lastAdShowTime = Time.time;
                    CityMergeServices.GetAdManager().ShowInterstitial();
                }
                else
                {
                    CityMergeServices.GetAdManager().PrepareInterstitial();
                }

                // On the first opening lastAdShowTime is set even when no ad was shown, so the
                // cooldown starts counting from this opening.
                if (firstOpen)
                {
                    lastAdShowTime = Time.time;
                    firstOpen = false;
                }
            }
        }

        /// <summary>
        /// Re-resolves DataProvider from the service locator before reading the cooldown, so the
        /// value comes from whichever instance is registered at call time.
        /// </summary>
        public void RestartCoolDown()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            coolDownTime = dataProvider.GetCoolDownTime();
        }

        private void OnDoubleGoldButtonPressed() {
            PushView("double_gold_production_panel");
        }

        private void OnStarterPackButtonPressed() {
            PushView("starter_pack_panel");
            OffersGameTracker.SendEvent("click");
        }

        private void OnChangeMainWorldButtonPressed() {
            GoGreenLand();
        }
        
        /// <summary>
        /// Does nothing when Greenland is already active. showInterstitial lets callers switch
        /// without an ad.
        /// </summary>
        public void GoGreenLand(bool showInterstitial = true)
        {
            if (World.ActiveWorld != WorldType.First)
            {
                World.ActiveWorld = WorldType.First;
                ButtonAnimation(changeMainWorldButton, false, 19);
                ButtonAnimation(changeSunsetWorldButton, true);
                ButtonAnimation(changeWinterWorldButton, true, 19);
                gameDataContext.SetAreaTransitionsPopup("greenland");
                PushView("transitions_panel");
                LeanTween.delayedCall(1f, CloseTransitionsPanel);
                ChangeBackground(World.ActiveWorld);
                
                // Restores the town-switch bonus button for the world just entered: slid in with
                // the world's bonus state if a bonus is pending, otherwise slid out to x 150 and
                // disabled.
                if(_playerData.NewWorldData[(int)World.ActiveWorld].HasTownSwitchBonus){
                    gameDataContext.SetTownSwitchState("greenlandBonus");
                    ButtonAnimation(townSwitchBonusButton, true, 19f);
                }
                else{
                    gameDataContext.SetTownSwitchState("disableBonus");
                    ButtonAnimation(townSwitchBonusButton, false, 150);
                }

                // An ad is attempted only when the caller allows it, the suppression field is
                // false and the Greenland real level has reached World.SunsetWorldActivationLevel.
                if (!_dontShowInterstitial && showInterstitial && dataProvider.GetRealPlayerLevel(WorldType.First) >= World.SunsetWorldActivationLevel) {
                    ShowInterstitialWhenWorldChange();
                }

                // Cleared after every actual switch, so a suppression applies to a single switch
                // at most.
                _dontShowInterstitial = false;
            }
        }

        /// <summary>
        /// Exactly one of the three backgrounds stays active for the three world types.
        /// </summary>
        private void ChangeBackground(WorldType worldType) {
            backgroundMain.SetActive(worldType == WorldType.First);
            backgroundSunset.SetActive(worldType == WorldType.Second);
            BackgroundWinter.SetActive(worldType == WorldType.Third);
        }

        /// <summary>
        /// Scheduled with LeanTween.delayedCall one second after each transition panel push.
        /// </summary>
        private void CloseTransitionsPanel() {
            CloseView("transitions_panel");
        }

        private void OnChangeSunsetWorldButtonPressed() {
            if (World.ActiveWorld != WorldType.Second) {
                ButtonAnimation(changeMainWorldButton, true);
                ButtonAnimation(changeSunsetWorldButton, false);
                ButtonAnimation(changeWinterWorldButton, true, 19);

                // On the first visit after the sunset arrow was shown, the arrow and sunset
                // animation are turned off, the faster-crates notification is flagged and the shop
                // button is refreshed.
                if (database.GetBool("showSunsetButtonArrow")) {
                    database.SetBool("unlockFasterCratesNotification", true);
                    gameDataContext.UpdateShopButton();
                    gameDataContext.UpdateSunsetButtonAnimation(false);
                    database.SetBool("showSunsetButtonArrow", false);
                    database.SetBool("dontShowFasterCratesIAP", false);
                }

                gameDataContext.SetAreaTransitionsPopup("sunsetland");
                PushView("transitions_panel");
                LeanTween.delayedCall(1f, CloseTransitionsPanel);
                // ActiveWorld is changed after the transition panel is pushed but before the
                // background swap and the bonus lookup, both of which read it.
                World.ActiveWorld = WorldType.Second;
                ChangeBackground(World.ActiveWorld);
                
                if(_playerData.NewWorldData[(int)World.ActiveWorld].HasTownSwitchBonus){
                    gameDataContext.SetTownSwitchState("sunsetlandBonus");
                    ButtonAnimation(townSwitchBonusButton, true, 19f);
                }
                else{
                    gameDataContext.SetTownSwitchState("disableBonus");
                    ButtonAnimation(townSwitchBonusButton, false, 150);
                }
            
                // The first-ever Sunset entry only records the flag; every later entry calls
                // ShowInterstitialWhenWorldChange, with no level check here.
                if (!database.GetBool("sunsetFirstEnter", false)) {
                    database.SetBool("sunsetFirstEnter", true);
                }
                else {
                    ShowInterstitialWhenWorldChange();
                }
            }
        }

        /// <summary>
        /// Calls GoStraightToWinter directly, so neither the start-popup check nor the connection
        /// check in GoWinterLand runs on this path.
        /// </summary>
        private  void  OnChangeWinterWorldButtonPressed() {
            if (World.ActiveWorld == WorldType.Third)
                return;
            
            ButtonAnimation(changeMainWorldButton, true);
            ButtonAnimation(changeSunsetWorldButton, true);
            ButtonAnimation(changeWinterWorldButton, false, 19);
            GoStraightToWinter();
            database.SetBool("showWinterButtonArrow", false);
            gameDataContext.UpdateWinterButtonAnimation(false);
        }

        /// <summary>
        /// Shows the event panel in its Soon state and reports the PreEvent funnel step.
        /// </summary>
        private void ShowWinterEventSoonPopup()
        {
            gameDataContext.SetEventPopupState(WinterEventPopupState.Soon, WinterChestState.None);
            EventFunnelTracker.SendEvent(EventFunnelStepType.PreEvent);
            
            PushView("event_panel");
        }
        
        private void ShowWinterEventEndPopup()
        {
            // Reloads player data and treats the event as finished only if the entry at index 2 of
            // NewWorldData has positive Exp; otherwise no popup is shown.
            var eventFinished = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").NewWorldData[2].Exp > 0;
            if (eventFinished)
            {
                gameDataContext.SetEventPopupState(WinterEventPopupState.EventEnd, _playerData.WinterChestData.State);
                PushView("event_panel");
            }
        }

        /// <summary>
        /// Until the start popup has been seen, this only shows the Go popup and saves player data,
        /// without changing world.
        /// </summary>
        public void GoWinterLand() {
            if (_playerData.WinterEventData != null &&
                !_playerData.WinterEventData.HasSeenStartPopup)
            {
                gameDataContext.SetEventPopupState(WinterEventPopupState.Go, WinterChestState.None);
                PushView("event_panel");
                dataProvider.PersistPlayerData();
                return;
            }

            // Leaving another world first needs a successful connection: on success
            // GoStraightToWinter runs, on failure the loading panel is closed and an error panel
            // is pushed.
            if (World.ActiveWorld != WorldType.Third) {
                PushView("loading_panel");
                // The success callback does not close loading_panel itself; GoStraightToWinter's
                // CloseAllViews removes it.
                SceneAttachment.AttachCoroutine(ConnectionController.Instance.Connect("http://google.com",
                    GoStraightToWinter,
                    () => {
                        CloseView("loading_panel");
                        PushView("event_error_panel");
                    }
                ));
            }
            else {
                GoStraightToWinter();
            }
        }

        /// <summary>
        /// When Winter is already active, this shows the running-event popup instead of switching.
        /// </summary>
        private void GoStraightToWinter() {
            if (World.ActiveWorld != WorldType.Third) {
                // Clears every open view, including a loading panel from GoWinterLand, before the
                // transition panel is shown.
                CloseAllViews();
                PushView("transitions_panel");
                LeanTween.delayedCall(1f, CloseTransitionsPanel);
                World.ActiveWorld = WorldType.Third;
                ChangeBackground(World.ActiveWorld);
                gameDataContext.SetAreaTransitionsPopup("winterland");
                PushView("transitions_panel");

                if(_playerData.NewWorldData[(int)World.ActiveWorld].HasTownSwitchBonus){
                    gameDataContext.SetTownSwitchState("winterlandBonus");
                    ButtonAnimation(townSwitchBonusButton, true, 19f);
                }
                else{
                    gameDataContext.SetTownSwitchState("disableBonus");
                    ButtonAnimation(townSwitchBonusButton, false, 150);
                }
                // The first-ever Winter entry only records the flag; later entries try an
                // interstitial if the Greenland real level has reached
                // World.SunsetWorldActivationLevel.
                if (!database.GetBool("winterFirstEnter", false)) {
                    database.SetBool("winterFirstEnter", true);
                }
                else {
                    if (dataProvider.GetRealPlayerLevel(WorldType.First) >= World.SunsetWorldActivationLevel)
                    {
                        ShowInterstitialWhenWorldChange();
                    }
                }
                // Reports the Click funnel step for every actual switch into Winter.
                EventFunnelTracker.SendEvent(EventFunnelStepType.Click);
            }
            else {
                // A Gold chest state selects the max-claimed running popup; any other state
                // selects the plain running popup.
                var popupState =
                    _playerData.WinterChestData.State == WinterChestState.Gold ? WinterEventPopupState.EventRunningMaxClaimed : WinterEventPopupState.EventRunning;
                
                gameDataContext.SetEventPopupState(popupState, WinterChestState.None);
                PushView("event_panel");
            }
            // Runs in both branches, so the Greenland and Sunset buttons end up slid in whether or
            // not a switch happened.
            ButtonAnimation(changeMainWorldButton, true);
            gameDataContext.UpdateGreenlandWorldButtons(true);
            ButtonAnimation(changeSunsetWorldButton, true);
        }

        /// <summary>
        /// Besides showing an interstitial, a shown ad here also grants the town-switch bonus for
        /// the active world; with remove-ads the bonus is granted without an ad.
        /// </summary>
        private void ShowInterstitialWhenWorldChange()
        {
            // Read once at the start, so the call that first sets FirstChangedWorld below still
            // sees false. The first world change ever therefore shows no ad and grants no bonus.
            var isFirstChangeWorld = database.GetBool("FirstChangedWorld", false);
            // After the cooldown or on the first eligible change of the session; but only when
            // FirstChangedWorld was already stored as true.
            if (Time.time >= lastAdShowTime+dataProvider.GetCoolDownTime() || firstWorldChange)
            {
                // On a shown ad, lastAdShowTime restarts the cooldown and the bonus state string
                // is picked from the active world, falling back to greenlandBonus for First.
                if (isFirstChangeWorld)
                {
                    if (CityMergeServices.GetAdManager().CanShowInterstitial())
                    {
                        Debug.Log("Restart cool down : " + Time.time + "-" + lastAdShowTime);
                        lastAdShowTime = Time.time;
                        CityMergeServices.GetAdManager().ShowInterstitial();

                        ButtonAnimation(townSwitchBonusButton, true, 19f);
                        var townSwitchState = "greenlandBonus";
                         switch (World.ActiveWorld) 
                         {
                             case WorldType.Second:
                                 townSwitchState = "sunsetlandBonus";
                                 break;                 
                             case WorldType.Third :
                                 townSwitchState = "winterlandBonus";
                                 break; 
                         }
                        dataProvider.SetTownSwitchBonus(World.ActiveWorld, true);
                        gameDataContext.SetTownSwitchState(townSwitchState);
                    }
                    else
                    {
                        CityMergeServices.GetAdManager().PrepareInterstitial();
                    }

                    // Cleared only on this path, so changes blocked by FirstChangedWorld keep the
                    // session bypass for later.
                    if (firstWorldChange)
                    {
                        firstWorldChange = false;
                    }
                }
            }

            if (!isFirstChangeWorld)
            {
                database.SetBool("FirstChangedWorld", true);
            }

            // Same bonus grant with no ad when remove-ads is active. If an ad was shown above in
            // this call, lastAdShowTime equals Time.time and firstWorldChange is false, so this
            // condition then holds only when the cooldown is zero or less.
            if (dataProvider.IsRemoveAds())
            {
                if (Time.time >= lastAdShowTime+dataProvider.GetCoolDownTime() || firstWorldChange)
                {
                    if (isFirstChangeWorld)
                    {
                        ButtonAnimation(townSwitchBonusButton, true, 19f);
                        var townSwitchState = "greenlandBonus";
                        switch (World.ActiveWorld) 
                        {
                            case WorldType.Second:
                                townSwitchState = "sunsetlandBonus";
                                break;                 
                            case WorldType.Third :
                                townSwitchState = "winterlandBonus";
                                break; 
                        }
                    
                        dataProvider.SetTownSwitchBonus(World.ActiveWorld, true);
                        gameDataContext.SetTownSwitchState(townSwitchState);
                        // The free grant also restarts the shared cooldown, limiting free bonuses
                        // to one per cooldown period.
                        lastAdShowTime = Time.time;
                    }
                }
            }
        }

        private void OnSettingsButtonPressed() {
            Debug.Log("Settings settings ");
            PushView("settings_panel");
        }

        private void OnDropIncreaseButtonPressed() {
            PushView("currency_shop_view");
        }

        private void OnSunsetCrateTimerRewardedButtonPressed() {
            PushView("faster_crates_popup");
        }

        private void OnAchievementsButtonPressed() {
            PushView("achievement_panel");
        }

        private void OnWinterChestButtonPressed() {
            PushView("winter_chest_panel");
            gameDataContext.UpdateWinterChestButtonAnimation(false);
            database.SetBool("winterChestButtonTutorial", true);
        }

        /// <summary>
        /// Refreshes the booster indicators and the crate sprites from the DataProvider purchase
        /// flags and the player's BetterCrateType.
        /// </summary>
        public void CheckProgressButtonIndicatorState() {
            var showProgressIndicator = !dataProvider.HasPurchasedAllBoosters() &&
                !(dataProvider.GetPlayerLevel(WorldType.First) < dataProvider.GetSingleData<GameConfig>("Data/gameConfig").showDropIncreaseLevel);
            // Each 4X or 75 indicator replaces its plain counterpart: when the stronger purchase
            // exists, the plain indicator is switched off after being set.
            dropIncreaseIndicator.gameObject.SetActive(dataProvider.HasPurchasedDropIncrease());
            dropIncreaseIndicator4X.gameObject.SetActive(dataProvider.HasPurchasedDropIncrease4X());

            if (dataProvider.HasPurchasedDropIncrease4X()) {
                dropIncreaseIndicator.gameObject.SetActive(false);
            }
            
            mysteryBoxIndicator.gameObject.SetActive(dataProvider.HasPurchasedMoreMystery());
            mysteryBoxIndicator75.gameObject.SetActive(dataProvider.HasPurchasedMoreMystery75());

            if (dataProvider.HasPurchasedMoreMystery75()) {
                mysteryBoxIndicator.gameObject.SetActive(false);
            }

            // Normal crates use a separate texture per world; every higher tier uses one shared
            // texture for all three worlds.
            var crateType = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").BetterCrateType;
            var path = "Textures/Crate_ui";
            var pathSunset = "Textures/Sunset_Crate_ui";
            var pathWinter = "Textures/Winter_Crate_ui";
            switch (crateType) {
                case BetterCrateType.Normal:
                    path = "Textures/Crate_ui";
                    pathSunset = "Textures/Sunset_Crate_ui";
                    pathWinter = "Textures/Winter_Crate_ui";
                    break;
                case BetterCrateType.TierTwo:
                    path = "Textures/Crate_lvl2_ui";
                    pathSunset = "Textures/Crate_lvl2_ui";
                    pathWinter = "Textures/Crate_lvl2_ui";
                    break;
                case BetterCrateType.TierThree:
                    path = "Textures/Crate_lvl3_ui";
                    pathSunset = "Textures/Crate_lvl3_ui";
                    pathWinter = "Textures/Crate_lvl3_ui";
                    break;
                case BetterCrateType.TierFour:
                    path = "Textures/Crate_lvl4_ui";
                    pathSunset = "Textures/Crate_lvl4_ui";
                    pathWinter = "Textures/Crate_lvl4_ui";
                    break;
                case BetterCrateType.TierFive:
                    path = "Textures/Crate_lvl5_ui";
                    pathSunset = "Textures/Crate_lvl5_ui";
                    pathWinter = "Textures/Crate_lvl5_ui";
                    break;
                case BetterCrateType.TierSix:
                    path = "Textures/Crate_lvl6_ui";
                    pathSunset = "Textures/Crate_lvl6_ui";
                    pathWinter = "Textures/Crate_lvl6_ui";
                    break;
                case BetterCrateType.TierSeven:
                    path = "Textures/Crate_lvl7_ui";
                    pathSunset = "Textures/Crate_lvl7_ui";
                    pathWinter = "Textures/Crate_lvl7_ui";
                    break;
                // Any BetterCrateType not listed throws, leaving the three crate sprites
                // unchanged.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Resources.Load returns null when no sprite exists at the path, which would leave the
            // Image without a sprite.
            betterCratesImage.sprite = Resources.Load<Sprite>(path);
            betterSunsetCratesImage.sprite = Resources.Load<Sprite>(pathSunset);
            betterWinterCratesImage.sprite = Resources.Load<Sprite>(pathWinter);
        }

        private void OnScreenTapped() {
            CloseCurrentView();
        }

        /// <summary>
        /// Editor-only shortcuts: T pushes and D closes the unsuffixed shop view.
        /// </summary>
        private void Update() {
            if (Application.isEditor) {
                if (Input.GetKeyDown(KeyCode.T)) {
                    PushView("shop_panel_view");
                }
                else if (Input.GetKeyDown(KeyCode.D)) {
                    CloseView("shop_panel_view");
                }
            }
        }

        /// <summary>
        /// A tap closes the current view only when the press was seen, no view transition is
        /// running and Utils.IsUIObject returns false for the event system. Both action handlers
        /// return false for every action.
        /// </summary>
        public bool OnActionTrigger(string actionID, EventSystem current) {
            switch (actionID) {
                case "LeftMouseDown":
                    leftMouseDown = true;
                    break;

                case "LeftMouseUp":
                    if (leftMouseDown && !IsInTransition() && !Utils.IsUIObject(current))
                        OnScreenTapped();
                    leftMouseDown = false;
                    break;
            }

            return false;
        }

        public bool OnActionEnd(string actionID, EventSystem current) {
            return false;
        }

        /// <summary>
        /// Slides a button horizontally over 0.2 seconds: enabled buttons all go to x -60, disabled
        /// ones to disableXPos, which is 19 unless the caller passes another value.
        /// </summary>
        public void ButtonAnimation(Button obj, bool enable, float disableXPos = 19) {
            var spot = obj.GetComponent<RectTransform>();
            if (enable) {
                LeanTween.moveX(spot, -60, 0.2f);
            }
            else {
                LeanTween.moveX(spot, disableXPos, 0.2f);
            }
        }

        /// <summary>
        /// Pays 20 times the active world's gold per second without double gold, and hides the
        /// button with its bonus flag cleared. Example: 5 gold per second gives 100 soft currency.
        /// </summary>
        private void OnClickTownSwitchBonusButton() {
            AudioController.Inst.PlayEffect("buildingUnlocked");
            ButtonAnimation(townSwitchBonusButton, false, 150);
            dataProvider.SetTownSwitchBonus(World.ActiveWorld, false);
            gameDataContext.SetTownSwitchState("disableBonus");
            PlayWorldChangeBonusAnimation();


            // The same figure is recomputed inside PlayWorldChangeBonusAnimation for the floating
            // text.
            var productionPerSec = gameDataContext.GetGoldPerSecondWithoutDoubleGold(World.ActiveWorld) * 20;
            dataProvider.AddSoftCurrency(productionPerSec * 1, World.ActiveWorld);
        }

        /// <summary>
        /// Pays the chest prize for the active world, claims it, and re-shows the button if the
        /// active world still has a chest state to claim.
        /// </summary>
        private void OnClickWinterChestBonusButton() {
            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            var chest = playerData.WinterChestData;
            var winterPrizes = dataProvider.GetSingleData<WinterPrizeDataList>("Data/Buildings/winterPrizeData")
                .WinterPrizeData;

            // The prize row is picked by the overall chest State, while the claim below uses the
            // per-world state.
            var prize = winterPrizes[(int) chest.State];
            // Greenland pays the coin multiplier; every other world pays the bucks multiplier.
            // Example: raw currency 10 per second with a multiplier of 30 adds 300.
            double amountToAdd = World.ActiveWorld == WorldType.First ? prize.CoinPrizeSec : prize.BucksPrizeSec;
            var currencyPerSec = AchievementManager.Instance.GetRawCurrencyPerSecond(World.ActiveWorld) * amountToAdd;
            dataProvider.AddSoftCurrency(currencyPerSec, World.ActiveWorld);

            // The state is read before Claim so the badge keys at the end can use the state that
            // was just claimed.
            var oldState = chest.GetChestState(World.ActiveWorld);
            chest.Claim(oldState, World.ActiveWorld);
            dataProvider.PersistPlayerData();

            // The animation starts from the object tagged winter_chest_bonus, which must exist
            // while the currency icon is present.
            PlayWorldChangeBonusAnimation("winter_chest_bonus");

            // Hidden first and shown again only if the state after claiming is Bronze, Silver or
            // Gold.
            gameDataContext.SetWinterChestBonusButton(false);

            var newState = chest.GetChestState(World.ActiveWorld);
            {
                string switchState = null;
                switch (newState) {
                    case WinterChestState.Bronze:
                        switchState = "bronzeChestBonus";
                        break;
                    case WinterChestState.Silver:
                        switchState = "silverChestBonus";
                        break;
                    case WinterChestState.Gold:
                        switchState = "goldChestBonus";
                        break;
                }

                if (switchState != null) {
                    EventRewardTracker.SendEvent(EventRewardStepType.Claim, newState);
                    gameDataContext.SetWinterChestBonusSwitchState(switchState);
                    gameDataContext.SetWinterChestBonusButton(true);
                }
            }

            // The badge state key includes the active world, the count key includes the claimed
            // state, and player data is saved again after the badge values are written.
            var badgeStateKey = "ui.topbar.winter.badge.state." + World.ActiveWorld;
            gameDataContext.SetValue(badgeStateKey, oldState);
            var badgeCountKey = "ui.topbar.winter.badge.count." + oldState;
            gameDataContext.SetValue(badgeCountKey, playerData.WinterBadgeData.GetWinterBadgeCount(oldState));
            dataProvider.PersistPlayerData();
        }

        /// <summary>
        /// Plays the bonus effects from the object tagged floatingBonusObjectName toward the object
        /// tagged CurrencyIcon. Without a currency icon only the log line runs.
        /// </summary>
        public void PlayWorldChangeBonusAnimation(string floatingBonusObjectName = "bonus") {
            Debug.Log("played world change bonus animation");

            var icon = GameObject.FindGameObjectWithTag("CurrencyIcon");
            var fxName = "goldFX";
            switch (World.ActiveWorld) {
                case WorldType.First:
                    fxName = "goldFX";
                    break;
                case WorldType.Second:
                    fxName = "bucksFX";
                    break;
                case WorldType.Third:
                    fxName = "winterFX";
                    break;
            }

            if (icon != null) {
                // FindGameObjectWithTag returns null when nothing carries the tag, so this line
                // needs such an object to exist.
                var origin = GameObject.FindGameObjectWithTag(floatingBonusObjectName).transform.position;
                var floatingGameObject = ServiceLocator.Instance.GetService<PoolProvider>()
                    .RequestGameObject("floatingBonusFX");
                var mergeParticle = ServiceLocator.Instance.GetService<PoolProvider>()
                    .RequestGameObject("mergeFX");
                var floatingGameObjectPosition = origin;
                // Places the floating text one unit along z from the main camera's z, keeping the
                // source's x and y.
                floatingGameObjectPosition.z = Camera.main.transform.position.z + 1;

                floatingGameObject.transform.position = floatingGameObjectPosition;
                // Effect scales follow the camera's orthographic size: size 10 gives scale 1 for
                // the floating text and 1.25 for the currency effect.
                floatingGameObject.transform.localScale = Vector3.one / 10 * Camera.main.orthographicSize;
                var floatingGameObjectScript = floatingGameObject.GetComponent<FloatingGameObject>();
                var productionPerSec = gameDataContext.GetGoldPerSecondWithoutDoubleGold(World.ActiveWorld) * 20;
                floatingGameObjectScript.SetText($"{productionPerSec:0.00}", Color.white);
                floatingGameObjectScript.SetImageType((FloatingGameObjectType) World.ActiveWorld);
                floatingGameObjectScript.Animate();

                mergeParticle.transform.position = floatingGameObjectPosition;
                mergeParticle.transform.localScale = Vector3.one / 10 * Camera.main.orthographicSize;
                var movementTime = 1f;

                var currencyFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject(fxName);
                currencyFX.transform.position = origin;
                currencyFX.transform.localScale = Vector3.one / 8 * Camera.main.orthographicSize;
                // The currency effect flies to the icon in one second and is deactivated one
                // second after it arrives.
                LeanTween.move(currencyFX, icon.transform.position, movementTime).setOnComplete(() => {
                    LeanTween.delayedCall(movementTime, () => {
                        currencyFX.SetActive(false);
                    });
                });

                // Pulses the icon when the flight ends: running tweens are cancelled and the scale
                // is reset so overlapping pulses start from scale 1, then it grows to 2 over 0.15
                // seconds and shrinks back.
                LeanTween.delayedCall(movementTime, () => {
                    LeanTween.cancel(icon);
                    icon.transform.localScale = Vector3.one;
                    LeanTween.scale(icon, Vector3.one * 2, 0.15f).setEase(LeanTweenType.easeInCirc).setOnComplete(
                        () => {
                            LeanTween.scale(icon, Vector3.one, 0.15f).setEase(LeanTweenType.easeOutCirc);
                        });
                });
            }
        }


        /// <summary>
        /// Refreshes the chest bonus button and the starter pack button for the new world; oldtype
        /// is not read.
        /// </summary>
        public void OnWorldChanged(WorldType oldtype) {
            ShowWinterChestBonusButtons();
            gameDataContext.UpdateStarterpackButtonActive();
        }

        /// <summary>
        /// Maps the active world's chest state to a bonus state string, with disableChestBonus for
        /// None, and shows the button only for states other than None.
        /// </summary>
        public void ShowWinterChestBonusButtons() {
            var chestState = "disableChestBonus";
            gameDataContext.SetWinterChestBonusButton(false);

            var chest = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").WinterChestData;
            var state = chest.GetChestState(World.ActiveWorld);
            switch (state) {
                case WinterChestState.Bronze:
                    chestState = "bronzeChestBonus";
                    break;
                case WinterChestState.Silver:
                    chestState = "silverChestBonus";
                    break;
                case WinterChestState.Gold:
                    chestState = "goldChestBonus";
                    break;
            }

            gameDataContext.SetWinterChestBonusButton(state != WinterChestState.None);

            // Reports the Success funnel step whenever this refresh runs with Winter active.
            if (World.ActiveWorld == WorldType.Third)
            {
                EventFunnelTracker.SendEvent(EventFunnelStepType.Success);
            }
            
            gameDataContext.SetWinterChestBonusSwitchState(chestState);
        }
    }
}
