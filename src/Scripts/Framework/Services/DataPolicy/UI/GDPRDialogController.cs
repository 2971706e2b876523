/*
 * Builds and runs the GDPR dialogs on a canvas that survives scene loads. Callers fill the
 * DialogQueue returned by BuildQueue and call Dequeue, which shows one entry at a time through
 * ShowDialog. Each dialog's texts and buttons are wired in build. CloseCurrent hides the dialog
 * and calls Dequeue again, until the queue is empty and OnQueueCompleted fires. Button presses go
 * out through the events, and some buttons close their dialog through answer while others leave it
 * open for a listener to show an error, the next step or the loading overlay.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.Services.DataPolicy.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.Framework.Services.DataPolicy.UI
{
    /// <summary>
    /// Sits on the GDPRCanvas prefab. Shows the GDPR dialogs one at a time, as panels with the buttons each one needs,
    /// works through a queue of dialogs (terms notice, consent) and raises the player's choices as events.
    /// </summary>
    public class GDPRDialogController : MonoBehaviour
    {
        /// <summary>
        /// Each value has its own case in build; a value added without a case gets a view to which
        /// build adds no texts or buttons.
        /// </summary>
        public enum DialogType
        {
            Error,
            PrivacySettings,
            Notice,
            Consent,
            ShowMyData,
            DeleteMyData,
            Confirmation,
            Success,
            DeleteMyDataConfirmation,
            DeletedData,
        }

        /// <summary>Dialogs waiting to be shown, in order.</summary>
        public class DialogQueue
        {
            /// <summary>
            /// Each entry pairs a dialog type with its options, which may be null; ShowDialog later
            /// replaces null with an empty map.
            /// </summary>
            internal readonly List<KeyValuePair<DialogType, Dictionary<DialogOptions, object>>> entries = new List<KeyValuePair<DialogType, Dictionary<DialogOptions, object>>>();

            public int Count {
                get { return entries.Count; }
            }

            public void Add(DialogType i_type, Dictionary<DialogOptions, object> i_options = null)
            {
                entries.Add(new KeyValuePair<DialogType, Dictionary<DialogOptions, object>>(i_type, i_options));
            }

            /// <summary>
            /// Like List indexing, this throws on an empty queue, so callers check Count first, as
            /// Dequeue does.
            /// </summary>
            internal KeyValuePair<DialogType, Dictionary<DialogOptions, object>> Take()
            {
                KeyValuePair<DialogType, Dictionary<DialogOptions, object>> first = entries[0];
                entries.RemoveAt(0);
                return first;
            }

            /// <summary>
            /// Puts the entry ahead of all waiting ones, so it is the next one Dequeue takes.
            /// </summary>
            internal void PushFront(DialogType i_type, Dictionary<DialogOptions, object> i_options)
            {
                entries.Insert(0, new KeyValuePair<DialogType, Dictionary<DialogOptions, object>>(i_type, i_options));
            }
        }

        public event Action OnQueueCompleted;
        public event Action<bool> OnTermOfServiceResult;
        public event Action<bool> OnConsentResult;
        public event Action<string> OnShowMyData;
        public event Action<string, string> OnConfirmation;
        public event Action<string> OnRequestCode;
        public event Action<string> OnRequestNewCode;
        public event Action OnShowMyDataRequest;
        public event Action<bool> OnDeleteDataRequest;
        public event Action<bool> OnDeleteDataConfirmedRequest;
        /// <summary>
        /// The first argument tells whether the choice differs from the status the privacy settings
        /// dialog opened with; the second is the chosen status.
        /// </summary>
        public event Action<bool, ConsentStatus> OnConsentResultWithImmediateSync;
        public event Action<DialogType> OnShow;
        /// <summary>
        /// The bool is the closeAction flag. It is true for Close, No and the Error dialog's Ok,
        /// and false for answers and for a dialog pushed aside by ShowDialog.
        /// </summary>
        public event Action<DialogType, bool> OnHide;
        public event Action<DialogType> OnPrivacyPolicyOpenRequest;
        public event Action<DialogType> OnTermsOfServiceOpenRequest;
        public event Action<DialogType> OnGramPrivacyPolicyOpenRequest;
        public event Action<DialogType> OnLegalAdsOpenRequest;
        public event Action OnDeletedDataResult;

        private DialogQueue queue = new DialogQueue();
        /// <summary>
        /// True from the moment Dequeue starts on a non-empty queue, or a dialog is promoted, until
        /// completion is reported. This keeps OnQueueCompleted from firing for dialogs shown only
        /// through ShowDialog.
        /// </summary>
        private bool queueRunning;
        private GDPRDialogView currentView;
        /// <summary>
        /// The options the current dialog was built with, kept so that PromoteCurrentIntoQueue can
        /// requeue it unchanged.
        /// </summary>
        private Dictionary<DialogOptions, object> currentOptions;
        /// <summary>
        /// The overlay child that getLoading finds or creates; IsLoading reports its active state.
        /// </summary>
        private GameObject loading;

        public DialogType CurrentDialogType { get; private set; }

        /// <summary>The dialog on screen, or null.</summary>
        public GDPRDialogView CurrentView {
            get { return currentView; }
        }

        public bool IsLoading {
            get { return loading != null && loading.activeSelf; }
        }

        void Awake()
        {
            // Keeps the canvas and its waiting dialogs across scene loads; getLoading runs here so
            // the overlay starts hidden.
            DontDestroyOnLoad(gameObject);
            getLoading();
        }

        /// <summary>The queue to add dialogs to; Dequeue() then shows them one after the other.</summary>
        public DialogQueue BuildQueue()
        {
            // Recreates the queue only when it is null; otherwise every caller gets the same queue
            // and adds to the same list.
            if (queue == null) {
                queue = new DialogQueue();
            }
            return queue;
        }

        /// <summary>
        /// Shows the next queued dialog; with an empty queue, ends the queue and raises OnQueueCompleted. While a dialog
        /// is on screen it only marks the queue as running: the next one follows when that dialog closes.
        /// </summary>
        public void Dequeue()
        {
            if (queue.Count > 0) {
                queueRunning = true;
                // While a dialog is on screen the queue is left alone; CloseCurrent calls Dequeue
                // again once that dialog closes.
                if (currentView != null) {
                    return;
                }
                // With Notice and Consent queued, the first Dequeue shows Notice. Its Accept
                // closes it and Dequeue shows Consent. Closing Consent then finds the queue empty
                // and raises OnQueueCompleted once.
                KeyValuePair<DialogType, Dictionary<DialogOptions, object>> next = queue.Take();
                ShowDialog(next.Key, next.Value);
                return;
            }
            // Needs both a running queue and no dialog on screen, so calling Dequeue on an idle,
            // empty queue raises nothing.
            if (queueRunning && currentView == null) {
                queueRunning = false;
                if (OnQueueCompleted != null) {
                    OnQueueCompleted();
                }
            }
        }

        /// <summary>Puts the dialog on screen back at the front of the queue, to be shown again after the next one.</summary>
        public void PromoteCurrentIntoQueue()
        {
            // Example: with Consent on screen, promote it and then call ShowDialog(Error). Error
            // replaces Consent, and when Error closes, Dequeue rebuilds Consent with its earlier
            // options.
            if (currentView != null) {
                queue.PushFront(CurrentDialogType, currentOptions);
                // Marks the queue as running, so the requeued dialog is taken up and
                // OnQueueCompleted follows it.
                queueRunning = true;
            }
        }

        /// <summary>Shows the dialog at once, in place of the one on screen.</summary>
        public void ShowDialog(DialogType i_type, Dictionary<DialogOptions, object> i_options = null)
        {
            // The replaced dialog is hidden with closeAction false and raises OnHide, but the
            // queue does not advance.
            if (currentView != null) {
                hideCurrent(false);
            }
            gameObject.SetActive(true);
            // An empty map stands in for missing options, so build and option can read the map
            // without null checks.
            currentOptions = i_options ?? new Dictionary<DialogOptions, object>();
            CurrentDialogType = i_type;
            currentView = GDPRDialogView.Create(transform, i_type, this);
            build(currentView, i_type, currentOptions);
            // A dialog opened while the loading overlay is up starts disabled, and HideLoading
            // enables it.
            currentView.SetInteractable(!IsLoading);
            if (OnShow != null) {
                OnShow(i_type);
            }
        }

        /// <summary>Closes the dialog on screen (closeAction: by its close button) and goes on with the queue.</summary>
        public void CloseCurrent(bool i_closeAction)
        {
            // With nothing on screen this does nothing, and the queue does not advance.
            if (currentView == null) {
                return;
            }
            hideCurrent(i_closeAction);
            // Closing always advances the queue, so closing a directly shown dialog while entries
            // wait starts showing them.
            Dequeue();
        }

        public void ShowLoading()
        {
            // Disables the dialog's controls while the overlay shows, so its buttons cannot be
            // pressed during the wait.
            getLoading().SetActive(true);
            if (currentView != null) {
                currentView.SetInteractable(false);
            }
        }

        public void HideLoading()
        {
            getLoading().SetActive(false);
            if (currentView != null) {
                currentView.SetInteractable(true);
            }
        }

        private void hideCurrent(bool i_closeAction)
        {
            GDPRDialogView view = currentView;
            DialogType type = CurrentDialogType;
            // currentView is cleared before OnHide, so a handler that shows a new dialog does not
            // reach this method a second time for the same view.
            currentView = null;
            // Deactivated first because Destroy only takes effect at the end of the frame, and
            // until then the old view would stay visible.
            view.gameObject.SetActive(false);
            Destroy(view.gameObject);
            if (OnHide != null) {
                OnHide(type, i_closeAction);
            }
        }

        private GameObject getLoading()
        {
            // Reuses a child named Loading if the prefab has one; without it, creates a plain Text
            // showing "..." on the canvas's layer.
            if (loading == null) {
                Transform found = transform.Find("Loading");
                if (found != null) {
                    loading = found.gameObject;
                } else {
                    loading = new GameObject("Loading");
                    loading.layer = gameObject.layer;
                    loading.transform.SetParent(transform, false);
                    loading.AddComponent<Text>().text = "...";
                }
                // Whatever its state in the prefab, the overlay starts hidden.
                loading.SetActive(false);
            }
            return loading;
        }

        /// <summary>Raises the choice, then closes the dialog unless the handler has already shown another.</summary>
        private void answer(GDPRDialogView i_view, bool i_closeAction, Action i_raise)
        {
            if (i_raise != null) {
                i_raise();
            }
            // Closes only if the pressed dialog is still the current one; if the handler replaced
            // it, the new dialog stays.
            if (currentView == i_view) {
                CloseCurrent(i_closeAction);
            }
        }

        private void build(GDPRDialogView v, DialogType i_type, Dictionary<DialogOptions, object> i_options)
        {
            switch (i_type) {
                case DialogType.Notice:
                    v.AddText("Title", T("notice_title"));
                    // With the option set to true the notice shows notice_body_existing; a missing
                    // or non-bool option gives notice_body.
                    v.AddText("Body", T(option(i_options, DialogOptions.EXISTING_PLAYER_FIRST_TIME_AFTER_WELLEZO, false) ? "notice_body_existing" : "notice_body"));
                    v.AddButton("TermsOfService", T("terms_of_service"), () => raise(OnTermsOfServiceOpenRequest, i_type));
                    v.AddButton("PrivacyPolicy", T("privacy_policy"), () => raise(OnPrivacyPolicyOpenRequest, i_type));
                    // Accept is the only way to answer the notice; it reports true and closes with
                    // closeAction false.
                    v.AddButton("Accept", T("accept"), () => answer(v, false, () => raise(OnTermOfServiceResult, true)));
                    break;

                case DialogType.Consent:
                    v.AddText("Title", T("consent_title"));
                    v.AddText("Body", T("consent_body"));
                    // This dialog's privacy link raises OnGramPrivacyPolicyOpenRequest, not
                    // OnPrivacyPolicyOpenRequest.
                    v.AddButton("PrivacyPolicy", T("privacy_policy"), () => raise(OnGramPrivacyPolicyOpenRequest, i_type));
                    v.AddButton("LegalAds", T("legal_ads"), () => raise(OnLegalAdsOpenRequest, i_type));
                    // By default both Allow and Deny are shown. With the option set to false, a
                    // single Ok is shown instead, and it reports consent as given.
                    if (option(i_options, DialogOptions.SHOW_WITH_ALLOW_DENY, true)) {
                        v.AddButton("Allow", T("allow"), () => answer(v, false, () => raise(OnConsentResult, true)));
                        v.AddButton("Deny", T("deny"), () => answer(v, false, () => raise(OnConsentResult, false)));
                    } else {
                        v.AddButton("Ok", T("ok"), () => answer(v, false, () => raise(OnConsentResult, true)));
                    }
                    break;

                case DialogType.PrivacySettings: {
                    bool skipConsent = option(i_options, DialogOptions.SKIP_CONSENT, false);
                    // Cast directly, so a stored value must be a ConsentStatus. Without one the
                    // dialog starts from NO_RESPONSE with the toggle off.
                    ConsentStatus initial = i_options.ContainsKey(DialogOptions.CONSENT_STATUS) ? (ConsentStatus)i_options[DialogOptions.CONSENT_STATUS] : ConsentStatus.NO_RESPONSE;
                    v.AddText("Title", T("privacy_settings_title"));
                    if (!skipConsent) {
                        v.AddToggle("ConsentToggle", T("consent_toggle"), initial == ConsentStatus.ACCEPT);
                    }
                    v.AddButton("ShowMyData", T("show_my_data"), () => raise(OnShowMyDataRequest));
                    // Replaces the settings dialog at once instead of queueing it, so closing the
                    // delete dialog does not bring the settings back.
                    v.AddButton("DeleteMyData", T("delete_my_data"), () => ShowDialog(DialogType.DeleteMyData));
                    v.AddButton("PrivacyPolicy", T("privacy_policy"), () => raise(OnPrivacyPolicyOpenRequest, i_type));
                    v.AddButton("TermsOfService", T("terms_of_service"), () => raise(OnTermsOfServiceOpenRequest, i_type));
                    // When the toggle is hidden, Ok reports nothing and only closes the dialog.
                    v.AddButton("Ok", T("ok"), () => answer(v, false, () => {
                        if (!skipConsent && OnConsentResultWithImmediateSync != null) {
                            ConsentStatus chosen = v.ToggleIsOn ? ConsentStatus.ACCEPT : ConsentStatus.DENY;
                            // Example: ACCEPT switched off gives (true, DENY), ACCEPT left on
                            // gives (false, ACCEPT), and NO_RESPONSE left off still gives (true,
                            // DENY).
                            OnConsentResultWithImmediateSync(chosen != initial, chosen);
                        }
                    }));
                    v.AddButton("Close", T("close"), () => CloseCurrent(true));
                    break;
                }

                case DialogType.ShowMyData:
                    v.AddText("Title", T("show_my_data_title"));
                    v.AddText("Body", T("show_my_data_body"));
                    v.AddInput("Email", "");
                    if (option(i_options, DialogOptions.SHOW_ENTER_EMAIL_ERROR, false)) {
                        v.SetError(T("email_error"));
                    }
                    // Submit only checks the address and raises OnShowMyData; the dialog stays
                    // open until a listener closes or replaces it.
                    v.AddButton("Submit", T("submit"), () => {
                        string email = v.InputText;
                        if (!isEmail(email)) {
                            v.SetError(T("email_error"));
                            return;
                        }
                        raise(OnShowMyData, email);
                    });
                    // Passes the typed address only if it passes isEmail; otherwise it passes
                    // null.
                    v.AddButton("HaveCode", T("have_code"), () => raise(OnRequestCode, isEmail(v.InputText) ? v.InputText : null));
                    v.AddButton("Close", T("close"), () => CloseCurrent(true));
                    break;

                case DialogType.Confirmation: {
                    // If present, this must be a string. A missing address leaves the {0} in the
                    // body empty.
                    string email = i_options.ContainsKey(DialogOptions.CONFIRMATION_EMAIL) ? (string)i_options[DialogOptions.CONFIRMATION_EMAIL] : null;
                    v.AddText("Title", T("confirmation_title"));
                    v.AddText("Body", string.Format(T("confirmation_body"), email));
                    v.AddInput("Code", "");
                    v.AddButton("Submit", T("submit"), () => {
                        if (string.IsNullOrEmpty(v.InputText)) {
                            // An empty code shows the translated "code" label as the error and
                            // raises nothing.
                            v.SetError(T("code"));
                            return;
                        }
                        raise(OnConfirmation, email, v.InputText);
                    });
                    v.AddButton("RequestNewCode", T("request_new_code"), () => raise(OnRequestNewCode, email));
                    v.AddButton("Close", T("close"), () => CloseCurrent(true));
                    break;
                }

                case DialogType.Success:
                    v.AddText("Title", T("success_title"));
                    v.AddText("Body", T("success_body"));
                    v.AddButton("Ok", T("ok"), () => CloseCurrent(false));
                    break;

                case DialogType.DeleteMyData:
                    v.AddText("Title", T("delete_title"));
                    v.AddText("Body", T("delete_body"));
                    // Yes leaves the dialog open for the listener; only No closes it, as a close
                    // action.
                    v.AddButton("Yes", T("yes"), () => raise(OnDeleteDataRequest, true));
                    v.AddButton("No", T("no"), () => answer(v, true, () => raise(OnDeleteDataRequest, false)));
                    break;

                case DialogType.DeleteMyDataConfirmation:
                    v.AddText("Title", T("delete_confirm_title"));
                    v.AddText("Body", T("delete_confirm_body"));
                    v.AddButton("Yes", T("yes"), () => raise(OnDeleteDataConfirmedRequest, true));
                    v.AddButton("No", T("no"), () => answer(v, true, () => raise(OnDeleteDataConfirmedRequest, false)));
                    break;

                case DialogType.DeletedData:
                    v.AddText("Title", T("deleted_title"));
                    v.AddText("Body", T("deleted_body"));
                    // Raises OnDeletedDataResult before closing, so the listener runs while this
                    // dialog is still current.
                    v.AddButton("Ok", T("ok"), () => answer(v, false, () => raise(OnDeletedDataResult)));
                    break;

                case DialogType.Error:
                    v.AddText("Title", T("error_title"));
                    // With CONNECTION_ERROR set to true the dialog shows the no-connection text;
                    // otherwise it shows the general error body.
                    v.AddText("Body", T(option(i_options, DialogOptions.CONNECTION_ERROR, false) ? "connection_error_body" : "error_body"));
                    v.AddButton("Ok", T("ok"), () => CloseCurrent(true));
                    break;
            }
        }

        private static string T(string i_key)
        {
            return Translator.Translate(i_key);
        }

        private static bool option(Dictionary<DialogOptions, object> i_options, DialogOptions i_key, bool i_default)
        {
            object value;
            // Only a bool value counts; a missing key or a value of another type gives the
            // default.
            return i_options.TryGetValue(i_key, out value) && value is bool ? (bool)value : i_default;
        }

        private static bool isEmail(string i_text)
        {
            if (string.IsNullOrEmpty(i_text)) {
                return false;
            }
            int at = i_text.IndexOf('@');
            return at > 0 && at == i_text.LastIndexOf('@') && i_text.IndexOf('.', at) > at + 1 && !i_text.EndsWith(".") && i_text.IndexOf(' ') < 0;
        }

        /// <summary>
        /// Invokes the event only when it has listeners, so the button code needs no null checks.
        /// </summary>
        private static void raise(Action i_event)
        {
            if (i_event != null) {
                i_event();
            }
        }

        private static void raise<A>(Action<A> i_event, A i_arg)
        {
            if (i_event != null) {
                i_event(i_arg);
            }
        }

        private static void raise<A, B>(Action<A, B> i_event, A i_a, B i_b)
        {
            if (i_event != null) {
                i_event(i_a, i_b);
            }
        }
    }
}
