/*
 * Game component for shaking, with a wait time that defaults to 1 and a next shake time that
 * starts at 0.
 */
using Entitas;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class ShakeComponent : IComponent
    {
        public float shakeWaitTime = 1;
        public float nextShakeTime = 0;    
    }
}
