/*
 * Gives the partial Entity typed access to the WorldComponent at index GameComponentIds.World,
 * storing the given WorldType in a new component.
 */
using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.WorldComponent world { get { return (BrataRen.CityMerge.Components.WorldComponent)GetComponent(GameComponentIds.World); } }

        public bool hasWorld { get { return HasComponent(GameComponentIds.World); } }

        public Entity AddWorld(BrataRen.CityMerge.WorldArea.WorldType newWorldType) {
            var component = CreateComponent<BrataRen.CityMerge.Components.WorldComponent>(GameComponentIds.World);
            component.WorldType = newWorldType;
            return AddComponent(GameComponentIds.World, component);
        }
    }
}
