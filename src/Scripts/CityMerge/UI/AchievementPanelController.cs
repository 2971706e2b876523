/*
 * Drives the achievement panel by building the list of achievements shown for the active world,
 * writing each item's text, reward and badge and star states into the game data context, and
 * handling claim and close clicks from the view. The constructor registers this controller under
 * "achievement_panel" and subscribes to the achievement manager's events. LoadAchievements runs
 * when the view appears, when claim availability changes and after a claim. OnAchievementClaimed
 * rebuilds the same filtered list, so that an item's Id, its position in that list, maps to the
 * same achievement.
 */
using System.Collections.Generic;
using System.Linq;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.UI;
using Game.Scripts.Data.GAchievement;
using UnityEngine;
using Game.Scripts.Controllers.GAchievement;


namespace BrataRen.CityMerge.UI
{
    public class AchievementPanelController : IUIController
    {
        private readonly DataProvider _dataProvider;
        private readonly GameDataContext _gameDataContext;

        private readonly UINavigationController _navigationController;

        private readonly AchievementPanelView _achievementPanelView;

        public AchievementPanelController(GameDataContext gameDataContext)
        {
            _gameDataContext = gameDataContext;

            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            // FindObjectOfType needs a UINavigationController in the loaded scene, and the panel
            // view must already be registered with it under "achievement_panel" for the next
            // lookup to succeed.
            _navigationController = Object.FindObjectOfType<UINavigationController>();
            _achievementPanelView =
                _navigationController.GetRegisteredView<AchievementPanelView>("achievement_panel");

            _navigationController.RegisterController(this, "achievement_panel");

            BindButtonHandlers();
        }

        private void BindButtonHandlers()
        {
            _achievementPanelView.BindCloseButtonHandler(OnCloseButtonPressed);
            _achievementPanelView.BindOnItemClickedHandler(OnAchievementClaimed);
            // Both events are subscribed before UpdatePlayerData is called, so anything raised
            // during that call reaches these handlers; no code here unsubscribes them.
            AchievementManager.Instance.CanClaimAchievement += CanClaimAchievementHandler;
            AchievementManager.Instance.AchievementClaimEvent += ClaimAchievementHandler;
            AchievementManager.Instance.UpdatePlayerData();
        }

        /// <summary>
        /// The currency label is "coin" when the active world is First and "bucks" for any other
        /// world.
        /// </summary>
        private void ClaimAchievementHandler(Achievement achievement, double achievementReward)
        {
            var analyticsManager = ServiceLocator.Instance.GetService<IAnalyticsService>();
            var eventParams = new Dictionary<string, string>()
            {
                {"achievement_id", achievement.Id.ToString()},
                {"currency", World.ActiveWorld == WorldType.First ? "coin" : "bucks"},
                {"reward", achievementReward.ToString()},
            };
            analyticsManager.TrackEvent("achievements", eventParams);
        }

        private void CanClaimAchievementHandler(bool canClaim)
        {
            _gameDataContext.UpdateAchievementUIState(canClaim);
            LoadAchievements();
        }

