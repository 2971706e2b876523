/*
 * Drives the settings panel: the constructor looks up the view and services, registers itself with
 * the navigation controller and binds each view button and the notification toggle to a private
 * handler. The sound and music handlers flip a flag on the shared PlayerData record kept under
 * "Data/defaultPlayerData". They push it to the game context, persist it, report an analytics
 * event and refresh the buttons. Restore results arrive through OnRestoreComplete, which maps each
 * store item id to entitlement flags on that same record, persists it, refreshes dependent UI and
 * marks tutorial steps done. Outcomes are reported by filling the info popup in the game context
 * and pushing "info_panel".
 */
using System.Collections.Generic;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Tutorial;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.Core;
using BrataRen.Framework.UI;
using UnityEngine;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Store;
using TMPro;

namespace BrataRen.CityMerge.UI
{
    public class SettingsPanelController : IUIController
    {
        private UINavigationController navigationController;
        private SettingsView panelView;
        private GameDataContext gameDataContext;
        private DataProvider dataProvider;
        private StoreProvider storeProvider;
        private IAnalyticsService analytics;
        /// <summary>
        /// Raised by SetBetterCrate with the newly stored crate type, only when a restored item
        /// raises it; it stays null while nobody subscribes, which is why the call site checks it.
        /// </summary>
        public event OnBetterCratesPurchase OnBetterCratesPurchaseHandler;

        /// <summary>
        /// StoreProvider, DataProvider and IAnalyticsService come from ServiceLocator, so they must
        /// be registered before this runs, and the view must be fetched before the Bind calls
        /// dereference it. Each Bind call adds a listener, so building a second controller over the
        /// same view makes every handler fire twice.
        /// </summary>
        public SettingsPanelController(UINavigationController navigationController, GameDataContext gameDataContext)
        {
            this.gameDataContext = gameDataContext;
            this.navigationController = navigationController;
            storeProvider = ServiceLocator.Instance.GetService<StoreProvider>();
            panelView = navigationController.GetRegisteredView<SettingsView>("settings_panel");
            navigationController.RegisterController(this, "settings_panel");
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            panelView.BindOnCloseButton(OnPanelClose);
            panelView.BindOnEmailButton(OnEmail);
            panelView.BindOnSoundToggle(ToggleSound);
            panelView.BindOnMusicToggle(ToggleMusic);
            panelView.BindOnLocalNotificationsEnabled(ToggleLocalNotifications);
            panelView.BindOnRestorePurchases(OnRestorePurchases);
            panelView.BindOnPrivacySettings(OnPrivacySettings);
        }


        /// <summary>
        /// Must be assigned before a restore completes with item data, because RemoveTutorial calls
        /// into it without a null check.
        /// </summary>
        public TutorialScriptLibrary TutorialScriptLibrary { get; set; }

        private void OnEmail()
        {
            string recipient = "support@studio.example";
            string subject = "MergeGems!%20Support";
            string body = "User%20ID:%20" + CityMergeServices.GetUserService().GetUserID() + WWW.EscapeURL("\n") +
                          "Version:%20" + AppSettings.version + "(" + AppSettings.buildNumber + ")" +
                          WWW.EscapeURL("\n\n") +
                          "Type%20your%20message%20here:" + WWW.EscapeURL("\n\n");

            // Application.OpenURL hands the assembled mailto URI to the operating system's
            // handler.
            Application.OpenURL("mailto:" + recipient + "?subject=" + subject + "&body=" + body);
        }

        /// <summary>
        /// Receives the toggle's new isOn value and writes it both to the data provider and to the
        /// game context so the two stay in step.
        /// </summary>
        private void ToggleLocalNotifications(bool enabled)
        {
            dataProvider.SetLocalNotificationsEnabled(enabled);
            gameDataContext.SetLocalNotificationsEnabled(enabled);
        }

        private void OnRestorePurchases()
        {
        }

        private void OnPrivacySettings()
        {
            CityMergeServices.GetGdprClientService().ShowPrivacyPolicySettings();
        }

        private void OnFetchComplete(bool success)
        {
            if (success == false)
            {
                navigationController.CloseView("loading_panel", false);
                OnPanelClose();
                gameDataContext.SetInfoPopup("ERROR", "COULD NOT FETCH\nDATA FROM STORE", "off");
                navigationController.PushView("info_panel", false);
                return;
            }

            gameDataContext.SetInfoPopup("PLEASE WAIT", "RESTORING PURCHASES", "off");
            storeProvider.RestorePurchases(OnRestoreComplete);
        }

