using System;
using System.Collections.Generic;
using BrataRen.Framework.Core;
using BrataRen.Framework.Core.App;
using BrataRen.Framework.Core.EventSystem;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.User;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Context;
using Newtonsoft.Json;

namespace BrataRen.Framework.Services.ABTest
{
    /// <summary>
    /// Runs the A/B test boot flow. Start either checks the status of a stored test or calls
    /// register (rate-limited), then ends by calling one of the finish methods. Those methods set
    /// the loading flags and raise the external callbacks and the dispatcher events.
    /// </summary>
    public class ABTestService : AbstractService, IABTestService
    {
        // Inner delegates

        public delegate void RegisterSuccessCallback(ABTestInstanceData i_testInstanceData);

        public delegate void RegisterErrorCallback(int i_errorCode, string i_errorMessage);

        public delegate void ExitTestCallback(string i_testKey, string i_extraPayload = null);

        public delegate void ABTestBootFlowCompletedCallback();

        // Necessary services

        [ServiceDependency(typeof(IPersistencyService))]
        private IPersistencyService persistenceService;

        [ServiceDependency(typeof(IUserService))]
        private IUserService userService;

        [ServiceDependency(typeof(IAnalyticsService))]
        private IAnalyticsService analyticsService;

        // Service data

        private ABTestUserData abTestUserData;

        private ABTestConfigData abTestServiceConfigData;

        // Service callbacks

        private RegisterSuccessCallback onRegisterSuccessExternalHandler;

        private RegisterErrorCallback onRegisterErrorExternalHandler;

        private ExitTestCallback onExitTestExternalHandler;

        private ABTestBootFlowCompletedCallback onABTestBootFlowCompletedExternalHandler;

        // API Adapter

        private IABTestAPIAdapter adapter;

        // Test implementation map

        private readonly Dictionary<string, ITestImpl> testImplMap = new Dictionary<string, ITestImpl>();

        // Utility Variables 

        private bool analyticsPayloadSetFlag = false;

        /// <summary>
        /// Loading is true from Start until a finish method runs; loaded becomes true when one
        /// does.
        /// </summary>
        private bool isABTestLoading = false;

        private bool isABTestLoaded = false;

        /// <summary>
        /// Private constructor for default usings (not to use).
        /// </summary>
        private ABTestService() : base(null)
        {

        }

        /// <summary>
        /// Public constructor for ABTestService
        /// </summary>
        /// <param name="i_onRegisterSuccessCallback">Handler that will be called when user initiates or is found to be on an AB Test during register operation</param>
        /// <param name="i_onRegisterErrorCallback">Handler that will be called when register operation returns an error (probably an invalid funnel/state)</param>
        /// <param name="i_onExitTestCallback">Handler that will be called when a test instance user was on is in the process of ended/ended</param>
        /// <param name="i_onABTestBootFlowCompletedCallback">Handler that will be called when "quasi boot flow" of AB Test Service completes (may come with success/error calls or may be silent)</param>
        public ABTestService(RegisterSuccessCallback i_onRegisterSuccessCallback, RegisterErrorCallback i_onRegisterErrorCallback, ExitTestCallback i_onExitTestCallback, ABTestBootFlowCompletedCallback i_onABTestBootFlowCompletedCallback) : base(new ABTestServiceContextDef())
        {
            onRegisterSuccessExternalHandler = i_onRegisterSuccessCallback;

            onRegisterErrorExternalHandler = i_onRegisterErrorCallback;

            onExitTestExternalHandler = i_onExitTestCallback;

            onABTestBootFlowCompletedExternalHandler = i_onABTestBootFlowCompletedCallback;

            // All four handlers are required, because the finish methods invoke them without null
            // checks.
            if (onRegisterSuccessExternalHandler == null || onRegisterErrorExternalHandler == null || onExitTestExternalHandler == null || onABTestBootFlowCompletedExternalHandler == null)
            {
                throw GGExceptionHelper.CreateException(GGExceptionHelper.ErrorCode.ILLEGAL_STATE, typeof(GGApp), new string[] { typeof(ABTestService).FullName });
            }
        }

        public override void Awake()
        {
            // Read test instance implementations from context
            readTestImplementationsFromContext();

            isABTestLoading = false;

            isABTestLoaded = false;

            object timeoutValue = Context.Context.GetInstance().GetData("ctx/abservice", "abservicetimeoutvalue");

            // Only a boxed float is accepted. A double or int stored under "abservicetimeoutvalue"
            // falls back to ABTestServiceConsts.API.HTTP_TIMEOUT; for example a boxed 10.0 double
            // is ignored.
            float registerCallTimeoutValue = timeoutValue != null && timeoutValue is float ? (float)timeoutValue : ABTestServiceConsts.API.HTTP_TIMEOUT;

            adapter = new BrataRenABTestAPIAdapter(registerCallTimeoutValue);

            readLocalABTestServiceConfigData();

            readLocalABTestInstanceData();
        }

