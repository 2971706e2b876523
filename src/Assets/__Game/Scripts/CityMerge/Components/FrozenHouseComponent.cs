/*
 * Entitas component that tracks a house's freeze cycle as three DateTime tick values. Progress
 * gives the elapsed fraction of the begin-to-end window, and State derives the current phase from
 * the cooldown time, the begin time and that progress, all against local DateTime.Now.
 */
using System;
using Entitas;
using UnityEngine;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class FrozenHouseComponent : IComponent
    {
        public long CoolDownTime;
        public long BeginTime;
        public long EndTime;
        public float Progress
        {
            get
            {
                // Either time still being 0 means no freeze has been scheduled, so progress is 0.
                if (BeginTime == 0 || EndTime == 0)
                    return 0;
                var begin = new DateTime(BeginTime);
                var end = new DateTime(EndTime);
                var current = DateTime.Now.Subtract(begin).TotalSeconds;
                var diff = end.Subtract(begin).TotalSeconds;

                // Example: a begin-to-end span of 100 s with 25 s elapsed gives 0.25; before begin
                // the value is clamped to 0, and after end it is clamped to 1.
                return Mathf.Clamp((float)current / (float)diff, 0, 1);
            }
        }

        public FrozenHouseState State
        {
            get
            {
                var progress = Progress;
                var coolDownSpan = DateTime.Now - new DateTime(CoolDownTime);

                if (CoolDownTime == 0)
                    return FrozenHouseState.None;

                // CoolDown means the cooldown time has passed but the freeze has not begun yet.
                if (coolDownSpan.TotalMilliseconds >= 0 && DateTime.Now < new DateTime(BeginTime))
                    return FrozenHouseState.CoolDown;

                if (progress > 0 && progress < 1)
                    return FrozenHouseState.Freezing;

                if (progress >= 1)
                    return FrozenHouseState.Frozen;

                // Also reached when progress is still 0, which happens at or before the begin
                // time.
                return FrozenHouseState.None;
            }
        }
    }
}
