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
            get { return instance ?? (instance = Resources.Load<BuildingImageFactory>(nameof(BuildingImageFactory))); }
        }

        public Sprite GetBuildingImage(int buildingLevel, WorldType worldType)
        {
            Sprite _tempSprite = null;
            switch (worldType) {
                case WorldType.First:
                    _tempSprite = buildingImageFirstWorld[buildingLevel];
                    break;
                
                case WorldType.Second:
                    _tempSprite = buildingImageSecondWorld[buildingLevel];
                    break;
                
                case WorldType.Third:
                    _tempSprite = buildingImageThirdWorld[buildingLevel];
                    break;
            }

            return _tempSprite;
        }
    }
}
