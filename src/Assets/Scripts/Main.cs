/*
 * Boots and drives the game scene. Awake registers the shared data context and starts the service
 * layer, which calls OnStart as its completion callback. OnStart builds three worlds, attaches
 * per-world controllers, creates the UI panel controllers, links their events, rebuilds saved
 * buildings and copies saved player data into the data context. Most controllers are added to one
 * Entitas Systems pipeline that is initialized once inside OnStart and executed every frame from
 * Update. The static worlds array is shared with other code through Worlds and GetGridController,
 * and player data is written out when the app pauses or loses focus.
 */
using System;
using System.Collections.Generic;
using Entitas;
using Game.Scripts.Controllers;
using Game.Scripts.Controllers.UI.Panels;
using Game.Scripts.Data;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.FPS;
using BrataRen.CityMerge.Tutorial;
using BrataRen.CityMerge.UI;
using BrataRen.Framework;
using BrataRen.Framework.Core.EventSystem;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Advertising;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using UnityEngine;
using World = BrataRen.CityMerge.WorldArea.World;
using WorldType = BrataRen.CityMerge.WorldArea.WorldType;

namespace BrataRen.CityMerge {

    /// <summary>
    /// Unity component that owns the startup sequence. The order of calls in OnStart matters,
    /// because later steps read fields that earlier steps fill.
    /// </summary>
    public class Main : MonoBehaviour {
        /// <summary>
        /// Static access to the worlds. It is null until OnStart allocates the array, and the
        /// array's slots stay null until InitWorlds fills them.
        /// </summary>
        public static WorldArea.World[] Worlds {
            get { return _worlds; }
        }
        /// <summary>
        /// Set up in OnStart through SetupVersion and then Init by way of SetupVersionNumber, in
        /// that order.
        /// </summary>
        public VersionManager version = new VersionManager();
        private StackableService stackableService;

        private WorldManager worldManager;
        private CameraSizeController cameraSizeController;
        private ShakeController shakeController;
        private AudioController audioController;

        private CurrencyShopPanelHelper currencyShopPanelHelper;

        private DataProvider dataProvider;
        private GameDataContext gameDataContext;
        private FramePerSecond fps;
        private TutorialScriptLibrary tutorialScriptLibrary;
        private WorldChangeController _worldChangeController;
        private UINavigationController uiNavigationController;
        private ConnectionController _connectionController;

        private ShopPanelController shopPanelController;
        private ShopItemController shopItemController;
        private NewBuildingPanelController newBuildingPanelController;
        private InfoPanelController infoPanelController;
        private DiamondPanelController _diamondPanelController;
        private AccumulatedCurrencyPanelController accumulatedCurrencyPanelController;
        private DoubledPanelController doubledPanelController;
        private DoubleGoldProductionPanelController doubleGoldProductionPanelController;
        private ErrorPanelController errorPanelController;
        private EventErrorPanelController _eventErrorPanelController;
        private RateUsPanelController _rateUsPanelController;
        private SettingsPanelController settingsPanelController;
        private BottomPanelController bottomPanelController;
        private MysteryBoxPanelController mysteryBoxPanelController;
        private WinterChestPanelController _winterChestPanelController;
        private EventPanelController _eventPanelController;
        private StarterPackPanelController _starterPackPanelController;
        private DropIncreaseShopController dropIncreaseShopController;

        private CurrencyShopPanelController storeCurrencyPanelController;

        private AchievementPanelController _achievementPanelController;

        private CurrShopRedirectPanelController currShopRedirectController;
        private IAdProvider adService;

        /// <summary>
        /// Static, so every Main instance shares it. Each run of OnStart replaces it with a new
        /// three-slot array.
        /// </summary>
        private static WorldArea.World[] _worlds = null;

        /// <summary>
        /// Single Entitas pipeline holding the world manager, camera sizing, each world and most
        /// controllers. Initialize runs once at the end of controller setup, and Execute runs every
        /// frame.
        /// </summary>
        private Systems coreGameSystem;

        private Game.Scripts.Controllers.GAchievement.AchievementManager _achievementManager;
        private Game.Scripts.Controllers.FasterCratesController _fasterCratesController;
        private StarterPackController _starterPackController;
        private RemoveAdsPanelController _removeAdsPanelController;
        public static bool isSRDebuggerInited;

        private MergeCityNavigationController _mergeCityNavigationController;
        private PrestigePanelController _prestigePanelController;
        private PrestigeAcceptController _prestigeAcceptController;
        private PrestigeInfoController _prestigeInfoController;
        private FasterCratesPanelController _fasterCratesPanelController;
        private WarningPanelController _warningPanelController;

