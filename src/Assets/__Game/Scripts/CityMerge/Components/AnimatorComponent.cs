/*
 * Entitas component in the Game context that attaches a Unity Animator to an entity.
 */
using Entitas;
using UnityEngine;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class AnimatorComponent : IComponent
    {
        public Animator animator;    
    }
}
