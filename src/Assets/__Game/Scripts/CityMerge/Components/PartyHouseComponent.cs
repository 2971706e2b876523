/*
 * Game component with a single flag, HavingFun, for a party house.
 */
using Entitas;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class PartyHouseComponent : IComponent
    {
        public bool HavingFun;
    }
}