        /// <summary>
        /// Set first thing in OnStart. Update and OnApplicationPause return early while it is
        /// false, because the fields they use are still null before then.
        /// </summary>
        private bool _isStarted;

        void Awake() {
            // With multi-touch off, Unity reports only one touch, so drag and tap handling sees a
            // single pointer.
            Input.multiTouchEnabled = false;
            // The data context must be registered before services start, because OnStart calls
            // ListenUpdateEvent on it straight away.
            CreateDataContext();
            // OnStart is passed as the completion callback; nothing else in this class starts the
            // game.
            CityMergeServices.Initialize(OnStart);
        }

        private void OnStart() {
            _isStarted = true;
            gameDataContext.ListenUpdateEvent ();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            version.SetupVersion ();
            SetupVersionNumber ();
            // The size of three matches the loop in InitWorlds, which creates one world for each
            // index from 0 to 2.
            _worlds = new BrataRen.CityMerge.WorldArea.World[3];
            Debug.Log("Initing worlds " + 3);
            Pools.sharedInstance.SetAllPools();
            // Trackers start before any world exists. TrackerPayload receives the same array
            // object that InitWorlds fills later, but its slots are still null at this point.
            InitTrackers();

            // The navigation controller is found in the scene, not created. InitControllers later
            // casts it to MergeCityNavigationController, so the scene instance must be of that
            // type.
            uiNavigationController = FindObjectOfType<UINavigationController>();
            uiNavigationController.OnStart();

            fps = new FramePerSecond();
            worldManager = new WorldManager();
            cameraSizeController = new CameraSizeController();

            // Systems.Add returns the pipeline, which lets the calls chain. Worlds and controllers
            // are appended later by InitWorlds and InitControllers.
            coreGameSystem = new Systems()
                .Add(worldManager)
                .Add(cameraSizeController)
            ;

            // Order matters here. InitWorlds creates the worlds that InitControllers fills with
            // per-world controllers, and both must finish before Initialize so that every added
            // system gets initialized.
            InitWorlds();
            InitControllers();

            coreGameSystem.Initialize();

            // InitUI needs tutorialScriptLibrary, the faster crates controller and the starter
            // pack controller from InitControllers, so it has to run after it. InitAudio only
            // needs saved player data.
            InitUI();
            InitAudio();
            // Shows the banner when the GDPR service later reports that it has booted. The
            // listener is removed again in OnDestroy.
            EventDispatcher.AddEventListener("gdpr-boot-complete", continueInitAfterGDPRServiceBootComplete, true);

            var persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
            // Saved buildings are rebuilt only when the "Stepfff" flag is set. In that case three
            // tutorial flags are forced on first, so the TapUICrate checks below and in
            // RestoreLastPurchases take their enabled path.
            if (persistencyService.GetBool("Stepfff", false)) {
                persistencyService.SetBool("OpenSecondCrate", true);
                persistencyService.SetBool("Welcome", true);
                persistencyService.SetBool("TapUICrate", true);
                LoadCity();
            }

            // Runs after every world has a BackgroundSpawnController from InitControllers. A world
            // whose grid has zero empty cells sets its own full flag in the data context. A world
            // with any free cell leaves its flag untouched.
            foreach (var world in _worlds) {
                world.BackgroundSpawnController.GiveAccumulatedResources();

                if (world.GridController.GetNumEmptyCells() == 0) {
                    switch (world.Type) {
                        case WorldType.Second:
                            gameDataContext.UpdateSunsetIsFull(true);
                            break;

                        case WorldType.First:
                            gameDataContext.UpdateGreenlandIsFull(true);
                            break;
                        case WorldType.Third:
                            gameDataContext.UpdateWinterIsFull(true);
                            break;
                    }
                }
            }
                
            // update to remove ads if tier 2 more crates or extra crate purchased in older version
            if (!persistencyService.GetBool("HackRemoveAds", false)) {
                // The flag is written before the purchase checks, so this block runs at most once
                // per saved profile, whether or not remove ads ends up enabled.
                persistencyService.SetBool("HackRemoveAds", true);

                // Any one of these three past purchases is enough to turn on remove ads.
                if (dataProvider.HasPurchasedTierTwoBetterCratesIncrease() ||
                    dataProvider.HasPurchasedDropIncrease() ||
                    dataProvider.HasPurchasedMoreMystery()) {
                    dataProvider.EnableRemoveAds();
                }
            }

            // Consent handling and the banner only happen once the TapUICrate flag is set.
            if (persistencyService.GetBool ("TapUICrate", false)) {

                // When consent has any recorded answer, consent is first revoked and then granted
                // again only if the status is ACCEPT. Any other recorded answer leaves only the
                // revoke call. A NO_RESPONSE status skips the whole block.
                if (CityMergeServices.GetGdprClientService ().GetConsentStatus () != BrataRen.Framework.Services.DataPolicy.ConsentStatus.NO_RESPONSE) {
                    GDPRManager gdprMgr = new GDPRManager ();

                    gdprMgr.RevokeConsent ();

                    if(CityMergeServices.GetGdprClientService ().GetConsentStatus () == BrataRen.Framework.Services.DataPolicy.ConsentStatus.ACCEPT) {
                        gdprMgr.GrantConsent ();
                    }

                    CityMergeServices.GetAdManager ().ShowBanner ();

                }
                CityMergeServices.GetAdManager ().ShowBanner ();
            }

            // The interstitial and the rewarded video are prepared on every start, whatever the
            // banner branch above did.
            CityMergeServices.GetAdManager().PrepareInterstitial();
            CityMergeServices.GetAdManager().PrepareRewardedVideo();

            // InitEvents uses panel controllers from InitUI and per-world controllers from
            // InitControllers, so it must stay after both.
            InitEvents();

            // Each stored arrow flag turns on the matching world button animation. A missing key
            // reads as false and leaves the animation off.
            if (persistencyService.GetBool("showSunsetButtonArrow", false)) {
                gameDataContext.UpdateSunsetButtonAnimation(true);
            }

            if (persistencyService.GetBool("showWinterButtonArrow", false)) {
                gameDataContext.UpdateWinterButtonAnimation(true);
            }

            // A PrestigeTutorial value of exactly 1 turns on the prestige badge animation. If no
            // player data is found, this step is skipped.
            PlayerData playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            if (playerData != null && playerData.PrestigeTutorial == 1) {
                gameDataContext.UpdatePrestigeBadgeButtonAnimation(true);
            }

            // These run last, once all controllers and panels exist, because they use the currency
            // shop panel, the navigation controller and the data context.
            RestoreLastPurchases();
            ShowEventPopups();
            ShowWinterChestBonusButtons();
        }

