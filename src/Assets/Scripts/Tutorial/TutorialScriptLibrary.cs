/*
 * Entitas system that runs the first-time tutorials in a fixed order and uses persisted boolean
 * flags to decide which one is still pending. Initialize subscribes to tutorial completion and
 * starts the first pending tutorial. Execute either advances the active TutorialController each
 * frame or, when none exists and the shop step is unfinished, polls until the board can show the
 * shop tutorial. OnTutorialComplete sets flags, clears triggers, starts follow-up work and then
 * persists. The constructor stores the persistence service in a static field, so the static query
 * methods need an instance to have been built first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entitas;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Core.EventSystem;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Advertising;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.DataPolicy;
using ConsentStatus = BrataRen.Framework.Services.DataPolicy.ConsentStatus;
using BrataRen.Framework.UI;
using UnityEngine;

namespace BrataRen.CityMerge.Tutorial
{
    public class TutorialScriptLibrary : IInitializeSystem, IExecuteSystem
    {
        /// <summary>
        /// Board cells where tutorial crates are spawned, used front to back; filled from data in
        /// Initialize only while the UI crate step is unfinished.
        /// </summary>
        List<CityIntVector2> tutorialPositions = new List<CityIntVector2>();
        private WGridController gridController;
        private CrateSpawnController crateSpawnController;
        /// <summary>
        /// Static so the static helpers at the end can read flags; each constructed instance
        /// overwrites it.
        /// </summary>
        private static IPersistencyService database;
        private DataProvider dataProvider;
        private TutorialController tutorialController;
        private UINavigationController uiNavigationController;
        private MergeCityNavigationController mergeCityNavigationController;
        private GameDataContext gameDataContext;
        
        public TutorialScriptLibrary(CrateSpawnController crateSpawnController, WGridController gridController, UINavigationController uiNavigationController,MergeCityNavigationController mergeCityNavigationController, GameDataContext gameDataContext)
        {
            this.mergeCityNavigationController = mergeCityNavigationController;
            this.gridController = gridController;
            this.crateSpawnController = crateSpawnController;
            this.uiNavigationController = uiNavigationController;
            this.gameDataContext = gameDataContext;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            database = ServiceLocator.Instance.GetService<IPersistencyService>();
            // Each opened tutorial crate spawns the next one; the handler detaches itself once the
            // list is used up.
            CrateOpenerController.OnTutorialCrateOpen += SpawnNextTutorialCrate;
            EventDispatcher.AddEventListener("gdpr-boot-complete", continueInitAfterGDPRServiceBootComplete, true);

        }

        public NewBuildingPanelController NewBuildingPanelController { get; set; }
        public BottomPanelController BottomPanelController { get; set; }

        public CurrencyShopPanelController CurrencyShopPanelController { get; set; }

        public void Initialize()
        {
            TutorialController.OnComplete += OnTutorialComplete;
            // True unless both the crate step and the UI crate step are already recorded as done.
            if (!database.GetBool("Stepfff",false) || !database.GetBool("TapUICrate",false))
            {
                TriggerTutorial();
            }
            if (!database.GetBool("TapUICrate", false))
            {
                tutorialPositions = dataProvider.GetSingleData<TutorialCrates>("Data/tutorial_crates").positions;
                // Clears isTempLocked on every unlocked cell; the same happens again when the
                // crate step completes.
                foreach (var cell in gridController.GetUnlockedCells())
                {
                    cell.isTempLocked = false;
                }
            }
        }



        private void SpawnNextTutorialCrate()
        {
            if (tutorialPositions.Count > 0)
            {
                // Positions are used in list order: with three entries, the third spawn empties
                // the list and detaches the handler.
                var point = tutorialPositions[0];
                crateSpawnController.SpawnTutorialCrateAt(point);
                tutorialPositions.RemoveAt(0);
                if (tutorialPositions.Count <= 0)
                {
                    CrateOpenerController.OnTutorialCrateOpen -=SpawnNextTutorialCrate;

                }
                
                // Runs on every spawn, so once any tutorial crate has spawned, the boot event no
                // longer shows the banner through this listener.
                EventDispatcher.RemoveEventListener("gdpr-boot-complete", continueInitAfterGDPRServiceBootComplete);

            }
        }

        public void Execute()
        {
            // While a tutorial is active, it is driven from here each frame with the frame's delta
            // time.
            if (tutorialController != null)
            {
                tutorialController.Update(Time.deltaTime);
            }
            else
            {
                // With no active tutorial, this check repeats every frame until the Shop flag is
                // set.
                if (!database.GetBool("Shop", false))
                {
                    var hasSpace = dataProvider.CanPurchaseAnyBuilding();
                    // Asks for a free 1x1 spot and checks that both coordinates are valid for size
                    // 1. The shop tutorial starts only if that holds, a building can be bought,
                    // and no panel is on the navigation stack.
                    var spawnPoint=crateSpawnController.GetFreeSpawnPoint(new CityIntVector2(1, 1));
                    var isValidX=gridController.IsValidX(spawnPoint.x, 1);
                    var isValidY=gridController.IsValidY(spawnPoint.y,1);
                    var isShowingPanel = uiNavigationController.IsShowingPanel();
                    if (isValidX&&isValidY && hasSpace && !isShowingPanel)
                    {
                        // Crate spawning stays paused until the shop step completes or
                        // TriggerTutorial finds nothing to run.
                        CrateSpawnController.Pause = true;
                        TriggerTutorial();
                    }
                }
            }
        }

        public void CheckTutorialCompletion()
        {
            // If the crate step was never finished, the flags for the earlier steps are reset so
            // the sequence starts over; nothing is persisted here.
            if (!database.GetBool("Stepfff", false))
            {
                database.SetBool("OpenSecondCrate", false, false);
                database.SetBool("Welcome", false, false);
                database.SetBool("TapUICrate", false, false);
            }
            
            
        }

        private void TriggerTutorial()
        {
            if (!database.GetBool("Stepfff", false) || !database.GetBool("Shop", false)|| !database.GetBool("TapUICrate", false))
            {
                string tutorial = string.Empty;
                // Steps are chosen in priority order: crate tutorial, then UI crate tutorial, then
                // shop tutorial, the last only if the new-building panel has not yet been
                // discovered.
                if (!database.GetBool("Stepfff", false))
                {
                    tutorial = "crate_tutorial";
                }
                else if (!database.GetBool("TapUICrate", false))
                {
                    tutorial = "crate_ui_tutorial";
                }
                else if (!database.GetBool("Shop", false) && !NewBuildingPanelController.HasDiscover)
                {
                    tutorial = "shop_tutorial";
                }
                // When nothing is pending (for example, the shop step is unfinished but already
                // discovered), crate spawning is unpaused and tutorialController keeps its current
                // value.
                if (string.IsNullOrEmpty(tutorial))
                {
                    CrateSpawnController.Pause = false;
                    return;
                }
                // The trigger goes on the static context shared with TutorialController, and a
                // fresh controller is built from the full tutorial data on each call.
                TutorialController.context.AddTrigger(tutorial);
                var rootData = dataProvider.GetSingleData<TutorialDataRoot>("Data/tutorial");
                tutorialController = new TutorialController(rootData.tutorialData);
                tutorialController.isEnabled = true;
            }
            
        }

        public void OnTutorialComplete(string tutorial)
        {
            // Each branch fires only on its matching completion name, and flags guard the first
            // three so repeated completions are ignored; every call ends by persisting data.
            if (tutorial.Equals("Welcome_completed") && !database.GetBool("Welcome", false))
            {
                SpawnNextTutorialCrate();
	            Debug.Log("11111111");
            }
            else if (tutorial.Equals("OpenSecondCrate_completed") && !database.GetBool("OpenSecondCrate", false))
            {
                database.SetBool("OpenSecondCrate", true, false);
            }
            else if (tutorial.Equals("Stepfff_completed") && !database.GetBool("Stepfff", false))
            {
	            UnityEngine.Debug.Log("******");
                // Finishing the crate step also marks Welcome done and immediately tries the next
                // pending tutorial.
                database.SetBool("Stepfff", true, false);
                database.SetBool("Welcome", true, false);
                foreach (var cell in gridController.GetUnlockedCells())
                {
                    cell.isTempLocked = false;
                }
                TutorialController.context.RemoveTrigger("crate_tutorial");
                TriggerTutorial();
            }
            else if (tutorial.Equals("TapUICrate_completed"))
            {
                
                TutorialController.context.RemoveTrigger("crate_ui_tutorial");
                database.SetBool("TapUICrate", true, false);
                GDPRManager gdprManager= new GDPRManager();
                // Consent is re-applied only when the player has answered: it is revoked, then
                // granted again if the status read afterwards is ACCEPT, and the banner is shown
                // in both cases.
                if (CityMergeServices.GetGdprClientService().GetConsentStatus() != ConsentStatus.NO_RESPONSE)
                {
                    gdprManager.RevokeConsent();
                    if (CityMergeServices.GetGdprClientService().GetConsentStatus() == ConsentStatus.ACCEPT)
                    {
                        gdprManager.GrantConsent();
                    }
                    
                    CityMergeServices.GetAdManager().ShowBanner();
                }
                if (CurrencyShopPanelController != null)
                {
                    CurrencyShopPanelController.RestorePurchases();
                }
                // Dropping the controller lets Execute resume polling for the shop tutorial.
                tutorialController = null;
            }
            else if (tutorial.Equals("Shop_completed"))
            {
                TutorialController.context.RemoveTrigger("shop_tutorial");
                database.SetBool("Shop", true, false);
                BottomPanelController.UpdateAchievementButton(true);
                mergeCityNavigationController.RestartCoolDown();
                gameDataContext.UpdateRemoveAdsButton();
                gameDataContext.UpdateDoubleGoldProductionActive(true,WorldType.First);
                // Ends the pause that Execute set when it started the shop tutorial.
                CrateSpawnController.Pause = false;
            }
            database.PersistData();
        }

        private void continueInitAfterGDPRServiceBootComplete(string i_eventtype, Dictionary<string, object> i_eventpayload)
        {
            CityMergeServices.GetAdManager().ShowBanner();
        }

        public static bool CanGameDrag()
        {
            return database.GetBool("OpenSecondCrate",false);
        }

        /// <summary>
        /// Popups are allowed only after both the UI crate step and the shop step are recorded.
        /// </summary>
        public static bool CanShowPopup()
        {
            return database.GetBool("TapUICrate",false)&&database.GetBool("Shop",false);
        }

        /// <summary>
        /// Takes the flag name itself, such as Shop, not a completion name such as Shop_completed.
        /// </summary>
        public static bool IsTutorialStepComplete(string tutorial)
        {
            return database.GetBool(tutorial,false);
        }
    }

}
