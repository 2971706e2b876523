/*
 * Declares delegate shapes for closing UI and for better-crate purchases keyed by BetterCrateType.
 */
namespace BrataRen.CityMerge.UI
{
    using UnityEngine;

    using BrataRen.CityMerge.Data;

    public delegate void CloseEventHandler();
    public delegate void ShopCloseDelegate();
    public delegate void OnBetterCratesPurchase(BetterCrateType type);
}
