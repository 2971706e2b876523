/*
 * Declares delegate signatures for building merge, move and crate events, per-minute currency
 * changes and new-shop-building banner updates, so publishers and listeners of each event share
 * one shape.
 */
namespace BrataRen.CityMerge.Controllers
{
    using System.Collections.Generic;

    using Entitas;

    using BrataRen.CityMerge.WorldArea;

    /// <summary>
    /// Hands listeners both the dragged entity and the entity it collided with.
    /// </summary>
    public delegate void BuildingMergeEvent(Entity dragged, Entity collided);
    public delegate void BuildingMergeEndEvent(Entity merged);
    public delegate void BuildingMoveEvent(Entity building, CityIntVector2 oldPosition);
    public delegate void CrateOpenEvent(Entity building);
    public delegate void CurrencyPerMinuteChange(double currencyPerMinute);
    public delegate void UpdateNewShopBuildingsBanners(List<BuildingVO> newBuildings, WorldType worldType);
}
