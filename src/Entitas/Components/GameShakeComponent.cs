using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.ShakeComponent shake { get { return (BrataRen.CityMerge.Components.ShakeComponent)GetComponent(GameComponentIds.Shake); } }

        public bool hasShake { get { return HasComponent(GameComponentIds.Shake); } }

        public Entity AddShake(float newShakeWaitTime, float newNextShakeTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.ShakeComponent>(GameComponentIds.Shake);
            component.shakeWaitTime = newShakeWaitTime;
            component.nextShakeTime = newNextShakeTime;
            return AddComponent(GameComponentIds.Shake, component);
        }

        public Entity ReplaceShake(float newShakeWaitTime, float newNextShakeTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.ShakeComponent>(GameComponentIds.Shake);
            component.shakeWaitTime = newShakeWaitTime;
            component.nextShakeTime = newNextShakeTime;
            ReplaceComponent(GameComponentIds.Shake, component);
            return this;
        }

        public Entity RemoveShake() {
            return RemoveComponent(GameComponentIds.Shake);
        }
    }
}

public partial class GameMatcher {

    static IMatcher _matcherShake;

    public static IMatcher Shake {
        get {
            if (_matcherShake == null) {
                var matcher = Matcher.AllOf(GameComponentIds.Shake);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherShake = matcher;
            }
            return _matcherShake;
        }
    }
}
