/*
 * Sends taps on the bottom panel's progress button to the crate spawner of the active world and to
 * achievement tracking. The constructor gets the persistence service and the scene's
 * UINavigationController, fetches the registered "bottom_panel_view", starts it and only then
 * binds the tap handler, so that view must be registered before this controller is built. Each tap
 * plays a sound, shortens the active world's crate spawn timer and records one Tap achievement for
 * that world.
 */
using System;
using Game.Scripts.Controllers;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Controllers.UI.Panels;
using Game.Scripts.Data.GAchievement;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI
{
    public class BottomPanelController : IUIController
    {
        private readonly World[] _worlds;
        private DataProvider dataProvider;
        private GameDataContext gameDataContext;
        private UINavigationController navigationController;
        private BottomPanelView bottomView;
        private IPersistencyService database;

        public BottomPanelController(World[] worlds)
        {
            _worlds = worlds;
            database = ServiceLocator.Instance.GetService<IPersistencyService>();
            navigationController = UnityEngine.Object.FindObjectOfType<UINavigationController>();
            bottomView = navigationController.GetRegisteredView<BottomPanelView>("bottom_panel_view");
            bottomView.OnStart();
            BindButtonHandlers();
        }

        private void BindButtonHandlers()
        {
            bottomView.BindOnProgressClickedHandler(OnProgressTapped);
        }

        private void OnProgressTapped()
        {
            AudioController.Inst.PlayEffect("crateProgressTap");
            // World.ActiveWorld cast to int is used as the index into _worlds, so the array must
            // be ordered to match the enum's values.
            var controller = _worlds[(int)World.ActiveWorld].CrateSpawnController;
            // The "TapUICrate" flag, false by default, chooses the reduction: when set, each tap
            // subtracts 1.0 and increments the end-game tracker's counter; when unset, each tap
            // subtracts 100.
            if (database.GetBool("TapUICrate", false))
            {
                controller.SubtractTimeFromSpawnTime(1.0f);
                Trackers.EndGameTracker.IncreaseCounter();
            }
            else
            {
                controller.SubtractTimeFromSpawnTime(100f);
            }
            
            AchievementManager.Instance.Update(AchievementType.Tap, World.ActiveWorld, 1, "native");
        }
        
        public void OnViewAppear()
        {
        }

        public void OnViewDisappear()
        {
        }
        
        /// <summary>
        /// The state is stored on the view so that OnWorldChange can reapply it, and the button is
        /// also shown or hidden right away.
        /// </summary>
        public void UpdateAchievementButton(bool value)
        {
            // Update achievement button
            bottomView.UpdateLastAchievementButtonState(value);
            bottomView.achievementButton.SetActive(value);
        }
    }
}