        /// <summary>
        /// After restored items are applied, sets three persisted flags to true and reports two
        /// tutorial ids as complete, so those tutorial steps are treated as done.
        /// </summary>
        void RemoveTutorial()
        {
            IPersistencyService persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
            persistencyService.SetBool("Stepfff", true);
            persistencyService.SetBool("OpenSecondCrate", true);
            persistencyService.SetBool("Welcome", true);
            TutorialScriptLibrary.OnTutorialComplete("TapUICrate_completed");
            TutorialScriptLibrary.OnTutorialComplete("Shop_completed");
        }

        /// <summary>
        /// Callback given to storeProvider.RestorePurchases. The loading panel is closed first on
        /// both paths; on failure only the error popup is shown and no data changes.
        /// </summary>
        private void OnRestoreComplete(bool success, StoreItemData[] storeItemDatas)
        {
            navigationController.CloseView("loading_panel", false);
            if (success == false)
            {
                gameDataContext.SetInfoPopup("SORRY!", "RESTORE PURCHASES FAILED!", "off");
                navigationController.PushView("info_panel", false);
                return;
            }

            // A null array skips all entitlement work and RemoveTutorial yet still ends in the
            // success popup; an empty array skips the loop but still runs RemoveTutorial.
            if (storeItemDatas != null)
            {
                foreach (var item in storeItemDatas)
                {
                    // Ids are matched exactly and case-sensitively, and a null id would throw
                    // here. Unrecognised ids change nothing in the chain but still go through the
                    // persist and refresh steps below. Nearly every branch enables ad removal, the
                    // crate tiers only through SetBetterCrate when the tier rises.
                    if (item.id.Equals("mergegems_permanent_crate_2x"))
                    {
                        dataProvider.SetPurchasedDropIncrease(true);
                        dataProvider.EnableRemoveAds();
                    }
                    else if (item.id.Equals("mergegems_permanent_crate_4x"))
                    {
                        dataProvider.SetPurchasedDropIncrease4X(true);
                        dataProvider.EnableRemoveAds();
                    }
                    else if (item.id.Equals("mergegems_permanent_mystery_chance"))
                    {
                        // Sets the flag directly on the cached record; it reaches storage through
                        // the PersistSingleData call after the chain.
                        dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").PurchasedMoreMysteryBooster =
                            true;
                        dataProvider.EnableRemoveAds();
                    }
                    else if (item.id.Equals("mergegems_permanent_mystery_chance_tier2"))
                    {
                        dataProvider.SetPurchasedMoreMystery75(true);
                        dataProvider.EnableRemoveAds();
                    }
                    else if (item.id.Equals("mergegems_permanent_crate_tier2"))
                    {
                        // SetBetterCrate keeps the greatest type seen, so restoring several tier
                        // items in any order ends at the highest by enum value.
                        SetBetterCrate(BetterCrateType.TierTwo);
                    }
                    else if (item.id.Equals("mergegems_permanent_crate_tier3"))
                    {
                        SetBetterCrate(BetterCrateType.TierThree);
                    }
                    else if (item.id.Equals("mergegems_permanent_crate_tier4"))
                    {
                        SetBetterCrate(BetterCrateType.TierFour);
                    }
                    else if (item.id.Equals("mergegems_permanent_crate_tier5"))
                    {
                        SetBetterCrate(BetterCrateType.TierFive);
                    }
                    else if (item.id.Equals("mergegems_permanent_crate_tier6"))
                    {
                        SetBetterCrate(BetterCrateType.TierSix);
                    }
                    else if (item.id.Equals("mergegems_permanent_crate_tier7"))
                    {
                        SetBetterCrate(BetterCrateType.TierSeven);
                    }
                    else if (item.id.Equals("mergegems_removeads"))
                    {
                        dataProvider.EnableRemoveAds();
                        gameDataContext.UpdateRemoveAdsButton();
                    }
                    else if (item.id.Equals("mergegems_starterpack"))
                    {
                        // The starter pack bundles ad removal, the TierThree crate through
                        // SetBetterCrate, so a higher stored tier is kept, and a persisted flag
                        // for the mystery notification.
                        IPersistencyService persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
                        dataProvider.SetPurchasedStarterpack(true);
                        dataProvider.EnableRemoveAds();
                        gameDataContext.UpdateRemoveAdsButton();
                        SetBetterCrate(BetterCrateType.TierThree);
                        persistencyService.SetBool("unlockMoreMysteryNotification", true);
                        gameDataContext.UpdateStarterpackButtonActive();
                    }
                    else if (item.id.Equals("mergegems_speedygems"))
                    {
                        dataProvider.SetPurchasedStarterpack(true);
                        gameDataContext.UpdateStarterpackButtonActive();
                        dataProvider.EnableRemoveAds();
                        dataProvider.SetPurchasedDropIncrease4X(true);
                    }
                    else if (item.id.Equals("mergegems_explorerpack"))
                    {
                        dataProvider.SetPurchasedStarterpack(true);
                        gameDataContext.UpdateStarterpackButtonActive();
                        dataProvider.EnableRemoveAds();
                        dataProvider.SetPurchasedMoreMystery75(true);
                    }
                    
                    // Runs once per item, so the record is saved and the progress indicator and
                    // starter pack image are refreshed after every item rather than once at the
                    // end.
                    dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                    // The cast requires the navigation controller given to the constructor to be a
                    // MergeCityNavigationController; any other type throws InvalidCastException
                    // here.
                    MergeCityNavigationController mergeCityNavigationController = (MergeCityNavigationController) navigationController;
                    mergeCityNavigationController.CheckProgressButtonIndicatorState();
                    gameDataContext.SetStarterpackButtonImageState();
                }
                RemoveTutorial();
            }

            // Reached whenever success is true, including a null or empty item list.
            gameDataContext.SetInfoPopup("SUCCESS!", "ITEMS RESTORED!", "off");
            navigationController.PushView("info_panel", false);
        }

