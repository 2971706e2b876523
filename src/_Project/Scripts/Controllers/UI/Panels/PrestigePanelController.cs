/*
 * Drives the prestige panel, which resets progress in return for a permanent production bonus. The
 * constructor registers the controller with navigation, binds the panel's buttons and subscribes
 * to level changes, which enable the prestige button once the first or second world reaches
 * MaxLevel. The do-it button closes the panel and opens a confirmation popup whose confirm action
 * runs OnDoIt. OnDoIt clears buildings, player data and grids in the first three worlds, returns
 * to the first world and shows the accept panel. OnViewAppear fills the panel text with the bonus
 * percentage and next badge id.
 */
using System.Linq;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using UnityEngine;

namespace Game.Scripts.Controllers.UI.Panels
{
	public class PrestigePanelController : IUIController
	{
		/// <summary>
		/// Level threshold checked in OnLevelChanged; being static and writable, changing it
		/// affects every instance.
		/// </summary>
		public static int MaxLevel = 20;
		
		readonly GameDataContext _gameDataContext;
		readonly UINavigationController _navigationController;
		readonly DataProvider _dataProvider;
		readonly World[] _worlds;
		readonly PrestigePanelView _prestigePanelView;

		
		public PrestigePanelController(
			GameDataContext gameDataContext,
			UINavigationController navigationController,
			DataProvider dataProvider,
			World[] worlds)
		{
			_gameDataContext = gameDataContext;
			_navigationController = navigationController;
			_dataProvider = dataProvider;
			_worlds = worlds;

			// The view must be looked up before the buttons are bound below, since binding goes
			// through it.
			_prestigePanelView = navigationController.GetRegisteredView<PrestigePanelView>("prestige_panel");
			navigationController.RegisterController(this, "prestige_panel");
			
			
			_prestigePanelView.BindOnCloseButton(OnClose);
			_prestigePanelView.BindOnDoItButton(ShowWarningPopup);

			dataProvider.PlayerLevelChangeHandler += OnLevelChanged;
		}

		void ShowWarningPopup()
		{
			OnClose();

			// OnDoIt runs only through this popup's confirm action; the final empty action does
			// nothing.
			WarningPanelController.Instance.Show(
			                                     "YOU SURE!",
			                                     "This will reset your progress. Are you sure?",
			                                     "Recreate!",
			                                     OnDoIt,
			                                     () => { });
		}

		/// <summary>
		/// Order of the reset: buildings are removed, then per-world data is zeroed and persisted,
		/// then grids are emptied, then navigation and world buttons are reset before the accept
		/// panel and restart event.
		/// </summary>
		void OnDoIt()
		{
			OnClose();
			
			CleanBuildings();
			ClearPlayerData();
			CleanCells();
			
			GoGreenLand();
			ClearFullLandNotification();

			ShowPrestigeAcceptPanel();
			
			RestartGameTracker.SendEvent();
		}

		void ClearFullLandNotification()
		{
			_gameDataContext.SetValue("ui.ingame.notification.greenland.full", false, WorldType.First);
			_gameDataContext.SetValue("ui.ingame.notification.sunset.full", false, WorldType.First);
			_gameDataContext.SetValue("ui.ingame.notification.winter.full", false, WorldType.First);
		}

		void ShowPrestigeAcceptPanel()
		{
			_navigationController.PushView("prestige_accept_panel", animated: false);
			
			_worlds[0].MergeCityNavigationController.prestigeButton.gameObject.SetActive(false);
		}

		void GoGreenLand()
		{
			_worlds[0].MergeCityNavigationController.GoGreenLand(false);
			
			_gameDataContext.UpdateGreenlandWorldButtons(false);
			_gameDataContext.UpdateSunsetWorldButtons(false);
			_gameDataContext.UpdateWinterWorldButtons(false);
		}

		void ClearPlayerData()
		{
			int realWorldLevel = _dataProvider.GetRealPlayerLevel(WorldType.First);
			
			// Only levels above 15 add to the bonus, capped at 40 extra; level 30 gives 15, level
			// 10 gives 0, level 60 gives 40.
			realWorldLevel = Mathf.Clamp(realWorldLevel - 15, 0, 40);
			
			for(int i = 0; i < 3; i++)
			{
				PlayerData.NewWorldData[i].Currency = 0;
				PlayerData.NewWorldData[i].Exp = 0;
				
				PlayerData.NewWorldData[i].PrestigeState++;
				// Bonus compounds each prestige: with the clamped value 15 it is multiplied by
				// 1.20, with 0 by 1.05, with 40 by 1.45.
				PlayerData.NewWorldData[i].PrestigeBonus *= (1 + ((5 + realWorldLevel) * 0.01));

				// The loop index doubles as the world enum value, so entries 0 to 2 map to the
				// first three world types.
				WorldType worldType = (WorldType) i;
				
				_gameDataContext.SetCurrPlayerExperience(0, worldType);
				_gameDataContext.SetCurrPlayerSoftCurrency(0, worldType);
				
				// Called once per world with that world's incremented prestige state.
				_gameDataContext.UpdatePrestigeBadges(PlayerData.NewWorldData[i].PrestigeState);

				if(PlayerData.WinterChestData != null)
				{
					PlayerData.WinterChestData.Init();
				}
			}

			PlayerData.StarterPackData.Restart();
			
			_gameDataContext.SetValue("ui.starterpack.button.active", false, WorldType.First);
			
			PlayerData.TotalThirdWorldCurrency = 0;
			
			_dataProvider.RemoveAllPurchasedBuildings();
			_dataProvider.RemoveAllUnlockedBuildings();
			
			_dataProvider.PersistPlayerData();
			
			
			// The first world stays as is; every other world is deactivated and then re-run
			// through its activation handler with its current real level.
			foreach(World world in _worlds)
			{
				if(world.Type == WorldType.First)
				{
					continue;
				}
				
				world.IsActive = false;
				world.OnActivateHandler(0, _dataProvider.GetRealPlayerLevel(world.Type), world.Type);
			}
		}

