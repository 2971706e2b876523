/*
 * Two enums of offer states; Normal is another name for StarterPack, so both share the value 0 and
 * None alone is -1.
 */
namespace Game.Scripts.Controllers
{
    public enum StarterPackState
    {
        None = -1,
        StarterPack = 0,
        Normal = StarterPack,
        CoolDown = 1,
        LastChance = 2,
        LastChanceCooldown = 3
    }

    public enum PackState
    {
        City,
        Mayor,
        Starter
    }
}
