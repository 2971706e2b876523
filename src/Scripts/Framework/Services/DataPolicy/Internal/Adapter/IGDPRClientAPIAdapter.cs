/*
 * Declares the internal transport for the data-policy REST calls. Each of the nine request methods
 * takes a typed request object plus a success callback and an error callback whose types come from
 * the consts class. Every method returns void, so any result has to come back through those
 * callbacks. PostStatusToServer instead takes the URL, a parameter object and an action path as
 * separate arguments. Being internal, the interface can only be implemented or called within this
 * assembly.
 */
using BrataRen.Framework.Core;

namespace BrataRen.Framework.Services.DataPolicy
{
    /// <summary>
    /// Each request method matches one of the nine endpoint paths in GDPRClientServiceConsts.API by
    /// name, for example AcceptConsent and ENDPOINT__CONSENT_ACCEPT.
    /// </summary>
    internal interface IGDPRClientAPIAdapter
    {
        void AcceptToS(
            AcceptToSRESTRequest i_request,
            GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler,
            GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler);

        void AcceptConsent(AcceptConsentRESTRequest i_request,
            GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler,
            GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler);

        /// <summary>
        /// Has its own request type separate from AcceptConsent, so accepting and denying are two
        /// different calls rather than one call with a flag.
        /// </summary>
        void DenyConsent(DenyConsentRESTRequest i_request,
            GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler,
            GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler);

        void ShowPersonalDataRequest(ShowPersonalDataRequestRESTRequest i_request,
            GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler,
            GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler);

        void VerifyEmailForShowPersonalData(VerifyEmailForShowPersonalDataRESTRequest i_request,
            GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler,
            GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler);

        void DeletePersonalDataRequest(DeletePersonalDataRequestRESTRequest i_request,
            GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler,
            GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler);

        void GetTextRequest(GetTextRESTRequest i_request,
            GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler,
            GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler);

        void GetLanguageContentRequest(GetLanguageContentRESTRequest i_request,
            GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler,
            GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler);

        void GetUserData(GetUserDataRESTRequest i_request,
            GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler,
            GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler);

        /// <summary>
        /// Call GG_DATA_POLICY_POST__STATUS API in REST Server to post GDPR information to
        /// server if there is a mismatch between the server data and the data client
        /// keeps.
        /// </summary>
        /// <param name="i_parameters">QUERY PARAMETERS CONTENT</param>
        void PostStatusToServer(
            string i_url,
            RequestParameter i_parameters,
            string i_actionPath,
            GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successHandler,
            GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorHandler);
    }
}
