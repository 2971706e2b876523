using BrataRen.Framework.Core;

namespace BrataRen.Framework.Services.DataPolicy
{
    public interface IGDPRClientService : IService
    {
        /// <summary>
        /// Use this method only to invoke manual settings call. The code is run in case when the GDPR
        /// Client Service is not in PROD mode.
        /// This code does not disable anything, please DISABLE the service from the context.
        /// </summary>
        bool ShowPrivacyPolicySettings();

        /// <summary>
        /// Use this method only to set the value for the duration of the web dialog is shown to
        /// the user, in case freezed, prevent the app getting freezed.
        /// </summary>
        void OverrideRollbackTimeScaleValue(float i_rollbackValue);

        /// <summary>
        /// Use this method to get the consent status on the service
        /// </summary>
        ConsentStatus GetConsentStatus();

        bool IsEEAUser();
    }
}
