/*
 * Game component holding a mystery box's prefab path and a crate id.
 */
using Entitas;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class MysteryBoxComponent : IComponent
    {
        public string prefabPath;
        public string crateId;
    }
}