        private void ShowWinterChestBonusButtons () {
            _mergeCityNavigationController.ShowWinterChestBonusButtons();
        }
        /// <summary>
        /// Shows the winter event end popup once, and only if the player has winter experience and
        /// the event's end time has passed.
        /// </summary>
        private void ShowEventPopups() {
            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            WinterEventData winterEvent = playerData.WinterEventData;
            if (winterEvent != null && !winterEvent.HasSeenEndPopup) {
                // EventEndTime is read as seconds since the Unix epoch in UTC. If the event ended
                // one hour before now, timeSinceEnd is plus one hour and the check below passes.
                // If the end lies in the future, the span is negative and nothing is shown.
                DateTime eventEndTime = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(winterEvent.EventEndTime);
                TimeSpan timeSinceEnd = DateTime.UtcNow - eventEndTime;
                // Experience above zero in NewWorldData entry 2 is what counts as having reached
                // winter here.
                bool hasPlayerReachedWinter = playerData.NewWorldData [2].Exp > 0;

                // this shows that the player stayed active in winter after the event was over
                if (timeSinceEnd.TotalMilliseconds > 0 &&
                    hasPlayerReachedWinter) {
                    gameDataContext.SetEventPopupState (WinterEventPopupState.EventEnd, playerData.WinterChestData.State);
                    uiNavigationController.PushView ("event_panel", false);
                    // The seen flag is saved right away, so this popup appears at most once per
                    // profile.
                    winterEvent.HasSeenEndPopup = true;
                    dataProvider.PersistPlayerData();
                }

            }
        }

        private void SetupVersionNumber() {
            version.Init ();
        }

        /// <summary>
        /// Restores store purchases only when the TapUICrate flag is set and the currency shop
        /// controller exists. InitUI creates that controller before OnStart reaches this call.
        /// </summary>
        private void RestoreLastPurchases() {
            var persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
            if (storeCurrencyPanelController != null && persistencyService.GetBool("TapUICrate", false)) {
                storeCurrencyPanelController.RestorePurchases();
            }
        }

        /// <summary>
        /// Removes the GDPR listener added in OnStart, so the event dispatcher does not call back
        /// into a destroyed component.
        /// </summary>
        void OnDestroy() {
            EventDispatcher.RemoveEventListener ("gdpr-boot-complete", continueInitAfterGDPRServiceBootComplete);
        }

