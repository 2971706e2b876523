/*
 * Three enums for winter event states: chest tier (None is -1, so Bronze starts at 0), claim
 * progress, and popup phase.
 */
namespace Game.Scripts.Controllers.UI.Panels
{
    public enum WinterChestState
    {
        None = -1,
        Bronze,
        Silver,
        Gold
    }

    public enum ClaimState
    {
        None,
        Ready,
        Claimed
    }

    public enum WinterEventPopupState
    {
        Soon,
        Go,
        EventRunning,
        EventRunningMaxClaimed,
        EventEnd
    }
}
