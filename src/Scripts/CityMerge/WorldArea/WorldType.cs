/*
 * Defines the world enum and a world-change delegate that receives the previous world.
 */
namespace BrataRen.CityMerge.WorldArea
{
    using UnityEngine;
    using UnityEngine.UI;

    public delegate void WorldChangedEventHandler(WorldType oldType);

    public enum WorldType
    {
        First,
        Second,
        Third,

        /// <summary>
        /// NumOfWorlds equals 3, the count of the worlds above it, so it can size arrays or bound
        /// loops over worlds.
        /// </summary>
        NumOfWorlds
    }
}
