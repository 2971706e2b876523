using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.ExperienceComponent experience { get { return (BrataRen.CityMerge.Components.ExperienceComponent)GetComponent(GameComponentIds.Experience); } }

        public bool hasExperience { get { return HasComponent(GameComponentIds.Experience); } }

        public Entity AddExperience(int newExpGain) {
            var component = CreateComponent<BrataRen.CityMerge.Components.ExperienceComponent>(GameComponentIds.Experience);
            component.expGain = newExpGain;
            return AddComponent(GameComponentIds.Experience, component);
        }

        public Entity ReplaceExperience(int newExpGain) {
            var component = CreateComponent<BrataRen.CityMerge.Components.ExperienceComponent>(GameComponentIds.Experience);
            component.expGain = newExpGain;
            ReplaceComponent(GameComponentIds.Experience, component);
            return this;
        }

        public Entity RemoveExperience() {
            return RemoveComponent(GameComponentIds.Experience);
        }
    }
}

public partial class GameMatcher {

    static IMatcher _matcherExperience;

    public static IMatcher Experience {
        get {
            if (_matcherExperience == null) {
                var matcher = Matcher.AllOf(GameComponentIds.Experience);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherExperience = matcher;
            }
            return _matcherExperience;
        }
    }
}
