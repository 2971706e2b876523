/*
 * Gives the partial Entity typed access to the ShakeComponent at index GameComponentIds.Shake;
 * adding stores a wait time and a next shake time, both floats, in a new component.
 */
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

        public Entity RemoveShake() {
            return RemoveComponent(GameComponentIds.Shake);
        }
    }
}
