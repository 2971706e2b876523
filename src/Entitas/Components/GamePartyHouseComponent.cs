/*
 * Gives the partial Entity typed access to the PartyHouseComponent at index
 * GameComponentIds.PartyHouse; adding stores the given HavingFun flag in a new component, and
 * removing detaches it by index.
 */
using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.PartyHouseComponent partyHouse { get { return (BrataRen.CityMerge.Components.PartyHouseComponent)GetComponent(GameComponentIds.PartyHouse); } }

        public bool hasPartyHouse { get { return HasComponent(GameComponentIds.PartyHouse); } }

        public Entity AddPartyHouse(bool newHavingFun) {
            var component = CreateComponent<BrataRen.CityMerge.Components.PartyHouseComponent>(GameComponentIds.PartyHouse);
            component.HavingFun = newHavingFun;
            return AddComponent(GameComponentIds.PartyHouse, component);
        }

        public Entity RemovePartyHouse() {
            return RemoveComponent(GameComponentIds.PartyHouse);
        }
    }
}
