/*
 * Game component that carries an integer amount of experience gained.
 */
using Entitas;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class ExperienceComponent : IComponent
    {
        public int expGain;
    }
}
