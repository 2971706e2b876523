/*
 * Delegate shape that hands listeners a list of shop item controllers.
 */
namespace BrataRen.CityMerge.UI.Views
{
    using System.Collections.Generic;

    public delegate void ShopItemsLoaded(List<ShopItemController> shopItems);
}
