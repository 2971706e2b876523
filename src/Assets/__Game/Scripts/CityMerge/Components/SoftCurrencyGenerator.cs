/*
 * Game component for periodic soft currency generation: it holds an amount, a period and the next
 * generation time, and each of them starts at zero.
 */
using Entitas;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class SoftCurrencyGenerator : IComponent
    {
        public double softCurrencyGen = 0;
        public float softCurrencyGenPeriod = 0;
        public float nextSoftCurrGenTime = 0;
    }
}
