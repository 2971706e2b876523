using System.Collections.Generic;

namespace BrataRen.Framework.Services.DataPolicy.UI
{
    public interface IGDPRControllerAware
    {
        /// <summary>
        /// Set the Controller instance to self for having control
        /// over this view.
        /// </summary>
        /// <param name="dialogController">The controller instance.</param>
        void SetGDPRDialogController( GDPRDialogController dialogController );

        /// <summary>
        /// Getter for the associated Controller for this view component.
        /// </summary>
        /// <returns>The dialog controller reference.</returns>
        GDPRDialogController GetGDPRDialogController();

        /// <summary>
        /// Call this method to show the GDPR Client Service Dialog from the Controller
        /// </summary>
        bool RequestShow( Dictionary<DialogOptions, object> options = null );

        /// <summary>
        /// Call this method to hide the GDPR Client Service Dialog from the Controller
        /// </summary>
        bool RequestHide();

        /// <summary>
        /// Returns POPUP, COVER type
        /// </summary>
        GDPRDialogController.DialogType GetDialogType();
    }
}
