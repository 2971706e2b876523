/*
 * Contract with start and end callbacks for dragging an Entitas entity, each returning a bool.
 */
namespace BrataRen.CityMerge.Controls
{
    using Entitas;

    public interface IDragHandler
    {
        bool OnDragStart(Entity entity);
        bool OnDragEnd(Entity entity);
    }
}
