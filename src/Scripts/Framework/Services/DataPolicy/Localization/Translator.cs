/*
 * Looks up the texts of the GDPR dialogs by key. A language is chosen from the device's
 * SystemLanguage and kept in CurrentLanguage. Translate then reads the table for that language,
 * falling back to English and then to the key itself. Only English and German have tables, so
 * every other supported language reads English.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.Services.DataPolicy.Localization
{
    /// <summary>
    /// Texts of the GDPR dialogs in the language picked from the device; a text missing in that language is given in
    /// English.
    /// </summary>
    public static class Translator
    {
        /// <summary>
        /// The fallback table; every key the dialogs ask for should be here, because a key missing
        /// from this table is shown as the raw key. confirmation_body keeps a {0} that the
        /// confirmation dialog fills with the e-mail address through string.Format.
        /// </summary>
        private static readonly Dictionary<string, string> english = new Dictionary<string, string>() {
            { "notice_title", "Terms of Service" },
            { "notice_body", "By playing you agree to our Terms of Service and Privacy Policy." },
            { "notice_body_existing", "We have updated our Terms of Service and Privacy Policy. By continuing to play you agree to them." },
            { "consent_title", "Your data, your choice" },
            { "consent_body", "We and our ad partners use your device data to show you ads that fit you. Do you allow it? You can change this any time in the settings." },
            { "privacy_settings_title", "Privacy Settings" },
            { "consent_toggle", "Personalised ads" },
            { "show_my_data_title", "Show My Data" },
            { "show_my_data_body", "Enter your e-mail address and we will send you a code to receive your data." },
            { "email_error", "Please enter a valid e-mail address." },
            { "confirmation_title", "Enter Code" },
            { "confirmation_body", "We sent a code to {0}. Enter it below." },
            { "success_title", "Done" },
            { "success_body", "Your data has been sent to your e-mail address." },
            { "delete_title", "Delete My Data" },
            { "delete_body", "Deleting your data removes your game progress for good. Continue?" },
            { "delete_confirm_title", "Are you sure?" },
            { "delete_confirm_body", "This cannot be undone." },
            { "deleted_title", "Data Deleted" },
            { "deleted_body", "Your data has been deleted. The game will now close." },
            { "error_title", "Error" },
            { "error_body", "Something went wrong. Please try again later." },
            { "connection_error_body", "No internet connection. Please check your connection and try again." },
            { "terms_of_service", "Terms of Service" },
            { "privacy_policy", "Privacy Policy" },
            { "legal_ads", "Ad Partners" },
            { "accept", "Accept" },
            { "allow", "Allow" },
            { "deny", "Deny" },
            { "ok", "OK" },
            { "close", "Close" },
            { "submit", "Submit" },
            { "yes", "Yes" },
            { "no", "No" },
            { "show_my_data", "Show my data" },
            { "delete_my_data", "Delete my data" },
            { "have_code", "I have a code" },
            { "request_new_code", "Send a new code" },
            { "email", "E-mail" },
            { "code", "Code" }
        };

        /// <summary>
        /// This table lacks some English keys, such as ok and email, and those come out in English,
        /// so a German OK button reads "OK". Each translation of confirmation_body must keep its
        /// {0}, or string.Format leaves the address out.
        /// </summary>
        private static readonly Dictionary<string, string> german = new Dictionary<string, string>() {
            { "notice_title", "Nutzungsbedingungen" },
            { "notice_body", "Mit dem Spielen stimmst du unseren Nutzungsbedingungen und der Datenschutzerklärung zu." },
            { "notice_body_existing", "Wir haben unsere Nutzungsbedingungen und Datenschutzerklärung aktualisiert. Wenn du weiterspielst, stimmst du ihnen zu." },
            { "consent_title", "Deine Daten, deine Wahl" },
            { "consent_body", "Wir und unsere Werbepartner nutzen Gerätedaten, um dir passende Werbung zu zeigen. Erlaubst du das? Du kannst es jederzeit in den Einstellungen ändern." },
            { "privacy_settings_title", "Datenschutz-Einstellungen" },
            { "consent_toggle", "Personalisierte Werbung" },
            { "show_my_data_title", "Meine Daten anzeigen" },
            { "show_my_data_body", "Gib deine E-Mail-Adresse ein, und wir senden dir einen Code, um deine Daten zu erhalten." },
            { "email_error", "Bitte gib eine gültige E-Mail-Adresse ein." },
            { "confirmation_title", "Code eingeben" },
            { "confirmation_body", "Wir haben einen Code an {0} gesendet. Gib ihn unten ein." },
            { "success_title", "Fertig" },
            { "success_body", "Deine Daten wurden an deine E-Mail-Adresse gesendet." },
            { "delete_title", "Meine Daten löschen" },
            { "delete_body", "Wenn du deine Daten löschst, ist dein Spielfortschritt für immer weg. Fortfahren?" },
            { "delete_confirm_title", "Bist du sicher?" },
            { "delete_confirm_body", "Das kann nicht rückgängig gemacht werden." },
            { "deleted_title", "Daten gelöscht" },
            { "deleted_body", "Deine Daten wurden gelöscht. Das Spiel wird jetzt beendet." },
            { "error_title", "Fehler" },
            { "error_body", "Etwas ist schiefgegangen. Bitte versuche es später noch einmal." },
            { "connection_error_body", "Keine Internetverbindung. Bitte prüfe deine Verbindung und versuche es noch einmal." },
            { "terms_of_service", "Nutzungsbedingungen" },
            { "privacy_policy", "Datenschutzerklärung" },
            { "legal_ads", "Werbepartner" },
            { "accept", "Akzeptieren" },
            { "allow", "Erlauben" },
            { "deny", "Ablehnen" },
            { "close", "Schließen" },
            { "submit", "Senden" },
            { "yes", "Ja" },
            { "no", "Nein" },
            { "show_my_data", "Meine Daten anzeigen" },
            { "delete_my_data", "Meine Daten löschen" },
            { "have_code", "Ich habe einen Code" },
            { "request_new_code", "Neuen Code senden" },
            { "code", "Code" }
        };

        /// <summary>
        /// Only the languages listed here have their own texts. ES, FR, IT, CH, JP, KR and RU can
        /// be chosen, but they find no entry here and read English.
        /// </summary>
        private static readonly Dictionary<SupportedLanguage, Dictionary<string, string>> tables = new Dictionary<SupportedLanguage, Dictionary<string, string>>() {
            { SupportedLanguage.EN, english },
            { SupportedLanguage.DE, german }
        };

        /// <summary>
        /// Starts as English, so any text read before a switch is English.
        /// </summary>
        public static SupportedLanguage CurrentLanguage { get; private set; } = SupportedLanguage.EN;

        /// <summary>
        /// Only sets the language. Dialogs already on screen keep their texts, because the
        /// controller reads texts while it builds each dialog.
        /// </summary>
        public static void SwitchTranslationViaSystemLanguage(SystemLanguage i_language)
        {
            CurrentLanguage = ToSupportedLanguage(i_language);
        }

        /// <summary>The text for the key in the current language, else in English, else the key itself.</summary>
        public static string Translate(string i_key)
        {
            Dictionary<string, string> table;
            string text;
            // Both lookups must succeed. A missing table (for example CurrentLanguage ES) or a key
            // missing from it (German "ok") drops through to English.
            if (tables.TryGetValue(CurrentLanguage, out table) && table.TryGetValue(i_key, out text)) {
                return text;
            }
            // An unknown key comes back unchanged, so a typo shows on screen as the raw key
            // instead of throwing.
            return english.TryGetValue(i_key, out text) ? text : i_key;
        }

        /// <summary>
        /// Maps the device language to a supported language code; every SystemLanguage not listed,
        /// English included, gives EN.
        /// </summary>
        public static SupportedLanguage ToSupportedLanguage(SystemLanguage i_language)
        {
            switch (i_language) {
                case SystemLanguage.German: return SupportedLanguage.DE;
                case SystemLanguage.Spanish: return SupportedLanguage.ES;
                case SystemLanguage.French: return SupportedLanguage.FR;
                case SystemLanguage.Italian: return SupportedLanguage.IT;
                // All three Chinese variants share one code, so simplified and traditional Chinese
                // read the same table.
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional: return SupportedLanguage.CH;
                case SystemLanguage.Japanese: return SupportedLanguage.JP;
                case SystemLanguage.Korean: return SupportedLanguage.KR;
                case SystemLanguage.Russian: return SupportedLanguage.RU;
                default: return SupportedLanguage.EN;
            }
        }
    }
}
