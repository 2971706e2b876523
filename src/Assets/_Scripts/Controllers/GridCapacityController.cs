/*
 * Each time Execute runs, it counts how many unlocked grid cells hold an entity and reports that
 * share, from 0 to 1, to the tracker payload.
 */
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.CityMerge.Data;
using UnityEngine;

namespace BrataRen.CityMerge.Controllers
{
    public class GridCapacityController :
        Entitas.IInitializeSystem,
        Entitas.IExecuteSystem
    {
        private readonly World _world;

        public GridCapacityController(World world)
        {
            _world = world;
        }

        public void Initialize()
        {
        }

        public void Execute()
        {
            var filledCells = 0;
            var allCells = _world.GridController.GetUnlockedCells();
            foreach (var cell in allCells)
            {
                if(_world.GridController.IsOccupied(cell.coordinate.x, cell.coordinate.y))
                {
                    filledCells++;
                }
            }

            // The float cast makes this a fraction: 3 occupied of 12 unlocked gives 0.25. With no
            // unlocked cells the division is 0/0, which gives NaN.
            var capacity = (float) filledCells/_world.GridController.GetUnlockedCells().Count;
            TrackerPayload.SetCapacity(capacity);
        }
    }
}
