/*
 * Supplies building sprites for each world from a ScriptableObject asset loaded from a Resources
 * folder by its class name and cached in a static field. GetBuildingImage picks the sprite array
 * for the world type and indexes it by building level.
 */
using UnityEngine;
using BrataRen.CityMerge.WorldArea;
namespace BrataRen.CityMerge
{
    [CreateAssetMenu]
    public class BuildingImageFactory : ScriptableObject
    {
        [SerializeField]
        private Sprite[] buildingImageFirstWorld;
        
        [SerializeField]
        private Sprite[] buildingImageSecondWorld;
        
        [SerializeField]
        private Sprite[] buildingImageThirdWorld;
        
        private static BuildingImageFactory instance;

        private BuildingImageFactory()
        {
        }

        public static BuildingImageFactory Instance
        {
            // Loads the asset on first access only; later calls reuse the cached reference.
            get { return instance ?? (instance = Resources.Load<BuildingImageFactory>(nameof(BuildingImageFactory))); }
        }

        public Sprite GetBuildingImage(int buildingLevel, WorldType worldType)
        {
            Sprite sprite = null;
            switch (worldType) {
                case WorldType.First:
                    // The level indexes the array directly, so a level at or past the array length
                    // throws IndexOutOfRangeException.
                    sprite = buildingImageFirstWorld[buildingLevel];
                    break;
                
                case WorldType.Second:
                    sprite = buildingImageSecondWorld[buildingLevel];
                    break;
                
                case WorldType.Third:
                    sprite = buildingImageThirdWorld[buildingLevel];
                    break;
            }

            // Null when worldType matches none of the three cases.
            return sprite;
        }
    }
}