        /// <summary>
        /// Both parameters are ignored; any gdpr-boot-complete event simply shows the banner.
        /// </summary>
        private void continueInitAfterGDPRServiceBootComplete(string i_eventtype, Dictionary<string, object> i_eventpayload) {
            CityMergeServices.GetAdManager().ShowBanner();
        }

        /// <summary>
        /// Builds every world's controllers, then the systems that serve all worlds. Shared
        /// controllers are created once, and per-world ones get their own instance. Each world's
        /// RegisterControllers call comes after all of its controllers are assigned.
        /// </summary>
        private void InitControllers()
        {
            // initialize variable refs just to make the intent more clear
            _mergeCityNavigationController = (MergeCityNavigationController)uiNavigationController;
            // The handler lives on the World type itself, so one subscription sends world changes
            // from any world to the navigation controller.
            World.WorldChangeEventHandler += _mergeCityNavigationController.OnWorldChanged;
            _mergeCityNavigationController.gameDataContext = gameDataContext;
            _mergeCityNavigationController.dataProvider = dataProvider;

            for (int world = 0; world < _worlds.Length; world++) {
                var activeWorld = _worlds [world];
                activeWorld.MergeHighlightController = new MergeHighlighterController(activeWorld);

                // Created on the first pass only, so all three worlds share one faster crates
                // controller and it joins the pipeline once.
                if (_fasterCratesController == null) {
                    _fasterCratesController = new Game.Scripts.Controllers.FasterCratesController(gameDataContext, dataProvider);
                    coreGameSystem.Add(_fasterCratesController);
                }
                activeWorld.CrateSpawnController = new CrateSpawnController(activeWorld, gameDataContext, _fasterCratesController);

                activeWorld.SoftCurrGenController = new SoftCurrencyGenerationController(activeWorld, gameDataContext);

                activeWorld.GameController = new GameController(activeWorld, gameDataContext);
                activeWorld.CrateOpenerController = new CrateOpenerController(activeWorld, gameDataContext);
                activeWorld.MergeCityNavigationController = _mergeCityNavigationController;
                // The background spawner receives the whole worlds array plus this world's type
                // and crate spawner, so it must be created after CrateSpawnController.
                activeWorld.BackgroundSpawnController = new BackgroundSpawnController(_worlds, activeWorld.Type, activeWorld.CrateSpawnController, gameDataContext);

                activeWorld.CapacityController = new GridCapacityController(activeWorld);
                activeWorld.MergeComboController = new MergeComboController();
                // Each BuildingMergeEvent raised by this world's game controller is passed to this
                // world's combo controller through OnMerge.
                activeWorld.GameController.BuildingMergeEvent += activeWorld.MergeComboController.OnMerge;
                activeWorld.DraggingController = new DraggingController(activeWorld);
                // Drag input on this world is forwarded to its game controller.
                activeWorld.DraggingController.AddDragHandler(activeWorld.GameController);
                activeWorld.GiftBoxReplenishController = new GiftBoxReplenishController(gameDataContext, activeWorld.Type);
                activeWorld.GoldPerMinuteController = new GoldPerMinuteController(worldManager, gameDataContext, activeWorld);

                // Only the Second world gets a party house controller, and only the Third gets a
                // frozen house controller. The other worlds leave these null, which InitEvents
                // checks before calling Initialize.
                if (activeWorld.Type == WorldType.Second) {
                    activeWorld.PartyHouseController = new PartyHouseController(activeWorld);
				}

				if (activeWorld.Type == WorldType.Third) {
					activeWorld.FrozenHouseController = new FrozenHouseController(activeWorld);
				}

                // Called after every controller above has been assigned to this world.
                activeWorld.RegisterControllers();
            }

            adService = CityMergeServices.GetAdManager();

            stackableService = CityMergeServices.GetStackableService();

            // Special buildings and the tutorial are bound to whichever world is active at
            // startup. World.ActiveWorld is cast to an index to pick it.
            SpecialBuildingController specialBuildingController =
                    new SpecialBuildingController(_worlds[(int)World.ActiveWorld].CrateSpawnController);

            coreGameSystem.Add(specialBuildingController);
                                                    
            _diamondPanelController = DiamondPanelController.Create(uiNavigationController, gameDataContext);

            WorldArea.World activeWorld0 = _worlds[(int)WorldArea.World.ActiveWorld];
            tutorialScriptLibrary = new TutorialScriptLibrary(activeWorld0.CrateSpawnController, activeWorld0.GridController,
                uiNavigationController,_mergeCityNavigationController, gameDataContext);
            coreGameSystem.Add(tutorialScriptLibrary);

            shakeController = new ShakeController(worldManager);
            coreGameSystem.Add(shakeController);

            // Achievements receive all three worlds and, like the controllers below, join the
            // pipeline before Initialize runs.
            _achievementManager = Game.Scripts.Controllers.GAchievement.AchievementManager.CreateAchievementManager(_worlds);
            coreGameSystem.Add(_achievementManager);

            _starterPackController = StarterPackController.CreateStarterpackController(gameDataContext, dataProvider, _mergeCityNavigationController);
            coreGameSystem.Add(_starterPackController);

        }
            