        public override void Start()
        {
            if (!ABTestServiceConsts.Config.FORCE_DISABLE)
            {
                isABTestLoading = true;
                isABTestLoaded = false;

                // A stored test skips register and only asks the server for its current status.
                if (abTestUserData != null && abTestUserData.currentInstance != null)
                {
                    // User is already in an AB test - nothing to do here
                    logger.Info(string.Format("User is already in an AB test, skipping AB Test service \"register\" API call. [TestKey:{0} | VariantKey:{1}]", abTestUserData.currentInstance.TestKey, abTestUserData.currentInstance.VariantKey));

                    // Only an accepted test tags analytics before the status check. An ASSIGNED
                    // test waits until it is accepted.
                    if (abTestUserData.currentInstance.TestInstanceStatus == "ACCEPTED")
                    {
                        setABTestDataToAnalyticsPayload();
                    }

                    callGetTestStatus(abTestUserData.currentInstance.TestKey);
                }
                else
                {
                    // If we had called register in 12 hours, skip calling register service.
                    if (abTestServiceConfigData.LastRegisterCalledTimestamp == -1L || TimeUtils.GetEpochTimestamp() - abTestServiceConfigData.LastRegisterCalledTimestamp >= ABTestServiceConsts.Config.CALL_REGISTER_TIME_RATE_LIMIT_SECONDS)
                    {
                        // User is not in an AB test - call "register" service!
                        logger.Info("User is not in an AB test, calling AB Test service \"register\" API call! [SDK Test Implementaiton policy: " + ABTestServiceConsts.Config.TEST_IMPLEMENTATION_POLICY + "]");

                        callRegister();
                    }
                    else
                    {
                        // The value is only logged. For example, with a constant of 3600 and a
                        // last call made 1000 seconds ago, the log shows 2600.
                        long elaspedTimeRemaining = ABTestServiceConsts.DEFAULT_CALL_REGISTER_TIME_RATE_LIMIT_SECONDS;
                        
                        if (abTestServiceConfigData.LastRegisterCalledTimestamp != -1L)
                        {
                            elaspedTimeRemaining = ABTestServiceConsts.DEFAULT_CALL_REGISTER_TIME_RATE_LIMIT_SECONDS - (TimeUtils.GetEpochTimestamp() - abTestServiceConfigData.LastRegisterCalledTimestamp);
                        }
                        
                        // Throttling ends the flow silently: the success and error handlers are
                        // not called, and only boot-flow-completed fires.
                        logger.Info("AB test register call is throttled (for another " + elaspedTimeRemaining + " seconds)...");

                        // NOTE: client will be not informed about "throttling"
                        finishSilently();
                    }
                }
            }
            else
            {
                // Basically two boolean flags should be true to keep things consistent
                isABTestLoading = true;
                isABTestLoaded = true;

                logger.Info("AB test service forced to disable by the application...");

                finishSilently();
            }
        }

        /// <summary>
        /// Stored user and config data and testImplMap are kept. Only references, handlers and
        /// flags are cleared.
        /// </summary>
        public override void Destroy()
        {
            persistenceService = null;

            userService = null;

            analyticsService = null;

            onRegisterSuccessExternalHandler = null;

            onRegisterErrorExternalHandler = null;

            onExitTestExternalHandler = null;

            onABTestBootFlowCompletedExternalHandler = null;

            adapter = null;

            analyticsPayloadSetFlag = false;

            isABTestLoading = false;

            isABTestLoaded = false;
        }

        /////////////////////////////////////
        // IABTestService implementation  //
        /////////////////////////////////////

        public ABTestInstanceData GetRegisteredTest()
        {
            // This may return an instance that is still ASSIGNED and not yet accepted. IsInABTest
            // also requires a non-empty TestKey.
            return abTestUserData?.currentInstance;
        }

        public bool IsInABTest()
        {
            return abTestUserData != null && abTestUserData.currentInstance != null && !string.IsNullOrEmpty(abTestUserData.currentInstance.TestKey);
        }

        public bool IsABTestLoaded()
        {
            return isABTestLoaded;
        }

        public bool IsABTestLoading()
        {
            return isABTestLoading;
        }

