/*
 * Controls the prestige accept popup, where both the close and accept buttons just close the view.
 * When it appears, it writes the prestige state, a badge-earned text and a production-boost text
 * with the old and new bonus percentages into the game data context.
 */
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Logging;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.Logger;
using BrataRen.Framework.UI;

using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Scripts.Controllers.UI.Panels
{
    public class PrestigeAcceptController : IUIController
    {
        private readonly GameDataContext _gameDataContext;
        private readonly DataProvider _dataProvider;
        private readonly UINavigationController _navigationController;
        private readonly PrestigeAcceptView _prestigeAcceptView;


        public PrestigeAcceptController(GameDataContext gameDataContext, DataProvider dataProvider,
            UINavigationController navigationController)
        {
            _gameDataContext = gameDataContext;
            _dataProvider = dataProvider;
            _navigationController = navigationController;

            _prestigeAcceptView = navigationController.GetRegisteredView<PrestigeAcceptView>("prestige_accept_panel");
            navigationController.RegisterController(this, "prestige_accept_panel");
			_prestigeAcceptView.BindOnCloseButton(OnClose);
            _prestigeAcceptView.BindOnAcceptButton(OnClose);
        }

        private void OnClose()
        {
            _navigationController.CloseView(_prestigeAcceptView.viewId, false);
        }

        /// <summary>
        /// Fetched again on every access, so each use reads the current player data.
        /// </summary>
        private PlayerData PlayerData => _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");

        public void OnViewAppear()
        {
            var newValue = PlayerData.NewWorldData[(int)WorldType.First].PrestigeBonus;
            var oldValue = PlayerData.NewWorldData[(int)WorldType.First].OldPrestigeBonus;
            // Only the fractional part is kept, as a percentage: a bonus of 1.25 gives 125, then
            // 25, which the text shows as "25.00%".
            newValue *= 100;
            newValue %= 100;
            oldValue *= 100;
            oldValue %= 100;
            
            // This value is both stored as the badge id and written into the badge-earned text.
            int state = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").NewWorldData[0].PrestigeState;
            _gameDataContext.SetValue("ui.popup.prestige.badgeid.info", state);
            string infoText = $"<color=#98229B>Recreate Badge Level {state}</color>\nearned!";
            _gameDataContext.SetValue("ui.popup.prestige.infotext_accept", infoText);
            infoText = $"<color=#98229B>Production Boosted!</color>\n{oldValue:0.00}% -> {newValue:0.00}%";
            _gameDataContext.SetValue("ui.popup.prestige.infotext_accept_2", infoText);
        }

        public void OnViewDisappear()
        {
        }
    }
}
