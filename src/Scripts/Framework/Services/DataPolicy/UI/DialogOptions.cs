/*
 * Keys for the options dictionary that RequestShow takes when asking for the GDPR dialog.
 */
namespace BrataRen.Framework.Services.DataPolicy.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum DialogOptions
    {
        SHOW_WITH_ALLOW_DENY,
        EXISTING_PLAYER_FIRST_TIME_AFTER_WELLEZO,
        SKIP_CONSENT,
        CONFIRMATION_EMAIL,
        SHOW_ENTER_EMAIL_ERROR,
        CONSENT_STATUS,
        CONNECTION_ERROR,
    }
}
