/*
 * Lists the freeze states of a house, with None as the default zero value.
 */
namespace BrataRen.CityMerge.Components
{
    public enum FrozenHouseState
    {
        None,
        CoolDown,
        Freezing,
        Frozen
    }
}
