/*
 * Achievement kinds, nine values from Buy (0) to UnboxMystery (8).
 */
namespace Game.Scripts.Data.GAchievement
{
    public enum AchievementType
    {
        Buy,
        Discover,
        Experience,
        Having,
        Merge,
        Move,
        Tap,
        UnboxCrate,
        UnboxMystery
    }
}
