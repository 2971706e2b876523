/*
 * Holds the settings panel's widget references and lets a controller attach handlers without
 * touching the widgets directly. Each Bind method adds a listener to one button's onClick or to
 * the notification toggle's onValueChanged, and CloseRestoreButton hides the restore button.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using BrataRen.Framework.UI;
using TMPro;
using UnityEngine;


namespace BrataRen.CityMerge.UI.Views
{
    public class SettingsView : UIView
    {
        public Button SoundToggler;
        public Button MusicToggler;
        public Button Close;
        public Button restorePurchases;
        public Button EmailButton;
        public Button privacySettingsButton;
        public Toggle localNotificationsToggle;
        public TextMeshProUGUI userIdText;
        public GameObject RestorePurchaseContainer;
        
        /// <summary>
        /// AddListener stacks listeners, so each call adds another invocation rather than replacing
        /// an earlier one; the same holds for every Bind method below.
        /// </summary>
        public void BindOnSoundToggle(UnityAction callback)
        {
            SoundToggler.onClick.AddListener(callback);
        }

        public void BindOnMusicToggle(UnityAction callback)
        {
            MusicToggler.onClick.AddListener(callback);
        }

        public void BindOnCloseButton(UnityAction callback)
        {
            Close.onClick.AddListener(callback);
        }

        public void BindOnEmailButton(UnityAction callback)
        {
            EmailButton.onClick.AddListener(callback);
        }

        public void BindOnRestorePurchases(UnityAction callback)
        {
            restorePurchases.onClick.AddListener(callback);
        }

        public void BindOnPrivacySettings(UnityAction callback)
        {
            privacySettingsButton.onClick.AddListener(callback);
        }

        /// <summary>
        /// The toggle passes its new isOn value to the callback on every change, including changes
        /// made from code.
        /// </summary>
        public void BindOnLocalNotificationsEnabled(UnityAction<bool> callback)
        {
            localNotificationsToggle.onValueChanged.AddListener(callback);
        }

        public void CloseRestoreButton()
        {
            // Deactivates only the button's GameObject; RestorePurchaseContainer and the button's
            // listeners are left as they are.
            restorePurchases.gameObject.SetActive(false);
        }
    }
}
