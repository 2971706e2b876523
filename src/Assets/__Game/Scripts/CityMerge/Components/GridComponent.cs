/*
 * Entitas component holding an entity's grid size and grid position as integer vectors.
 */
using System.Diagnostics.CodeAnalysis;
using Entitas;

namespace BrataRen.CityMerge.Components
{
    [Game, SuppressMessage("ReSharper", "UnassignedField.Global")]
    public class GridComponent : IComponent
    {
        public CityIntVector2 dimensions;
        public CityIntVector2 gridPosition;    
    }
}