        /// <summary>
        /// This must build the list exactly as LoadAchievements does, because
        /// achievementItemController.Id is used as an index into it; a change to the filter in one
        /// method has to be copied to the other.
        /// </summary>
        private void OnAchievementClaimed(AchievementItemController achievementItemController)
        {
            var achievementsPlayerData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData")
                .Achievements;
            var allAchievements = _dataProvider.GetSingleData<AchievementList>(DataProvider.ACHIEVEMENTS_PATH)
                .Achievements;

            // Pairs every player entry with every catalog entry and keeps pairs with equal Id
            // whose catalog World is the active world, giving catalog achievements in player-data
            // order; a player Id with no catalog match adds nothing, and a duplicated player Id
            // adds the achievement twice.
            var achievements = achievementsPlayerData
                .SelectMany(playerAchievementData => allAchievements, (playerAchievementData, allAchievement) => new {playerAchievementData,allAchievement})
                .Where(a=>a.allAchievement.Id == a.playerAchievementData.Id && a.allAchievement.World == World.ActiveWorld).Select(a=>a.allAchievement).ToList();

            // Walking backwards lets RemoveAt drop entries without shifting those not yet checked.
            // An achievement whose Prerequisites contain -1 is removed unless the player's state
            // for it is Claim, so it is listed only while claimable.
            for (var i = achievements.Count - 1; i >= 0; i--)
            {
                var a = achievements[i];
                if (a.Prerequisites.Contains(-1))
                {
                    bool any = achievementsPlayerData.Any(playerAchievementData =>
                        playerAchievementData.Id == a.Id && playerAchievementData.State != AchievementState.Claim);

                    if (any)
                    {
                        achievements.RemoveAt(i);
                    }
                }
            }
            var achievement = achievements[achievementItemController.Id];

            var playerAchievementDataUi =
                achievementsPlayerData.FirstOrDefault(playerAchievementData => playerAchievementData.Id == achievement.Id);

            if (playerAchievementDataUi != null && achievement != null && playerAchievementDataUi.State == AchievementState.Claim)
            {
                // Claim receives the achievement's Type and the active world rather than its Id;
                // the reload then shows the new state.
                AchievementManager.Instance.Claim(achievement.Type, World.ActiveWorld);
                LoadAchievements();
            }
        }

        private void OnCloseButtonPressed()
        {
            _navigationController.CloseView(_achievementPanelView.viewId);
        }

        public void OnViewAppear()
        {
            LoadAchievements();
        }
        
