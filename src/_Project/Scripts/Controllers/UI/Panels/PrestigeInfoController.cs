/*
 * Fills the prestige info popup each time it is shown. It reads the first world's prestige bonus
 * and badge level from player data and publishes the badge id and two formatted texts under fixed
 * keys. It then increments the prestige tutorial counter, stops the badge button animation and
 * saves player data. Close and accept both just close the popup.
 */
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.UI;

namespace Game.Scripts.Controllers.UI.Panels
{
	public class PrestigeInfoController : IUIController
	{
		readonly GameDataContext _gameDataContext;
		readonly DataProvider _dataProvider;
		readonly UINavigationController _navigationController;
		readonly PrestigeAcceptView _prestigeAcceptView;
		
		public PrestigeInfoController(
			GameDataContext gameDataContext,
			DataProvider dataProvider,
			UINavigationController navigationController)
		{
			_gameDataContext = gameDataContext;
			_dataProvider = dataProvider;
			_navigationController = navigationController;

			_prestigeAcceptView = navigationController.GetRegisteredView<PrestigeAcceptView>("prestige_info_panel");
			navigationController.RegisterController(this, "prestige_info_panel");
			
			_prestigeAcceptView.BindOnCloseButton(OnClose);
			_prestigeAcceptView.BindOnAcceptButton(OnClose);
		}

		void OnClose()
		{
			_navigationController.CloseView(_prestigeAcceptView.viewId, animated: false);
		}
		
		PlayerData PlayerData {
			get { return _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData"); }
		}

		public void OnViewAppear()
		{
			double prestigeBonus = PlayerData.NewWorldData[0].PrestigeBonus;
			// Scaling by 100 and then taking modulo 100 gives the shown figure: 0.125 becomes 12.5
			// and prints as 12.50, while 1.5 becomes 150, then 50.
			prestigeBonus *= 100;
			
			prestigeBonus %= 100;
			
			int prestigeBadgeLevel = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").NewWorldData[0].PrestigeState;
			_gameDataContext.SetValue("ui.popup.prestige.badgeid.info", prestigeBadgeLevel, WorldType.First);

			string infoText = string.Format("You have <color=#98229B>Recreate Badge\nLevel {0}</color>", prestigeBadgeLevel);
			
			_gameDataContext.SetValue("ui.popup.prestige.infotext_accept", infoText, WorldType.First);
			
			infoText = string.Format("<color=#98229B>Current Production\nBoost\n+  {0:0.00}%</color>", prestigeBonus);

			_gameDataContext.SetValue("ui.popup.prestige.infotext_accept_2", infoText, WorldType.First);

			// The counter is incremented on every appearance, and the change is saved by
			// PersistPlayerData below.
			_dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").PrestigeTutorial++;
			
			_gameDataContext.UpdatePrestigeBadgeButtonAnimation(false);
			
			_dataProvider.PersistPlayerData();
		}

		public void OnViewDisappear()
		{
			
		}
	}


}