        /// <summary>
        /// Creates one world for each index 0, 1 and 2, using the index cast to WorldType, so
        /// _worlds[i].Type equals (WorldType)i. Each world is also added to the pipeline as a
        /// system.
        /// </summary>
        private void InitWorlds() {
            for (int world = 0; world < 3; world++) {

                var worldType = (WorldType)world;
                _worlds[world] =
                    new World(worldType, worldManager, gameDataContext, uiNavigationController, cameraSizeController, coreGameSystem);
            
                coreGameSystem.Add(_worlds[world]);
            }

            // Tells the data context which world is active, once all three worlds exist.
            gameDataContext.SetWorld(World.ActiveWorld);
        }

        private void InitEvents()
        {
            // Changes to gold per minute in the world active at startup are sent to the diamond
            // panel's Ready.
            _worlds[(int)World.ActiveWorld]
                .GoldPerMinuteController.CurrencyPerMinuteChangeHandler +=
                _diamondPanelController.Ready;

            // A better crates purchase made from the settings panel is passed on to the currency
            // shop helper.
            settingsPanelController.OnBetterCratesPurchaseHandler += currencyShopPanelHelper.OnBetterCratePurchased;

            // The world change controller takes the main camera from the camera size controller,
            // so it must be created after that controller.
            _worldChangeController = new WorldChangeController(gameDataContext, cameraSizeController.MainCamera, cameraSizeController);

            // Party and frozen house controllers exist only for some worlds, so both are
            // null-checked. Every world's soft currency controller and the shop panel are linked
            // both ways: banner updates go into the shop, and shop closing goes back to each
            // world.
            foreach (var world in _worlds) {
                if (world.PartyHouseController != null) {
                    world.PartyHouseController.Initialize();
                }

                if (world.FrozenHouseController != null) {
                    world.FrozenHouseController.Initialize();
                }

                world.SoftCurrGenController.UpdateNewShopBuildingsBanners += shopPanelController.UpdateNewShopBuildings;
                shopPanelController.ShopCloseHandler += world.SoftCurrGenController.OnShopClosed;
            }

            // Indexes world 1 directly. That world must have a party house controller, which
            // InitControllers creates only for WorldType.Second.
            storeCurrencyPanelController.OnBetterCratesPurchaseHandler += _worlds [1].PartyHouseController.OnBetterCratesPurchased;
            _eventPanelController.GoWinterLandEvent += _mergeCityNavigationController.GoWinterLand;
            // Passes the connection controller field on to the navigation controller.
            _mergeCityNavigationController.ConnectionController = _connectionController;
        }

        /// <summary>
        /// Starts the looping background music, then copies the saved music and sound flags into
        /// the data context.
        /// </summary>
        private void InitAudio() {
            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");

            AudioController.Inst.PlayBackgroundMusic("backgroundMusic", true);

            gameDataContext.SetBGEnabled (playerData.MusicEnabled);
            gameDataContext.SetSFXEnabled (playerData.AudioEnabled);
        }

