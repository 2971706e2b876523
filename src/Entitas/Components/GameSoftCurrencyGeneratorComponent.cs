using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.SoftCurrencyGenerator softCurrencyGenerator { get { return (BrataRen.CityMerge.Components.SoftCurrencyGenerator)GetComponent(GameComponentIds.SoftCurrencyGenerator); } }

        public bool hasSoftCurrencyGenerator { get { return HasComponent(GameComponentIds.SoftCurrencyGenerator); } }

        public Entity AddSoftCurrencyGenerator(double newSoftCurrencyGen, float newSoftCurrencyGenPeriod, float newNextSoftCurrGenTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.SoftCurrencyGenerator>(GameComponentIds.SoftCurrencyGenerator);
            component.softCurrencyGen = newSoftCurrencyGen;
            component.softCurrencyGenPeriod = newSoftCurrencyGenPeriod;
            component.nextSoftCurrGenTime = newNextSoftCurrGenTime;
            return AddComponent(GameComponentIds.SoftCurrencyGenerator, component);
        }

        public Entity ReplaceSoftCurrencyGenerator(double newSoftCurrencyGen, float newSoftCurrencyGenPeriod, float newNextSoftCurrGenTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.SoftCurrencyGenerator>(GameComponentIds.SoftCurrencyGenerator);
            component.softCurrencyGen = newSoftCurrencyGen;
            component.softCurrencyGenPeriod = newSoftCurrencyGenPeriod;
            component.nextSoftCurrGenTime = newNextSoftCurrGenTime;
            ReplaceComponent(GameComponentIds.SoftCurrencyGenerator, component);
            return this;
        }

        public Entity RemoveSoftCurrencyGenerator() {
            return RemoveComponent(GameComponentIds.SoftCurrencyGenerator);
        }
    }
}

public partial class GameMatcher {

    static IMatcher _matcherSoftCurrencyGenerator;

    public static IMatcher SoftCurrencyGenerator {
        get {
            if (_matcherSoftCurrencyGenerator == null) {
                var matcher = Matcher.AllOf(GameComponentIds.SoftCurrencyGenerator);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherSoftCurrencyGenerator = matcher;
            }
            return _matcherSoftCurrencyGenerator;
        }
    }
}
