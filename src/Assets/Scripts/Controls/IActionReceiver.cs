/*
 * Contract for objects told when an action with a string id starts and ends; each call receives
 * the current EventSystem and returns a bool.
 */
namespace BrataRen.CityMerge.Controls
{
    using UnityEngine.EventSystems;

    public interface IActionReceiver
    {
        bool OnActionTrigger(string actionID, EventSystem current);
        bool OnActionEnd(string actionID, EventSystem current);
    }
}
