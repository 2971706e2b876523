/*
 * Tracks one achievement's running value and state: Process adds amounts only while the state is
 * InProgress, caps the total at the target and then advances the state via NextState. A
 * prerequisite list containing -1 marks the achievement hidden, which blocks every state change.
 */
using Game.Scripts.Data.GAchievement;
using System.Linq;

namespace Game.Scripts.Controllers.GAchievement
{
    public sealed class AchievementController
    {
        public AchievementController(Achievement achievement, double value, AchievementState state)
        {
            Achievement = achievement;
            Value = value;
            State = state;
        }

        public Achievement Achievement { get; private set; }
        public AchievementState State { get; private set; }
        public double Value { get; private set; }

        public bool Process(double value)
        {
            if (State == AchievementState.InProgress)
            {
                Value = Value + value;
                // Example: target 10, value 8, adding 5 gives 13, stored as 10; if hidden, the
                // state stays InProgress and later calls keep capping.
                if (Value >= Achievement.Target)
                {
                    Value = Achievement.Target;

                    NextState();
                }

                return true;
            }

            return false;
        }

        public double[] GetProgress()
        {
            // Returns the pair as [current value, target].
            return new double[] { Value, Achievement.Target };
        }

        public bool NextState()
        {
            if ((State != AchievementState.Done) && (IsHidden() == false))
            {
                // Steps to the next enum value; Done is never passed.
                State = State + 1;

                return true;
            }

            return false;
        }

        public bool IsHidden()
        {
            return Achievement.Prerequisites.Contains(-1);
        }
    }
}
