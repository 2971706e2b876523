/*
 * Enumerates store item kinds and the currency an item is priced in, with Unknown as the default
 * price currency.
 */
namespace BrataRen.CityMerge
{
    public enum StoreItemType
    {
        ItemChest,
        CoinPack,
        GemPack,
        TokenPack,
        BoosterPack,
        StarterPack,
        RemoveAds
    }

    public enum PriceCurrency
    {
        Unknown,
        Gem,
        RealMoney
    }
}
