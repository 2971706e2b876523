using Game.Scripts.Data.GAchievement;

namespace Game.Scripts.Controllers.GAchievement
{
    /// Raised by AchievementManager when an achievement is claimed, with the currency it paid.
    public delegate void AchievementClaimEvent(Achievement achievement, double reward);

    /// Raised by AchievementManager with whether any achievement is ready to claim.
    public delegate void CanClaimAchievement(bool canClaim);
}
