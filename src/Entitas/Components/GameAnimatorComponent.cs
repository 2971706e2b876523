using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.AnimatorComponent animator { get { return (BrataRen.CityMerge.Components.AnimatorComponent)GetComponent(GameComponentIds.Animator); } }

        public bool hasAnimator { get { return HasComponent(GameComponentIds.Animator); } }

        public Entity AddAnimator(UnityEngine.Animator newAnimator) {
            var component = CreateComponent<BrataRen.CityMerge.Components.AnimatorComponent>(GameComponentIds.Animator);
            component.animator = newAnimator;
            return AddComponent(GameComponentIds.Animator, component);
        }

        public Entity ReplaceAnimator(UnityEngine.Animator newAnimator) {
            var component = CreateComponent<BrataRen.CityMerge.Components.AnimatorComponent>(GameComponentIds.Animator);
            component.animator = newAnimator;
            ReplaceComponent(GameComponentIds.Animator, component);
            return this;
        }

        public Entity RemoveAnimator() {
            return RemoveComponent(GameComponentIds.Animator);
        }
    }
}

public partial class GameMatcher {

    static IMatcher _matcherAnimator;

    public static IMatcher Animator {
        get {
            if (_matcherAnimator == null) {
                var matcher = Matcher.AllOf(GameComponentIds.Animator);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherAnimator = matcher;
            }
            return _matcherAnimator;
        }
    }
}
