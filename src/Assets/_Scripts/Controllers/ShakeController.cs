/*
 * Each frame, fires the "Shake" animator trigger on each shaker entity with an animator once its
 * due time passes, then reschedules it. Entities without an animator keep their past due time, so
 * they fire as soon as one is added.
 */
using System.Collections.Generic;
using UnityEngine;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Components;
using Entitas;

namespace BrataRen.CityMerge.Controllers
{
    public class ShakeController : IExecuteSystem
    {
        private WorldManager worldManager;

        public ShakeController(WorldManager worldManager)
        {
            this.worldManager = worldManager;
        }

        public void Execute()
        {
            List<Entity> entitys = worldManager.GetAllShakerEntities();

            foreach (Entity e in entitys)
            {
                if (Time.time >= e.shake.nextShakeTime && e.hasAnimator)
                {
                    e.animator.animator.SetTrigger("Shake");
                    // The next time counts from now, not from the old due time, so a late frame
                    // pushes back every later shake. For example, at 10.3 with a wait of 2, the
                    // next shake is at 12.3.
                    e.shake.nextShakeTime = Time.time + e.shake.shakeWaitTime;
                }
            }
        }
    }
}
