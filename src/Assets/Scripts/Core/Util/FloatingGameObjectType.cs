/*
 * Three floating object kinds, numbered 0 to 2 in declared order.
 */
namespace Game.Scripts.Utils
{
    public enum FloatingGameObjectType
    {
        Coin,
        Bucks,
        PartyNote
    }
}
