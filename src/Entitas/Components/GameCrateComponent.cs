using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.CrateComponent crate { get { return (BrataRen.CityMerge.Components.CrateComponent)GetComponent(GameComponentIds.Crate); } }

        public bool hasCrate { get { return HasComponent(GameComponentIds.Crate); } }

        public Entity AddCrate(string newCrateId, string newCratePrefabPath, BrataRen.CityMerge.BuildingVO newBuildingData, bool newWasPurchased) {
            var component = CreateComponent<BrataRen.CityMerge.Components.CrateComponent>(GameComponentIds.Crate);
            component.crateId = newCrateId;
            component.cratePrefabPath = newCratePrefabPath;
            component.buildingData = newBuildingData;
            component.wasPurchased = newWasPurchased;
            return AddComponent(GameComponentIds.Crate, component);
        }

        public Entity ReplaceCrate(string newCrateId, string newCratePrefabPath, BrataRen.CityMerge.BuildingVO newBuildingData, bool newWasPurchased) {
            var component = CreateComponent<BrataRen.CityMerge.Components.CrateComponent>(GameComponentIds.Crate);
            component.crateId = newCrateId;
            component.cratePrefabPath = newCratePrefabPath;
            component.buildingData = newBuildingData;
            component.wasPurchased = newWasPurchased;
            ReplaceComponent(GameComponentIds.Crate, component);
            return this;
        }

        public Entity RemoveCrate() {
            return RemoveComponent(GameComponentIds.Crate);
        }
    }
}

public partial class GameMatcher {

    static IMatcher _matcherCrate;

    public static IMatcher Crate {
        get {
            if (_matcherCrate == null) {
                var matcher = Matcher.AllOf(GameComponentIds.Crate);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherCrate = matcher;
            }
            return _matcherCrate;
        }
    }
}
