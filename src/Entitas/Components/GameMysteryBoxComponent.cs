/*
 * Gives the partial Entity typed access to the MysteryBoxComponent at index
 * GameComponentIds.MysteryBox; adding stores a prefab path and a crate id in a new component, and
 * removing detaches it.
 */
using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.MysteryBoxComponent mysteryBox { get { return (BrataRen.CityMerge.Components.MysteryBoxComponent)GetComponent(GameComponentIds.MysteryBox); } }

        public bool hasMysteryBox { get { return HasComponent(GameComponentIds.MysteryBox); } }

        public Entity AddMysteryBox(string newPrefabPath, string newCrateId) {
            var component = CreateComponent<BrataRen.CityMerge.Components.MysteryBoxComponent>(GameComponentIds.MysteryBox);
            component.prefabPath = newPrefabPath;
            component.crateId = newCrateId;
            return AddComponent(GameComponentIds.MysteryBox, component);
        }

        public Entity RemoveMysteryBox() {
            return RemoveComponent(GameComponentIds.MysteryBox);
        }
    }
}
