
/*
 * Serializable data holding weighted entries, each a building type and level.
 */
namespace BrataRen.CityMerge
{
    [System.Serializable]
    public class BuildingSpawning
    {
        public Cargo[] buildings;
    }

    [System.Serializable]
    public class Cargo
    {
        public float weight;
        public BuildingType type;
        public int level;
    }
}
