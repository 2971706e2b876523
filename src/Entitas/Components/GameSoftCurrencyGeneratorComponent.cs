/*
 * Gives the partial Entity typed access to the SoftCurrencyGenerator component at index
 * GameComponentIds.SoftCurrencyGenerator, through named members instead of raw indices and casts.
 */
using Entitas;

namespace Entitas {

    public partial class Entity {

        public BrataRen.CityMerge.Components.SoftCurrencyGenerator softCurrencyGenerator { get { return (BrataRen.CityMerge.Components.SoftCurrencyGenerator)GetComponent(GameComponentIds.SoftCurrencyGenerator); } }

        public bool hasSoftCurrencyGenerator { get { return HasComponent(GameComponentIds.SoftCurrencyGenerator); } }

        /// <summary>
        /// The amount is a double while the period and next time are floats; none is checked, so a
        /// zero or negative period is stored as given.
        /// </summary>
        public Entity AddSoftCurrencyGenerator(double newSoftCurrencyGen, float newSoftCurrencyGenPeriod, float newNextSoftCurrGenTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.SoftCurrencyGenerator>(GameComponentIds.SoftCurrencyGenerator);
            component.softCurrencyGen = newSoftCurrencyGen;
            component.softCurrencyGenPeriod = newSoftCurrencyGenPeriod;
            component.nextSoftCurrGenTime = newNextSoftCurrGenTime;
            return AddComponent(GameComponentIds.SoftCurrencyGenerator, component);
        }

        public Entity RemoveSoftCurrencyGenerator() {
            return RemoveComponent(GameComponentIds.SoftCurrencyGenerator);
        }
    }
}
