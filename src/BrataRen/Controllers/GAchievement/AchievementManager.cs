/*
 * Keeps one AchievementController per achievement chain and keeps the saved player achievement
 * list in step with those controllers. Initialize fetches the DataProvider, builds controllers
 * from the saved entries and the achievement definitions, then subscribes to world changes.
 * Gameplay code calls Update with a type and world to advance progress; whenever a controller
 * reports a change, UpdatePlayerData rewrites the saved list and raises the can-claim event. Claim
 * pays a reward scaled by the active world's currency rate, replaces finished controllers with
 * their successors, and raises the claim event. One shared instance is held in Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entitas;
using Game.Scripts.Data.GAchievement;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Components;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.CityMerge.Data;
using UnityEngine;

namespace Game.Scripts.Controllers.GAchievement
{
    public sealed class AchievementManager : IInitializeSystem
    {
        /// <summary>
        /// GetAchievement returns the first controller whose type and world match, so the order of
        /// this list decides which controller receives progress when two controllers share a type
        /// and world.
        /// </summary>
        public List<AchievementController> Controllers;
        /// <summary>
        /// Indexed by (int)WorldType in GetRawCurrencyPerSecond.
        /// </summary>
        private readonly World[] _worlds;
        private DataProvider _dataProvider;

        private AchievementManager(World[] worlds)
        {
            _worlds = worlds;
        }

        public event AchievementClaimEvent AchievementClaimEvent;
        public event CanClaimAchievement CanClaimAchievement;

        public static AchievementManager Instance { get; set; }

        /// <summary>
        /// If Instance is already set it is returned unchanged, so the worlds argument of any later
        /// call is ignored.
        /// </summary>
        public static AchievementManager CreateAchievementManager(World[] worlds)
        {
            return Instance ?? (Instance = new AchievementManager(worlds));
        }

        /// <summary>
        /// Restores a controller for each saved entry whose Id matches a definition; saved entries
        /// with unknown Ids are skipped. It then adds the chain roots and prunes ancestors, falls
        /// back to fresh roots, derives progress from world data, and saves.
        /// </summary>
        private void CreateControllers()
        {
            Controllers = new List<AchievementController>();
            var achievements = _dataProvider
                .GetSingleData<AchievementList>(DataProvider.ACHIEVEMENTS_PATH)
                .Achievements;

            var playerDataList = _dataProvider
                                    .GetSingleData<PlayerData>("Data/defaultPlayerData").Achievements;
            foreach (var playerData in playerDataList)
            {
                var achievement = achievements.Find(a => a.Id == playerData.Id);
                if (achievement == null)
                {
                    continue;
                }
                Controllers.Add(new AchievementController(
                    achievement,
                    playerData.Value,
                    playerData.State));
            }

            // Adds chain roots that have no saved controller, then drops controllers made obsolete
            // by an active descendant.
            AddMissingControllers(achievements);

            // When nothing was restored or added, the list is rebuilt from the root achievements,
            // each Active with zero progress.
            if (Controllers.Count == 0)
            {
                Controllers.Clear();
                Debug.Log("Achievement Controller");
                foreach (var achievement in achievements)
                {
                    // A prerequisite of 0 or -1 marks an achievement as the first of its chain.
                    if (achievement.Prerequisites.Any(p => p == 0 || p == -1))
                    {
                        Controllers.Add(new AchievementController(achievement, 0d, AchievementState.Active));
                    }
                }
            }

            // Progress earned before these controllers existed (experience, owned or discovered
            // buildings) is credited before the list is persisted.
            CheckForCompletedAchievements();
            _dataProvider.PersistPlayerData();
        }

        /// <summary>
        /// After adding missing roots, walks back from each Active controller along its first
        /// prerequisite. Any controller found on that path is removed, so each chain keeps only its
        /// active link. Example: a root with id 1 and a saved Active id 2 whose Prerequisites[0] is
        /// 1 leaves only the controller for 2.
        /// </summary>
        private void AddMissingControllers(List<Achievement> achievements)
        {
            foreach (var achievement in achievements)
            {
                if (achievement.Prerequisites.Any(p => p == 0 || p == -1))
                {
                    var alreadyExist = Controllers
                        .Any(controller => controller.Achievement.Id == achievement.Id);

                    if (!alreadyExist)
                    {
                        Controllers.Add(new AchievementController(achievement, 0d, AchievementState.Active));
                    }
                }
            }

            // Removals are collected first, because removing from Controllers while the foreach
            // enumerates it would throw InvalidOperationException.
            var removeList = new List<AchievementController>();
            foreach (var controller in Controllers)
            {
                if (controller.State == AchievementState.Active)
                {
                    // Only the first prerequisite is followed, so each active achievement is
                    // expected to have at least one entry in Prerequisites.
                    CancelAncestorControllers(controller.Achievement.Prerequisites[0], removeList);
                }
            }

            foreach (var controller in removeList)
            {
                Controllers.Remove(controller);
            }
        }

        /// <summary>
        /// Recursion stops at the first id that has no controller. Removed ancestors are only
        /// recorded here; the caller deletes them.
        /// </summary>
        private void CancelAncestorControllers(int id, List<AchievementController> removeList)
        {
            AchievementController cancel = Controllers.FirstOrDefault(a => a.Achievement.Id == id);
            if (cancel != null)
            {
                removeList.Add(cancel);
                CancelAncestorControllers(cancel.Achievement.Prerequisites[0], removeList);
            }
        }

        /// <summary>
        /// For each Active controller, recomputes progress from saved player data and passes Update
        /// only the part not yet counted in the controller's Value. Update targets the first
        /// controller with the same type and world.
        /// </summary>
        private void CheckForCompletedAchievements()
        {
            var playerdata = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            foreach (var controller in Controllers)
            {
                if (controller.State == AchievementState.Active)
                {
                    switch (controller.Achievement.Type)
                    {
                        case AchievementType.Experience:
                            // Example: world experience 120 with Value 100 calls Update with 20. A
                            // Value above the experience is clamped to 0.
                            var dExperience = playerdata.NewWorldData[((int)controller.Achievement.World)].Exp;
                            dExperience -= (int) controller.Value;
                            dExperience = dExperience < 0 ? 0 : dExperience;
                            Update(controller.Achievement.Type, controller.Achievement.World, dExperience, "NOT NATIVE");
                            break;
                        case AchievementType.Having:
                            // Update is called with 1 once per building whose id is
                            // "residential_39", so two such buildings give two calls.
                            foreach (var build in playerdata.NewWorldData[((int) controller.Achievement.World)].Buildings)
                            {
                                if(build.BuildingId == "residential_39")
                                {
                                    Update(controller.Achievement.Type, controller.Achievement.World, 1, "NOT NATIVE");
                                }
                            }
                            break;
                        case AchievementType.Discover:
                            var dDiscover = 0;
                            // Buildings are assigned to worlds by id substring: "sunset" counts
                            // for Second, "winter" for Third, and ids with neither count for
                            // First.
                            foreach (var building in playerdata.unlockedBuildingIds)
                            {
                                if (controller.Achievement.World == WorldType.Second &&
                                    building.ToLower().Contains("sunset"))
                                {
                                    dDiscover++;
                                }
                                else if (controller.Achievement.World == WorldType.First &&
                                         !building.ToLower().Contains("sunset") &&
                                         !building.ToLower().Contains("winter"))
                                {
                                    dDiscover++;
                                }
                                else if (controller.Achievement.World == WorldType.Third &&
                                         building.ToLower().Contains("winter"))
                                {
                                    dDiscover++;
                                }
                            }
                            dDiscover -= (int) controller.Value;
                            dDiscover = dDiscover < 0 ? 0 : dDiscover;
                            Update(controller.Achievement.Type, controller.Achievement.World, dDiscover, "NOT NATIVE");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sums per-minute output over generator buildings that are not crates, using amount
        /// divided by period times 60. For example, 10 every 5 seconds gives 120 per minute and 2
        /// per second. Output is halved while a party house is having fun and doubled while a
        /// frozen house is frozen.
        /// </summary>
        public double GetRawCurrencyPerSecond(WorldType worldType)
        {
            var world = _worlds[(int)worldType];
            double currentCurrencyPerMinute = 0;
            foreach (var entity in world.GetAllBuildingEntities())
            {
                if (!entity.hasCrate && entity.hasSoftCurrencyGenerator)
                {
                    double currentProduction = SoftCurrencyGenFactory.Instance.GetSoftCurrencyGen(entity, entity.world.WorldType) / entity.softCurrencyGenerator.softCurrencyGenPeriod * 60;
                    if (entity.hasPartyHouse && entity.partyHouse.HavingFun)
                    {
                        currentProduction /= 2;
                    }
                    if (entity.hasFrozenHouse && entity.frozenHouse.State == FrozenHouseState.Frozen)
                    {
                        currentProduction *= 2;
                    }
                    currentCurrencyPerMinute += currentProduction;
                }
            }
            // When the Second world produces nothing, 32 per minute is used instead, so rewards
            // scaled by this rate there are not zero.
            if (worldType == WorldType.Second && currentCurrencyPerMinute == 0)
            {
                currentCurrencyPerMinute = 32;
            }
            return currentCurrencyPerMinute/60;
        }

        /// <summary>
        /// Logs the value, description and state of every controller, whatever its state.
        /// </summary>
        private void PrintActiveAchivements()
        {
            foreach (var controller in Controllers)
            {
                Debug.Log("----&&" + controller.Value + " " + controller.Achievement.Description + " " + controller.State);
            }
        }

        /// <summary>
        /// Progress goes to the first controller matching the type and world; a pair with no
        /// controller does nothing. Only when Process returns true is the saved list rewritten and
        /// the can-claim event raised.
        /// </summary>
        public void Update(AchievementType achievementType, WorldType worldType, double value = 1, string native = "native")
        {
            var achievement = GetAchievement(achievementType, worldType);
            if (achievement != null)
            {
                var updated = achievement.Process(value);
                if (updated)
                {
                    UpdatePlayerData();
                }
            }
        }

        public AchievementController GetAchievement(AchievementType achievementType, WorldType worldType)
        {
            return Controllers
                .FirstOrDefault(achievementController => achievementController.Achievement.Type == achievementType && achievementController.Achievement.World == worldType);
        }

        /// <summary>
        /// Returns {0, 0} when no controller has the id; otherwise returns that controller's
        /// GetProgress result.
        /// </summary>
        public double[] GetAchievementProgress(int id)
        {
            double[] progress = new double[2] { 0, 0 };
            foreach (var controller in Controllers)
            {
                if (controller.Achievement.Id == id)
                {
                    progress = controller.GetProgress();
                    break;
                }
            }

            return progress;
        }

        /// <summary>
        /// The DataProvider must be assigned before CreateControllers, which reads and saves
        /// through it.
        /// </summary>
        public void Initialize()
        {
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            CreateControllers();
            World.WorldChangeEventHandler += OnWorldChanged;
        }

        /// <summary>
        /// Re-raises the can-claim event, because the tip only counts claimable achievements of the
        /// active world.
        /// </summary>
        private void OnWorldChanged(WorldType oldtype)
        {
            UpdatePlayerData();
        }

        /// <summary>
        /// Acts only on a controller in the Claim state. The reward is Reward times the active
        /// world's per-second rate: Reward 60 at 2 per second adds 120. It is credited to the
        /// active world even if the achievement belongs to another world.
        /// </summary>
        public void Claim(AchievementType achievementType, WorldType worldType)
        {
            var achievement = GetAchievement(achievementType, worldType);
            if (achievement != null && achievement.State == AchievementState.Claim)
            {
                AudioController.Inst.PlayEffect("AchievementClaim", false);
                achievement.NextState();
                double reward = achievement.Achievement.Reward * GetRawCurrencyPerSecond(World.ActiveWorld);
                _dataProvider.SetPlayerSoftCurrency(_dataProvider.GetPlayerSoftCurrency(World.ActiveWorld) + reward, World.ActiveWorld);
                // Successors must exist before CheckForCompletedAchievements runs, so progress
                // already earned is credited to them.
                UpdateControllers();
                CheckForCompletedAchievements();
                OnAchievementClaimEvent(achievement.Achievement, reward);
                _dataProvider.PersistPlayerData();
            }
        }

        /// <summary>
        /// Each Done controller is followed by every definition that lists it as a prerequisite. A
        /// successor of the same type replaces it in place and keeps its Value, so cumulative
        /// counts continue. A successor of a different type is appended with zero progress. An
        /// index loop is used because the list grows during iteration.
        /// </summary>
        private void UpdateControllers()
        {
            var achievements = _dataProvider
                .GetSingleData<AchievementList>(DataProvider.ACHIEVEMENTS_PATH)
                .Achievements;

            for (int i = 0; i < Controllers.Count; i++)
            {
                var controller = Controllers[i];
                if (controller.State == AchievementState.Done)
                {
                    foreach (var achievement in achievements)
                    {
                        if (achievement.Prerequisites.Contains(controller.Achievement.Id))
                        {
                            if (achievement.Type == controller.Achievement.Type)
                            {
                                Controllers[i] = new AchievementController(achievement, Controllers[i].Value, AchievementState.Active);
                            }
                            else
                            {
                                Controllers.Add(new AchievementController(achievement, 0d, AchievementState.Active));
                            }
                        }
                    }
                }
            }

            UpdatePlayerData();
        }

        /// <summary>
        /// Rebuilds the saved achievement list from scratch, hooks each entry to PlayerData's
        /// change handler, and persists it. The tip flag is true when any controller in the Claim
        /// state belongs to the active world.
        /// </summary>
        public void UpdatePlayerData()
        {
            var hasTip = false;
            var playerdatalist = _dataProvider
                .GetSingleData<PlayerData>("Data/defaultPlayerData").Achievements;
            playerdatalist.Clear();

            foreach (var controller in Controllers)
            {
                var playerdata = new PlayerAchievementData
                {
                    Id = controller.Achievement.Id,
                    Value = controller.Value,
                    State = controller.State
                };
                playerdata.PropertyChanged += _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").ProperyChanged;
                playerdatalist.Add(playerdata);
                if (controller.State == AchievementState.Claim &&
                    controller.Achievement.World == World.ActiveWorld)
                {
                    hasTip = true;
                }
            }

            _dataProvider.PersistPlayerData();

            OnCanClaimAchievement(hasTip);
        }

        private void OnAchievementClaimEvent(Achievement achievement, double achievementReward)
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a null invocation.
            var handler = AchievementClaimEvent;
            if (handler != null) handler(achievement, achievementReward);
        }

        private void OnCanClaimAchievement(bool canClaim)
        {
            var handler = CanClaimAchievement;
            if (handler != null) { handler(canClaim); }
        }
    }
}