        /// <summary>
        /// Creates the panel controllers, then copies saved player data into the data context. The
        /// background spawner of the world active at startup is shared with the info panel and
        /// receives the mystery box panel.
        /// </summary>
        private void InitUI()
        {
            BackgroundSpawnController backgroundSpawnController =
                _worlds[(int)World.ActiveWorld].BackgroundSpawnController;

            shopPanelController = new ShopPanelController(gameDataContext, _worlds);
            shopItemController = new ShopItemController(shopPanelController);

            newBuildingPanelController = new NewBuildingPanelController(uiNavigationController);

            infoPanelController = InfoPanelController.Create(uiNavigationController, backgroundSpawnController);

            accumulatedCurrencyPanelController = new AccumulatedCurrencyPanelController(uiNavigationController, _worlds, gameDataContext);

            doubledPanelController = new DoubledPanelController(uiNavigationController);

            doubleGoldProductionPanelController =
                new DoubleGoldProductionPanelController(uiNavigationController, gameDataContext);

            errorPanelController = new ErrorPanelController(uiNavigationController);
            _eventErrorPanelController = new EventErrorPanelController(uiNavigationController);

            _rateUsPanelController = new RateUsPanelController(uiNavigationController);

            settingsPanelController = new SettingsPanelController(uiNavigationController, gameDataContext);

            bottomPanelController = new BottomPanelController(_worlds);

            mysteryBoxPanelController = new MysteryBoxPanelController(uiNavigationController, gameDataContext);
			backgroundSpawnController.mysteryBoxPanelController = mysteryBoxPanelController;
            _winterChestPanelController = new WinterChestPanelController(uiNavigationController, gameDataContext);
            // Created without keeping a reference; it is only given the navigation controller and
            // the data context.
            new NewWinterChestController(uiNavigationController, gameDataContext);
            _eventPanelController = new EventPanelController(uiNavigationController, gameDataContext);
            _starterPackPanelController = new StarterPackPanelController(uiNavigationController, gameDataContext, _starterPackController);

            dropIncreaseShopController = new DropIncreaseShopController(uiNavigationController, gameDataContext);
            // Must exist before the currency shop helper below, which takes it, and before
            // InitEvents and RestoreLastPurchases use it.
            storeCurrencyPanelController = new CurrencyShopPanelController(gameDataContext);
            _achievementPanelController = new AchievementPanelController(gameDataContext);

            currShopRedirectController = new CurrShopRedirectPanelController(uiNavigationController);

            currencyShopPanelHelper =
                new CurrencyShopPanelHelper(storeCurrencyPanelController, _worlds, _starterPackPanelController, gameDataContext);

            _removeAdsPanelController = new RemoveAdsPanelController(uiNavigationController, gameDataContext);

            // Uses the faster crates controller from InitControllers and the config of world 0.
            _fasterCratesPanelController = new FasterCratesPanelController (uiNavigationController, _fasterCratesController, _worlds[0].WorldConfig, gameDataContext);

            _warningPanelController = WarningPanelController.CreateInstance (gameDataContext, uiNavigationController);
            _prestigePanelController = new PrestigePanelController(gameDataContext, uiNavigationController, dataProvider, _worlds);

            _prestigeAcceptController = new PrestigeAcceptController (gameDataContext, dataProvider, uiNavigationController);
            _prestigeInfoController = new PrestigeInfoController (gameDataContext, dataProvider, uiNavigationController);

            // Experience and soft currency are copied for each world type, while hard currency is
            // a single value.
            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            gameDataContext.UpdateShopBuildingList (BuildingType.Residential);
            gameDataContext.SetCurrPlayerExperience(playerData.GetExperience(WorldType.First), WorldType.First);
            gameDataContext.SetCurrPlayerExperience(playerData.GetExperience(WorldType.Second), WorldType.Second);
            gameDataContext.SetCurrPlayerExperience(playerData.GetExperience(WorldType.Third), WorldType.Third);
            gameDataContext.SetCurrPlayerSoftCurrency(
                playerData.GetPlayerCurrency(WorldType.First),
                WorldType.First
            );
            gameDataContext.SetCurrPlayerSoftCurrency(
                playerData.GetPlayerCurrency(WorldType.Second),
                WorldType.Second
            );
            gameDataContext.SetCurrPlayerSoftCurrency(
                playerData.GetPlayerCurrency(WorldType.Third),
                WorldType.Third
            );
            // Prestige badges are taken from world entry 0 only.
            gameDataContext.UpdatePrestigeBadges(playerData.NewWorldData[0].PrestigeState);
            gameDataContext.SetCurrPlayerHardCurrency(playerData.PlayerHardCurrency);
            gameDataContext.UpdateMysteryBoxData();
            gameDataContext.SetLocalNotificationsEnabled(playerData.LocalNotifications);

            var persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
            bool shopTutorialDone = persistencyService.GetBool("Shop", false);
            // Double gold in the First world turns on once the Shop tutorial flag is set. In the
            // Third world it needs a real level above 1, so level 1 leaves it off and level 2
            // turns it on.
            gameDataContext.UpdateDoubleGoldProductionActive(shopTutorialDone, WorldType.First);
            gameDataContext.UpdateDoubleGoldProductionActive(dataProvider.GetRealPlayerLevel(WorldType.Third) > 1, WorldType.Third);

            // The rewarded crate timers for the Second and Third worlds follow the same rule: a
            // real level of 2 or more turns them on.
            bool isCrateTimerRewardedActiveSunset = dataProvider.GetRealPlayerLevel(WorldType.Second) > 1;
            gameDataContext.UpdateCrateTimerRewardedActive(isCrateTimerRewardedActiveSunset);

            bool isCrateTimerRewardedActiveWinter = dataProvider.GetRealPlayerLevel(WorldType.Third) > 1;
            gameDataContext.UpdateCrateTimerRewardedActiveWinter(isCrateTimerRewardedActiveWinter);

            // The tutorial library receives panels created here, and the currency shop and
            // settings panels get the library back, so each side can reach the other.
            tutorialScriptLibrary.NewBuildingPanelController = newBuildingPanelController;
            tutorialScriptLibrary.BottomPanelController = bottomPanelController;


            gameDataContext.UpdateShopButton();
            gameDataContext.UpdateRemoveAdsButton();

            bottomPanelController.UpdateAchievementButton(persistencyService.GetBool("Shop", false));
            tutorialScriptLibrary.CurrencyShopPanelController = storeCurrencyPanelController;
            storeCurrencyPanelController.TutorialScriptLibrary = tutorialScriptLibrary;
            settingsPanelController.TutorialScriptLibrary = tutorialScriptLibrary;

            var firstWorldLevel = dataProvider.GetRealPlayerLevel(WorldType.First);
            var secondWorldLevel = dataProvider.GetRealPlayerLevel(WorldType.Second);
            // The prestige button flag is true when either the First or the Second world level
            // reaches PrestigePanelController.MaxLevel. A level exactly equal to MaxLevel counts.
            gameDataContext.SetValue("ui.button.world.prestige", firstWorldLevel >= PrestigePanelController.MaxLevel || secondWorldLevel >= PrestigePanelController.MaxLevel, WorldType.First);
        }


