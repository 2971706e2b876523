/*
 * Serialized player data for the starter-pack offer, kept in four Unity-serialized fields. Each
 * field is read through a property whose setter writes via PlayerDataNode.Set with the property's
 * name. Restart puts all four back to the values the fields start with.
 */
using Game.Scripts.Controllers;
using UnityEngine;

namespace BrataRen.CityMerge.Data
{
    /// <summary>State of the rotating starter-pack offer (StarterPackController walks State and LoopCount).</summary>
    public class StarterPackData : PlayerDataNode
    {
        [SerializeField] private StarterPackState state = StarterPackState.None;
        [SerializeField] private int loopCount;
        [SerializeField] private long endTime;
        [SerializeField] private bool isShowStarterPack;

        public StarterPackState State { get { return state; } set { Set(ref state, value, "State"); } }
        public int LoopCount { get { return loopCount; } set { Set(ref loopCount, value, "LoopCount"); } }
        public long EndTime { get { return endTime; } set { Set(ref endTime, value, "EndTime"); } }
        public bool IsShowStarterPack { get { return isShowStarterPack; } set { Set(ref isShowStarterPack, value, "IsShowStarterPack"); } }

        /// <summary>Starts the offer cycle again from the beginning (prestige).</summary>
        public void Restart() {
            // Resetting through the properties rather than the fields sends each change through
            // Set, the same path as any other write.
            State = StarterPackState.None;
            LoopCount = 0;
            EndTime = 0;
            IsShowStarterPack = false;
        }
    }
}
