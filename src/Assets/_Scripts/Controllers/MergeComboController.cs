/*
 * Tracks merge combos. Each OnMerge within three seconds of the previous one raises a counter and
 * plays a numbered combo sound. A first merge, or one after a longer gap, restarts the count at 1
 * with the plain merge sound.
 */
using System;
using BrataRen.CityMerge.Audio;

namespace Game.Scripts.Controllers
{
    using Entitas;

    public class MergeComboController :
        Entitas.IInitializeSystem,
        Entitas.IExecuteSystem
    {
        private int _comboCount = 0;
        /// <summary>
        /// -1 means no merge has been seen yet. Otherwise it holds the UTC ticks of the latest
        /// merge.
        /// </summary>
        private long _lastMergeTime = -1;
        private const int Timeout = 3;
        private const string MergeSoundTag = "mergeCombo";

        public MergeComboController()
        {
        }

        public void Initialize()
        {
        }

        public void Execute()
        {

        }

        public void OnMerge(Entity dragged, Entity collided)
        {
            if ( _lastMergeTime == -1 ) {
                _comboCount = 1;
                _lastMergeTime = DateTime.UtcNow.Ticks;
                AudioController.Inst.PlayEffect( "buildingsMerged", false );
            } else {
                DateTime now = DateTime.UtcNow;
                // The stored ticks are rebuilt into a DateTime so the gap can be measured in
                // seconds.
                TimeSpan diff = now - new DateTime( _lastMergeTime );

                if ( diff.TotalSeconds <= Timeout ) {
                    IncreaseComboCount();
                } else {
                    PersistComboPerks();
                    Reset();
                    _comboCount = 1;
                    _lastMergeTime = DateTime.UtcNow.Ticks;
                    AudioController.Inst.PlayEffect( "buildingsMerged", false );
                }
            }
        }

        private void Reset()
        {
            _comboCount = 0;
            _lastMergeTime = -1;
        }

        private void PersistComboPerks()
        {

        }

        private void IncreaseComboCount()
        {
            _comboCount++;
            _lastMergeTime = DateTime.UtcNow.Ticks;

            // Sound tags cap at 5: count 2 plays mergeCombo2, and count 7 still plays mergeCombo5.
            if ( _comboCount < 6 ) {
                AudioController.Inst.PlayEffect( "" + MergeSoundTag + _comboCount.ToString(), false );
            } else {
                AudioController.Inst.PlayEffect( "" + MergeSoundTag + 5, false );
            }
        }
    }
}
