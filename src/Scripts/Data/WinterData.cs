using System.Collections.Generic;
using BrataRen.CityMerge.WorldArea;
using Game.Scripts.Controllers.UI.Panels;
using UnityEngine;

namespace BrataRen.CityMerge.Data
{
    /// <summary>Winter chest reached (State) and, per world, whether the bonus of each chest tier is ready or claimed.</summary>
    public class WinterChestData : PlayerDataNode
    {
        /// <summary>
        /// Slots per world in Claims; Index steps through the array by this count.
        /// </summary>
        private const int TierCount = 3;

        [SerializeField] private WinterChestState state = WinterChestState.None;

        /// <summary>Claim state per world and tier, at index world * 3 + tier.</summary>
        public ClaimState[] Claims = new ClaimState[TierCount * (int)WorldType.NumOfWorlds];

        public WinterChestState State { get { return state; } set { Set(ref state, value, "State"); } }

        public void Init() {
            State = WinterChestState.None;
            Claims = new ClaimState[TierCount * (int)WorldType.NumOfWorlds];
            // Replacing the array does not go through Set, so the change is raised by name here,
            // as in SetClaim.
            OnPropertyChanged("Claims");
        }

        public void SetClaim(WinterChestState chestState, WorldType worldType, ClaimState claimState) {
            // None has no slot, so it is ignored rather than used as an index.
            if (chestState == WinterChestState.None) {
                return;
            }
            Claims[Index(chestState, worldType)] = claimState;
            OnPropertyChanged("Claims");
        }

        /// <summary>Marks the bonus of that tier as taken in that world.</summary>
        public void Claim(WinterChestState chestState, WorldType worldType) {
            // Only Ready moves to Claimed. A slot that was never made Ready, or is already
            // Claimed, is left as it is.
            if (chestState != WinterChestState.None && Claims[Index(chestState, worldType)] == ClaimState.Ready) {
                SetClaim(chestState, worldType, ClaimState.Claimed);
            }
        }

        /// <summary>The lowest tier whose bonus is still to be claimed in that world, or None.</summary>
        public WinterChestState GetChestState(WorldType worldType) {
            // Walks upward, so if Bronze and Gold are both Ready this returns Bronze.
            for (var tier = WinterChestState.Bronze; tier <= WinterChestState.Gold; tier++) {
                if (Claims[Index(tier, worldType)] == ClaimState.Ready) {
                    return tier;
                }
            }
            return WinterChestState.None;
        }

        /// <summary>The highest tier whose bonus was claimed in that world, or None.</summary>
        public WinterChestState GetLastClaimedChestState(WorldType worldType) {
            // Walks downward, so the highest Claimed tier wins even while lower tiers are still
            // Ready.
            for (var tier = WinterChestState.Gold; tier >= WinterChestState.Bronze; tier--) {
                if (Claims[Index(tier, worldType)] == ClaimState.Claimed) {
                    return tier;
                }
            }
            return WinterChestState.None;
        }

        /// <summary>
        /// World-major layout: world 2 with a tier value of 1 gives 2 * 3 + 1 = 7.
        /// </summary>
        private static int Index(WinterChestState chestState, WorldType worldType) {
            return (int)worldType * TierCount + (int)chestState;
        }
    }

    /// <summary>How many times each winter chest tier was reached.</summary>
    public class WinterBadgeData : PlayerDataNode
    {
        public int[] BadgeCounts = new int[3];

        public int GetWinterBadgeCount(WinterChestState chestState) {
            // None counts as zero and is never used as an index.
            return chestState == WinterChestState.None ? 0 : BadgeCounts[(int)chestState];
        }

        public void SetWinterBadge(WinterChestState chestState) {
            if (chestState == WinterChestState.None) {
                return;
            }
            // Counts only ever go up; this class has nothing that lowers or resets them.
            BadgeCounts[(int)chestState]++;
            OnPropertyChanged("BadgeCounts");
        }
    }

    /// <summary>The winter event window (EventEndTime in unix seconds) and the popups already seen.</summary>
    public class WinterEventData : PlayerDataNode
    {
        [SerializeField] private long eventEndTime;
        [SerializeField] private bool hasSeenStartPopup;
        [SerializeField] private bool hasSeenEndPopup;

        public long EventEndTime { get { return eventEndTime; } set { Set(ref eventEndTime, value, "EventEndTime"); } }
        public bool HasSeenStartPopup { get { return hasSeenStartPopup; } set { Set(ref hasSeenStartPopup, value, "HasSeenStartPopup"); } }
        public bool HasSeenEndPopup { get { return hasSeenEndPopup; } set { Set(ref hasSeenEndPopup, value, "HasSeenEndPopup"); } }
    }

    /// <summary>One winter chest tier: coins needed (Limit), span of its progress bar (Range), prize in seconds of production.</summary>
    public class WinterPrizeData
    {
        public double Limit;
        public double Range;
        public int CoinPrizeSec;
        public int BucksPrizeSec;
    }

    public class WinterPrizeDataList
    {
        public List<WinterPrizeData> WinterPrizeData;
    }
}
