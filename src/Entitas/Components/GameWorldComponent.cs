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

        public Entity ReplaceWorld(BrataRen.CityMerge.WorldArea.WorldType newWorldType) {
            var component = CreateComponent<BrataRen.CityMerge.Components.WorldComponent>(GameComponentIds.World);
            component.WorldType = newWorldType;
            ReplaceComponent(GameComponentIds.World, component);
            return this;
        }

        public Entity RemoveWorld() {
            return RemoveComponent(GameComponentIds.World);
        }
    }
}

public partial class GameMatcher {

    static IMatcher _matcherWorld;

    public static IMatcher World {
        get {
            if (_matcherWorld == null) {
                var matcher = Matcher.AllOf(GameComponentIds.World);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherWorld = matcher;
            }
            return _matcherWorld;
        }
    }
}
