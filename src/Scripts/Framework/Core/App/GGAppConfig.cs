/*
 * Immutable set of what GGApp.Init needs: the app id and the callbacks it hands to the A/B test
 * and GDPR services.
 */
using BrataRen.Framework.Services.ABTest;
using BrataRen.Framework.Services.DataPolicy;

namespace BrataRen.Framework.Core.App
{
    /// <summary>
    /// What the game gives GGApp.Init: its app id and the callbacks of the A/B test and GDPR services.
    /// </summary>
    public class GGAppConfig
    {
        /// <summary>
        /// Must be non-null and non-empty; GGApp.Init throws when it is not.
        /// </summary>
        public readonly string AppID;
        /// <summary>
        /// GGApp.Init passes these two callbacks both to ABTestService and into the core app
        /// context. It gives the exit-test and boot-flow callbacks only to ABTestService.
        /// </summary>
        public readonly ABTestService.RegisterSuccessCallback OnABRegisterSuccess;
        public readonly ABTestService.RegisterErrorCallback OnABRegisterError;
        public readonly ABTestService.ExitTestCallback OnABExitTest;
        public readonly ABTestService.ABTestBootFlowCompletedCallback OnABTestBootFlowCompleted;
        /// <summary>
        /// Handed to GDPRClientService's constructor by GGApp.Init.
        /// </summary>
        public readonly GDPRClientServiceConsts.DeleteDataFromDevice OnDeleteDataFromDevice;

        /// <summary>
        /// Nothing is checked here; every argument, null included, is stored as given.
        /// </summary>
        public GGAppConfig(string i_appID,
                           ABTestService.RegisterSuccessCallback i_onABRegisterSuccess,
                           ABTestService.RegisterErrorCallback i_onABRegisterError,
                           ABTestService.ExitTestCallback i_onABExitTest,
                           ABTestService.ABTestBootFlowCompletedCallback i_onABTestBootFlowCompleted,
                           GDPRClientServiceConsts.DeleteDataFromDevice i_onDeleteDataFromDevice)
        {
            AppID = i_appID;
            OnABRegisterSuccess = i_onABRegisterSuccess;
            OnABRegisterError = i_onABRegisterError;
            OnABExitTest = i_onABExitTest;
            OnABTestBootFlowCompleted = i_onABTestBootFlowCompleted;
            OnDeleteDataFromDevice = i_onDeleteDataFromDevice;
        }
    }
}