        private void TestFunc()
        {
            dataProvider.SetPurchasedStarterpack(true);
            gameDataContext.UpdateStarterpackButtonActive();
            dataProvider.EnableRemoveAds();
            dataProvider.SetPurchasedMoreMystery75(true);
            dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
            MergeCityNavigationController mergeCityNavigationController =
                (MergeCityNavigationController) navigationController;
            mergeCityNavigationController.CheckProgressButtonIndicatorState();
            gameDataContext.SetStarterpackButtonImageState();
        }

        /// <summary>
        /// Upgrades the stored crate type only when the argument compares greater by the enum's
        /// underlying values, so a restore never lowers it. When it rises, ad removal is enabled
        /// and the event is raised with the stored type; an equal or lower argument changes
        /// nothing. The change stays in memory until the caller runs PersistSingleData.
        /// </summary>
        void SetBetterCrate(BetterCrateType type)
        {
            BetterCrateType purchasedType = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData")
                .BetterCrateType;

            if (type > purchasedType)
            {
                dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").BetterCrateType = type;
                dataProvider.EnableRemoveAds();

                if (OnBetterCratesPurchaseHandler != null)
                {
                    OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData")
                        .BetterCrateType);
                }
            }
        }

        private void OnPanelClose()
        {
            navigationController.CloseView(panelView.viewId);
        }

        /// <summary>
        /// Reads, flips and writes back the shared PlayerData record. Example: AudioEnabled true
        /// becomes false, SetSFXEnabled(false) is applied, the record is persisted, and a "ui"
        /// event with type "sound_off" and screen "settings" is tracked before the buttons are
        /// redrawn.
        /// </summary>
        private void ToggleSound()
        {
            PlayerData playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            playerData.AudioEnabled = !playerData.AudioEnabled;
            gameDataContext.SetSFXEnabled(playerData.AudioEnabled);
            dataProvider.PersistData("Data/defaultPlayerData", playerData);
            string eventType = playerData.AudioEnabled ? "sound_on" : "sound_off";
            string gameEventType = "ui";
            analytics.TrackEvent(gameEventType, new Dictionary<string, string>() {
                { "type", eventType },
                { "screen", "settings" }
            });
            gameDataContext.UpdateSettingsMusicSoundButtons();
        }

        /// <summary>
        /// Same sequence as ToggleSound, but for MusicEnabled, applied through SetBGEnabled and
        /// reported as "music_on" or "music_off".
        /// </summary>
        private void ToggleMusic()
        {
            PlayerData playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            playerData.MusicEnabled = !playerData.MusicEnabled;
            gameDataContext.SetBGEnabled(playerData.MusicEnabled);
            dataProvider.PersistData("Data/defaultPlayerData", playerData);
            string eventType = playerData.MusicEnabled ? "music_on" : "music_off";
            string gameEventType = "ui";
            analytics.TrackEvent(gameEventType, new Dictionary<string, string>() {
                { "type", eventType },
                { "screen", "settings" }
            });
            gameDataContext.UpdateSettingsMusicSoundButtons();
        }

        /// <summary>
        /// Refreshes the shown state each time the panel appears: the sound and music buttons, the
        /// user id, and the restore area, whose container is activated while the restore button
        /// itself is deactivated.
        /// </summary>
        public void OnViewAppear()
        {
            gameDataContext.UpdateSettingsMusicSoundButtons();
            panelView.userIdText.text = CityMergeServices.GetUserService().GetUserID();
            panelView.CloseRestoreButton();
            panelView.RestorePurchaseContainer.SetActive(true);
        }

        public void OnViewDisappear()
        {
        }
    }
}