        public bool ForceToExitCurrentTest()
        {
            logger.Info("Trying to force client to exit current test...");

            // Current user is on a test?
            ABTestInstanceData currentTest = GetRegisteredTest();

            if (currentTest != null)
            {
                logger.Info("User found on test \"" + currentTest.TestKey + "\"");

                NotifyStatusRequest request = new NotifyStatusRequest(GGApp.AppID, GGApp.AppVersion, GGApp.PlatformStr, userService.GetUserID(), currentTest.TestKey, "REJECTED", "CLIENT_FORCED_TO_REJECT");

                // Initialize if needed
                if (abTestServiceConfigData.ForcedExitButNotNotifiedTestKeyList == null)
                {
                    abTestServiceConfigData.ForcedExitButNotNotifiedTestKeyList = new List<string>();
                }

                // In case we couldn't call notifyStatus with REJECTED due to timeout or no network conn...
                if (!abTestServiceConfigData.ForcedExitButNotNotifiedTestKeyList.Contains(currentTest.TestKey))
                {
                    abTestServiceConfigData.ForcedExitButNotNotifiedTestKeyList.Add(currentTest.TestKey);

                    // The key is persisted before the network call. If the call times out or the
                    // app stops, the next register response for this key finds it in the list and
                    // sends REJECTED again.
                    persistLocalABTestServiceConfigData();

                    adapter.NotifyStatus(request, delegate (NotifyStatusResponse i_response, string i_rawResponse)
                   {
                       // success callback
                       logger.Info("Server call for force exit current test test  \"" + currentTest.TestKey + "\" completed with success...");

                       bool isFound;
                       int foundIndex; 

                       // currentTest is the local captured before moveCurrentTestToHistory clears
                       // currentInstance, so the callback still has the key.
                       checkIfTestKeyInForcedExitButNotNotifiedTestKeyList(currentTest.TestKey, out isFound, out foundIndex);

                       // Test key was previously on forced exit list, but notification was not able to complete
                       if (isFound)
                       {
                           // Remove test from the list
                           abTestServiceConfigData.ForcedExitButNotNotifiedTestKeyList.RemoveAt(foundIndex);

                           // Peform persistency operation since data changed
                           persistLocalABTestServiceConfigData();
                       }
                   }, delegate (ErrorResponse i_response, string i_rawResponse)
                   {
                       // error callback
                       logger.Info("Server call for force exit current test test  \"" + currentTest.TestKey + "\" completed with error... [" + i_rawResponse + "]");
                   });

                   // Send an event to analytics indicating user is forced to exit current test
                    sendForcedToExitCurrentTestAnalyticsEvent(userService.GetUserID(), currentTest.TestKey);

                   // Clean analytics payload from AB Test configuration
                    clearABTestDataFromAnalyticsPayload();

                    // Mark current test REJECTED and bring it to history
                    moveCurrentTestToHistory("REJECTED");
                }
            }

            return true;
        }

        ////////////////////
        // Internal Calls //
        ////////////////////

        private void callRegister()
        {
            // The user type sent depends on whether this is the first install.
            RegisterRequest request = new RegisterRequest(GGApp.AppID, GGApp.AppVersion, GGApp.PlatformStr, userService.GetUserID(), userService.IsFirstInstall() ? "NEW_USER" : "EXISTING_USER");

            // Call to register
            adapter.Register(request, registerServiceSuccessHandler, registerServiceErrorHandler);

            // Set register time in local persistency
            abTestServiceConfigData.LastRegisterCalledTimestamp = TimeUtils.GetEpochTimestamp();
            // The timestamp is taken when the request is sent, not when it answers. A register
            // call that fails still counts against the rate limit in Start.
            persistLocalABTestServiceConfigData();
        }

        private void callGetTestStatus(string i_testKey)
        {
            GetTestStatusRequest request = new GetTestStatusRequest(GGApp.AppID, GGApp.AppVersion, GGApp.PlatformStr, userService.GetUserID(), i_testKey);

            adapter.GetTestStatus(request, getTestStatusServiceSuccessHandler, getTestStatusServiceErrorHandler);
        }

        private void callNotifyStatus(string i_testKey, string i_testInstanceStatus, string i_rejectReason = null)
        {
            NotifyStatusRequest request = new NotifyStatusRequest(GGApp.AppID, GGApp.AppVersion, GGApp.PlatformStr, userService.GetUserID(), i_testKey, i_testInstanceStatus, i_rejectReason);

            adapter.NotifyStatus(request, notifyServiceSuccessHandler, notifyServiceErrorHandler);
        }

        /////////////////////////////
        // API HIT HANDLER METHODS //
        /////////////////////////////

