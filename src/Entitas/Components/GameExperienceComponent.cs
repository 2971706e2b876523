/*
 * Gives the partial Entity typed access to the ExperienceComponent at index
 * GameComponentIds.Experience; adding stores the given expGain unchanged in a new component, and
 * removing detaches it by the same index.
 */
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

        public Entity RemoveExperience() {
            return RemoveComponent(GameComponentIds.Experience);
        }
    }
}
