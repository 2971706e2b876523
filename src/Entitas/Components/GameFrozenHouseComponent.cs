using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.FrozenHouseComponent frozenHouse { get { return (BrataRen.CityMerge.Components.FrozenHouseComponent)GetComponent(GameComponentIds.FrozenHouse); } }

        public bool hasFrozenHouse { get { return HasComponent(GameComponentIds.FrozenHouse); } }

        public Entity AddFrozenHouse(long newCoolDownTime, long newBeginTime, long newEndTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.FrozenHouseComponent>(GameComponentIds.FrozenHouse);
            component.CoolDownTime = newCoolDownTime;
            component.BeginTime = newBeginTime;
            component.EndTime = newEndTime;
            return AddComponent(GameComponentIds.FrozenHouse, component);
        }

        public Entity ReplaceFrozenHouse(long newCoolDownTime, long newBeginTime, long newEndTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.FrozenHouseComponent>(GameComponentIds.FrozenHouse);
            component.CoolDownTime = newCoolDownTime;
            component.BeginTime = newBeginTime;
            component.EndTime = newEndTime;
            ReplaceComponent(GameComponentIds.FrozenHouse, component);
            return this;
        }

        public Entity RemoveFrozenHouse() {
            return RemoveComponent(GameComponentIds.FrozenHouse);
        }
    }
}

public partial class GameMatcher {

    static IMatcher _matcherFrozenHouse;

    public static IMatcher FrozenHouse {
        get {
            if (_matcherFrozenHouse == null) {
                var matcher = Matcher.AllOf(GameComponentIds.FrozenHouse);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherFrozenHouse = matcher;
            }
            return _matcherFrozenHouse;
        }
    }
}
