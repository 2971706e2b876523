/*
 * Gives the partial Entity typed access to the ViewComponent at index GameComponentIds.View;
 * adding stores the given GameObject together with an int entityId, and removing detaches it.
 */
using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.ViewComponent view { get { return (BrataRen.CityMerge.Components.ViewComponent)GetComponent(GameComponentIds.View); } }

        public bool hasView { get { return HasComponent(GameComponentIds.View); } }

        public Entity AddView(UnityEngine.GameObject newView, int newEntityId) {
            var component = CreateComponent<BrataRen.CityMerge.Components.ViewComponent>(GameComponentIds.View);
            component.view = newView;
            component.entityId = newEntityId;
            return AddComponent(GameComponentIds.View, component);
        }

        public Entity RemoveView() {
            return RemoveComponent(GameComponentIds.View);
        }
    }
}
