/*
 * Gives the partial Entity typed access to the FrozenHouseComponent at index
 * GameComponentIds.FrozenHouse, through named members instead of raw indices and casts.
 */
using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.FrozenHouseComponent frozenHouse { get { return (BrataRen.CityMerge.Components.FrozenHouseComponent)GetComponent(GameComponentIds.FrozenHouse); } }

        public bool hasFrozenHouse { get { return HasComponent(GameComponentIds.FrozenHouse); } }

        /// <summary>
        /// The three long times are stored unchanged; nothing here checks how begin, end and
        /// cooldown relate.
        /// </summary>
        public Entity AddFrozenHouse(long newCoolDownTime, long newBeginTime, long newEndTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.FrozenHouseComponent>(GameComponentIds.FrozenHouse);
            component.CoolDownTime = newCoolDownTime;
            component.BeginTime = newBeginTime;
            component.EndTime = newEndTime;
            return AddComponent(GameComponentIds.FrozenHouse, component);
        }

        public Entity RemoveFrozenHouse() {
            return RemoveComponent(GameComponentIds.FrozenHouse);
        }
    }
}
