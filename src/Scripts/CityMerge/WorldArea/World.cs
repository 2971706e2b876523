/*
 * Ties one world's grid and gameplay controllers together and runs them as a single Entitas
 * system. The constructor picks the config resource by WorldType and builds the grid controller.
 * Callers then assign the controller properties, call RegisterControllers and call Initialize,
 * which runs each registered initializer in order and then decides whether this world is active.
 * Execute drives the registered execute systems only while the world is active. Static members
 * hold the currently shown world and raise an event when it changes, and the Second and Third
 * worlds listen for First-world level changes so they can unlock.
 */
using System;
using System.Collections.Generic;
using Entitas;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using Game.Scripts.Controllers;
using Game.Scripts.Controllers.UI.Panels;
using UnityEngine;

namespace BrataRen.CityMerge.WorldArea
{
	public class World : IInitializeSystem, IExecuteSystem
	{
		public static event WorldChangedEventHandler WorldChangeEventHandler;

		public WorldType Type { get; private set; }
		public WGridController GridController;
		public readonly UINavigationController NavigationController;
		private readonly CameraSizeController _cameraSizeController;
		public GameConfig WorldConfig;
		private readonly string _configPath;
		public readonly WorldManager WorldManager;
		private readonly GameDataContext _gameDataContext;
		
		public DraggingController DraggingController { get; set; }
		public CrateSpawnController CrateSpawnController { get; set; }
		public SpecialBuildingController SpecialBuildingController { get; set; }
		public GameController GameController { get; set; }
		public CrateOpenerController CrateOpenerController { get; set; }
		public MergeCityNavigationController MergeCityNavigationController { get; set; }
		public BackgroundSpawnController BackgroundSpawnController { get; set; }
		public GoldPerMinuteController GoldPerMinuteController { get; set; }
		public GridCapacityController CapacityController { get; set; }
		public MergeHighlighterController MergeHighlightController { get; set; }
		public SoftCurrencyGenerationController SoftCurrGenController { get; set; }
		public MergeComboController MergeComboController { get; set; }

		public GiftBoxReplenishController GiftBoxReplenishController { get; set; }
		public PartyHouseController PartyHouseController { get; set; }
		public FrozenHouseController FrozenHouseController { get; set; }

		public World(WorldType type, WorldManager worldManager, GameDataContext gameDataContext, UINavigationController navigationController, CameraSizeController cameraSizeController, Systems coreGameSystem)
		{
			WorldManager = worldManager;
			_gameDataContext = gameDataContext;
			NavigationController = navigationController;
			_cameraSizeController = cameraSizeController;
			_coreGameSystem = coreGameSystem;
			
			Type = type;

			_initializeSystems = new List<IInitializeSystem>();
			_executeSystems = new List<IExecuteSystem>();

			// Any WorldType other than these three throws, so a new world type needs its own
			// config path here.
			switch (Type)
			{
				case WorldType.First:
					_configPath = "Data/gameConfig";
					break;
				case WorldType.Second:
					_configPath = "Data/second_world_data";
					break;
				case WorldType.Third:
					_configPath = "Data/third_world_data";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			var dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			WorldConfig = dataProvider.GetSingleData<GameConfig>(_configPath);
			GridController = new WGridController(Type, WorldConfig, WorldManager, _gameDataContext, NavigationController, _cameraSizeController);
		}

		/// <summary>
		/// First-world levels at which the Second and Third worlds open.
		/// </summary>
		public static readonly int SunsetWorldActivationLevel = 8;
		public static readonly int WinterWorldActivationLevel = 15;
		
		private bool _isActive;

		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				if (Type == WorldType.Third)
				{
					Debug.Log("ISSACVITVE " + value);
				}
				_isActive = value;
			}
		}
		
		private static WorldType _activeWorld;
		/// <summary>
		/// Every assignment raises the change event with the previous world, even when the new
		/// value is the same.
		/// </summary>
		public static WorldType ActiveWorld
		{
			get { return _activeWorld; }
			set
			{
				var oldtype = _activeWorld;
				_activeWorld = value;
				OnWorldChangeEventHandler(oldtype);
			}
		}

		/// <summary>
		/// The First world is always active. The other two become active once the First-world level
		/// reaches their threshold, and they also subscribe to level changes so they can open
		/// later.
		/// </summary>
		private void CheckForActivation()
		{
			var dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			switch (Type)
			{
				case WorldType.First:
					IsActive = true;
					var level = dataProvider.GetRealPlayerLevel(WorldType.First);
					_gameDataContext.UpdateGreenlandWorldButtons(level >= SunsetWorldActivationLevel);

					var playerLevel = dataProvider.GetRealPlayerLevel(WorldType.First);
					var sunsetLevel = dataProvider.GetRealPlayerLevel(WorldType.Second);
					// The prestige button is shown when either the First-world or the Second-world
					// level is at least PrestigePanelController.MaxLevel.
					MergeCityNavigationController.prestigeButton.gameObject.SetActive(playerLevel >= PrestigePanelController.MaxLevel || !(sunsetLevel < PrestigePanelController.MaxLevel));
					break;
				case WorldType.Second:
					var firstLevel = dataProvider.GetRealPlayerLevel(WorldType.First);
					IsActive = firstLevel >= SunsetWorldActivationLevel;
					_gameDataContext.UpdateSunsetWorldButtons(IsActive);
					_gameDataContext.UpdateGreenlandWorldButtons(firstLevel >= SunsetWorldActivationLevel);
					dataProvider.PlayerLevelChangeHandler += OnActivateHandler;
					break;
				case WorldType.Third:
					var player1Level = dataProvider.GetRealPlayerLevel(WorldType.First);
					IsActive = player1Level >= WinterWorldActivationLevel;
					_gameDataContext.UpdateWinterWorldButtons(IsActive);
					dataProvider.PlayerLevelChangeHandler += OnActivateHandler;
					break;
			}
		}

