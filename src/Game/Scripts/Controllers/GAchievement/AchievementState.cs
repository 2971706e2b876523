/*
 * Achievement stages; InProgress aliases Active (0), then Claim is 1, Done 2.
 */
namespace Game.Scripts.Controllers.GAchievement
{
    public enum AchievementState
    {
        Active,
        InProgress = Active,
        Claim,
        Done
    }
}