        /// <summary>
        /// Writes every item's values under "achievements_item.n", where n is the position in the
        /// filtered list, always with WorldType.First whatever the active world, then loads the
        /// list into the context and starts the view's items.
        /// </summary>
        private void LoadAchievements()
        {
            const string achievementItemsPath = "achievements_item";
            var achievementsPlayerData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData")
                .Achievements;
            var allAchievements = _dataProvider.GetSingleData<AchievementList>(DataProvider.ACHIEVEMENTS_PATH)
                .Achievements;

            var achievements = achievementsPlayerData
                .SelectMany(playerAchievementData => allAchievements, (playerAchievementData, allAchievement) => new {playerAchievementData,allAchievement})
                .Where(a=>a.allAchievement.Id == a.playerAchievementData.Id && a.allAchievement.World == World.ActiveWorld).Select(a=>a.allAchievement).ToList();

            for (var i = achievements.Count - 1; i >= 0; i--)
            {
                var a = achievements[i];
                if (a.Prerequisites.Contains(-1))
                {
                    bool any = achievementsPlayerData.Any(playerAchievementData =>
                        playerAchievementData.Id == a.Id && playerAchievementData.State != AchievementState.Claim);

                    if (any)
                    {
                        achievements.RemoveAt(i);
                    }
                }
            }
            
            
            var rawCurrency =
                AchievementManager.Instance.GetRawCurrencyPerSecond(World.ActiveWorld);

            for (var ach = 0; ach < achievements.Count; ach++)
            {
                var a = achievements[ach];
                _gameDataContext.SetValue(achievementItemsPath + "." + ach + ".displayName", a.Name,WorldType.First);
                _gameDataContext.SetValue(achievementItemsPath + "." + ach + ".descriptionName", a.Description,WorldType.First);

                var achievementProg =
                    AchievementManager.Instance.GetAchievementProgress(a.Id);
                // Progress is shown as the first and second elements of the manager's array joined
                // by a slash.
                _gameDataContext.SetValue(achievementItemsPath + "." + ach + ".progress",
                    $"{achievementProg[0]}/{achievementProg[1]}",WorldType.First);

                // GetFormattedValue takes rewardedValue by ref, so the printed number is what that
                // call leaves there, with up to two decimals, followed by the suffix it returns.
                var rewardedValue = a.Reward * rawCurrency;
                var formatValue = rewardedValue;
                var formatString = Utils.GetFormattedValue(formatValue, ref rewardedValue);
                _gameDataContext.SetValue(achievementItemsPath + "." + ach + ".reward", rewardedValue.ToString("#.##") + formatString,WorldType.First);
            }

            for (var i = 0; i < achievements.Count; i++)
            {
                var achievement = achievements[i];

                var index = 0;
                var listIndex = 0;
                // listIndex ends as the size of the group sharing this achievement's Type and
                // World, and index is its 0-based position in that group's catalog order. For the
                // second of three, listIndex is 3 and index is 1.
                foreach (var allAch in allAchievements)
                {
                    if (achievement.Type == allAch.Type
                        && allAch.World == achievement.World)
                    {
                        if (allAch.Id == achievement.Id)
                        {
                            index = listIndex;
                        }
                        listIndex++;
                    }
                }

                index = index == -1 ? 0 : index;

                var currentAchievementState = achievementsPlayerData.Where(playerAchievementData =>
                        playerAchievementData.Id == achievement.Id)
                    .Select(playerAchievementData => playerAchievementData.State).FirstOrDefault();

                var badgeState = "unstarted";
                var starEmptyState = "first";

                // With that example, case 3 and index 1 give badge "first" and starEmptyState
                // "third". A group of one gives "unstarted" for its only entry, and groups larger
                // than three keep the defaults "unstarted" and "first".
                switch (listIndex)
                {
                    case 1:
                        switch (index)
                        {
                            case 0:
                                badgeState = "unstarted";
                                break;
                            default:
                                badgeState = "third";
                                break;
                        }
                        break;
                    case 2:
                        switch (index)
                        {
                            case 1:
                                badgeState = "first";
                                break;
                            case 2:
                                badgeState = "third";
                                break;
                        }
                        starEmptyState = "second";
                        break;
                    case 3:
                        switch (index)
                        {
                            case 1:
                                badgeState = "first";
                                break;
                            case 2:
                                badgeState = "second";
                                break;
                            case 3:
                                badgeState = "third";
                                break;
                        }
                        starEmptyState = "third";
                        break;
                }

                // Depends on index alone, so the first entry of any group stays "unstarted".
                var starFullState = "unstarted";
                switch (index)
                {
                    case 1:
                        starFullState = "first";
                        break;
                    case 2:
                        starFullState = "second";
                        break;
                    case 3:
                        starFullState = "third";
                        break;
                }

                // A Done achievement overrides both, showing full stars and the "fourth" badge
                // whatever its position.
                if (currentAchievementState == AchievementState.Done)
                {
                    starFullState = "third";
                    badgeState = "fourth";
                }

                _gameDataContext.SetValue(achievementItemsPath + "." + i + ".badgeState", badgeState, WorldType.First);
                _gameDataContext.SetValue(achievementItemsPath + "." + i + ".starEmptyState", starEmptyState, WorldType.First);
                _gameDataContext.SetValue(achievementItemsPath + "." + i + ".starFullState", starFullState, WorldType.First);
                _gameDataContext.SetValue(achievementItemsPath + "." + i + ".buttonState", currentAchievementState.ToString(), WorldType.First);
            }

            // The string returned for the list is stored as "achievements.items" before the view's
            // StartItems is called.
            var json = _gameDataContext.LoadObjectListIntoContext(
                achievements
                    .ConvertAll(item => (object) item),
                achievementItemsPath);
            _gameDataContext.SetValue("achievements.items", json,WorldType.First);
            _achievementPanelView.StartItems();

            // Sliders are set after a one-second delay; the loop skips achievements outside the
            // active world and any index past the view's current item count, so a shorter item
            // list is tolerated.
            LeanTween.delayedCall(1, () =>
            {
                for (var i = 0; i < achievements.Count; i++)
                {
                    var ach = achievements[i];

                    if (ach.World != World.ActiveWorld)
                    {
                        continue;
                    }

                    var achievementProg =
                        AchievementManager.Instance.GetAchievementProgress(ach.Id);

                    var listLength = _achievementPanelView.achievementItems.Count;
                    if (i < listLength)
                    {
                        var item = _achievementPanelView.achievementItems[i];
                        var progValue = (float) (achievementProg[0] / achievementProg[1]);
                        item.ProgressSlider.value = progValue;
                    }
                }
            });
        }

        public void OnViewDisappear()
        {
        }
    }
}
