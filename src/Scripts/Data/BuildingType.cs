/*
 * Building and crate kinds; Max follows the three building types at value 3.
 */
namespace BrataRen.CityMerge
{
    public enum BuildingType
    {
        Residential,
        Commercial,
        Service,
        Max
    }

    public enum CrateType
    {
        Normal,
        MysteryBox
    }
}
