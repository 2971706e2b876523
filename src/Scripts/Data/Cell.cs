/*
 * Plain data for one grid cell: its view object, coordinate, unlock flags and world type.
 */
using BrataRen.CityMerge.WorldArea;
using UnityEngine;

namespace BrataRen.CityMerge
{
    public class Cell
    {
        public GameObject view;
        public CityIntVector2 coordinate;
        public bool isUnlocked;
        public bool isTempLocked;
        public WorldArea.WorldType type;
    }
}
