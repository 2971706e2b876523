/*
 * Builds a full-screen dialog panel at runtime and lets the dialog controller fill it with parts.
 * Create makes the panel under a parent, stretches its image over the parent and links the view to
 * the controller. Each Add method puts a new child object on the panel. Buttons are kept by name
 * so SetInteractable can switch them all, while the input and toggle fields keep only the last one
 * added; InputText and ToggleIsOn read those. RequestShow and RequestHide pass through the
 * controller and give false while no controller is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.Framework.Services.DataPolicy.UI
{
    /// <summary>
    /// One GDPR dialog panel over the whole screen (its image takes the taps): a title, a body, optional input field,
    /// toggle and error line, and its buttons, each a child object named after its role (e.g. "Consent/Allow").
    /// </summary>
    public class GDPRDialogView : MonoBehaviour, IGDPRControllerAware
    {
        public GDPRDialogController.DialogType dialogType;

        private GDPRDialogController dialogController;
        /// <summary>
        /// Keyed by child name, so a second button with the same name takes the first one's place
        /// here and SetInteractable no longer reaches the earlier one.
        /// </summary>
        private readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();
        private InputField input;
        private Toggle toggle;
        /// <summary>
        /// Made on the first SetError call, so a dialog that never shows an error has no error
        /// line.
        /// </summary>
        private Text error;

        internal static GDPRDialogView Create(Transform i_parent, GDPRDialogController.DialogType i_type, GDPRDialogController i_controller)
        {
            GameObject panel = new GameObject(i_type.ToString());
            // Takes the parent's layer so whatever renders the parent also renders the panel.
            panel.layer = i_parent.gameObject.layer;
            panel.transform.SetParent(i_parent, false);
            // Adding the Image also gives the panel its RectTransform; anchors 0 to 1 with a zero
            // sizeDelta make it exactly the parent's size.
            RectTransform rect = panel.AddComponent<Image>().rectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            GDPRDialogView view = panel.AddComponent<GDPRDialogView>();
            view.dialogType = i_type;
            view.SetGDPRDialogController(i_controller);
            return view;
        }

        public void SetGDPRDialogController(GDPRDialogController i_dialogController)
        {
            dialogController = i_dialogController;
        }

        public GDPRDialogController GetGDPRDialogController()
        {
            return dialogController;
        }

        public bool RequestShow(Dictionary<DialogOptions, object> i_options = null)
        {
            if (dialogController == null) {
                return false;
            }
            // True only means the request was handed to the controller, not that the dialog is now
            // visible.
            dialogController.ShowDialog(dialogType, i_options);
            return true;
        }

        public bool RequestHide()
        {
            // Only the view the controller is currently showing may close, so a stale view cannot
            // close a different dialog.
            if (dialogController == null || dialogController.CurrentView != this) {
                return false;
            }
            dialogController.CloseCurrent(true);
            return true;
        }

        public GDPRDialogController.DialogType GetDialogType()
        {
            return dialogType;
        }

        internal Text AddText(string i_name, string i_text)
        {
            Text text = child(i_name).AddComponent<Text>();
            text.text = i_text;
            return text;
        }

        internal Button AddButton(string i_name, string i_label, UnityAction i_onClick)
        {
            GameObject go = child(i_name);
            go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            // The label sits on a "Text" child of the button object.
            child("Text", go).AddComponent<Text>().text = i_label;
            button.onClick.AddListener(i_onClick);
            buttons[i_name] = button;
            return button;
        }

        internal InputField AddInput(string i_name, string i_text)
        {
            input = child(i_name).AddComponent<InputField>();
            // A null start text becomes empty.
            input.text = i_text ?? "";
            return input;
        }

        internal Toggle AddToggle(string i_name, string i_label, bool i_isOn)
        {
            GameObject go = child(i_name);
            toggle = go.AddComponent<Toggle>();
            toggle.isOn = i_isOn;
            child("Label", go).AddComponent<Text>().text = i_label;
            return toggle;
        }

        /// <summary>Shows an error line under the input (or hides it with null).</summary>
        internal void SetError(string i_text)
        {
            if (error == null) {
                // Appended after the parts already on the panel, so it only sits under the input
                // if the input was added earlier.
                error = AddText("Error", "");
            }
            error.text = i_text ?? "";
            // Null or empty text hides the line; SetError("") hides it just as SetError(null)
            // does.
            error.gameObject.SetActive(!string.IsNullOrEmpty(i_text));
        }

        internal string InputText {
            // Gives null when no input was added and "" when the field holds only spaces.
            get { return input != null ? (input.text ?? "").Trim() : null; }
        }

        internal bool ToggleIsOn {
            // False when the dialog has no toggle.
            get { return toggle != null && toggle.isOn; }
        }

        internal void SetInteractable(bool i_interactable)
        {
            foreach (Button button in buttons.Values) {
                button.interactable = i_interactable;
            }
            if (toggle != null) {
                toggle.interactable = i_interactable;
            }
            if (input != null) {
                input.interactable = i_interactable;
            }
        }

        /// <summary>A part of the dialog (or of one of its parts); it has no layout of its own, so only the panel's image takes the taps.</summary>
        private GameObject child(string i_name, GameObject i_parent = null)
        {
            GameObject go = new GameObject(i_name);
            go.layer = gameObject.layer;
            // A new RectTransform is anchored at its parent's centre, so a zero sizeDelta gives a
            // part with no area.
            go.AddComponent<RectTransform>().sizeDelta = Vector2.zero;
            // With worldPositionStays false the part keeps its local values under the new parent.
            go.transform.SetParent((i_parent ?? gameObject).transform, false);
            return go;
        }
    }
}
