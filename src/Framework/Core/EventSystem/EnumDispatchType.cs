/*
 * Chooses between a one-time dispatch and a repeating one.
 */
namespace BrataRen.Framework.Core.EventSystem
{
    public enum EnumDispatchType
    {
        ONCE,
        CONTINIOUS
    }
}