		void CleanCells()
		{
			for(int i = 0; i < 3; i++)
			{
				World world = _worlds[i];

				world.GridController.ClearCells();
				world.GridController.UpdateSizeAndPositionInstant();

				// Only the first world stays active after its grid is cleared.
				if(i != 0)
				{
					world.IsActive = false;
				}
			}
		}

		void CleanBuildings()
		{
			for(int i = 0; i < 3; i++)
			{
				World world = _worlds[i];
				
				// The world at index 1 has a party house whose work is told to abort before its
				// entities are removed.
				if(i == 1)
				{
					world.PartyHouseController.Abort = true;
				}

				// ToArray takes a snapshot, so removing entities below does not change the
				// sequence being iterated.
				var buildingEntities = _worlds[i].GetAllEntities().ToArray();

				foreach(var buildingEntity in buildingEntities)
				{
					world.WorldManager.RemoveEntity(buildingEntity);
				}

				// All entities are removed from the world manager first, then destroyed from last
				// to first.
				for(int buildingIndex = buildingEntities.Length - 1; buildingIndex >= 0; buildingIndex--)
				{
					var entity = buildingEntities[buildingIndex];
					world.WorldManager.DestroyEntity(entity);
				}
			}
		}

		void OnClose()
		{
			_navigationController.CloseView(_prestigePanelView.viewId, animated: false);
		}

		/// <summary>
		/// Looked up from the data provider on every access rather than cached.
		/// </summary>
		PlayerData PlayerData {
			get { return _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData"); }
		}

		void OnLevelChanged(int oldlevel, int level, WorldType worldtype)
		{
			int realWorldLevel = _dataProvider.GetRealPlayerLevel(WorldType.First);
			int winterLevel = _dataProvider.GetRealPlayerLevel(WorldType.Second);
			
			// The handler ignores its arguments and rechecks both worlds, so a change in any world
			// can toggle the button.
			bool canPrestige = realWorldLevel >= MaxLevel || winterLevel >= MaxLevel;

			_gameDataContext.SetValue("ui.button.world.prestige", canPrestige, WorldType.First);

			if(canPrestige)
			{
				IPersistencyService persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();

				// The button animates only while the persisted prestigeTutorial flag is still
				// false.
				if(!persistencyService.GetBool("prestigeTutorial"))
				{
					_gameDataContext.UpdatePrestigeButtonAnimation(true);
				}
			}
		}

		public void OnViewAppear()
		{
			int realWorldLevel = _dataProvider.GetRealPlayerLevel(WorldType.First);
			
			realWorldLevel = Mathf.Clamp(realWorldLevel - 15, 0, 40);
			
			// Shows the current bonus times the next increment as a percentage: bonus 1.0 at level
			// 30 gives 1.0 × 0.20 = 0.2, then 20 after the multiply.
			double prestigeBonus = PlayerData.NewWorldData[0].PrestigeBonus * ((5 + realWorldLevel) * 0.01);
			
			prestigeBonus *= 100;
			
			// The remainder keeps the shown number below 100; a product of 270 would display as
			// 70.
			prestigeBonus %= 100;

			string infoText =
				"- Keep <color=#98229B>purchased upgrades</color>\n- Receive permanent <color=#98229B>" + prestigeBonus.ToString("#.##")
				                                                                                + "%</color>\nbonus production to <color=#98229B>All</color>\nlands\n- Receive a <color=#98229B>special badge</color>\n";
			
			_gameDataContext.SetValue("ui.popup.prestige.infotext", infoText, WorldType.First);

			int prestigeBadgeLevel = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").NewWorldData[0].PrestigeState;
			
			// The badge id shown is the one the next prestige will reach, one above the current
			// state.
			_gameDataContext.SetValue("ui.popup.prestige.badgeid.info", prestigeBadgeLevel + 1, WorldType.First);
		}

		public void OnViewDisappear()
		{
			
		}
	}
}