        private void registerServiceSuccessHandler(RegisterResponse i_response, string i_rawMessage)
        {
            logger.Info("Register API call returned SUCCESS. [" + i_rawMessage + "]");

            // No ongoing test in the local memory, so "Client" attempts to get into one
            if (abTestUserData.currentInstance == null)
            {
                // A usable response needs status "ok", TestData and a non-empty TestKey. Otherwise
                // the INVALID_JSON branch runs.
                if (i_response != null && i_response.ResponseStatus == "ok" && i_response.TestData != null && !string.IsNullOrEmpty(i_response.TestData.TestKey))
                {
                    bool isFound;
                    int foundIndex;

                    // Check if user exited a test without notified it.
                    checkIfTestKeyInForcedExitButNotNotifiedTestKeyList(i_response.TestData.TestKey, out isFound, out foundIndex);

                    // Test key previously forced to exit but not notified.
                    if (isFound)
                    {
                        logger.Info("Client forced to exit registered test before, so sending REJECTED status");

                        callNotifyStatus(i_response.TestData.TestKey, "REJECTED", "CLIENT_FORCED_TO_REJECT");

                        // No test is stored; the offered test is rejected and the flow ends with
                        // an error.
                        finishWithError(906, "CLIENT_FORCED_TO_REJECT");
                    }
                    else if ((ABTestServiceConsts.Config.TEST_IMPLEMENTATION_POLICY == EnumTestImplPolicy.STRICT && !string.IsNullOrEmpty(i_response.TestData.TestSlug) && testImplMap.ContainsKey(i_response.TestData.TestSlug)) || ABTestServiceConsts.Config.TEST_IMPLEMENTATION_POLICY == EnumTestImplPolicy.WEAK)
                    {
                        if (i_response.TestData.VariantData != null)
                        {
                            // Create current instance that will be placed in local storage
                            abTestUserData.currentInstance = i_response.TestData.Clone();

                            // Set registration specific fields
                            abTestUserData.currentInstance.RegisterTimestamp = TimeUtils.GetEpochTimestamp().ToString();
                            abTestUserData.currentInstance.RegisterAppVersion = GGApp.AppVersion;
                            abTestUserData.currentInstance.RegisterBuildNumber = GGApp.AppBuildNumber.ToString();

                            // When the server already reports ACCEPTED, the flow finishes here
                            // without a notify round trip.
                            if (i_response.TestData.TestInstanceStatus == "ACCEPTED")
                            {
                                abTestUserData.currentInstance.TestInstanceStatus = i_response.TestData.TestInstanceStatus;

                                persistLocalCurrentABTestInstanceData();

                                runCurrentTestClientImplementationRegisterSuccess(abTestUserData.currentInstance);

                                setABTestDataToAnalyticsPayload();

                                finishWithSuccess();
                            }
                            else
                            {
                                abTestUserData.currentInstance.TestInstanceStatus = "ASSIGNED";

                                // The instance is stored as ASSIGNED before asking the server to
                                // accept it. If that notify never completes, the next Start sees
                                // ASSIGNED and resends ACCEPTED from the PUBLISHED branch of
                                // getTestStatusServiceSuccessHandler. The boot flow finishes in
                                // notifyServiceSuccessHandler or notifyServiceErrorHandler, not
                                // here.
                                persistLocalCurrentABTestInstanceData();

                                // Call notify status to move the test instance to accepted state
                                callNotifyStatus(abTestUserData.currentInstance.TestKey, "ACCEPTED");
                            }
                        }
                        else
                        {
                            callNotifyStatus(i_response.TestData.TestKey, "REJECTED", "INVALID_VARIANT");
                            finishWithError(ABTestServiceConsts.ClientErrorCodes.INVALID_VARIANT, "INVALID_VARIANT");
                        }
                    }
                    else
                    {
                        callNotifyStatus(i_response.TestData.TestKey, "REJECTED", "NO_CLIENT_TEST_INSTANCE_IMPL");
                        finishWithError(ABTestServiceConsts.ClientErrorCodes.NO_CLIENT_TEST_INSTANCE_IMPL, "NO_CLIENT_TEST_INSTANCE_IMPL");
                    }
                }
                else
                {
                    // The server is told about the rejection only when the response carries a test
                    // key. Otherwise the error stays local.
                    if (i_response != null && i_response.TestData != null && !string.IsNullOrEmpty(i_response.TestData.TestKey))
                    {
                        callNotifyStatus(i_response.TestData.TestKey, "REJECTED", "INVALID_JSON");
                    }

                    finishWithError(ABTestServiceConsts.ClientErrorCodes.INVALID_JSON, "INVALID_JSON");
                }
            }
            // Ongoing test in local memory
            else
            {
                // A test already exists locally. The offered test is rejected as ALREADY_IN_TEST
                // and the local one is kept.
                bool isFound;
                int foundIndex;

                // Check if user exited a test without notified it.
                checkIfTestKeyInForcedExitButNotNotifiedTestKeyList(i_response.TestData.TestKey, out isFound, out foundIndex);

                // Test key previously forced to exit but not notified.
                if (isFound)
                {
                    logger.Info("Client forced to exit registered test before, so sending REJECTED status");

                    callNotifyStatus(i_response.TestData.TestKey, "REJECTED", "CLIENT_FORCED_TO_REJECT");

                    finishWithError(906, "CLIENT_FORCED_TO_REJECT");
                }
                else
                {
                    callNotifyStatus(i_response.TestData.TestKey, "REJECTED", "ALREADY_IN_TEST");

                    // We were in an ACCEPTED state in the local memory...
                    if (abTestUserData.currentInstance.TestInstanceStatus == "ACCEPTED")
                    {
                        setABTestDataToAnalyticsPayload();

                        finishSilently();
                    }
                }
            }
        }