        /// <summary>
        /// Initializes the tracker classes in sequence. It runs from OnStart before InitWorlds.
        /// </summary>
        void InitTrackers() {
            Trackers.TrackerPayload.Init(_worlds);
            Trackers.MergeTracker.Init();
            Trackers.StartGameTracker.Init();
            Trackers.OffersGameTracker.Init();
            Trackers.RestartGameTracker.Init();
            Trackers.EconomyTracker.Init();
            Trackers.TutorialTracker.Init();
            Trackers.EndGameTracker.Init();
            Trackers.EndGameTracker.Init();
            Trackers.EventRewardTracker.Init();
            Trackers.EventFunnelTracker.Init();
            Trackers.DropBoostFunnelTracker.Init();
            Trackers.StoreFunnelTracker.Init();
        }

        /// <summary>
        /// Static lookup by world type. The type's integer value is used as the array index,
        /// matching InitWorlds, so this is only valid after OnStart has created the worlds.
        /// </summary>
        public static BrataRen.CityMerge.WorldArea.WGridController GetGridController(BrataRen.CityMerge.WorldArea.WorldType type) {
            return _worlds[(int) type].GridController;
        }

        /// <summary>
        /// Rebuilds saved buildings into each world's grid. For each world, the NewWorldData entry
        /// at the same index is scanned, and only buildings whose WorldType equals the world's type
        /// are placed.
        /// </summary>
        private void LoadCity() {
            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            var buildingData = dataProvider.GetSingleData<BuildingData>("Data/Buildings/building_data");
            for (int world = 0; world < _worlds.Length; world++) {
                var activeWorld = _worlds[world];
                var playerWorldData = playerData.NewWorldData[world];
                var gridController = activeWorld.GridController;
                foreach (PlayerBuilding playerBuilding in playerWorldData.Buildings) {
                    if (playerBuilding.WorldType == activeWorld.Type) {
                        // The saved entity id is locked in the world manager before the entity is
                        // created and is then written onto its view, so restored buildings keep
                        // their ids.
                        activeWorld.WorldManager.LockId(playerBuilding.EntityId);
                        Entity e = dataProvider.CreateBuildingFromPlayerData(playerBuilding);
                        e.view.entityId = playerBuilding.EntityId;
                        gridController.PositionEntity(e, playerBuilding.GridPosition.x, playerBuilding.GridPosition.y, false);
                        // Crates only raise the stored crate_count, which reads as 0 when nothing
                        // is stored, so three saved crates add 3. Other buildings are recorded as
                        // unlocked for their world.
                        if (playerBuilding.IsCrate) {
                            int crateCount = dataProvider.GetSingleData<int>("crate_count", 0);
                            crateCount++;
                            dataProvider.OverrideData<int>("crate_count", crateCount);
                        } else {
                            dataProvider.AddUnlockedBuilding(e.building.id, activeWorld.Type);

                            // Party house state is restored only for Second-world buildings that
                            // are not mystery boxes. Freeze cooldown, begin and end times are
                            // restored only for Third-world buildings of the same kind.
                            if (playerBuilding.WorldType == WorldArea.WorldType.Second && !playerBuilding.IsMysteryBox) {
                                e.partyHouse.HavingFun = playerBuilding.HavingFun;
                            }

                            if (playerBuilding.WorldType == WorldArea.WorldType.Third && !playerBuilding.IsMysteryBox) {
                                Debug.Log ("ID---- + " + playerBuilding.EntityId + " " + new DateTime(playerBuilding.FreezeCooldown) + " " + new DateTime (playerBuilding.FreezeBegin) + " " + new DateTime(playerBuilding.FreezeEnd));
                                e.frozenHouse.CoolDownTime = playerBuilding.FreezeCooldown;
                                e.frozenHouse.BeginTime = playerBuilding.FreezeBegin;
                                e.frozenHouse.EndTime = playerBuilding.FreezeEnd;
                            }
                        }

						// Looks up the building definition by id and sets IsMaxLevel to whether
						// maxMergeMult, cast to int, equals 1. The loop stops at the first match,
						// and an id with no match leaves IsMaxLevel unchanged.
						foreach(var building in buildingData.buildingData) {
							if(building.id.Equals(playerBuilding.BuildingId)) {
                                playerBuilding.IsMaxLevel = (int)building.maxMergeMult == 1;
                                break;
							}
						}
                    }
                }
            }
        }

