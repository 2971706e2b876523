/*
 * Game component holding a building's id, level, prefab path and type; Newtonsoft serializes
 * buildingType by its enum name rather than its number.
 */
using Entitas;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Serialization;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class BuildingComponent : IComponent
    {
        public string id;
        public int level;
        public string prefabPath;
        
        [JsonConverter(typeof(StringEnumConverter))]
        public BuildingType buildingType;
    }
}
