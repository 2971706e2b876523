/*
 * Gives the partial Entity typed access to the BuildingComponent at index
 * GameComponentIds.Building, so callers work with named members rather than raw component indices
 * and casts.
 */
using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.BuildingComponent building { get { return (BrataRen.CityMerge.Components.BuildingComponent)GetComponent(GameComponentIds.Building); } }

        public bool hasBuilding { get { return HasComponent(GameComponentIds.Building); } }

        /// <summary>
        /// Arguments arrive as type, id, level, path; each is copied to its field before
        /// AddComponent attaches the component, so it is never attached half-filled.
        /// </summary>
        public Entity AddBuilding(BrataRen.CityMerge.BuildingType newBuildingType, string newId, int newLevel, string newPrefabPath) {
            var component = CreateComponent<BrataRen.CityMerge.Components.BuildingComponent>(GameComponentIds.Building);
            component.id = newId;
            component.level = newLevel;
            component.prefabPath = newPrefabPath;
            component.buildingType = newBuildingType;
            return AddComponent(GameComponentIds.Building, component);
        }

        public Entity RemoveBuilding() {
            return RemoveComponent(GameComponentIds.Building);
        }
    }
}