		/// <summary>
		/// Reacts only to First-world level changes, and only while this world is still inactive.
		/// Persisted flags make the unlock popup, arrow hint and button animation happen only the
		/// first time, as long as the stored flag remains set.
		/// </summary>
		public void OnActivateHandler(int oldLevel, int level, WorldType worldType)
		{
			if (IsActive == false && worldType == WorldType.First && Type == WorldType.Second)
			{
				IsActive = level >= SunsetWorldActivationLevel;
				if (level >= SunsetWorldActivationLevel)
				{
					_gameDataContext.UpdateSunsetWorldButtons(true);
					_gameDataContext.UpdateGreenlandWorldButtons(true);
					var persistenceService = ServiceLocator.Instance.GetService<IPersistencyService>();
					if (persistenceService.GetBool("isSunsetUnlock") == false)
					{
						persistenceService.SetBool("isSunsetUnlock", true, false);
						persistenceService.SetBool("showSunsetButtonArrow", true, false);
						persistenceService.SetBool("dontShowFasterCratesIAP", true, false);
						_gameDataContext.UpdateSunsetButtonAnimation(true);
						_gameDataContext.SetInfoPopup("NEW AREA", "MOONLAND\nUNLOCKED!", "onSunset");
						NavigationController.PushView("info_panel");
					}
				}
			}
			
			if (IsActive == false && worldType == WorldType.First && Type == WorldType.Third)
			{
				var dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
				var eventData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).WinterEventData;
				IsActive = level >= WinterWorldActivationLevel;
				if (IsActive)
				{
					var persistenceService = Framework.Services.ServiceLocator.Instance.GetService<IPersistencyService>();
					_gameDataContext.UpdateWinterWorldButtons(IsActive);
					if (persistenceService.GetBool("isWinterUnlock") == false)
					{
						persistenceService.SetBool("isWinterUnlock", true, false);
						persistenceService.SetBool("showWinterButtonArrow", true, false);
						_gameDataContext.UpdateWinterButtonAnimation(true);
						_gameDataContext.SetInfoPopup("NEW AREA", "AZTECLAND\nUNLOCKED!", "onWinter");
						NavigationController.PushView("info_panel");
					}
				}
			}
		}

		private readonly List<IInitializeSystem> _initializeSystems;
		private readonly List<IExecuteSystem> _executeSystems;
        private readonly Systems _coreGameSystem;

        /// <summary>
        /// Initializers run in registration order, so RegisterControllers must come first;
        /// activation is checked only after all of them have run.
        /// </summary>
        public void Initialize()
		{
			foreach (var system in _initializeSystems)
			{
				system.Initialize();
			}

			AfterInit();
		}

		private void AfterInit()
		{
			CheckForActivation();
		}

		/// <summary>
		/// The order here sets the order of initialize and execute calls. Properties still null are
		/// skipped, because the type tests in RegisterController yield null for them.
		/// </summary>
		public void RegisterControllers()
		{
			RegisterController(GridController);
			RegisterController(MergeHighlightController);
			RegisterController(DraggingController);
			RegisterController(GameController);
			RegisterController(CrateSpawnController);
			RegisterController(CrateOpenerController);
			RegisterController(SoftCurrGenController);
			RegisterController(SpecialBuildingController);
			RegisterController(BackgroundSpawnController);
			RegisterController(GoldPerMinuteController);
			RegisterController(CapacityController);
			RegisterController(GiftBoxReplenishController);
			RegisterController(MergeComboController);
		}

		/// <summary>
		/// A controller that implements both interfaces goes into both lists.
		/// </summary>
		private void RegisterController(ISystem system)
		{
			var initSystem = system as IInitializeSystem;
			if (initSystem != null)
			{
				_initializeSystems.Add(initSystem);
			}

			var execSystem = system as IExecuteSystem;
			if (execSystem != null)
			{
				_executeSystems.Add(execSystem);
			}
		}

		public void Execute()
		{
			// An inactive world skips every registered execute system.
			if (!IsActive) return;
			foreach (var system in _executeSystems)
			{
				system.Execute();
			}
		}

		public IEnumerable<Entity> GetAllBuildingEntities()
		{
			return WorldManager.GetAllBuildingEntities(Type);
		}

		public IEnumerable<Entity> GetAllEntities()
		{
			return WorldManager.GetAllEntities(Type);
		}

		public IEnumerable<Entity> GetAllCrateEntities()
		{
			return WorldManager.GetAllCrateEntities(Type);
		}

		/// <summary>
		/// Counts the entities in this world's crate list that carry a crate component and belong
		/// to worldType.
		/// </summary>
		public int GetCrateCount(WorldType worldType)
		{
			var buildings = GetAllCrateEntities();
			return System.Linq.Enumerable.Count(buildings, ob => ob.hasCrate && ob.world.WorldType == worldType);
		}

		/// <summary>
		/// Copying the delegate first means a handler removed between the check and the call cannot
		/// cause a null invocation.
		/// </summary>
		private static void OnWorldChangeEventHandler(WorldType oldtype)
		{
			WorldChangedEventHandler handler = WorldChangeEventHandler;
			if (handler != null)
			{
				handler(oldtype);
			}
		}

		/// <summary>
		/// Returns an empty string for the First world, otherwise the prefix plus the enum name;
		/// for example, "Music" becomes "MusicSecond".
		/// </summary>
		public static string GetWorldTypeString(string prefix)
		{
			return ActiveWorld == WorldType.First ? string.Empty : prefix + ActiveWorld;
		}
	}
}
