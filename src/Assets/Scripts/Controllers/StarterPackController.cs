/*
 * Runs a timed cycle for the starter pack offer, stored in PlayerData.StarterPackData.
 * CreateStarterpackController builds one shared instance, and Initialize loads player data and
 * restores the saved deadline. Execute, called each tick, either pushes the remaining time to
 * GameDataContext or advances the state once the deadline passes. NextState sets a new deadline,
 * runs the state's handler and persists player data, so Initialize must run before Execute, Start
 * or NextState.
 */
using System;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using UnityEngine;

namespace Game.Scripts.Controllers
{
	public class StarterPackController : Entitas.IInitializeSystem, Entitas.IExecuteSystem, IPauseListener
	{
		private const string QuitTimeKey = "quit_time";

		private readonly GameDataContext _gameDataContext;

		private readonly DataProvider _dataProvider;
		
		private readonly MergeCityNavigationController _navigationController;
		
		private bool _isActive;

		private PlayerData _playerData;

		private static StarterPackController _instance;

		private DateTime _endTime;
		
		/// <summary>
		/// Hours per state, indexed by the state's integer value after NextState changes it, so
		/// every state gets a 24-hour window.
		/// </summary>
		private readonly int[] _durations = new int[4] {24,24,24,24};

		/// <summary>
		/// Last time Execute performed its timer check.
		/// Used to throttle how often the check is made (it needs to be fairly accurate but doesn't really
		/// need to run each tick).
		/// </summary>
		private long _lastExecuteTime = -1;


		private StarterPackController(GameDataContext gameDataContext, DataProvider dataProvider,MergeCityNavigationController navigationController)
		{
			_dataProvider = dataProvider;
			_gameDataContext = gameDataContext;
			_navigationController = navigationController;
		}

		public static StarterPackController Instance => _instance;
		

		public static StarterPackController CreateStarterpackController(GameDataContext gameDataContext, DataProvider dataProvider, MergeCityNavigationController navigationController)
		{
			// Later calls return the existing instance and ignore their arguments.
			return _instance ?? (_instance = new StarterPackController(gameDataContext, dataProvider,navigationController));
		}

		public void Initialize()
		{
			this._isActive = true;
			_playerData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
			// A stored zero means no deadline yet, so it becomes now; if the state is not None,
			// the next Execute advances at once.
			EndTime = _playerData.StarterPackData.EndTime == 0 ? DateTime.Now : new DateTime (_playerData.StarterPackData.EndTime);
			_gameDataContext.UpdateStarterpackButtonActive();
			Debug.Log("starter pack start");
		}

		private DateTime EndTime
		{
			get => _endTime;
			set
			{
				_endTime = value;
				// Mirrors the deadline into player data as ticks, so PersistPlayerData saves it
				// and Initialize can rebuild it.
				_playerData.StarterPackData.EndTime = _endTime.Ticks;
			}
		}

		public void Execute()
		{
			if (this._isActive == false) {
				return;
			}	
			if (this._lastExecuteTime != -1 &&
			    DateTime.Now.Subtract(new DateTime(this._lastExecuteTime)).TotalMilliseconds <= 500) {
				return;
			}
			if (_playerData.StarterPackData.State != StarterPackState.None)
			{
				// A non-negative difference means the deadline is reached.
				if ((DateTime.Now - EndTime).TotalMilliseconds >= 0)
				{
					NextState();
				}
				else
				{
					_gameDataContext.UpdateStarterpackTimerRemaining(EndTime - DateTime.Now);
				}
			}
		}

		public void OnApplicationPause(bool isPaused)
		{
			if (isPaused)
			{
				return;
			}
		}

		public void Start()
		{
			NextState();
		}

		public void NextState()
		{
			if (_playerData.StarterPackData.State != StarterPackState.LastChanceCooldown)
			{
				_playerData.StarterPackData.State++;
			}
			else
			{
				// LastChanceCooldown loops back to LastChance, and LoopCount runs 1, 2, 3, 1: a
				// count of 3 becomes 0, then 1.
				_playerData.StarterPackData.LoopCount %= 3;
				_playerData.StarterPackData.LoopCount++;
				_playerData.StarterPackData.State = StarterPackState.LastChance;
			}

			EndTime = DateTime.Now.AddHours(_durations[(int) _playerData.StarterPackData.State]);
			switch (_playerData.StarterPackData.State) {
				case StarterPackState.StarterPack:
					HandleStarterPack();
					break;
				case StarterPackState.CoolDown:
				case StarterPackState.LastChanceCooldown:
					HandleCoolDown();
					break;
				case StarterPackState.LastChance:
					HandleLastChance();
					break;
			}
			// Saves state, loop count, flag and deadline after each transition.
			_dataProvider.PersistPlayerData();
		}

		private void HandleCoolDown()
		{
			_gameDataContext.UpdateStarterpackButtonActive();
		}

		private void HandleLastChance()
		{
			
			if (!_dataProvider.HasPurchasedStarterpack())
			{
				_gameDataContext.UpdateStarterpackButtonActive();
			}
			else
			{
				_gameDataContext.UpdateStarterpackButtonActive();
			}

		}

		private void HandleStarterPack()
		{

			// The flag is set after pushing the panel and saved with player data, so the panel
			// opens at most once.
			if (_playerData.StarterPackData.IsShowStarterPack){ return; }
			_gameDataContext.UpdateStarterpackButtonActive();
			
			_navigationController.PushView("starter_pack_panel",false);
			_playerData.StarterPackData.IsShowStarterPack = true;
		}
	}
}
