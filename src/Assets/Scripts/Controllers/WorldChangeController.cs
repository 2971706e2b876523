/*
 * Handles each world switch by stopping all three world music tracks, then panning the main camera
 * to the new world's fixed x position over one second and starting that world's track. It then
 * refreshes camera size and position and passes the new world to the game data context. It
 * subscribes to the static World event when constructed.
 */
using BrataRen.CityMerge.WorldArea;
using UnityEngine;
using UnityEngine.UI;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controllers;

namespace Game.Scripts.Controllers
{
    public class WorldChangeController
    {
        private readonly GameDataContext _gameDataContext;
        private readonly Camera _mainCamera;
        private readonly CameraSizeController _cameraSizeController;

        public WorldChangeController(GameDataContext gameDataContext, Camera mainCamera, CameraSizeController cameraSizeController)
        {
            _gameDataContext = gameDataContext;
            _mainCamera = mainCamera;
            _cameraSizeController = cameraSizeController;

            // The static event keeps a reference to this instance, so the handler keeps running
            // for as long as that subscription exists.
            World.WorldChangeEventHandler += OnWorldChanged;
        }

        /// <summary>
        /// oldtype is not used; every branch reads World.ActiveWorld to choose the target.
        /// </summary>
        private void OnWorldChanged(WorldType oldtype)
        {
            // All three tracks are stopped whichever world was active, so the old track cannot
            // overlap the new one.
            AudioController.Inst.StopBackgroundMusic("backgroundMusic", true, 1, 1);
            AudioController.Inst.StopBackgroundMusic("MusicSunsetLand", true, 1, 1);
            AudioController.Inst.StopBackgroundMusic("MusicWinterland", true, 1, 1);

            if (BrataRen.CityMerge.WorldArea.World.ActiveWorld == global::BrataRen.CityMerge.WorldArea.WorldType.First)
            {
                //camera x position = 9.48
                LeanTween.moveX(_mainCamera.gameObject, 9.48f, 1);
                AudioController.Inst.PlayBackgroundMusic("backgroundMusic", true, 1, 1);
            }
            else if (BrataRen.CityMerge.WorldArea.World.ActiveWorld == global::BrataRen.CityMerge.WorldArea.WorldType.Second)
            {
                //camera x position = 37
                LeanTween.moveX(_mainCamera.gameObject, 37, 1);
                AudioController.Inst.PlayBackgroundMusic("MusicSunsetLand", true, 1, 1);

            }
            else if (BrataRen.CityMerge.WorldArea.World.ActiveWorld == global::BrataRen.CityMerge.WorldArea.WorldType.Third)
            {
                //camera x position = 64.5
                LeanTween.moveX(_mainCamera.gameObject, 64.5f, 1);
                AudioController.Inst.PlayBackgroundMusic("MusicWinterland", true, 1, 1);
            }


            // This runs straight after the one-second tween starts, not after it finishes.
            _cameraSizeController.UpdateSizeAndPosition();

            _gameDataContext.SetWorld(World.ActiveWorld);
        }
    }

}
