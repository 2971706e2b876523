/*
 * Counts down a saved faster-crate duration in whole seconds. The first Execute with time left
 * turns on both the regular and the winter crate timers in the game data context. Each elapsed
 * second pushes the new remaining value. At zero, both timers are turned off and the remaining
 * time is saved.
 */
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using UnityEngine;

namespace Game.Scripts.Controllers
{
    public class FasterCratesController : Entitas.IInitializeSystem, Entitas.IExecuteSystem
    {

        private readonly GameDataContext gameDataContext;
        private readonly DataProvider _dataProvider;
        /// <summary>
        /// Seconds accumulated toward the next one-second decrement.
        /// </summary>
        private float timeCounter = 0;
        private bool active;
        private float waitTime = 1.0F;


        public float RemainingTime
        {
            get;
            set;
        }

        public FasterCratesController(GameDataContext gameDataContext, DataProvider dataProvider)
        {
            _dataProvider = dataProvider;
            this.gameDataContext = gameDataContext;
        }


        public void Initialize()
        {
            IPersistencyService _perService = ServiceLocator.Instance.GetService <IPersistencyService>();

            RemainingTime = _dataProvider.GetFasterCrateRemainingTime();
            Debug.Log(" başladı : " + RemainingTime );
        }

        public void Execute()
        {
            if(RemainingTime > 0)
            {
                // The active flag makes the timers switch on only once per countdown.
                if(!active)
                {
                    active = true;
                    gameDataContext.UpdateCrateTimerActive(true);
                    gameDataContext.UpdateWinterCrateTimerActive(true);
                    gameDataContext.UpdateCrateTimerRemaining(RemainingTime);
                    gameDataContext.UpdateWinterCrateTimerRemaining(RemainingTime);
                }

                // The counter must exceed waitTime, and the overshoot is thrown away on reset, so
                // each step lasts slightly more than a second.
                if(timeCounter> waitTime)
                { 
                    RemainingTime = RemainingTime - 1;
                    timeCounter = 0;
                    
                    gameDataContext.UpdateCrateTimerRemaining(RemainingTime);
                    gameDataContext.UpdateWinterCrateTimerRemaining(RemainingTime);

                    // Remaining time is only saved here, when the countdown reaches zero.
                    if (RemainingTime <= 0)
                    {
                        active = false;
                        gameDataContext.UpdateCrateTimerActive(false);
                        gameDataContext.UpdateWinterCrateTimerActive(false);
                        _dataProvider.SaveFasterCrateRemainingTime(RemainingTime);
                    }
                    
                }
                // Time is added after the check, so a frame's delta is counted on the following
                // frame.
                timeCounter = timeCounter + Time.deltaTime;
            }

        }

    }
}