        private void registerServiceErrorHandler(ErrorResponse i_response, string i_rawMessage)
        {
            logger.Info("Register API call returned ERROR. [" + i_rawMessage + "]");

            finishWithError(i_response.ErrorCode, i_response.ErrorMessage);
        }

        private void notifyServiceSuccessHandler(NotifyStatusResponse i_response, string i_rawMessage)
        {
            logger.Info("NotifyStatus API call returned SUCCESS. [" + i_rawMessage + "]");

            // The instance moves to ACCEPTED only when the echoed key matches the current instance
            // and the status is ACCEPTED. Notify answers for other keys fall through to the else
            // branch.
            if (i_response != null && abTestUserData.currentInstance != null && i_response.ResponseStatus == "ok" && i_response.TestKey == abTestUserData.currentInstance.TestKey && i_response.TestInstanceStatus == "ACCEPTED")
            {
                abTestUserData.currentInstance.TestInstanceStatus = i_response.TestInstanceStatus;

                // Persist the data after the state change
                persistLocalCurrentABTestInstanceData();

                // Call currently executing client implementation (execute test, perform variant initialization, etc.)
                runCurrentTestClientImplementationRegisterSuccess(abTestUserData.currentInstance);

                setABTestDataToAnalyticsPayload();

                // Inform external world..
                finishWithSuccess();
            }
            else 
            {
                if (i_response != null)
                {
                    // A REJECTED answer closes out a pending forced exit: the key sent at 347 or
                    // 421 is removed, so later register responses for it stop being rejected.
                    if (i_response.TestInstanceStatus == "REJECTED")
                    {
                        bool isFound;
                        int foundIndex;

                        // Check if user exited a test without notified it.
                        checkIfTestKeyInForcedExitButNotNotifiedTestKeyList(i_response.TestKey, out isFound, out foundIndex);

                        // Test key was previously on forced exit list, and notification was successful now
                        if (isFound)
                        {
                            logger.Info("Force to exit successfully notified successfully, removing from ForcedExitButNotNotifiedTestKeyList.(" + foundIndex + ")");

                            // Remove test from the list
                            abTestServiceConfigData.ForcedExitButNotNotifiedTestKeyList.RemoveAt(foundIndex);
                            persistLocalABTestServiceConfigData();
                        }
                    }
                }

                // Prevent double "boot flow completed" call
                if (!isABTestLoaded)
                {
                    finishSilently();
                }
            }
        }

        private void notifyServiceErrorHandler(ErrorResponse i_response, string i_rawMessage)
        {
            logger.Info("NotifyStatus API call returned ERROR. [" + i_rawMessage + "]");

            // Prevent double "boot flow completed" call
            if (!isABTestLoaded)
            {
                finishSilently();
            }
        }

        private void getTestStatusServiceSuccessHandler(GetTestStatusResponse i_response, string i_rawMessage)
        {
            logger.Info("GetTestStatus API call returned SUCCESS. [" + i_rawMessage + "]");

            if (i_response != null && !string.IsNullOrEmpty(i_response.TestStatus))
            {
                // PUBLISHED keeps the test. ABORTED and USERS_RELEASED release the user. Any other
                // status leaves the test unchanged.
                switch (i_response.TestStatus)
                {
                    case "PUBLISHED":

                        // Move test to accepted - user is eligible for the test!
                        if (abTestUserData.currentInstance.TestInstanceStatus == "ASSIGNED")
                        {
                            adapter.NotifyStatus(new NotifyStatusRequest(GGApp.AppID, GGApp.AppVersion, GGApp.PlatformStr, userService.GetUserID(), abTestUserData.currentInstance.TestKey, "ACCEPTED", null), notifyServiceSuccessHandler, notifyServiceErrorHandler);
                        }
                        else
                        {
                            finishSilently();
                        }

                        break;
                    case "ABORTED":
                    case "USERS_RELEASED":

                        logger.Info("Test this user currently in changed status to " + i_response.TestStatus + ". So releasing user \"" + userService.GetUserID() + "\" from test \"" + abTestUserData.currentInstance.TestKey + "\"");

                        // Clean analytics payload from AB Test configuration
                        clearABTestDataFromAnalyticsPayload();

                        // When persistency operations performed, current instance will be null, so make a copy of it to use in asysnc context
                        ABTestInstanceData currentTestInstanceCopy = abTestUserData.currentInstance.Clone();

                        // Bring current test used to history in persistency
                        moveCurrentTestToHistory(i_response.TestStatus);

                        // I'm finished - but let others know I'm now free too.
                        finishWithExitTest(currentTestInstanceCopy);

                        break;
                    default:
                        // Everything is well - no changes whatsoever on the test status of the user
                        setABTestDataToAnalyticsPayload();

                        finishSilently();
                        break;
                }
            }
            else
            {
                setABTestDataToAnalyticsPayload();

                finishSilently();
            }
        }

