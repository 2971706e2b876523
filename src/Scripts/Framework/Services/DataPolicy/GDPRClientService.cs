/*
 * Runs the data-policy flow at startup. It reads the stored terms-of-service, consent and locale
 * state, loads a canvas prefab that holds a GDPRDialogController, and queues a Notice and/or a
 * Consent dialog depending on that state, the locale and the bundled ad network list. Dialog
 * outcomes come back through controller events; they are written to the persistence service,
 * reported to analytics and broadcast through EventDispatcher. When the queue finishes, or when no
 * queue was needed, completeProcess sends unsynced state through the adapter and dispatches
 * boot-complete. Privacy settings, data export, data deletion and resume-time locale changes reuse
 * the same controller.
 */
using BrataRen.Framework.Core;
using BrataRen.Framework.Core.App;
using BrataRen.Framework.Core.EventSystem;
using BrataRen.Framework.Logger;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.DataPolicy.Localization;
using BrataRen.Framework.Services.DataPolicy.UI;
using BrataRen.Framework.Services.User;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BrataRen.Framework.Services.DataPolicy
{
    public class GDPRClientService : AbstractService, IGDPRClientService
    {
        /// <summary>
        /// Both keys are looked up in the shared Context under ClientName. The rollback value is
        /// read once in Start. The skip flag is read again on each call to
        /// IsConsentDialogSkippingNeeded, so it can change at runtime.
        /// </summary>
        private const string RollbackTimeScaleValueKeyName = "RollbackTimeScaleValue";
        private const string SkipConsentApprovalKeyName = "GDPRSkipConsentApproval";

        private const string ApplicationPauseNotifierName = "ApplicationPauseNotifier";

        private const string ClientName = "GDPRClientService";

        /// <summary>
        /// Sent with every REST request and in every analytics and EventDispatcher payload built in
        /// this class.
        /// </summary>
        private const string SdkVersion = "0.3.21";

        /// <summary>
        /// Each status key pairs with a synced key. The status holds the local answer, and the
        /// synced flag stays false until the matching server request succeeds, so completeProcess
        /// can retry on a later launch. Status and synced keys are written with secret: true; the
        /// locale, shown-once and ad network keys are written without it.
        /// </summary>
        private const string PersistenceKey_TermsOfServicesStatus = "data_policy_terms_of_services_status";
        private const string PersistenceKey_TermsOfServicesStatusSynced = "terms_of_services_status_synced";
        private const string PersistenceKey_ConsentStatus = "data_policy_consent_status";
        private const string PersistenceKey_ConsentStatusSynced = "consent_status_synced";
        private const string PersistenceKey_OriginalLocale = "data_policy_original_locale";
        private const string PersistenceKey_LastLocale = "data_policy_last_locale";
        private const string PersistenceKey_ConsentShowedOnce = "data_policy_consent_showed_once";
        /// <summary>
        /// Holds the raw JSON text of the bundled NetworkList saved when consent was answered, and
        /// the app version for which the list was last found unchanged. isAdNetworksChanged uses
        /// the version to skip parsing on a version it already checked.
        /// </summary>
        private const string PersistenceKey_LastReadAdNetworks = "consent_last_read_ad_network_list";
        private const string PersistenceKey_LastCheckedAppVersionForAdNetworkChange = "consent_last_controlled_app_version_network_list";

        /// <summary>
        /// Injected through ServiceDependency. Start stops before showing anything if the
        /// persistence or user service is missing. Analytics calls are dropped with a critical log
        /// when the analytics service is missing.
        /// </summary>
        [ServiceDependency(typeof(IPersistencyService))]
        private readonly IPersistencyService persistenceService;
        [ServiceDependency(typeof(IUserService))]
        private readonly IUserService userService;
        [ServiceDependency(typeof(IAnalyticsService))]
        private readonly IAnalyticsService analyticsService;

        /// <summary>
        /// Sends each REST request made here; it is created in Awake.
        /// </summary>
        private IGDPRClientAPIAdapter adapter;

        /// <summary>
        /// Derived once in Start from the screen size and reused for every canvas created later,
        /// including one created from the resume handler.
        /// </summary>
        private ScreenOrientation screenOrientation;

        private Coroutine timeoutListener;
        private float rollbackTimeScale;

        /// <summary>
        /// Created lazily by createDialog. ShowPrivacyPolicySettings and the resume handler reuse
        /// an existing controller instead of loading another canvas.
        /// </summary>
        private GDPRDialogController dialogController;

        /// <summary>
        /// Invoked only after the server accepts the delete request, and only after local terms and
        /// consent status have been reset.
        /// </summary>
        private GDPRClientServiceConsts.DeleteDataFromDevice onDeleteDataFromDevice;

        /// <summary>
        /// Cached notifier component. It is cleared on every active scene change, so the next
        /// lookup finds or creates one in the new scene.
        /// </summary>
        private ApplicationPauseNotifier applicationPauseNotifier;
        /// <summary>
        /// originalLocale holds the stored original locale (or the previous locale after a runtime
        /// switch), and currentLocale holds the app locale now. buildDialogQueue treats an empty
        /// originalLocale as a reason to queue the Notice.
        /// </summary>
        private string originalLocale;
        private string currentLocale;

        /// <summary>
        /// With this constructor the delete callback stays null, so a successful deletion only
        /// resets local status and quits.
        /// </summary>
        private GDPRClientService() : base(null)
        {
        }

        /// <summary>
        /// i_onDeleteDataFromDevice lets the host app wipe its own local data once a deletion
        /// request has succeeded.
        /// </summary>
        public GDPRClientService(GDPRClientServiceConsts.DeleteDataFromDevice i_onDeleteDataFromDevice) : base(null)
        {
            onDeleteDataFromDevice = i_onDeleteDataFromDevice;
        }

        /// <summary>
        /// Must run before Start and before any dialog event fires, because it creates the logger
        /// and the adapter that later code dereferences without checks.
        /// </summary>
        public void Awake()
        {
            logger = GGLogger.GetLogWriter(typeof(GDPRClientService));
            adapter = new BrataRenGDPRClientAPIAdapter();
        }

        public void Start()
        {
            // Returning here skips dialog creation, completeProcess and the boot-complete event
            // entirely.
            if (persistenceService == null)
            {
                logger.Critical("Service dependency did not work");
                return;
            }
            if (userService == null)
            {
                logger.Critical("Service dependency did not work");
                return;
            }

            // A square screen counts as Portrait, because only a strictly wider screen picks
            // Landscape.
            screenOrientation = Screen.width > Screen.height ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;

            // These stored values are read before the locale is updated further down, so
            // buildDialogQueue sees the original locale from the previous launch.
            bool localTermsOfServiceStatus = getTermsOfServiceStatus();
            ConsentStatus localConsentStatus = GetConsentStatus();
            originalLocale = getOriginalLocale();
            currentLocale = AppSettings.CurrentLocale;

            // Dialog text follows the device system language, which can differ from
            // AppSettings.CurrentLocale used for the EEA check.
            Translator.SwitchTranslationViaSystemLanguage(Application.systemLanguage);

            setConfigValuesFromContext();

            bool createdDialog = createDialog();
            // buildDialogQueue runs only if the canvas exists. With no prefab, or with nothing to
            // show, completeProcess runs at once, so syncing and the boot event still happen.
            bool builtQueue = createdDialog && buildDialogQueue(localTermsOfServiceStatus, localConsentStatus, screenOrientation);
            if (createdDialog && builtQueue)
            {
                // Starts showing the queue; completeProcess then runs through the OnQueueCompleted
                // subscription made in createDialog.
                dialogController.Dequeue();
            }
            else
            {
                completeProcess();
            }

            // Runs after the queue was built, so an empty stored locale can still trigger the
            // Notice before it is replaced here. A differing stored locale is also overwritten
            // with the current one.
            if (String.IsNullOrEmpty(originalLocale) || (originalLocale != currentLocale))
            {
                setOriginalLocale(currentLocale);
            }

            setLastLocale(currentLocale);
        }

        public void Destroy() { }

        /// <summary>
        /// Opens the privacy settings dialog and creates the canvas on first use. Returns true only
        /// when the settings dialog was shown. When offline it shows the connection error instead
        /// and returns false.
        /// </summary>
        public bool ShowPrivacyPolicySettings()
        {
            bool dialogCreated = dialogController != null || createDialog();
            bool showAction = false;

            if (!isInternetReachable())
            {
                if (dialogCreated)
                {
                    dialogController.ShowDialog(GDPRDialogController.DialogType.Error, new Dictionary<DialogOptions, object>() { { DialogOptions.CONNECTION_ERROR, true } });
                }
                else
                {
                    logger.Critical("Internet is not reachable and DialogController is not instantiating.");
                }
            }
            else if (dialogCreated)
            {
                ConsentStatus localConsentStatus = GetConsentStatus();
                // The consent section is offered only if consent was ever shown or answered and
                // the skip flag is off. Example: status NO_RESPONSE and never shown give
                // isConsentShowed false, so SKIP_CONSENT becomes true.
                bool isConsentShowed = (getConsentShowedOnce() || localConsentStatus != ConsentStatus.NO_RESPONSE) && IsConsentDialogSkippingNeeded() == false;
                dialogController.ShowDialog(GDPRDialogController.DialogType.PrivacySettings, new Dictionary<DialogOptions, object>() { { DialogOptions.SKIP_CONSENT, !isConsentShowed }, { DialogOptions.CONSENT_STATUS, localConsentStatus } });
                showAction = true;
            }

            return showAction;
        }

        public void OverrideRollbackTimeScaleValue(float i_rollbackValue)
        {
            rollbackTimeScale = i_rollbackValue;
        }

        /// <summary>
        /// A missing key reads as NO_RESPONSE.
        /// </summary>
        public ConsentStatus GetConsentStatus()
        {
            return (ConsentStatus)persistenceService.GetInt(PersistenceKey_ConsentStatus, (int)ConsentStatus.NO_RESPONSE);
        }

        public bool IsEEAUser()
        {
            // Uses the in-memory current locale, which Start and the resume handler keep up to
            // date.
            return Util.IsEEAUser(currentLocale);
        }

        /// <summary>
        /// A value present under the key must be a bool because it is cast directly. A missing
        /// value means no skipping.
        /// </summary>
        public bool IsConsentDialogSkippingNeeded()
        {
            object obj = BrataRen.Framework.Context.Context.GetInstance().GetData(ClientName, SkipConsentApprovalKeyName);
            return obj != null && (bool)obj;
        }

        /// <summary>
        /// Finds the notifier object by name or creates it, then reuses or adds its component. The
        /// result is cached until the next scene change clears it.
        /// </summary>
        private ApplicationPauseNotifier getApplicationPauseNotifier()
        {
            if (applicationPauseNotifier == null)
            {
                GameObject gameObject = GameObject.Find(ApplicationPauseNotifierName) ?? new GameObject(ApplicationPauseNotifierName);
                applicationPauseNotifier = gameObject.GetComponent<ApplicationPauseNotifier>() ?? gameObject.AddComponent<ApplicationPauseNotifier>();
            }

            return applicationPauseNotifier;
        }

        /// <summary>
        /// Hooks OnApplicationPauseStatus to the notifier now and again after each active scene
        /// change. The cached notifier is dropped at that point, and one is found or created in the
        /// new scene.
        /// </summary>
        private void subscribeApplicationPauseNotifier()
        {
            SceneManager.activeSceneChanged += (current, next) =>
            {
                applicationPauseNotifier = null;
                getApplicationPauseNotifier().OnApplicationPauseStatus += OnApplicationPauseStatus;
            };

            getApplicationPauseNotifier().OnApplicationPauseStatus += OnApplicationPauseStatus;
        }

        /// <summary>
        /// Reads the rollback time scale from the Context and defaults to 1 when it is absent. A
        /// present value must be a boxed float for the cast to succeed.
        /// </summary>
        private void setConfigValuesFromContext()
        {
            BrataRen.Framework.Context.Context context = BrataRen.Framework.Context.Context.GetInstance();

            if (!context.ContainsData(ClientName, RollbackTimeScaleValueKeyName))
            {
                logger.Warning("Context has not been initialised with rollback time scale value. It will be set to 1f.");
                rollbackTimeScale = 1f;
                return;
            }
            rollbackTimeScale = (float)context.GetData(ClientName, RollbackTimeScaleValueKeyName);
        }

        /// <summary>
        /// Loads the app-specific prefab from GDPRAssets first and falls back to the shared one. It
        /// then instantiates it, sets the reference resolution for the orientation and wires all
        /// dialog events. Returns false when no prefab loads or the instance is not a GameObject.
        /// </summary>
        private bool createDialog()
        {
            String prefabName = "GDPRCanvas";

            UnityEngine.Object prefab = null;

            // Try to find prefab for app specific target-rezolution config.
            prefab = Resources.Load("GDPRAssets/" + prefabName + "_Spec");

            // Try to find common object if app specific prefab not found.
            if (prefab == null)
                prefab = Resources.Load(prefabName);

            if (prefab == null)
            {
                logger.Debug("No Resources found as " + prefabName);
                return false;
            }

            GameObject canvasObject = UnityEngine.Object.Instantiate(prefab) as GameObject;

            if (canvasObject == null)
            {
                logger.Debug("Cannot instantiate " + prefabName + " object.");
                return false;
            }

            // The prefab must contain a CanvasScaler in its hierarchy. Portrait swaps the
            // reference size, so layouts scale from 1080 wide by 1920 high.
            CanvasScaler scaler = canvasObject.GetComponentInChildren<CanvasScaler>();
            scaler.referenceResolution = (screenOrientation == ScreenOrientation.Landscape) ? new Vector2(1920f, 1080f) : new Vector2(1080f, 1920f);

            // Expects GDPRDialogController on the canvas root itself, not on a child.
            dialogController = canvasObject.GetComponent<GDPRDialogController>();

            // UI input needs an EventSystem. One is loaded from Resources only if no object named
            // EventSystem exists. A load failure is logged, but the dialog still counts as
            // created.
            if (GameObject.Find("EventSystem") == null)
            {
                bool createdNewEventSystem = false;
                UnityEngine.Object eventSystemPrefab = Resources.Load("EventSystem");

                if (eventSystemPrefab != null)
                {
                    createdNewEventSystem = UnityEngine.Object.Instantiate(eventSystemPrefab) != null;
                }
                if (!createdNewEventSystem)
                {
                    logger.Critical("EventSystem is not exists in scene & we can't load our prefabbed EventSystem. UI won't be interactive.");
                }
            }

            // Subscribing on each canvas creation is what makes completeProcess run when that
            // canvas's queue finishes.
            subscribeToDialogEvents();

            return true;
        }

        /// <summary>
        /// Decides which dialogs to queue and returns false when none are needed. Notice is queued
        /// when terms were never accepted or no original locale was stored. Consent is queued for
        /// EEA locales on a first answer or a changed ad network list, unless the Context skip flag
        /// is set.
        /// </summary>
        private bool buildDialogQueue(bool localTermsOfServiceStatus, ConsentStatus localConsentStatus, ScreenOrientation screenOrientation)
        {
            bool builtQueue = false;

            // Example: accepted terms with an empty stored locale make isToSUnAccepted and
            // isLocaleChanged both true. Unaccepted terms give isLocaleChanged true and
            // isToSUnAccepted false. Accepted terms with a stored locale make both false, so no
            // Notice is queued.
            bool isToSUnAccepted = localTermsOfServiceStatus && String.IsNullOrEmpty(originalLocale);
            bool isLocaleChanged = localTermsOfServiceStatus == false || String.IsNullOrEmpty(originalLocale);
            bool isConsentVisibleForEEAUser = false;

            if (Util.IsEEAUser(currentLocale))
            {
                bool isFirstTime = localConsentStatus == ConsentStatus.NO_RESPONSE;
                bool consentShowedOnce = getConsentShowedOnce();
                bool isAdNetworkListChanged = isAdNetworksChanged();

                // && binds tighter than ||, so a changed ad network list reopens consent even
                // after an earlier answer. Example: DENY, shown once, unchanged list gives false;
                // the same with a changed list gives true. isAdNetworksChanged also records the
                // app version when the list matches.
                isConsentVisibleForEEAUser = isFirstTime && !consentShowedOnce || isAdNetworkListChanged;
                logger.Debug("Consent Visibility Status Detection for EEA User: " + isConsentVisibleForEEAUser + " (First Time = " + isFirstTime + ", Showed Once = " + consentShowedOnce + "), Is Ad Network List Changed : " + isAdNetworkListChanged);
            }

            isConsentVisibleForEEAUser = isConsentVisibleForEEAUser && IsConsentDialogSkippingNeeded() == false;

            if (isLocaleChanged || isConsentVisibleForEEAUser)
            {
                // BuildQueue is only called when at least one dialog will be added.
                GDPRDialogController.DialogQueue dialogQueue = dialogController.BuildQueue();

                if (isLocaleChanged)
                {
                    dialogQueue.Add(GDPRDialogController.DialogType.Notice, new Dictionary<DialogOptions, object>() { { DialogOptions.EXISTING_PLAYER_FIRST_TIME_AFTER_WELLEZO, isToSUnAccepted } });

                    if (isToSUnAccepted) // if this player will show again term of services, unsync it for submit to users.
                    {
                        setTermsOfServiceStatusSynced(false);
                    }
                }

                if (isConsentVisibleForEEAUser)
                {
                    dialogQueue.Add(GDPRDialogController.DialogType.Consent, new Dictionary<DialogOptions, object>() { { DialogOptions.SHOW_WITH_ALLOW_DENY, true } });
                }

                builtQueue = true;
            }

            return builtQueue;
        }

        /// <summary>
        /// Runs when the startup queue finishes, or directly when none was built. It detaches
        /// itself from OnQueueCompleted, so later queues on the same controller, such as a
        /// resume-triggered one, do not rerun it. It then syncs when online, arranges locale
        /// watching and dispatches boot-complete.
        /// </summary>
        private void completeProcess()
        {
            if (dialogController != null) dialogController.OnQueueCompleted -= completeProcess;

            // Internet is reachable
            if (isInternetReachable())
            {
                // Terms are synced first and the consent sync is chained into the success
                // callback. On this path consent is sent only after terms reached the server. If
                // the terms request fails, neither synced flag changes, and the next run retries.
                if (!isTermsOfServiceStatusSynced())
                {
                    AcceptToSRESTRequest request = new AcceptToSRESTRequest
                    {
                        AppID = GGApp.AppID,
                        AppVersion = GGApp.AppVersion,
                        Header = null,
                        Platform = GGApp.PlatformStr,
                        SDKVersion = SdkVersion,
                        UserID = userService.GetUserID(),
                        Language = Application.systemLanguage.ToString()
                    };

                    adapter.AcceptToS(request, (GGRESTBaseResponse response, string text) =>
                    {
                        setTermsOfServiceStatusSynced(true);
                        syncConsentStatusIfNecessary();
                    }, (GGRESTErrorResponse response, string text) =>
                    {
                        logger.Warning("AcceptToSRESTRequest sync wasn't successfull.");
                    });
                }
                else
                {
                    syncConsentStatusIfNecessary();
                }
            }

            // The resume watcher is attached only while consent is unanswered or was never shown,
            // so a locale change on resume can still bring up the consent flow.
            if (!getConsentShowedOnce() || GetConsentStatus() == ConsentStatus.NO_RESPONSE)
            {
                subscribeApplicationPauseNotifier();
            }

            // The boot event goes through a zero-delay coroutine, so listeners receive it after
            // this method returns, with the consent status read at that moment.
            delayedCall(0, () =>
            {
                dispatchBootCompleteEvent(GetConsentStatus());
            });
        }

        /// <summary>
        /// Stored acceptance stops the Notice from appearing on later launches, provided an
        /// original locale is stored as well.
        /// </summary>
        private void OnTermOfServiceResult(bool accepted)
        {
            setTermsOfServiceStatus(true);
            sendGDPRClientAnalyticsEvent("tos_notice", "accept");
        }

        /// <summary>
        /// Handles the startup consent answer. It marks the answer unsynced so completeProcess
        /// sends it when the queue ends, and records that consent was shown. It also saves the
        /// bundled ad network list, so only a later change reopens the dialog. Finally it flushes
        /// persistence with PersistData.
        /// </summary>
        private void OnConsentResult(bool allowed)
        {
            ConsentStatus consentStatus = allowed ? ConsentStatus.ACCEPT : ConsentStatus.DENY;
            setConsentStatus(consentStatus);
            setConsentStatusSynced(false);
            setConsentShowedOnce(true);
            setLastReadAdNetworks();
            dispatchConsentChangedEvent(consentStatus);
            sendGDPRClientAnalyticsEvent("consent_notice", allowed ? "accept" : "deny");
            persistenceService.PersistData();
        }

        /// <summary>
        /// Handles a change made from privacy settings. The synced flag is cleared before the sync
        /// call; otherwise syncConsentStatusIfNecessary would return early on a status synced
        /// earlier. The "ok" event is sent whether or not anything changed.
        /// </summary>
        private void OnConsentResultWithImmediateSync(bool changed, ConsentStatus consentStatus)
        {
            if (changed)
            {
                setConsentStatusSynced(false);
                setConsentStatus(consentStatus);
                dispatchConsentChangedEvent(consentStatus);
                syncConsentStatusIfNecessary();
                sendGDPRClientAnalyticsEvent("change_consent_status", consentStatus == ConsentStatus.ACCEPT ? "consent_on" : "consent_off");
            }
            sendGDPRClientAnalyticsEvent("change_consent_status", "ok");
        }

        /// <summary>
        /// Maps each dialog type to its analytics funnel type with step "visible"; other types send
        /// nothing.
        /// </summary>
        private void OnDialogShow(GDPRDialogController.DialogType dialogType)
        {
            switch (dialogType)
            {
                case GDPRDialogController.DialogType.PrivacySettings:
                    sendGDPRClientAnalyticsEvent("privacy_settings", "visible");
                    break;
                case GDPRDialogController.DialogType.Notice:
                    sendGDPRClientAnalyticsEvent("tos_notice", "visible");
                    break;
                case GDPRDialogController.DialogType.Consent:
                    sendGDPRClientAnalyticsEvent("consent_notice", "visible");
                    break;
                case GDPRDialogController.DialogType.ShowMyData:
                    sendGDPRClientAnalyticsEvent("show_my_data", "visible");
                    break;
                case GDPRDialogController.DialogType.DeleteMyData:
                    sendGDPRClientAnalyticsEvent("delete_my_data", "visible");
                    break;
            }
        }

        /// <summary>
        /// Only Error and PrivacySettings report hiding, and only when closeAction is true.
        /// </summary>
        private void OnDialogHide(GDPRDialogController.DialogType dialogType, bool closeAction)
        {
            switch (dialogType)
            {
                case GDPRDialogController.DialogType.Error:
                    {
                        if (closeAction)
                            sendGDPRClientAnalyticsEvent("error", "close");
                    }
                    break;
                case GDPRDialogController.DialogType.PrivacySettings:
                    {
                        if (closeAction)
                            sendGDPRClientAnalyticsEvent("privacy_settings", "close");
                    }
                    break;
            }
        }

        private void OnPrivacyPolicyOpenRequest(GDPRDialogController.DialogType dialogType)
        {
            // Each open-request handler does nothing but show the connection error when offline.
            if (ConnectionErrorOccured()) return;
            String url = "http://m.publisher.example/privacy/policy";
            Application.OpenURL(url);
        }

        private void OnTermsOfServiceOpenRequest(GDPRDialogController.DialogType dialogType)
        {
            if (ConnectionErrorOccured()) return;
            sendGDPRClientAnalyticsEvent("tos_notice", "terms_of_services");
            String url = "http://m.publisher.example/legal/terms-of-service";
            Application.OpenURL(url);
        }

        private void OnGramPrivacyPolicyOpenRequest(GDPRDialogController.DialogType dialogType)
        {
            if (ConnectionErrorOccured()) return;
            String url = "http://m.publisher.example/privacy/policy";
            Application.OpenURL(url);
        }

        private void OnLegalAdsOpenRequest(GDPRDialogController.DialogType dialogType)
        {
            if (ConnectionErrorOccured()) return;
            String url = "https://www.publisher.example/legal/ads";
            Application.OpenURL(url);
        }

        /// <summary>
        /// The deletion was requested in OnDeleteDataConfirmedRequest; this handler only reports
        /// and quits.
        /// </summary>
        private void OnDeletedDataRequest()
        {
            if (ConnectionErrorOccured()) return;
            sendGDPRClientAnalyticsEvent("delete_my_data", "ok");
            QuitApplication();
        }

        /// <summary>
        /// Sends the email for a personal data request. On success the Confirmation dialog opens
        /// with that email, and on failure the Error dialog opens. Loading is shown before the
        /// request and hidden in both callbacks. Analytics fires as soon as the request is started,
        /// before any reply.
        /// </summary>
        private void OnShowMyData(String email)
        {
            if (ConnectionErrorOccured()) return;
            dialogController.ShowLoading();

            ShowPersonalDataRequestRESTRequest request = new ShowPersonalDataRequestRESTRequest
            {
                AppID = GGApp.AppID,
                AppVersion = GGApp.AppVersion,
                Header = null,
                Platform = GGApp.PlatformStr,
                SDKVersion = SdkVersion,
                UserID = userService.GetUserID(),
                Language = Application.systemLanguage.ToString(),
                Email = email
            };

            adapter.ShowPersonalDataRequest(request, (GGRESTBaseResponse response, string text) =>
            {
                dialogController.ShowDialog(GDPRDialogController.DialogType.Confirmation, new Dictionary<DialogOptions, object>() { { DialogOptions.CONFIRMATION_EMAIL, email } });
                dialogController.HideLoading();
            }, (GGRESTErrorResponse response, string text) =>
            {
                dialogController.ShowDialog(GDPRDialogController.DialogType.Error);
                dialogController.HideLoading();
            });

            sendGDPRClientAnalyticsEvent("show_my_data", "submit_email");
        }

        /// <summary>
        /// Sends the email and verification code. Success shows the Success dialog, and failure
        /// shows Error, with the same loading pattern as OnShowMyData.
        /// </summary>
        private void OnConfirmation(String email, String code)
        {
            if (ConnectionErrorOccured()) return;
            dialogController.ShowLoading();

            VerifyEmailForShowPersonalDataRESTRequest request = new VerifyEmailForShowPersonalDataRESTRequest
            {
                AppID = GGApp.AppID,
                AppVersion = GGApp.AppVersion,
                Header = null,
                Platform = GGApp.PlatformStr,
                SDKVersion = SdkVersion,
                UserID = userService.GetUserID(),
                Language = Application.systemLanguage.ToString(),
                Email = email,
                EmailVerificationCode = code
            };

            adapter.VerifyEmailForShowPersonalData(request, (GGRESTBaseResponse response, string text) =>
            {
                dialogController.ShowDialog(GDPRDialogController.DialogType.Success);
                dialogController.HideLoading();
            }, (GGRESTErrorResponse response, string text) =>
            {
                dialogController.ShowDialog(GDPRDialogController.DialogType.Error);
                dialogController.HideLoading();
            });

            sendGDPRClientAnalyticsEvent("show_my_data", "submit_code");
        }

        private void OnShowMyDataRequest()
        {
            if (ConnectionErrorOccured()) return;
            // The dialog change is deferred through a zero-delay coroutine rather than made while
            // the controller is still raising its event.
            delayedCall(0f, () =>
            {
                dialogController.ShowDialog(GDPRDialogController.DialogType.ShowMyData);
            });
        }

        private void OnRequestNewCode(String email)
        {
            sendGDPRClientAnalyticsEvent("show_my_data", "request_new_code");

            delayedCall(0f, () =>
            {
                dialogController.ShowDialog(GDPRDialogController.DialogType.ShowMyData);
            });
        }

        private void OnRequestCode(String email)
        {
            sendGDPRClientAnalyticsEvent("show_my_data", "enter_code");

            handleRequestCodeAction(email);
        }

        /// <summary>
        /// A null email means the address comes from the server through GetUserData. A missing
        /// userdata, email key or email value shows ShowMyData with SHOW_ENTER_EMAIL_ERROR. An
        /// already verified email shows Success, and otherwise Confirmation opens for the stored
        /// address. A non-null email goes straight to Confirmation.
        /// </summary>
        private void handleRequestCodeAction(String email)
        {
            if (email == null)
            {
                dialogController.ShowLoading();
                GetUserDataRESTRequest request = new GetUserDataRESTRequest
                {
                    AppID = GGApp.AppID,
                    AppVersion = GGApp.AppVersion,
                    Header = null,
                    Platform = GGApp.PlatformStr,
                    SDKVersion = SdkVersion,
                    UserID = userService.GetUserID(),
                    Language = Application.systemLanguage.ToString()
                };

                adapter.GetUserData(request, (GGRESTBaseResponse response, string text) =>
                {
                    GetUserDataRESTResponse localResponse = (GetUserDataRESTResponse)response;
                    if (localResponse.userdata == null || !localResponse.userdata.ContainsKey("email") || localResponse.userdata["email"] == null)
                    {
                        dialogController.ShowDialog(GDPRDialogController.DialogType.ShowMyData, new Dictionary<DialogOptions, object>() { { DialogOptions.SHOW_ENTER_EMAIL_ERROR, true } });
                        dialogController.HideLoading();
                        return;
                    }

                    // emailIsVerified must be a bool when present, because it is cast directly.
                    if (localResponse.userdata.ContainsKey("emailIsVerified") && (bool)localResponse.userdata["emailIsVerified"])
                    {
                        dialogController.ShowDialog(GDPRDialogController.DialogType.Success);
                        dialogController.HideLoading();
                        return;
                    }

                    dialogController.ShowDialog(GDPRDialogController.DialogType.Confirmation, new Dictionary<DialogOptions, object>() { { DialogOptions.CONFIRMATION_EMAIL, localResponse.userdata["email"].ToString() } });
                    dialogController.HideLoading();
                }, (GGRESTErrorResponse response, string text) =>
                {
                    dialogController.ShowDialog(GDPRDialogController.DialogType.Error);
                    dialogController.HideLoading();
                });
            }
            else
            {
                delayedCall(0f, () =>
                {
                    dialogController.ShowDialog(GDPRDialogController.DialogType.Confirmation, new Dictionary<DialogOptions, object>() { { DialogOptions.CONFIRMATION_EMAIL, email } });
                });
            }
        }

        /// <summary>
        /// First deletion step: only a confirmed answer while online moves on to the second
        /// confirmation dialog.
        /// </summary>
        private void OnDeleteDataRequest(bool confirmed)
        {
            if (!confirmed) return;
            if (ConnectionErrorOccured()) return;
            sendGDPRClientAnalyticsEvent("delete_my_data", "confirm_first");
            delayedCall(0f, () =>
            {
                dialogController.ShowDialog(GDPRDialogController.DialogType.DeleteMyDataConfirmation);
            });
        }

        /// <summary>
        /// Second deletion step: requests server-side deletion. On success it resets terms and
        /// consent locally, lets the host wipe its data, shows DeletedData and schedules a forced
        /// quit. On failure it shows Error and leaves local state untouched.
        /// </summary>
        private void OnDeleteDataConfirmedRequest(bool confirmed)
        {
            if (!confirmed) return;
            if (ConnectionErrorOccured()) return;
            dialogController.ShowLoading();
            DeletePersonalDataRequestRESTRequest request = new DeletePersonalDataRequestRESTRequest
            {
                AppID = GGApp.AppID,
                AppVersion = GGApp.AppVersion,
                Header = null,
                Platform = GGApp.PlatformStr,
                SDKVersion = SdkVersion,
                UserID = userService.GetUserID(),
                Language = Application.systemLanguage.ToString()
            };

            adapter.DeletePersonalDataRequest(request, (GGRESTBaseResponse response, string text) =>
            {
                // With terms false the Notice queues again on the next launch. Consent returns to
                // NO_RESPONSE, while the shown-once flag is kept.
                setTermsOfServiceStatus(false);
                setConsentStatus(ConsentStatus.NO_RESPONSE);
                sendGDPRClientAnalyticsEvent("delete_my_data", "confirm_second");

                if (onDeleteDataFromDevice != null)
                {
                    onDeleteDataFromDevice.Invoke();
                }

                delayedCall(GDPRClientServiceConsts.WAIT_TIME_BEFORE_CLOSE, QuitApplication); //after 10s force quit
                // Both coroutines start together. The quit delay runs in scaled time through
                // delayedCall.
                delayedCall(0f, () =>
                {
                    dialogController.ShowDialog(GDPRDialogController.DialogType.DeletedData);
                    dialogController.HideLoading();
                });
            }, (GGRESTErrorResponse response, string text) =>
            {
                dialogController.ShowDialog(GDPRDialogController.DialogType.Error);
                dialogController.HideLoading();
            });
        }

        /// <summary>
        /// Reacts only on resume. If the app locale changed while paused, the previous locale
        /// becomes the original and both are stored. The queue rules then run again with terms
        /// treated as accepted. A Notice appears only if the new original is empty, and Consent
        /// follows the EEA rules for the new locale.
        /// </summary>
        private void OnApplicationPauseStatus(bool pauseStatus)
        {
            if (pauseStatus) return;

            string locale = AppSettings.CurrentLocale;
            if (currentLocale != locale) // if application language is changed
            {
                originalLocale = currentLocale;
                currentLocale = locale;
                setLastLocale(currentLocale);
                setOriginalLocale(originalLocale);

                ConsentStatus localConsentStatus = GetConsentStatus();

                // Reuses the existing controller and creates a canvas only when none exists.
                if ((dialogController != null || createDialog()) && buildDialogQueue(true, localConsentStatus, screenOrientation))
                {
                    dialogController.Dequeue();
                }
            }
        }

        /// <summary>
        /// Each controller event used by this class gets its handler here; completeProcess later
        /// detaches itself.
        /// </summary>
        private void subscribeToDialogEvents()
        {
            dialogController.OnQueueCompleted += completeProcess;
            dialogController.OnTermOfServiceResult += OnTermOfServiceResult;
            dialogController.OnConsentResult += OnConsentResult;
            dialogController.OnShowMyData += OnShowMyData;
            dialogController.OnConfirmation += OnConfirmation;
            dialogController.OnRequestCode += OnRequestCode;
            dialogController.OnRequestNewCode += OnRequestNewCode;
            dialogController.OnShowMyDataRequest += OnShowMyDataRequest;
            dialogController.OnDeleteDataRequest += OnDeleteDataRequest;
            dialogController.OnDeleteDataConfirmedRequest += OnDeleteDataConfirmedRequest;
            dialogController.OnConsentResultWithImmediateSync += OnConsentResultWithImmediateSync;
            dialogController.OnShow += OnDialogShow;
            dialogController.OnHide += OnDialogHide;
            dialogController.OnPrivacyPolicyOpenRequest += OnPrivacyPolicyOpenRequest;
            dialogController.OnTermsOfServiceOpenRequest += OnTermsOfServiceOpenRequest;
            dialogController.OnDeletedDataResult += OnDeletedDataRequest;
            dialogController.OnGramPrivacyPolicyOpenRequest += OnGramPrivacyPolicyOpenRequest;
            dialogController.OnLegalAdsOpenRequest += OnLegalAdsOpenRequest;
        }

        private void unsubscribeToDialogEvents()
        {
            dialogController.OnQueueCompleted -= completeProcess;
            dialogController.OnTermOfServiceResult -= OnTermOfServiceResult;
            dialogController.OnConsentResult -= OnConsentResult;
            dialogController.OnShowMyData -= OnShowMyData;
            dialogController.OnConfirmation -= OnConfirmation;
            dialogController.OnRequestCode -= OnRequestCode;
            dialogController.OnRequestNewCode -= OnRequestNewCode;
            dialogController.OnShowMyDataRequest -= OnShowMyDataRequest;
            dialogController.OnDeleteDataRequest -= OnDeleteDataRequest;
            dialogController.OnDeleteDataConfirmedRequest -= OnDeleteDataConfirmedRequest;
            dialogController.OnConsentResultWithImmediateSync -= OnConsentResultWithImmediateSync;
            dialogController.OnShow -= OnDialogShow;
            dialogController.OnHide -= OnDialogHide;
            dialogController.OnPrivacyPolicyOpenRequest -= OnPrivacyPolicyOpenRequest;
            dialogController.OnTermsOfServiceOpenRequest -= OnTermsOfServiceOpenRequest;
            dialogController.OnDeletedDataResult -= OnDeletedDataRequest;
            dialogController.OnGramPrivacyPolicyOpenRequest -= OnGramPrivacyPolicyOpenRequest;
            dialogController.OnLegalAdsOpenRequest -= OnLegalAdsOpenRequest;
        }

        /// <summary>
        /// Checks only the platform reachability flag, so any carrier or local network counts as
        /// reachable even if the server cannot be reached.
        /// </summary>
        private bool isInternetReachable()
        {
            return NetworkReachability.NotReachable.Equals(Application.internetReachability) == false;
        }

        /// <summary>
        /// Sends the stored answer only when it is marked unsynced. NO_RESPONSE sends nothing and
        /// stays unsynced. A failed request leaves the flag false for the next attempt.
        /// </summary>
        private void syncConsentStatusIfNecessary()
        {
            if (isConsentStatusSynced()) return;

            logger.Debug("[GDPR] Syncing Consent Status : " + GetConsentStatus());
            ConsentStatus currentGDPRStatus = GetConsentStatus();

            if (currentGDPRStatus == ConsentStatus.ACCEPT)
            {
                AcceptConsentRESTRequest request = new AcceptConsentRESTRequest
                {
                    AppID = GGApp.AppID,
                    AppVersion = GGApp.AppVersion,
                    Header = null,
                    Platform = GGApp.PlatformStr,
                    SDKVersion = SdkVersion,
                    UserID = userService.GetUserID(),
                    Language = Application.systemLanguage.ToString(),
                    Locale = getLastLocale()
                };

                adapter.AcceptConsent(request, (GGRESTBaseResponse response, string text) =>
                {
                    logger.Debug("[GDPR] Accept Consent Sync Succeed");
                    setConsentStatusSynced(true);
                }, (GGRESTErrorResponse response, string text) =>
                {
                    logger.Warning("AcceptConsent sync failed.");
                });
            }
            else if (currentGDPRStatus == ConsentStatus.DENY)
            {
                DenyConsentRESTRequest request = new DenyConsentRESTRequest
                {
                    AppID = GGApp.AppID,
                    AppVersion = GGApp.AppVersion,
                    Header = null,
                    Platform = GGApp.PlatformStr,
                    SDKVersion = SdkVersion,
                    UserID = userService.GetUserID(),
                    Language = Application.systemLanguage.ToString(),
                    Locale = getLastLocale()
                };

                adapter.DenyConsent(request, (GGRESTBaseResponse response, string text) =>
                {
                    logger.Debug("[GDPR] Deny Consent Sync Succeed");
                    setConsentStatusSynced(true);
                }, (GGRESTErrorResponse response, string text) =>
                {
                    logger.Warning("DenyConsent sync failed.");
                });
            }
        }

        /// <summary>
        /// Returns true when consent should be asked again because the ad network list changed. If
        /// the stored version equals the current app version, it returns false without loading
        /// anything. With no bundled NetworkList it returns false, and with a bundled list but
        /// nothing stored it returns true. Otherwise both JSON texts are parsed and compared with
        /// Equals, and a match records the current version.
        /// </summary>
        private bool isAdNetworksChanged()
        {
            string lastCheckedAppVersion = getLastNetworkListCheckedAppVersion();

            if (!String.IsNullOrEmpty(lastCheckedAppVersion) && GGApp.AppVersion.Equals(lastCheckedAppVersion))
            {
                return false;
            }

            string lastReadAdNetworks = getLastReadAdNetworkList();
            TextAsset builtInAdNetworks = Resources.Load<TextAsset>("NetworkList");

            if (builtInAdNetworks == null)
            {
                logger.Debug("[GDPR] Generated network list is null");
                return false;
            }

            if (String.IsNullOrEmpty(lastReadAdNetworks))
            {
                logger.Debug("[GDPR] Last read network list is empty");
                return true;
            }

            AdNetworkList previousNetworkList = JsonUtility.FromJson<AdNetworkList>(lastReadAdNetworks);
            AdNetworkList generatedNetworkList = JsonUtility.FromJson<AdNetworkList>(builtInAdNetworks.text);

            bool compare = previousNetworkList.Equals(generatedNetworkList);

            if (compare)
            {
                setLastNetworkListCheckedAppVersion(GGApp.AppVersion);
            }

            return !compare;
        }

        /// <summary>
        /// Stores the bundled list text and the current app version together, so a later launch of
        /// the same version skips the comparison.
        /// </summary>
        private void setLastReadAdNetworks()
        {
            TextAsset networkList = Resources.Load<TextAsset>("NetworkList");

            if (networkList == null)
            {
                logger.Debug("[GDPR] Network list is null");
                return;
            }

            logger.Debug("[GDPR] Last read ad network list saved");
            setLastReadAdNetworkList(networkList.text);
            setLastNetworkListCheckedAppVersion(GGApp.AppVersion);
        }

        private void setTimeScale(float i_timeScale)
        {
            Time.timeScale = i_timeScale;
        }

        /// <summary>
        /// Each accessor pair maps one persistence key; the bool getters default to false when the
        /// key is absent.
        /// </summary>
        private void setTermsOfServiceStatus(bool i_status)
        {
            persistenceService.SetBool(PersistenceKey_TermsOfServicesStatus, i_status, secret: true);
        }
        private bool getTermsOfServiceStatus()
        {
            return persistenceService.GetBool(PersistenceKey_TermsOfServicesStatus, false);
        }

        private void setConsentStatus(ConsentStatus i_status)
        {
            persistenceService.SetInt(PersistenceKey_ConsentStatus, (int)i_status, secret: true);
        }

        private void setTermsOfServiceStatusSynced(bool i_status)
        {
            persistenceService.SetBool(PersistenceKey_TermsOfServicesStatusSynced, i_status, secret: true);
        }
        private bool isTermsOfServiceStatusSynced()
        {
            return persistenceService.GetBool(PersistenceKey_TermsOfServicesStatusSynced, false);
        }

        private void setConsentStatusSynced(bool i_status)
        {
            persistenceService.SetBool(PersistenceKey_ConsentStatusSynced, i_status, secret: true);
        }
        private bool isConsentStatusSynced()
        {
            return persistenceService.GetBool(PersistenceKey_ConsentStatusSynced, false);
        }

        private void setOriginalLocale(string i_locale)
        {
            persistenceService.SetString(PersistenceKey_OriginalLocale, i_locale);
        }
        public string getOriginalLocale()
        {
            return persistenceService.GetString(PersistenceKey_OriginalLocale);
        }

        private void setLastLocale(string i_locale)
        {
            persistenceService.SetString(PersistenceKey_LastLocale, i_locale);
        }

        public string getLastLocale()
        {
            return persistenceService.GetString(PersistenceKey_LastLocale);
        }

        private void setConsentShowedOnce(bool i_value)
        {
            persistenceService.SetBool(PersistenceKey_ConsentShowedOnce, i_value);
        }
        public bool getConsentShowedOnce()
        {
            return persistenceService.GetBool(PersistenceKey_ConsentShowedOnce, false);
        }

        private void setLastReadAdNetworkList(string i_adNetworkListJson)
        {
            persistenceService.SetString(PersistenceKey_LastReadAdNetworks, i_adNetworkListJson);
        }
        private string getLastReadAdNetworkList()
        {
            const string defaultValue = "";
            // An absent stored list reads as empty, which isAdNetworksChanged treats as changed.
            return persistenceService.GetString(PersistenceKey_LastReadAdNetworks, defaultValue);
        }

        private void setLastNetworkListCheckedAppVersion(string i_appVersion)
        {
            persistenceService.SetString(PersistenceKey_LastCheckedAppVersionForAdNetworkChange, i_appVersion);
        }
        private string getLastNetworkListCheckedAppVersion()
        {
            return persistenceService.GetString(PersistenceKey_LastCheckedAppVersionForAdNetworkChange);
        }

        /// <summary>
        /// Listeners get the consent status as its int value under the payload key, together with
        /// the SDK version; completeProcess sends this event once per run.
        /// </summary>
        private static void dispatchBootCompleteEvent(ConsentStatus i_consentStatus)
        {
            EventDispatcher.DispatchEvent("gdpr-boot-complete",
                new Dictionary<string, object>() {
                    {"gdpr-boot-complete-payload-concent-status", (int)i_consentStatus },
                    {"sdk_version", SdkVersion }
                });
        }

        private static void dispatchConsentChangedEvent(ConsentStatus i_consentStatus)
        {
            EventDispatcher.DispatchEvent("gdpr-consent-change",
                new Dictionary<string, object>() {
                    {"gdpr-consent-change-payload-concent-status", (int)i_consentStatus },
                    {"sdk_version", SdkVersion }
                });
        }

        private static IEnumerator delayedAction(float i_delay, Action i_action)
        {
            yield return new WaitForSecondsRealtime(i_delay);
            i_action.Invoke();
        }

        /// <summary>
        /// Waits in scaled game time, so with a positive delay a zero timeScale holds the callback
        /// back.
        /// </summary>
        private static IEnumerator delayedActionWithRegularWait(float i_delay, Action i_action)
        {
            yield return new WaitForSeconds(i_delay);
            i_action.Invoke();
        }

        /// <summary>
        /// Every funnel event goes under "gdpr_funnel" with type and step. A missing analytics
        /// service logs the problem and drops the event.
        /// </summary>
        private void sendGDPRClientAnalyticsEvent(string i_type, string i_step)
        {
            if (analyticsService == null)
            {
                logger.Critical("Service dependency did not work");
                return;
            }
            analyticsService.TrackEvent("gdpr_funnel",
                                         new Dictionary<string, string>() {
                                             { "type", i_type},
                                             { "step", i_step },
                                             { "sdk_version", SdkVersion }
                                         }
            );
        }

        private void QuitApplication()
        {
            Application.Quit();
        }

        /// <summary>
        /// Coroutines are hosted by SceneAttachment; every deferred dialog change and the forced
        /// quit go through here.
        /// </summary>
        private void delayedCall(float amount, System.Action callback)
        {
            SceneAttachment.AttachCoroutine(GDPRClientService.delayedActionWithRegularWait(amount, callback));
        }

        /// <summary>
        /// Returns true when offline and schedules the Error dialog with CONNECTION_ERROR. A Notice
        /// or Consent dialog currently showing is first passed to PromoteCurrentIntoQueue. Callers
        /// return at once on true. The scheduled callback reads dialogController, so the canvas
        /// must exist by then.
        /// </summary>
        private bool ConnectionErrorOccured()
        {
            if (!isInternetReachable())
            {
                delayedCall(0, () =>
                {
                    if (dialogController.CurrentDialogType == GDPRDialogController.DialogType.Notice
                        || dialogController.CurrentDialogType == GDPRDialogController.DialogType.Consent)
                    {
                        dialogController.PromoteCurrentIntoQueue();
                    }
                    dialogController.ShowDialog(GDPRDialogController.DialogType.Error, new Dictionary<DialogOptions, object>() { { DialogOptions.CONNECTION_ERROR, true } });
                });
                return true;
            }
            return false;
        }
    }
}
