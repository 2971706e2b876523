/*
 * Shows the winter chest popup when a new chest state is reached, and keeps the top-bar winter
 * badge values in the game data context. The constructor binds close and runs Init, which
 * publishes the last claimed chest state and its badge count for each of three worlds. On
 * appearance, the current chest state picks the prize row, image, texts, coin and bucks amounts
 * and ribbon colour. On disappearance, the badge for that state is stored, and a bronze, silver or
 * gold chest in the active world sets the matching bonus switch and shows the bonus button.
 */
using System;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Data;
using BrataRen.Framework.Logger;
using BrataRen.Framework.UI;
using BrataRen.CityMerge.Controllers;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Scripts.Controllers.UI.Panels
{
    public class NewWinterChestController : IUIController
    {
        private readonly UINavigationController _navigationController;
        private readonly GameDataContext _gameDataContext;
        private readonly NewWinterChestPanel _newWinterChestPanel;
        private readonly DataProvider _dataProvider;

        /// <summary>
        /// Three entries per chest state, read by SetRibbonColor as red, green and blue. The nine
        /// entries cover states whose integer values are 0, 1 and 2.
        /// </summary>
        private readonly int[] _colors = new int[] {150, 77, 18, 158, 158, 158, 255, 255, 89 };

        public NewWinterChestController(UINavigationController navigationController, GameDataContext gameDataContext)
        {
            _gameDataContext = gameDataContext;
            _navigationController = navigationController;
            _newWinterChestPanel = navigationController.GetRegisteredView<NewWinterChestPanel>("new_winter_chest_info_panel");
            navigationController.RegisterController(this, "new_winter_chest_info_panel");
			_newWinterChestPanel.BindOnCloseButton(OnPanelClose);
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
             Init();
        }

        private void Init()
        {
            PlayerData playerData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            WinterChestData winterChestData = playerData.WinterChestData;
            // Worlds are taken as the integer values 0 to 2. The state key includes the world
            // name, but the count key includes only the state name, so worlds with the same last
            // state write the same count key. Every value is stored under WorldType.First.
            for (int index = 0; index < 3; index ++)
            {
                WorldType currentWorld = (WorldType)index;
                
                string lastStateKey = "ui.topbar.winter.badge.state." + currentWorld;
                WinterChestState lastState = winterChestData.GetLastClaimedChestState(currentWorld);
                _gameDataContext.SetValue(lastStateKey, lastState, WorldType.First);
                
                string lastCountKey = "ui.topbar.winter.badge.count." + lastState;
                _gameDataContext.SetValue(lastCountKey, playerData.WinterBadgeData.GetWinterBadgeCount(lastState), WorldType.First);
            }
        }

        private void OnPanelClose()
        {
            _navigationController.CloseView(_newWinterChestPanel.viewId, false);
        }

        public void OnViewAppear()
        {
            WinterChestData winterChestData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").WinterChestData;
            var winterPrizeDatas = _dataProvider.GetSingleData<WinterPrizeDataList>("Data/Buildings/winterPrizeData").WinterPrizeData;
            // Prize rows are indexed by the state's integer value, so the list order must follow
            // the enum order.
            var data = winterPrizeDatas[(int)winterChestData.State];
            _gameDataContext.SetNewWinterChestImage(winterChestData.State);
            
            AudioController.Inst.PlayEffect("prizeAchieved");

            // After ToUpper, a Gold state gives "GOLD PRIZE\nREACHED!".
            var chestText = winterChestData.State + " PRIZE\nREACHED!";
            _gameDataContext.SetValue("ui.popup.winterchest.chest_text", chestText.ToUpper(), WorldType.First);
            _gameDataContext.SetValue("ui.popup.winterchest.new_chest_badge", "Winterland " + winterChestData.State, WorldType.First);
            _gameDataContext.SetValue("ui.popup.winterchest.new_chest_badge.state", winterChestData.State, WorldType.First);
            
            var prize = data.CoinPrizeSec;
            // Coins use the first world's raw income per second and bucks use the second world's,
            // each multiplied by the prize seconds. For example, 2.5 per second and 40 seconds
            // display as "100".
            var amount = AchievementManager.Instance.GetRawCurrencyPerSecond(WorldType.First) * prize;
            _gameDataContext.SetValue("ui.popup.winterchest.new_chest_coin", amount.ToString("0.##"), WorldType.First);
            
            prize = data.BucksPrizeSec;
            amount = AchievementManager.Instance.GetRawCurrencyPerSecond(WorldType.Second) * prize;
            _gameDataContext.SetValue("ui.popup.winterchest.new_chest_bucks", amount.ToString("0.##"), WorldType.First);

            EventRewardTracker.SendEvent(EventRewardStepType.Unlock, winterChestData.State);

            SetRibbonColor(winterChestData.State);
        }

        private void SetRibbonColor(WinterChestState state)
        {
            // State 1 reads entries 3, 4 and 5; alpha is always 255.
            int i = (int) state * 3;
            int r = _colors[i++];
            int g = _colors[i++];
            int b = _colors[i];
            _newWinterChestPanel.Ribbon.color = new Color32((byte)r, (byte)g, (byte)b, 255);
        }

        public void OnViewDisappear()
        {
            PlayerData playerData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            WinterChestData winterChestData = playerData.WinterChestData;
            
            playerData.WinterBadgeData.SetWinterBadge(winterChestData.State);

            // The badge uses the state shown in the popup, but the bonus uses the active world's
            // state, read after the badge is set. Any state other than bronze, silver or gold
            // leaves winterChest null and changes nothing.
            WinterChestState newState = playerData.WinterChestData.GetChestState(World.ActiveWorld);
            string winterChest = null;
            switch (newState)
            {
                case WinterChestState.Bronze:
                    winterChest = "bronzeChestBonus";
                    break;
                case WinterChestState.Silver:
                    winterChest = "silverChestBonus";
                    break;
                case WinterChestState.Gold:
                    winterChest = "goldChestBonus";
                    break;
            }
            if (winterChest != null)
            {
                _gameDataContext.SetWinterChestBonusSwitchState(winterChest);
                _gameDataContext.SetWinterChestBonusButton(true);
            }
        }
    }
}
