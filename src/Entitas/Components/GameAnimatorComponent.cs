/*
 * Gives the partial Entity typed access to the AnimatorComponent at index
 * GameComponentIds.Animator, so callers use named members instead of raw indices and casts; adding
 * stores the given Animator in a new component.
 */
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

        public Entity RemoveAnimator() {
            return RemoveComponent(GameComponentIds.Animator);
        }
    }
}
