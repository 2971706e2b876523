/*
 * Lists the better-crate tiers, from Normal up to TierSeven.
 */
namespace BrataRen.CityMerge.Data
{
    #region Enums

    public enum BetterCrateType
    {
        Normal,
        /// <summary>
        /// None shares the value 0 with Normal, so the two compare equal and ToString may return
        /// either name.
        /// </summary>
        None = Normal,
        TierTwo,
        TierThree,
        TierFour,
        TierFive,
        TierSix,
        TierSeven,
    }

    #endregion
}
