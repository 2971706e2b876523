/*
 * Game component that gives an entity a WorldType from the WorldArea namespace.
 */
using Entitas;
using BrataRen.CityMerge.WorldArea;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class WorldComponent : IComponent
    {
        public WorldType WorldType;
    }
}