        private void getTestStatusServiceErrorHandler(ErrorResponse i_response, string i_rawMessage)
        {
            logger.Info("GetTestStatus API call returned ERROR. [" + i_rawMessage + "]");

            // Analytics tags are kept for an accepted test even when the status check fails,
            // matching Start.
            if (abTestUserData != null && abTestUserData.currentInstance != null && abTestUserData.currentInstance.TestInstanceStatus == "ACCEPTED")
            {
                setABTestDataToAnalyticsPayload();
            }

            finishSilently();
        }

        /////////////////////////
        // Internal Operations //
        /////////////////////////

        /// <summary>
        /// Method which will load data from persistency and initialize internal states, called on bootup.
        /// </summary>
        private void readLocalABTestServiceConfigData()
        {
            // Read data from db
            string abTestConfigDataStr = persistenceService.GetString("sttg/abservice/config");

            // The default of -1 marks register as never called, which lets the first Start call
            // it.
            if (abTestServiceConfigData == null)
            {
                abTestServiceConfigData = new ABTestConfigData()
                {
                    LastRegisterCalledTimestamp = -1L,
                    ForcedExitButNotNotifiedTestKeyList = null
                };
            }

            if (!string.IsNullOrEmpty(abTestConfigDataStr))
            {
                // The stored JSON replaces the default object entirely. Fields missing from the
                // JSON get whatever ABTestConfigData itself sets, not the -1 above.
                abTestServiceConfigData = JsonConvert.DeserializeObject<ABTestConfigData>(abTestConfigDataStr);

                logger.Info(string.Format("Local persisted ab test service configuration data read [{0}]", abTestConfigDataStr));
            }
        }

        /// <summary>
        /// Method which will load data from persistency and initialize internal states, called on bootup.
        /// </summary>
        private void readLocalABTestInstanceData()
        {
            // Read data from db
            string abTestUserDataStr = persistenceService.GetString("sttg/abservice/abconfig");

            if (abTestUserData == null)
            {
                abTestUserData = new ABTestUserData();
            }

            if (!string.IsNullOrEmpty(abTestUserDataStr))
            {
                abTestUserData.currentInstance = JsonConvert.DeserializeObject<ABTestInstanceData>(abTestUserDataStr);

                logger.Info(string.Format("Local persisted test instance data read [{0}]", abTestUserDataStr));
            }
            else
            {
                // An empty store resets the user data, including any history held in memory.
                abTestUserData = new ABTestUserData();
            }
        }

        /// <summary>
        /// Method which will load data from persistency and initialize internal states, called on bootup.
        /// </summary>
        private void readLocalABTestInstanceHistoryData()
        {
            // Read data from db
            string abTestHistoryDataStr = persistenceService.GetString("sttg/abservice/abtest_history");

            if (abTestUserData == null)
            {
                abTestUserData = new ABTestUserData();
            }

            if (!string.IsNullOrEmpty(abTestHistoryDataStr))
            {
                abTestUserData.historyData = JsonConvert.DeserializeObject<List<ABTestInstanceHistoryData>>(abTestHistoryDataStr);

                logger.Info(string.Format("Local persisted test instance history data read [{0}]", abTestHistoryDataStr));
            }
        }

        /// <summary>
        /// Method to persist service configuration to db.
        /// </summary>
        private void persistLocalABTestServiceConfigData()
        {
            if (abTestServiceConfigData != null)
            {
                string abTestConfigDataStr = JsonConvert.SerializeObject(abTestServiceConfigData);

                // Save data to db
                persistenceService.SetString("sttg/abservice/config", abTestConfigDataStr, true);

                logger.Info(string.Format("Local persisted ab test service configuration data updated [{0}]", abTestConfigDataStr));
            }
        }

