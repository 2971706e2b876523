/*
 * Enumerates the funnel steps and the reward steps that an event can be tagged with when tracked.
 */
namespace BrataRen.CityMerge.Trackers
{
    using UnityEngine;

    public enum EventFunnelStepType
    {
        Visible,
        Click,
        PreEvent,
        ConfirmOkey,
        ConfirmCancel,
        Offline,
        Success
    }

    public enum EventRewardStepType
    {
        Unlock,
        Claim
    }
}
