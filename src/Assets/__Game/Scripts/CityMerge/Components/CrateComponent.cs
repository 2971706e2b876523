/*
 * Game component for a crate, holding its id, prefab path, the building data it carries and a
 * purchased flag.
 */
using Entitas;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class CrateComponent : IComponent
    {
        public string crateId;
        public string cratePrefabPath;
        public BuildingVO buildingData;
        public bool wasPurchased;
    }
}