        /// <summary>
        /// Method to persist current test instance data to db.
        /// </summary>
        private void persistLocalCurrentABTestInstanceData()
        {
            if (abTestUserData != null)
            {
                // A null currentInstance serialises to "null". That is not empty, so
                // readLocalABTestInstanceData deserialises it back to a null currentInstance, and
                // the user counts as out of a test.
                string abTestUserDataStr = JsonConvert.SerializeObject(abTestUserData.currentInstance);

                // Save data to db
                persistenceService.SetString("sttg/abservice/abconfig", abTestUserDataStr, true);

                logger.Info(string.Format("Local persisted test instance data updated [{0}]", abTestUserDataStr));
            }
            
        }

        /// <summary>
        /// Method to persist current test instance history to db.
        /// </summary>
        private void persistLocalCurrentABTestInstanceHistoryData()
        {
            string abTestUserHistoryDataStr = JsonConvert.SerializeObject(abTestUserData.historyData);

            // Save data to db
            persistenceService.SetString("sttg/abservice/abtest_history", abTestUserHistoryDataStr, true);

            logger.Info(string.Format("Local persisted test instance history data updated [{0}]", abTestUserHistoryDataStr));
        }

        /// <summary>
        /// Method which will call register success on client implementation.
        /// </summary>
        /// <param name="ABTestInstanceData">Test instance user is currently allocated to</param>
        private void runCurrentTestClientImplementationRegisterSuccess(ABTestInstanceData i_testInstanceData)
        {
            // This does nothing when the slug is empty or has no registered implementation, which
            // is possible under the WEAK policy.
            if (!string.IsNullOrEmpty(i_testInstanceData.TestSlug) && testImplMap.ContainsKey(i_testInstanceData.TestSlug))
            {
                testImplMap[i_testInstanceData.TestSlug].RegisterSuccessHandler(i_testInstanceData);
            }
        }

        /// <summary>
        /// Method which will call ExitTest on client implementation.
        /// </summary>
        /// <param name="ABTestInstanceData">Test instance user is currently allocated to</param>
        private void runCurrentTestClientImplementationExitTest(ABTestInstanceData i_testInstanceData)
        {
            if (!string.IsNullOrEmpty(i_testInstanceData.TestSlug) && testImplMap.ContainsKey(i_testInstanceData.TestSlug))
            {
                testImplMap[i_testInstanceData.TestSlug].ExitTestHandler(i_testInstanceData.TestKey);
            }
        }

        /// <summary>
        /// Method which will add ab test key information to analytics payload.
        /// </summary>
        private void setABTestDataToAnalyticsPayload()
        {
            if (abTestUserData != null && abTestUserData.currentInstance != null)
            {
                if (!analyticsPayloadSetFlag)
                {
                    // Cast to be able to use AnalyticsService internal method which is not visible to the external world
                    ((AnalyticsService) analyticsService).AddConfigFromContext("test_key", delegate () { return abTestUserData.currentInstance.TestKey; });
                    ((AnalyticsService) analyticsService).AddConfigFromContext("variant_key", delegate () { return abTestUserData.currentInstance.VariantKey; });

                    analyticsPayloadSetFlag = true;
                }
            }
        }

        /// <summary>
        /// Method which will remove ab test key information from analytics payload.
        /// </summary>
        private void clearABTestDataFromAnalyticsPayload()
        {
            // Cast to be able to use AnalyticsService internal method which is not visible to the external world
            ((AnalyticsService) analyticsService).RemoveConfigFromContext("test_key");
            ((AnalyticsService) analyticsService).RemoveConfigFromContext("variant_key");

            // Reset flag
            analyticsPayloadSetFlag = false;
        }

        /// <summary>
        /// Method which will fill necessary fields and send forced to exit current test event.
        /// </summary>
        private void sendForcedToExitCurrentTestAnalyticsEvent(string i_servogramID, string i_testKey)
        {
            // Fill payload
            Dictionary<string, string> customMetaData = new Dictionary<string, string>()
            {
                { "servogram_id", i_servogramID },
                { "test_key", i_testKey }
            };

            // Fire event
            analyticsService.TrackEvent("abtest_forced_exit", customMetaData);
        }

        private void moveCurrentTestToHistory(string i_newTestStatus)
        {
            // Calling persistency multiple times here...
            if (abTestUserData != null && abTestUserData.currentInstance != null)
            {
                // History is reloaded from storage first, so the new entry is appended to the
                // stored list instead of replacing it. User data read at boot does not include
                // history.
                readLocalABTestInstanceHistoryData();

                // Initialize if needed
                if (abTestUserData.historyData == null)
                {
                    abTestUserData.historyData = new List<ABTestInstanceHistoryData>();
                }

                // Create history data object
                ABTestInstanceHistoryData historyData = new ABTestInstanceHistoryData(abTestUserData.currentInstance.Clone(), TimeUtils.GetEpochTimestamp().ToString(), GGApp.AppVersion, GGApp.AppBuildNumber.ToString());

                // Remove from active test
                abTestUserData.currentInstance = null;

                // Add to the end of the list
                abTestUserData.historyData.Add(historyData);

                // Persist a copy of data object at this point
                persistLocalCurrentABTestInstanceData();

                // Persist history
                persistLocalCurrentABTestInstanceHistoryData();
            }
        }

