/*
 * Lists the two camera rotation actions, one per direction, as plain enum values.
 */
namespace BrataRen.CityMerge.Controls
{
    public enum ActionType
    {
        RotateCameraLeft,
        RotateCameraRight
    }
}
