/*
 * Gives the partial Entity typed access to the CrateComponent at index GameComponentIds.Crate, so
 * callers use named members rather than raw component indices and casts.
 */
using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.CrateComponent crate { get { return (BrataRen.CityMerge.Components.CrateComponent)GetComponent(GameComponentIds.Crate); } }

        public bool hasCrate { get { return HasComponent(GameComponentIds.Crate); } }

        /// <summary>
        /// Fills the crate id, prefab path, carried BuildingVO and purchase flag before
        /// AddComponent attaches the component; the result is the Entity, so Add calls can chain.
        /// </summary>
        public Entity AddCrate(string newCrateId, string newCratePrefabPath, BrataRen.CityMerge.BuildingVO newBuildingData, bool newWasPurchased) {
            var component = CreateComponent<BrataRen.CityMerge.Components.CrateComponent>(GameComponentIds.Crate);
            component.crateId = newCrateId;
            component.cratePrefabPath = newCratePrefabPath;
            component.buildingData = newBuildingData;
            component.wasPurchased = newWasPurchased;
            return AddComponent(GameComponentIds.Crate, component);
        }

        public Entity RemoveCrate() {
            return RemoveComponent(GameComponentIds.Crate);
        }
    }
}