        /// <summary>
        /// Each finish method sets the flags before calling any handler, so handlers that query
        /// IsABTestLoaded see true. Boot-flow-completed is always the last notification.
        /// </summary>
        private void finishWithSuccess()
        {
            logger.Info("Finishing AB Test flow with success");

            isABTestLoading = false;
            isABTestLoaded = true;

            // Both callers have set currentInstance before this point.
            onRegisterSuccessExternalHandler.Invoke(abTestUserData.currentInstance);

            EventDispatcher.DispatchEvent("ab-register-test-success", new Dictionary<string, object>() { { "testInstanceData", abTestUserData.currentInstance } });

            onABTestBootFlowCompletedExternalHandler.Invoke();

            EventDispatcher.DispatchEvent("ab-test-boot-flow-completed", null);
        }

        private void finishWithError(int i_errorCode, string i_errorMessage)
        {
            logger.Info("Finishing AB Test flow with error");

            isABTestLoading = false;
            isABTestLoaded = true;

            onRegisterErrorExternalHandler.Invoke(i_errorCode, i_errorMessage);

            EventDispatcher.DispatchEvent("ab-register-test-error", new Dictionary<string, object>() { { "errorCode", i_errorCode }, { "errorMessage", i_errorMessage } });

            onABTestBootFlowCompletedExternalHandler.Invoke();

            EventDispatcher.DispatchEvent("ab-test-boot-flow-completed", null);
        }

        private void finishWithExitTest(ABTestInstanceData i_testInstance)
        {
            logger.Info("Finishing AB Test flow with exit test");

            isABTestLoading = false;
            isABTestLoaded = true;

            // The client implementation exits before the external handler and the event hear about
            // it. The extra payload argument is left at its default of null.
            runCurrentTestClientImplementationExitTest(i_testInstance);

            onExitTestExternalHandler.Invoke(i_testInstance.TestKey);

            EventDispatcher.DispatchEvent("ab-exit-test", new Dictionary<string, object>() { { "testInstance", i_testInstance } });

            onABTestBootFlowCompletedExternalHandler.Invoke();

            EventDispatcher.DispatchEvent("ab-test-boot-flow-completed", null);
        }

        private void finishSilently()
        {
            logger.Info("Finishing AB Test flow with silently");

            isABTestLoading = false;
            isABTestLoaded = true;

            onABTestBootFlowCompletedExternalHandler.Invoke();

            EventDispatcher.DispatchEvent("ab-test-boot-flow-completed", null);
        }

        /// <summary>
        /// Method to read test instance implementations from context
        /// </summary>
        private void readTestImplementationsFromContext()
        {
            Context.Context contextInstance = Context.Context.GetInstance();

            if (contextInstance.GetData("ctx/abservice", "testimplementations") != null)
            {
                // The context value must be a List<ITestImpl>, or the cast throws. With duplicate
                // slugs the last implementation wins, and a null slug makes the dictionary indexer
                // throw.
                List<ITestImpl> testImplementations =  (List<ITestImpl>) contextInstance.GetData("ctx/abservice", "testimplementations");

                for (int i = 0; i < testImplementations.Count; i++)
                {
                    testImplMap[testImplementations[i].TestSlug] = testImplementations[i];
                }

                logger.Info("Read KEY__TEST_IMPLEMENTATIONS from context with " + testImplementations.Count + " implementations.");
            }
        }

        /// <summary>
        /// Method to check if given test key in "force exit" list and index in the list
        /// </summary>
        private void checkIfTestKeyInForcedExitButNotNotifiedTestKeyList(string i_testKey, out bool i_found, out int i_foundIndex)
        {
            // i_foundIndex is meaningful only when i_found is true. For a list ["a","b"], key "b"
            // gives true and 1, while key "c" gives false and 2.
            i_found = false;
            i_foundIndex = 0;

            if (abTestServiceConfigData != null && abTestServiceConfigData.ForcedExitButNotNotifiedTestKeyList != null && abTestServiceConfigData.ForcedExitButNotNotifiedTestKeyList.Count > 0)
            {
                foreach (string currentKey in abTestServiceConfigData.ForcedExitButNotNotifiedTestKeyList)
                {
                    if (currentKey == i_testKey)
                    {
                        i_found = true;
                        break;
                    }

                    i_foundIndex++;
                }
            }
        }
    }
}
