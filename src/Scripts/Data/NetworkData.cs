/*
 * Declares per-world currency and level change delegates and the rewarded video state enum.
 */
namespace BrataRen.CityMerge.Data
{
    using UnityEngine;

    using BrataRen.CityMerge.WorldArea;

    public delegate void CurrencyChanged(WorldType worldType, double currency);
    public delegate void PlayerLevelChangeHandler(int oldLevel, int level, WorldType worldType);

    /// <summary>
    /// Values run from Highest at 0 to Lowest at 2, with CoolDown at -1, so the default zero value
    /// is Highest, not CoolDown.
    /// </summary>
    public enum PlayerRewardedVideoState
    {
        Lowest = 2,
        Mid = 1,
        Highest = 0,

        CoolDown = -1,
    }
}