        /// <summary>
        /// Uses the shared GameDataContext instance, registers it with the context manager, then
        /// refreshes the components bound to contexts.
        /// </summary>
        private void CreateDataContext() {
            gameDataContext = GameDataContext.Instance;
            ContextManager.Inst.RegisterContext(gameDataContext);
            ContextManager.Inst.RefreshContextComponents();
        }

        /// <summary>
        /// Each frame after startup, this advances the frame counter, runs the pipeline's Execute,
        /// updates the data provider and then tracks game duration.
        /// </summary>
        void Update()
        {
            if (! _isStarted) {
                return;
            }

            fps.Update();
            coreGameSystem.Execute();
            dataProvider.Update();

            Trackers.EndGameTracker.UpdateGameDuration();

            // Escape, which is also how Unity reports the Android back button, closes the current
            // view if it is closable and only logs if it is not. When no view is open, the app
            // quits.
            if (Input.GetKeyDown(KeyCode.Escape) && uiNavigationController != null)
            {
                UIView currView = uiNavigationController.CurrentView;
                if (currView != null)
                {
                    if (currView.IsClosable)
                    {
                        uiNavigationController.CloseView(currView.viewId);
                    }
                    else 
                    {
                        Debug.Log("Current View is not Closable!");
                    }
                } 
                else
                {
                    Debug.Log("Current View is null!");
                    Application.Quit();
                }
            }
        }
        /// <summary>
        /// On pause, this writes player data, the persistency store and, if its controller exists,
        /// the faster crates remaining time. The starter pack controller is told about both pause
        /// and resume.
        /// </summary>
        void OnApplicationPause(bool paused) {
            if(!_isStarted) {
                return;
            }

            if (paused) {
                GGLogger.GetLogWriter("Global").Info ("OnApplicationPause: Write Player Data");
                dataProvider.PersistPlayerData ();
                ServiceLocator.Instance.GetService<IPersistencyService> ().PersistData ();

                if (_fasterCratesController != null) {
                    dataProvider.SaveFasterCrateRemainingTime (_fasterCratesController.RemainingTime);
                }
            }

            if (_starterPackController != null) {
                _starterPackController.OnApplicationPause(paused);
            }
        }

        /// <summary>
        /// Losing focus writes data even before OnStart has run. Only the data provider is
        /// null-checked here.
        /// </summary>
        void OnApplicationFocus(bool hasFocus) {
            if (!hasFocus) {
                GGLogger.GetLogWriter ("Global").Info ("OnApplicationFocus: Write Player Data");

                if (dataProvider != null) {
                    dataProvider.PersistPlayerData ();
                }

                ServiceLocator.Instance.GetService<IPersistencyService> ().PersistData ();
            }
        }

    }
}
