/*
 * Acts as the single data-binding context for the game's UI: it turns player, shop, store, timer
 * and starter-pack state into values stored under string keys through the base SetValue and
 * LoadObjectsIntoContext calls. Most methods read from the lazily fetched DataProvider, often from
 * the "Data/defaultPlayerData" record, then format numbers, colours or state names and write them
 * under the constants declared at the top. Some methods also change state: rewarded-video
 * progress, the starter-pack LoopCount, AvailablePacks and the remembered store ids. The shop
 * refresh relies on call order: the building list must be loaded before costs and states are
 * written under its indexed keys.
 */
using BrataRen.Framework.PolymorphicData.Core;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Pooling;

using System;
using System.Collections.Generic;
using System.Linq;

using Game.Scripts.Utils;
using Game.Scripts.Controllers.UI.Panels;

using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Logger;
using UnityEngine;
using Game.Scripts.Controllers;

	/// <summary>
	/// A singleton context, reached through Instance. Every key written here lives in one shared
	/// key space, so two constants with the same string would overwrite each other's value.
	/// </summary>
	public class GameDataContext : BrataRen.Framework.DataBinding.Core.Context
	{
		
		/// <summary>
		/// Binding keys for the player's experience bar, level and currencies.
		/// SetCurrPlayerExperience, SetCurrPlayerSoftCurrency and SetCurrPlayerHardCurrency write
		/// them per world.
		/// </summary>
		public const string PLAYER_EXP_UI_KEY = "player.curr_experience";
        public const string PLAYER_EXP_TEXT_UI_KEY = "player.curr_exp.text";
		public const string PLAYER_LEVEL_UI_KEY = "player.curr_level";
        public const string PLAYER_SOFT_CURR_KEY = "player.curr_soft_currency";
        public const string PLAYER_HARD_CURR_KEY = "player.curr_hard_currency";
		public const string PLAYER_LOCAL_NOTIFICATIONS_KEY = "player.local_notifications";

		/// <summary>
		/// SHOP_BUILDING_LIST_KEY is also the root path for the loaded building objects. Per-item
		/// keys are built from it, as in "shop.building_item.2.state".
		/// </summary>
		public const string SHOP_ITEM_LIST_KEY = "shop.items";
		public const string SHOP_BUILDING_LIST_KEY = "shop.building_item";
		
		public const string DISCOVERED_BUILDING_IMAGE_KEY = "ui.popup.unlock.image";
		public const string DISCOVERED_BUILDING_TITLE_KEY = "ui.popup.unlock.title";
		public const string DISCOVERED_WINTER_CHEST_IMG = "ui.popup.winter_chest.state";

        public const string INFO_POPUP_TITLE_KEY = "ui.popup.info.title";
		public const string WARNING_POPUP_TITLE_KEY = "ui.popup.warning.title";
        public const string INFO_POPUP_DESCRIPTION_KEY = "ui.popup.info.description";
		public const string WARNING_POPUP_DESCRIPTION_KEY = "ui.popup.warning.description";
        public const string WARNING_POPUP_ACCEPT_KEY = "ui.popup.warning.accept";
        public const string INFO_DIAMOND_DESCRIPTION_KEY = "ui.popup.diamond.description";
        public const string INFO_POPUP_TITLE_IMAGE_KEY = "ui.popup.info.title.img";
        public const string ACCUMULATED_CURRENCY_POPUP_TITLE_KEY = "ui.popup.accumulated.title";
        public const string ACCUMULATED_CURRENCY_POPUP_DESCRIPTION_KEY = "ui.popup.accumulated.description";
        public const string ACCUMULATED_CURRENCY_POPUP_DESCRIPTION_DOUBLE_KEY = "ui.popup.accumulated.description.double";
		public const string UI_REWARDED_DOUBLE_OFFLINE_GAIN_REWARDED_BUTTON_STATE = "ui.doubleOfflineRewardedButton.rewardedButton.state";

        public const string UI_WORLD_SUNSET = "ui.world.sunset";
        public const string UI_WORLD_MAIN = "ui.world.main";
        public const string UI_WORLD_WINTER = "ui.world.winter";
        public const string UI_INGAME_NOTIFICATION_SUNSET_FULL = "ui.ingame.notification.sunset.full";
        public const string UI_INGAME_NOTIFICATION_WINTER_FULL = "ui.ingame.notification.winter.full";
        public const string UI_INGAME_NOTIFICATION_SHOP_NEW = "ui.ingame.notification.shop.new";
        public const string UI_INGAME_SHOPBUTTON_ACTIVE = "ui.ingame.shopbutton.active";
        public const string UI_INGAME_REMOVEADS_ACTIVE = "ui.ingame.removeads.active";
        public const string UI_STARTERPACK_BUTTON_ACTIVE = "ui.starterpack.button.active";
        public const string UI_INGAME_NOTIFICATION_GREEENLAND_FULL = "ui.ingame.notification.greenland.full";
        public const string UI_INGAME_NOTIFICATION_NEW_ACHIEVEMENT = "ui.ingame.notification.achievement.new";
		public const string UI_INGAME_NOTIFICATION_NEW_WINTERCHEST = "ui.ingame.notification.winterchest.new";
		public const string SUNSET_BUTTON_ANIMATION = "ui.sunset.button.animation";
		public const string PRESTIGE_BADGE_BUTTON_ANIMATION = "ui.prestige_badge.button.animation";
		public const string PRESTIGE_BUTTON_ANIMATION = "ui.prestige.button.animation";
		public const string WINTERCHEST_BUTTON_ANIMATION = "ui.winterchest.button.animation";
		public const string WINTER_BUTTON_ANIMATION = "ui.winter.button.animation";
        public const string AREA_TRANSITIONS = "ui.area.transitions";
        public const string SHOP_BACKGROUND = "shopBackground";
        public const string UI_SHOP_GREENLAND = "ui.shop.button.greenland";
        public const string UI_SHOP_SUNSET = "ui.shop.button.sunset";
        public const string UI_SHOP_WINTER = "ui.shop.button.winter";
		public const string UI_EVENTPOPUP_STATE = "ui.eventpopup.state";
        public const string UI_EVENTPOPUP_YOUGOT_STATE = "ui.eventpopup.yougot.state";
        
        public const string UI_SETTINGS_SOUND_IMAGE = "ui.settings.sound";
        public const string UI_SETTINGS_MUSIC_IMAGE = "ui.settings.music";
        public const string UI_SETTINGS_SOUND_TEXT = "ui.settings.soundtext";
        public const string UI_SETTINGS_MUSIC_TEXT = "ui.settings.musictext";
        public const string UI_TOWNSWITCH_STATE = "ui.townswitch.states";
        public const string UI_WINTER_CHEST_BONUS_STATE = "ui.winter_chest_bonus.states";
        public const string UI_WINTER_CHEST_BONUS_ACTIVE = "ui.winter_chest_bonus.active";
        public const string UI_WINTER_CHEST_ACTIVE = "ui.bottom.button.winter_chest.active";
        public const string UI_WINTER_CHEST_BADGE_COUNT = "ui.topbar.winter.badge.count";
		public const string UI_POPUP_REWARDED_ERROR_TEXT = "ui.popup.rewarded.error.text";

		public const string UI_NEW_WINTER_CHEST_POPUP_TITLE = "ui.popup.winterchest.chest_text";
		public const string UI_NEW_WINTER_CHEST_POPUP_BADGE_TEXT = "ui.popup.winterchest.new_chest_badge";
		public const string UI_NEW_WINTER_CHEST_POPUP_BADGE_STATE = "ui.popup.winterchest.new_chest_badge.state";
		public const string UI_NEW_WINTER_CHEST_POPUP_COIN_TEXT = "ui.popup.winterchest.new_chest_coin";
		public const string UI_NEW_WINTER_CHEST_POPUP_BUCKS_TEXT = "ui.popup.winterchest.new_chest_bucks";
		public const string UI_REWARDED_DOUBLE_OFFLINE_GAIN_BUTTON_STATE = "ui.doubleOfflineRewardedButton.state";
        public const string UI_REWARDED_DOUBLE_GOLD_PRODUCTION_BUTTON_STATE = "ui.doubleGoldProductionRewardedButton.state";
		public const string UI_REWARDED_MYSTERYBOX_RESPIN_BUTTON_STATE = "ui.mysteryBoxRewardedButton.state";
		public const string UI_REWARDED_FASTERCRATES_BUTTON_STATE = "ui.fasterCratesRewardedButton.state";
		public const string UI_WORLD_BUTTON_CHANGE = "ui.button.world.change";
        public const string UI_GREENLAND_WORLD_BUTTON_CHANGE = "ui.button.world.change.greenland";
        public const string UI_SUNSETLAND_WORLD_BUTTON_CHANGE = "ui.button.world.change.sunsetland";
        public const string UI_WINTER_WORLD_BUTTON_CHANGE = "ui.button.world.change.winter";
		public const string UI_SHOP_NOTIFICATION_NEW_ITEM = "ui.shop.notification.newitem";
		public const string UI_POPUP_BADGE_TEXT = "ui.popup.winter_chest.badge_text";
		public const string UI_POPUP_COIN_TEXT = "ui.popup.winter_chest.coin_text";
		public const string UI_POPUP_BUCKS_TEXT = "ui.popup.winter_chest.bucks_text";
		public const string UI_POPUP_PRESTIGE_BADGE_ID = "ui.popup.prestige.badgeId";
		public const string UI_POPUP_PRESTIGE_BADGE_ID_INFO = "ui.popup.prestige.badgeid.info";
		public const string UI_POPUP_PRESTIGE_BADGE_INFO = "ui.popup.prestige.badgeInfo";
		public const string UI_POPUP_DOUBLEGOLD_FILL_STATE = "ui.doublegold.fill.state";

		public const string ACCUMULATED_CURRENCY_POPUP_DESCRIPTION_DOUBLE_AMOUNT_KEY =
            "ui.popup.accumulated.description.double.amount";

		public const string GOLD_PER_SEC = "ui.goldpersecond"; 
		public const string GOLD_PER_SEC_TAG = "ui.goldpersecond.tag";
		public const string SHOP_NOTIFICATION = "ui.shop.notification";

		public const string MYSTERY_BOX_BUILDING_IMAGE = "ui.popup.mystery_box.image_new";
		public const string MYSTERY_BOX_BUILDING_NAME = "ui.popup.mystery_box.name";
		public const string MYSTERY_BOX_RESPIN_PRICE = "ui.popup.mystery_box.cost";
        public const string MYSTERY_BOX_REPLENISH_TIME = "ui.popup.mysteryBox.purchaseTime";
        public const string MYSTERY_BOX_OPEN_TITLE = "ui.popup.mystery_box.open.title";

        public const string DROP_INCREASE_COST = "ui.popup.shop.dropincrease.cost";

		/// <summary>
		/// CURRENCY_STORE_ITEM_LIST_KEY is the root path for the loaded store items.
		/// CURRENCY_STORE_LIST_KEY then receives the comma-joined list of those item paths.
		/// </summary>
		public const string CURRENCY_STORE_LIST_KEY = "currShop.items";
		public const string CURRENCY_STORE_ITEM_LIST_KEY = "store.currency_item";

		public const string ACHIEVEMENTS_LIST_KEY = "achievements.items";
		public const string ACHIEVEMENTS_ITEM_LIST_KEY = "achievements_item";
		
		public const string DOUBLE_GOLD_PRODUCTION_ACTIVE = "ui.popup.doublegoldproduction.active";
		public const string DOUBLE_GOLD_PRODUCTION_TIME_TEXT = "ui.popup.doublegoldproduction.time.text";

		public const string EVENT_REMAINING_TIME_TEXT = "ui.event.remaining.time.text";
		public const string EVENT_REMAINING_TIME_POPUP_TEXT = "ui.event.remaining.time.popup.text";
		public const string EVENT_REMAINING_TIME_ACTIVE = "ui.event.timer";


		public const string DOUBLE_GOLD_PRODUCTION_TIME_FIll = "ui.popup.doublegoldproduction.time.fill";
		public const string DOUBLE_GOLD_PRODUCTION_COLOR = "ui.main.doublegoldproduction.color";
		public const string DOUBLE_GOLD_PRODUCTION_COLOR_DROP = "ui.main.doublegoldproduction.color.drop";
		public const string TOPBAR_POSITION = "topbar.position";
        public const string TOPBAR_BADGE_STATE = "ui.topbar.winter.badge.state";
		public const string TOPBAR_PRESTIGE_BADGE_STATE = "ui.topbar.prestige.badge.state";
		public const string TOPBAR_PRESTIGE_BADGE_ID = "ui.topbar.prestige.badgeId";
		public const string WINTER_CHEST_POPUP_BIG_IMAGE = "ui.popup.winter_chest.big_img";
        public const string WINTER_CHEST_POPUP_BOTTOM_BADGE = "ui.popup.winter_chest.bottom_ribbon.chest";
        public const string WINTER_CHEST_BAR_BRONZE_TEXT = "ui.popup.winter_chest.bronze_target";
		public const string WINTER_CHEST_BAR_SILVER_TEXT = "ui.popup.winter_chest.silver_target";
		public const string WINTER_CHEST_BAR_GOLD_TEXT = "ui.popup.winter_chest.gold_target";

		public const string SUNSET_CRATE_TIMER_REWARDED_BUTTON_ACTIVE = "ui.sunset.cratetimerrewarded.button.active";
		public const string WINTER_CRATE_TIMER_REWARDED_BUTTON_ACTIVE = "ui.winter.cratetimerrewarded.button.active";
		public const string SUNSET_TOPBAR_POSITION = "topbar.sunset.position";
		public const string WINTER_TOPBAR_POSITION = "topbar.winter.position";

		public const string SUNSET_CRATE_TIMER_BUTTON_COLOR = "ui.sunset.cratetimer.button.color";
		public const string WINTER_CRATE_TIMER_BUTTON_COLOR = "ui.winter.cratetimer.button.color";
        public const string SUNSET_CRATE_TIMER_BUTTON_COLOR_DROP = "ui.sunset.cratetimer.button.color.drop";
		public const string WINTER_CRATE_TIMER_BUTTON_COLOR_DROP = "ui.winter.cratetimer.button.color.drop";
        public const string SUNSET_CRATE_TIMER = "ui.sunset.cratetimer.timer";
        
        public const string STARTERPACK_REMAINING_TIME = "ui.starterpack.remaining.time.text";
        
        public const string WINTER_CRATE_TIMER = "ui.winter.cratetimer.timer";
		public const string SUNSET_CRATE_TIMER_ACTIVE = "ui.sunset.cratetimer.timer.active";
		public const string WINTER_CRATE_TIMER_ACTIVE = "ui.winter.cratetimer.timer.active";
		public const string SUNSET_FASTERCRATE_SLOW_TIME = "ui.fastercrates.slow";
		public const string SUNSET_FASTERCRATE_FAST_TIME = "ui.fastercrates.fast";
		public const string SUNSET_FASTERCRATE_2XICON_ACTIVE = "ui.fastercrates.2xicon.active";
		public const string REMOVEADS_TEXT_ACTIVE = "removeads.text.active";
		public const string PRESTIGE_BUTTON_ACTIVE = "ui.button.world.prestige";
		public const string PRESTIGE_INFO_TEXT = "ui.popup.prestige.infotext";
		public const string PRESTIGE_INFO_TEXT_ACCEPT = "ui.popup.prestige.infotext_accept";
		public const string PRESTIGE_INFO_TEXT_ACCEPT2 = "ui.popup.prestige.infotext_accept_2";
		public const string STARTERPACK_BUTTON_IMAGE_STATE = "ui.game.starterpack.button.items.image.state";
		public const string STARTERPACK_POPUP_TITLE_TEXT = "ui.starterpack.popup.title";
		public const string STARTERPACK_POPUP_ITEM_STATE = "ui.starterpack.item.state";
		public const string STARTERPACK_POPUP_ITEM_COINSBUCKS_STATE = "ui.starterpack.coinsbucks.state";
		public const string STARTERPACK_POPUP_ITEM_COINS_DESCRIPTION_TEXT = "ui.starterpack.coins.item.description";
		public const string STARTERPACK_POPUP_ITEM_COINSBUCKS_DESCRIPTION_TEXT = "ui.starterpack.coinsbucks.item.description";

	    /// <summary>
	    /// Private keys that no method in this class writes to.
	    /// </summary>
	    private const string SHOP_ITEM_IMAGE_COIN = "ui.popup.shop.item.currency.img.coin";
	    private const string SHOP_ITEM_IMAGE_MONEY = "ui.popup.shop.item.currency.img.money";

		/// <summary>
		/// Cached service reference, filled on first access through the DataProvider property.
		/// SetSpawnCrateTime reads this field directly, so there it is null until some other member
		/// has used the property.
		/// </summary>
		private BrataRen.CityMerge.Data.DataProvider _dataProvider;
		private DataProvider DataProvider
		{
			get
			{
				if (_dataProvider == null)
				{
					// The service is looked up only once. After the first non-null result, every
					// later access reuses the cached instance.
					_dataProvider = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<BrataRen.CityMerge.Data.DataProvider>();
				}
				return _dataProvider;
			}
		}

        private BrataRen.CityMerge.GameConfig gameConfig;

        private BrataRen.CityMerge.GameConfig GameConfig
        {
            get
            {
                if (gameConfig == null)
                {
                    // The configuration is loaded from "Data/gameConfig" on first access and then
                    // cached. A null result is not cached, so it will be requested again on the
                    // next access.
                    gameConfig = DataProvider.GetSingleData<BrataRen.CityMerge.GameConfig>("Data/gameConfig");
                }

                return gameConfig;
            }
        }

        private Sprite background1;
		private Sprite background2;
        /// <summary>
        /// Per-world arrays indexed by (int)WorldType; NumOfWorlds sets the length.
        /// currGoldPerSecond is written by SetGoldPerSec and read by the gold-per-second getters
        /// and UpdateStarterpackPopup.
        /// </summary>
        private double[] currGoldPerSecond = new double[(int)WorldType.NumOfWorlds];
        private bool[] doubleGoldEnable = new bool[(int)WorldType.NumOfWorlds];

        /// <summary>
        /// Maps the stored RewardedState index to a state. Indices 2 and 3 both give Highest, and
        /// index 4 gives CoolDown, which NextPlayerRewardedState never moves past.
        /// </summary>
        private readonly BrataRen.CityMerge.Data.PlayerRewardedVideoState[] _rewardedVideoStates =
            new BrataRen.CityMerge.Data.PlayerRewardedVideoState[] 
            {   BrataRen.CityMerge.Data.PlayerRewardedVideoState.Lowest, 
				BrataRen.CityMerge.Data.PlayerRewardedVideoState.Mid, 
				BrataRen.CityMerge.Data.PlayerRewardedVideoState.Highest,
                BrataRen.CityMerge.Data.PlayerRewardedVideoState.Highest,
                BrataRen.CityMerge.Data.PlayerRewardedVideoState.CoolDown
            };

        /// <summary>
        /// Hours added to the current UTC time when a rewarded video advances the state. This gives
        /// the moment when CheckAndGetPlayerRewardedState resets progress to index 0.
        /// </summary>
        private const int RewardedVideoCoolDown = 8;
        /// <summary>
        /// Ids of the store items shown on the previous UpdateShopNotification call. It is compared
        /// with the next list to detect new items.
        /// </summary>
        private List<string> _storeItems;

		public List<string> StoreItems
        {
            // The list is created on first access, so callers never see null.
            get { return _storeItems ?? (_storeItems = new List<string>()); }
        }

		

		private static GameDataContext _gameDataContext;
		public static GameDataContext Instance
		{
			// Lazily creates the only instance, with context id "gamedata". The constructor is
			// private, so this is the only way an instance is made, and _gameDataContext always
			// refers to that same object.
			get { return _gameDataContext ?? (_gameDataContext = new GameDataContext("gamedata")); }
		}

		/// <summary>
		/// Starter-pack offers still in rotation, starting in City, Mayor, Starter order.
		/// UpdateStarterpackButtonActive removes entries, and IterateLoopCountFunc indexes into
		/// whatever remains.
		/// </summary>
		public readonly List<PackState> AvailablePacks = new List<PackState>()
		{
			PackState.City,
			PackState.Mayor,
			PackState.Starter
		};
		/// <summary>
		/// Holds the most recent result of IterateLoopCountFunc: the numeric PackState value chosen
		/// for the current loop.
		/// </summary>
		public int IterateLoopCount;
		
        public void RemovePack(PackState pack)
		{
			// Removes the first matching entry only, if present. Removing a pack that is already
			// gone does nothing.
			if(AvailablePacks.Contains(pack)){ AvailablePacks.Remove(pack); }
		}
		private GameDataContext(string id) : base(id) { }

		/// <summary>
		/// Subscribes to the stackable service's time updates. Each call adds another subscription,
		/// so calling it twice makes every tick update the timer texts twice.
		/// </summary>
		public void ListenUpdateEvent()
		{
			CityMergeServices.GetStackableService().OnTimeUpdate += OnTimeUpdate;
        }

		/// <summary>
		/// Forwards each time tick (remaining seconds and world) to the double-gold timer display.
		/// </summary>
		private void OnTimeUpdate(int remainingTime, WorldType worldType)
		{
			UpdateRemainingTimeContext(remainingTime, worldType);
		}

		/// <summary>
		/// All four mystery-box popup values are written together, so the popup never shows the
		/// image of one box with the name or price of another.
		/// </summary>
		public void SetMysteryBoxPanel(Sprite sprite, string buildingName, string price, string title)
		{
			SetValue(MYSTERY_BOX_BUILDING_IMAGE, sprite, WorldType.First);
            SetValue(MYSTERY_BOX_BUILDING_NAME, buildingName, WorldType.First);
            SetValue(MYSTERY_BOX_RESPIN_PRICE, price, WorldType.First);
            SetValue(MYSTERY_BOX_OPEN_TITLE, title, WorldType.First);
        }

		public void SetDropIncreaseCost(string formattedCost)
		{
		    SetValue(DROP_INCREASE_COST, formattedCost, WorldType.First);
		}

		public void SetShopNotification(bool active)
		{
			SetValue(SHOP_NOTIFICATION, active, WorldType.First);
		}


		/// <summary>
		/// Turns absolute experience into a 0–1 progress value within the current level, using the
		/// thresholds of the current and next level.
		/// </summary>
		public void SetCurrPlayerExperience(int exp, WorldType worldType)
		{
		    // At max level there is no next threshold, so the bar is filled (1) and the text reads
		    // "max" instead of a ratio.
		    if (!DataProvider.HasReachedMaxLevel(worldType))
		    {
		        int currLevel = DataProvider.GetPlayerLevel(worldType);
		        int nextLevelExpRequired = DataProvider.GetExperienceRequired(currLevel + 1, worldType);
		        int currLevelExpRequired = DataProvider.GetExperienceRequired(currLevel, worldType);

		        // Example: current level 3 needs 100, level 4 needs 250, exp 175. Progress is
		        // (175−100)/(250−100) = 0.5 and the text reads "75/150". If two levels share the
		        // same threshold, the division gives Infinity or NaN.
		        float currExpNormal = ((float) exp - currLevelExpRequired)
		                              /
		                              ((float)nextLevelExpRequired - currLevelExpRequired);

                SetValue(PLAYER_EXP_UI_KEY, currExpNormal, worldType);
		        // The displayed level is the provider's level plus one, in both branches.
		        SetValue(PLAYER_LEVEL_UI_KEY, currLevel + 1, worldType);

                // An experience change can cross the level thresholds used by the shop and
                // remove-ads buttons, so both are refreshed here.
                UpdateShopButton();
                UpdateRemoveAdsButton();

		        SetValue(PLAYER_EXP_TEXT_UI_KEY, string.Format("{0:F0}/{1:F0}", exp - currLevelExpRequired, nextLevelExpRequired - currLevelExpRequired), worldType);
		    }
		    else
		    {
		        SetValue(PLAYER_EXP_UI_KEY, 1, worldType);
                SetValue(PLAYER_LEVEL_UI_KEY, DataProvider.GetPlayerLevel(worldType) + 1, worldType);
			    SetValue(PLAYER_EXP_TEXT_UI_KEY, "max", worldType);
			}
		}

		public double GetCurrentGoldPerSecond(WorldType worldType)
		{
			return currGoldPerSecond[(int)worldType];
		}

        public double GetGoldPerSecondWithoutDoubleGold(WorldType worldType)
        {
            // If the world's double-gold timer is still running, the stored rate is assumed to
            // include the doubling and is halved. At zero or less, the stored rate is returned
            // unchanged.
            var remainingTime = CityMergeServices.GetStackableService().RemainingTime[(int)worldType];
            if (remainingTime <= 0)
            {
                return currGoldPerSecond[(int)worldType];
            }

            return currGoldPerSecond[(int)worldType] / 2.0d;
        }

        /// <summary>
        /// Stores the raw rate for later reads, then builds a coloured text for display.
        /// Utils.GetFormattedValue returns a suffix and writes the number to show back into
        /// tempCurrency.
        /// </summary>
        public void SetGoldPerSec(double goldpersec, WorldType worldType)
        {
            double tempCurrency = goldpersec;
            currGoldPerSecond[(int)worldType] = goldpersec;
            string postfix = Utils.GetFormattedValue(goldpersec, ref tempCurrency);
            var numberFormat = tempCurrency >= 1000 ? "{0:F2}{1}" : "{0}{1}";
            // The text is drawn in the highlight colour while gold production is enabled for that
            // world, and white otherwise. The "/sec" tag uses the same colour.
            var color = CityMergeServices.GetStackableService().EnableGoldProduction[(int)worldType] ? "#03ca2e" : "#ffffff";
            string finalText = $"<color={color}>{string.Format(numberFormat, tempCurrency.ToString("#.##"), postfix)}</color>";
            SetValue(GOLD_PER_SEC, finalText, worldType);
            SetValue(GOLD_PER_SEC_TAG, $"<color={color}>/sec</color>", worldType);
        }

        public void SetCurrPlayerSoftCurrency(double currency, WorldType worldType)
        {
            double tempCurrency = currency;
            string postfix = Utils.GetFormattedValue(currency, ref tempCurrency);
            // The "#.##" format renders zero as an empty string, so zero is printed explicitly as
            // "0" before the suffix is appended.
            SetValue(PLAYER_SOFT_CURR_KEY, (tempCurrency == 0 ? 0.ToString() : tempCurrency.ToString("#.##")) + postfix, worldType);
        }

        public void SetCurrPlayerHardCurrency(double amount)
        {
            double tempCurrency = amount;
            string postfix = Utils.GetFormattedValue(amount, ref tempCurrency);
            // Hard currency is not tracked per world, so it is always written under
            // WorldType.First.
            SetValue(PLAYER_HARD_CURR_KEY, ((tempCurrency == 0 ? 0.ToString() : tempCurrency.ToString("#.##")) + postfix), WorldType.First);
        }

        public double GetCurrPlayerSoftCurrency(WorldType worldType)
        {
            // Reads the stored balance from the shared player data record for the given world, not
            // from the displayed text.
            PlayerData data = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            return data.NewWorldData[(int)worldType].Currency;
        }

        /// <summary>
        /// Updates only the displayed balance, using the stored balance plus amount. The stored
        /// player data is not changed here, so a later refresh from the stored value drops the
        /// added amount.
        /// </summary>
        public void AddSoftCurrency(double amount, WorldType worldType)
        {
            double currencyAmount = GetCurrPlayerSoftCurrency(worldType);
            currencyAmount += amount;
            SetCurrPlayerSoftCurrency(currencyAmount, worldType);
        }

		public void SetSFXEnabled(bool enabled)
		{
			SetValue("game.sfx", enabled, WorldType.First);
		}

		public void SetBGEnabled(bool enabled)
		{
			SetValue("game.bg", enabled, WorldType.First);
		}
		public void SetWinterChestBonusButton(bool value)
		{
			SetValue(UI_WINTER_CHEST_BONUS_ACTIVE, value, WorldType.First);
		}
		/// <summary>
		/// Writes the elapsed fraction of the crate wait. A maxWaitTime of zero gives an infinite
		/// or NaN value.
		/// </summary>
		public void SetSpawnCrateTimeNormalised(float currTime, float maxWaitTime)
		{
			SetValue("spawn.cratetime", currTime / maxWaitTime, WorldType.First);
		}

        /// <summary>
        /// Formats the crate countdown as coloured text. The colour depends on whether faster
        /// crates are active, and the rounding on purchases and the active world.
        /// </summary>
        public void SetSpawnCrateTime(float currTime, bool fasterCratesActive = false)
        {
            string color = "#E58228FF";
            if (fasterCratesActive)
            {
                color = "#38B269FF";
            }

            // Outside the Second world, the 4X drop purchase alone enables half-second rounding.
            // In the Second world, faster crates must also be active.
            if (World.ActiveWorld != WorldType.Second)
            {
                if (_dataProvider != null && _dataProvider.HasPurchasedDropIncrease4X())
                {
                    // Rounds to the nearest half second: 3.3 → 6.6 → 7 → 3.5. A midpoint such as
                    // 3.25 → 6.5 → 7 → 3.5 goes away from zero.
                    currTime *= 2;
                    currTime = (float)System.Math.Round(currTime, System.MidpointRounding.AwayFromZero);
                    currTime /= 2;
                }
                else
                {
                    // Without half-second rounding, the time is rounded up to a whole second, so
                    // 3.2 shows as 4.
                    currTime = Mathf.CeilToInt(currTime);
                }
            }
            else
            {
                if (_dataProvider != null && _dataProvider.HasPurchasedDropIncrease4X() && fasterCratesActive)
                {
                    currTime *= 2;
                    currTime = (float)System.Math.Round(currTime, System.MidpointRounding.AwayFromZero);
                    currTime /= 2;
                }
                else
                {
                    currTime = Mathf.CeilToInt(currTime);
                }
            }
            // The "0.#" format drops a trailing zero, so 4 shows as "4" and 3.5 as "3.5".
            SetValue("spawn.crateTimer", string.Format("<color={0}>{1:0.#}</color>", color, currTime), WorldType.First);
        }

        public void SetHasHitMaxCrates(bool maxCrates)
        {
            SetValue("maxCrates", maxCrates, WorldType.First);
        }

		/// <summary>
		/// Refreshes the shop for BuildingType values 0 to 5 by casting each integer.
		/// </summary>
		public void UpdateAllShopDataForAllBuildingTypes()
		{
            for (int i = 0; i < 6; ++i)
            {
                UpdateAllShopDataForBuildingType((BuildingType)i);
            }
        }

        /// <summary>
        /// The order matters. The building list must be loaded into the context first, because
        /// costs and states are then written under its indexed keys.
        /// </summary>
        public void UpdateAllShopDataForBuildingType(BuildingType type)
        {
            UpdateShopBuildingList(type);
            UpdateBuildingCostsForShop(type);
            SetItemsAvailableInShop(type);
        }

        public void SetShopItemList(string list)
        {
			GGLogger.GetLogWriter("Global").Info("Updating shop list with list: " + list);
	        SetValue(SHOP_ITEM_LIST_KEY, list, WorldType.First);
        }

		/// <summary>
		/// Loads the purchasable buildings of a type under SHOP_BUILDING_LIST_KEY, then builds the
		/// comma-separated list of item paths the shop shows.
		/// </summary>
		public void UpdateShopBuildingList(BuildingType type)
        {
            List<BuildingVO> buildings = DataProvider.GetAllPurchasableBuildingsOfType(type);

            // Nothing is loaded for an empty list. The loop then produces an empty string, which
            // still replaces the shop list.
            if (buildings.Count > 0)
            {
		        LoadObjectsIntoContext(SHOP_BUILDING_LIST_KEY, buildings.ConvertAll(item => (object) item).ToArray());
            }

            BetterCrateType betterCrateType = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").BetterCrateType;

			string shopList = "";
			for (int i = 0; i < buildings.Count; i++)
			{
				// Higher crate tiers hide the cheapest entries: TierThree skips index 0, and each
				// tier above skips one more, up to five for TierSeven. Indices are not renumbered.
				// With seven buildings and TierFive, the list is ".3" through ".6", so the paths
				// still match the loaded objects.
				if (betterCrateType == BetterCrateType.TierThree && i < 1)
					continue;
				if (betterCrateType == BetterCrateType.TierFour && i < 2)
					continue;
				if (betterCrateType == BetterCrateType.TierFive && i < 3)
					continue;
				if (betterCrateType == BetterCrateType.TierSix && i < 4)
					continue;
				if (betterCrateType == BetterCrateType.TierSeven && i < 5)
					continue;

				shopList += $"{SHOP_BUILDING_LIST_KEY}.{i}";
				
				if (i < buildings.Count-1)
					shopList += ",";
			}
			SetShopItemList(shopList);
		}

		public void UpdateBuildingCostsForShop(BuildingType type)
        {
            // Costs are written by list position, so the keys line up with the objects loaded by
            // UpdateShopBuildingList.
            List<BuildingVO> buildings = DataProvider.GetAllPurchasableBuildingsOfType(type);

            if (buildings.Count > 0)
            {
                int index = 0;
                foreach (BuildingVO vo in buildings)
                {
                    float cost = DataProvider.GetPurchaseCostOfBuildingId(vo.id);

                    // Items whose cost is zero or less get no cost key, but index still advances
                    // so later items keep their positions.
                    if (cost > 0)
                    {
                        string postfix = string.Empty;
                        double tempCurrency = cost;
                        postfix = Utils.GetFormattedValue(cost, ref tempCurrency);
                        SetValue(
                            SHOP_BUILDING_LIST_KEY + "." + index + ".shopCost",
                            tempCurrency.ToString("#.##") + postfix, WorldType.First);
                    }

                    index++;
                }
            }
		}

        /// <summary>
        /// Sets each building's state to "purchasable", "unlockedNotPurchasable" or "locked", then
        /// lets UnlockRewardedVideos override one of them. It returns the number of unlocked,
        /// priced items.
        /// </summary>
        public int SetItemsAvailableInShop(BuildingType type)
        {
            List<GGTuple<int, BuildingVO>> allItems = new List<GGTuple<int, BuildingVO>>();

            List<BuildingVO> buildings = DataProvider.GetAllPurchasableBuildingsOfType(type);
            for (int i = 0; i < buildings.Count; i++)
            {
                BuildingVO vo = buildings[i];

				float cost = DataProvider.GetPurchaseCostOfBuildingId(vo.id);
                bool hasMetPurchaseCondition = DataProvider.HasMetPurchaseConditionForBuildingId(vo.id);
                // An item is available only when its purchase condition is met, its cost is
                // positive and it is unlocked. Affordability is checked against the active world's
                // soft currency, not a world passed in.
                if (hasMetPurchaseCondition && cost > 0 && DataProvider.IsBuildingUnlocked(vo.id))
                {
                    SetValue(SHOP_BUILDING_LIST_KEY + "." + i + ".state", cost <= DataProvider.GetPlayerSoftCurrency(World.ActiveWorld) ? "purchasable" : "unlockedNotPurchasable", WorldType.First);
                    allItems.Add(new GGTuple<int, BuildingVO>(i, vo));
                }
                else
                {
                    SetValue(SHOP_BUILDING_LIST_KEY + "." + i + ".state", "locked", WorldType.First);
                }
            }

            // This must run after the loop, because it overwrites one state that the loop has just
            // set.
            UnlockRewardedVideos(allItems);
            return allItems.Count;
        }

        /// <summary>
        /// Uses the same availability filter as SetItemsAvailableInShop, but for an explicit world,
        /// and writes nothing to the context.
        /// </summary>
        public List<BuildingVO> GetPurchasableBuildings(BuildingType type, WorldType worldType)
        {
            List<BuildingVO> allItems = new List<BuildingVO> ();

            List<BuildingVO> buildings = DataProvider.GetAllPurchasableBuildingsOfType(type, worldType);

            foreach (BuildingVO vo in buildings)
            {
                float cost = DataProvider.GetPurchaseCostOfBuildingId(vo.id);
                bool hasMetPurchaseCondition = DataProvider.HasMetPurchaseConditionForBuildingId(vo.id);
                if (hasMetPurchaseCondition && cost > 0 && DataProvider.IsBuildingUnlocked(vo.id))
                {
                    allItems.Add(vo);
                }
            }

            return allItems;
        }

        /// <summary>
        /// Marks one available building as unlockable by rewarded video, but only when more than
        /// two are available and the player is not in cooldown.
        /// </summary>
        private void UnlockRewardedVideos(List<GGTuple<int, BuildingVO>> choosenBuildings)
        {
            if (choosenBuildings.Count > 2)
            {
                PlayerRewardedVideoState rewardedState = CheckAndGetPlayerRewardedState();
                if (rewardedState != PlayerRewardedVideoState.CoolDown && choosenBuildings.Count > 0)
                {
					// The pick counts back from the most recent available item by the state's
					// numeric value. With 5 items and a state value of 1, index 3 is used.
					// Negative results are clamped to the first item.
					int index = choosenBuildings.Count - (int)rewardedState - 1;
	                if (index < 0){ index = 0;}
	                // Item1 holds the building's position in the full list, so the state key
	                // matches the shop path even when locked items were skipped.
	                int dataIdx = choosenBuildings[index].Item1;
                    SetValue(SHOP_BUILDING_LIST_KEY + "."+dataIdx + ".state", "unlockedRewardedVideo", WorldType.First);
                }
            }
        }

        /// <summary>
        /// Reads the active world's rewarded progress. Once the stored next-call time has passed,
        /// it resets progress to index 0 (Lowest) in memory; this method does not persist the
        /// change.
        /// </summary>
        private PlayerRewardedVideoState CheckAndGetPlayerRewardedState()
        {
            PlayerData playerData = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");

            int rewardedState = playerData.NewWorldData[(int)World.ActiveWorld].RewardedState;
            PlayerRewardedVideoState state = _rewardedVideoStates[rewardedState];
            DateTime now = DateTime.UtcNow;

            long nextCalledTimeLong = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").NewWorldData[(int)World.ActiveWorld].RewardedVideoTime;
            // RewardedVideoTime holds DateTime ticks written from UtcNow by
            // NextPlayerRewardedState, so the subtraction compares two UTC times.
            double seconds = new DateTime(nextCalledTimeLong).Subtract(now).TotalSeconds;
            if (seconds <= 0)
            {
                state = _rewardedVideoStates[0];
                rewardedState = 0;
                playerData.NewWorldData[(int)World.ActiveWorld].RewardedState = rewardedState;
            }

            return state;
        }

        private int GetPlayerRewardedState()
        {
            PlayerData playerData = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            return playerData.NewWorldData[(int)World.ActiveWorld].RewardedState;
        }

        /// <summary>
        /// Advances the active world's rewarded index by one unless it already maps to CoolDown,
        /// then sets the reset time RewardedVideoCoolDown hours ahead. Starting at 0, four calls
        /// reach index 4 (CoolDown) and later calls keep it there.
        /// </summary>
        public void NextPlayerRewardedState()
        {
            PlayerData playerData = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            int rewardedState = playerData.NewWorldData[(int)World.ActiveWorld].RewardedState;
            var state = _rewardedVideoStates[rewardedState];
            if (state != PlayerRewardedVideoState.CoolDown)
            {
                rewardedState++;
                playerData.NewWorldData[(int)World.ActiveWorld].RewardedState = rewardedState;
            }

            DateTime now = DateTime.UtcNow;
            // The reset time is moved forward on every call, including in cooldown, so each new
            // video pushes the reset further out.
            now = now.AddHours(RewardedVideoCoolDown);
            playerData.NewWorldData[(int)World.ActiveWorld].RewardedVideoTime = now.Ticks;
        }

		public void UpdateMysteryBoxReplenishTime(string text)
        {
            SetValue(MYSTERY_BOX_REPLENISH_TIME, text, WorldType.First);
		}

		/// <summary>
		/// Sets "shop.has&lt;Type&gt;" to true at the first building that is priced, affordable in
		/// the active world and unlocked. This method never writes false.
		/// </summary>
		public void RefreshShopTabState (BuildingType type)
		{
			List<BuildingVO> buildings = DataProvider.GetAllPurchasableBuildingsOfType (type);

			if (buildings.Count > 0) {
				int index = 0;
				foreach (BuildingVO vo in buildings) {
					float cost = DataProvider.GetPurchaseCostOfBuildingId (vo.id);
					if (cost > 0 && cost <= DataProvider.GetPlayerSoftCurrency(World.ActiveWorld) && DataProvider.IsBuildingUnlocked (vo.id)) {
						SetValue ("shop.has" + type.ToString (), true, WorldType.First);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Loads the objects under rootPath and returns their paths joined by commas. Three objects
		/// under "x" give "x.0,x.1,x.2". An empty list loads nothing and returns an empty string.
		/// </summary>
		public  string LoadObjectListIntoContext(List<object> objects, string rootPath)
        {
		    if (objects.Count <= 0)
		    {
		        return string.Empty;
		    }

            LoadObjectsIntoContext(rootPath, objects.ToArray());

            string returnString = string.Empty;
            for (int i = 0; i < objects.Count; i++)
            {
                returnString += rootPath + "." + i;
                if (i < (objects.Count - 1))
                    returnString += ",";
            }

            return returnString;
        }

        public void SetLocalNotificationsEnabled(bool enabled)
		{
			SetValue(PLAYER_LOCAL_NOTIFICATIONS_KEY, enabled, WorldType.First);
		}

		/// <summary>
		/// Rebuilds the currency store. It marks purchases, drops items the player cannot or no
		/// longer needs to buy, loads the rest, and updates the shop background and notification.
		/// </summary>
		public void UpdateCurrencyStoreList()
		{
			StoreData storeListTemp = DataProvider.GetSingleData<StoreData>("Data/shop_data");
			// Only items flagged includeInStore are considered, and storeList is a new list.
			// Removals below do not touch the loaded StoreData root.
			List<StoreItemData> storeList = storeListTemp.root.FindAll(o => o.includeInStore);

			PlayerData playerData = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
			UpdateRemoveAdsText();

            foreach (StoreItemData storeItemData in storeList)
            {
				storeItemData.amountFormatted = storeItemData.amount;
				
				switch (storeItemData.id)
				{
					case "mergegems_permanent_crate_2x":
						storeItemData.isPurchased = DataProvider.HasPurchasedDropIncrease();
						break;
					case "mergegems_permanent_crate_4x":
						storeItemData.isPurchased = DataProvider.HasPurchasedDropIncrease4X();
						break;
					case "mergegems_permanent_mystery_chance":
						storeItemData.isPurchased = DataProvider.HasPurchasedMoreMystery();
						break;
					case "mergegems_permanent_mystery_chance_tier2":
						storeItemData.isPurchased = DataProvider.HasPurchasedMoreMystery75();
						break;
					case "mergegems_permanent_crate_tier2":
						// Tier items count as purchased once BetterCrateType reaches the tier
						// number minus one: tier2 at 1, up to tier7 at 6.
						storeItemData.isPurchased = (int)playerData.BetterCrateType >= 1;
						break;
					case "mergegems_permanent_crate_tier3":
						storeItemData.isPurchased = (int)playerData.BetterCrateType >= 2;
						break;
					case "mergegems_permanent_crate_tier4":
						storeItemData.isPurchased = (int)playerData.BetterCrateType >= 3;
						break;
					case "mergegems_permanent_crate_tier5":
						storeItemData.isPurchased = (int)playerData.BetterCrateType >= 4;
						break;
					case "mergegems_permanent_crate_tier6":
						storeItemData.isPurchased = (int)playerData.BetterCrateType >= 5;
						break;
					case "mergegems_permanent_crate_tier7":
						storeItemData.isPurchased = (int)playerData.BetterCrateType >= 6;
						break;
				}
				// The state key uses the item's index in the list before any removals below.
				SetValue(CURRENCY_STORE_ITEM_LIST_KEY + "." + storeList.IndexOf(storeItemData) + ".state",
					"notPurchased", WorldType.First);
            }
			
			//Shop purchase condition. Player have to be lvl 7 to activate max chance of mystery box;
			int playerLevel = DataProvider.GetRealPlayerLevel(WorldType.First);
			// Iterates backwards so that RemoveAt does not shift the items still waiting to be
			// checked.
			for (int i = storeList.Count - 1; i >= 0; i--)
			{
				var storeItemData = storeList[i];
				if (storeItemData.id == "mergegems_permanent_mystery_chance")
				{
					// The first mystery-chance upgrade is offered only from level 7 and until
					// bought. The tier2 version also requires the first to be owned.
					if (DataProvider.HasPurchasedMoreMystery() || playerLevel < 7)
					{
						storeList.RemoveAt(i);
					}
				}
				else if (storeItemData.id == "mergegems_permanent_mystery_chance_tier2")
				{
					if (!DataProvider.HasPurchasedMoreMystery() || DataProvider.HasPurchasedMoreMystery75() || playerLevel < 7)
					{
						storeList.RemoveAt(i);
					}
				}
				else if (storeItemData.id == "mergegems_permanent_crate_2x")
				{
					// Both drop-increase upgrades require the sunset activation level. The 4X one
					// is offered only after the 2X one is bought and until it is bought itself.
					if (DataProvider.HasPurchasedDropIncrease() || playerLevel < World.SunsetWorldActivationLevel)
					{
						storeList.RemoveAt(i);
					}
				}
				else if (storeItemData.id == "mergegems_permanent_crate_4x")
				{
					if (!DataProvider.HasPurchasedDropIncrease() || DataProvider.HasPurchasedDropIncrease4X() || playerLevel < World.SunsetWorldActivationLevel)
					{
						storeList.RemoveAt(i);
					}
				}
				else if (storeItemData.id.StartsWith("mergegems_permanent_crate_tier"))
				{
					
					var betterCrateType = (int) playerData.BetterCrateType;
					// Only the last character of the id is read as the tier number, so a single
					// digit is assumed. The item is kept only if tier minus one is exactly one
					// above BetterCrateType. For example, with BetterCrateType 2, only tier4
					// stays.
					var lastChar = storeItemData.id.Substring(storeItemData.id.Length - 1, 1);
					var itemCrateType = int.Parse(lastChar) - 1;
					if (itemCrateType - betterCrateType != 1)
					{
						storeList.RemoveAt(i);
					}
				}

			}
			// Surviving items are loaded with fresh indices 0..n-1 under
			// CURRENCY_STORE_ITEM_LIST_KEY.
			string storeItemsList = LoadObjectListIntoContext(storeList.ConvertAll(item => (object) item), CURRENCY_STORE_ITEM_LIST_KEY);


			// A change in the shop button's visibility is passed on to force the new-item badge.
			bool newItemInShop = UpdateShopButton();
			UpdateShopNotification(storeList, newItemInShop);

	        // The background matches the item count from 1 to 5. Zero items, or more than five,
	        // fall back to "onecurrency".
	        switch (storeList.Count)
	        {
				case 3:
					SetShopBackground("threecurrency");
					break;
					case 2:
	                SetShopBackground("twocurrency");
	                break;
					case 1:
						SetShopBackground("onecurrency");
						break;
					case 4:
						SetShopBackground("fourcurrency");
						break;
					case 5:
						SetShopBackground("fivecurrency");
						break;
					default:
					SetShopBackground("onecurrency");
						break;
			}

			// An empty list leaves the previous CURRENCY_STORE_LIST_KEY value in place.
			if (storeItemsList.Any())
			{
				SetValue(CURRENCY_STORE_LIST_KEY, storeItemsList, WorldType.First);
			}
		}
		
		/// <summary>
		/// Decides whether the shop button shows, and returns true only when this differs from the
		/// currently bound value.
		/// </summary>
		public bool UpdateShopButton()
		{
			bool activate = true;
			BetterCrateType betterCrateType = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").BetterCrateType;
			int playerLevel = DataProvider.GetRealPlayerLevel(WorldType.First);
			// Below level 5 the button is hidden. Otherwise it shows while better crate tiers
			// remain, and at TierSeven it shows only if a mystery-chance (level 7+) or 4X drop
			// (sunset level+) upgrade is still unbought.
			if (playerLevel < 5)
			{
				activate = false;
			}
			else
			{
				activate = betterCrateType != BetterCrateType.TierSeven;
				if (!activate)
				{
					if (playerLevel >= 7)
					{
						activate = !DataProvider.HasPurchasedMoreMystery75();
					}
										
					if (!activate && playerLevel >= World.SunsetWorldActivationLevel)
					{
						activate = !DataProvider.HasPurchasedDropIncrease4X();
					}
				}
			}
			
			// The value is written in both branches; only the return value differs.
			// UpdateCurrencyStoreList uses that return value to force the shop notification.
			if (GetValue<bool>(UI_INGAME_SHOPBUTTON_ACTIVE) != activate)
			{
				SetValue(UI_INGAME_SHOPBUTTON_ACTIVE, activate, WorldType.First);
				return true;
			}
			
			SetValue(UI_INGAME_SHOPBUTTON_ACTIVE, activate, WorldType.First);
			return false;
		}

		public void UpdateRemoveAdsButton()
		{
			bool activate = false;
			IPersistencyService persistenceService = ServiceLocator.Instance.GetService<IPersistencyService>();
			// The remove-ads button shows only below level 5, while ads are not removed and the
			// persisted "Shop" flag is true. A missing flag counts as false.
			if (DataProvider.GetRealPlayerLevel(WorldType.First) < 5 && !DataProvider.IsRemoveAds() && persistenceService.GetBool("Shop", false))
			{
				activate = true;
			}
			SetValue(UI_INGAME_REMOVEADS_ACTIVE, activate, WorldType.First);
		}
        /// <summary>
        /// Decides whether the starter-pack button shows. Along the way it may advance the pack
        /// controller's state, remove packs from AvailablePacks and set LoopCount, so each call can
        /// change later results.
        /// </summary>
        public void UpdateStarterpackButtonActive()
        {
            var playerData = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            // The button is a candidate only in the LastChance or StarterPack states.
            var isStarterPackExpiered = playerData.StarterPackData.State == StarterPackState.LastChance ||  playerData.StarterPackData.State == StarterPackState.StarterPack;
			Debug.Log("UpdateStarterpackButtonActive " +playerData.StarterPackData.LoopCount + " " +playerData.StarterPackData.State);
            // From crate tier 2 up, the starter offer is retired. The controller may advance, the
            // Starter pack is removed, and LoopCount becomes at least 1.
            if (isStarterPackExpiered && (int) playerData.BetterCrateType >= 2)
            {
	            
	            if (AvailablePacks.Any())
	            {
		            if (playerData.StarterPackData.LoopCount > 0)
		            {
			            IterateLoopCount = IterateLoopCountFunc();
			            // IterateLoopCount is the numeric PackState chosen for this loop. It is
			            // compared with raw numbers, so these checks depend on the enum's numeric
			            // values.
			            if (IterateLoopCount == 2 || ((int) playerData.StarterPackData.State == 0))
			            {
				            isStarterPackExpiered = false;
				            StarterPackController.Instance.NextState();
			            }
		            }
		            else
		            {
			            isStarterPackExpiered = false;
			            StarterPackController.Instance.NextState();
		            }
		            
	            }
	            
				RemovePack(PackState.Starter);
				if (playerData.StarterPackData.LoopCount == 0)
				{
					playerData.StarterPackData.LoopCount = 1;
				}
				
            }

            // Once every pack has been removed, the button stays hidden regardless of state.
            if (!AvailablePacks.Any())
            {
	            isStarterPackExpiered = false;
            }
            else
            {

	            // Owning the 4X drop upgrade retires the City pack. Owning the tier2 mystery
	            // upgrade retires the Mayor pack. Each may first advance the controller when the
	            // loop value and LastChance state match.
	            if (isStarterPackExpiered && DataProvider.HasPurchasedDropIncrease4X())
	            {
		            
		            if (AvailablePacks.Any())
		            {
			            IterateLoopCount = IterateLoopCountFunc();
			            if (IterateLoopCount == 0 && playerData.StarterPackData.State == StarterPackState.LastChance)
			            {
				            isStarterPackExpiered = false;
				            StarterPackController.Instance.NextState();
			            }
		            }

		            RemovePack(PackState.City);
	            }

	            if (isStarterPackExpiered && DataProvider.HasPurchasedMoreMystery75())
	            {
		            if (AvailablePacks.Any())
		            {
			            IterateLoopCount = IterateLoopCountFunc();
			            if (IterateLoopCount == 1 && playerData.StarterPackData.State == StarterPackState.LastChance)
			            {
				            isStarterPackExpiered = false;
				            StarterPackController.Instance.NextState();
			            }
		            }
		            
		            RemovePack(PackState.Mayor);

	            }
	            // Checked again because the removals above may have emptied the list.
	            if (!AvailablePacks.Any())
	            {
		            isStarterPackExpiered = false;
	            }
            }

				Debug.Log("UpdateStarterpackButtonActive " + isStarterPackExpiered);
            // Only a visible button gets its image refreshed and a "visible" tracking event.
            if (isStarterPackExpiered)
            {
                SetStarterpackButtonImageState();
				OffersGameTracker.SendEvent("visible");
            }
            SetValue(UI_STARTERPACK_BUTTON_ACTIVE, isStarterPackExpiered, WorldType.First);
        }

        /// <summary>
        /// Counts buildings of a type in the given world that meet the purchase condition and are
        /// unlocked. Unlike the shop filter, cost is not checked.
        /// </summary>
        public int GetAvailableBuildingsCount(BuildingType type, WorldType worldType)
        {
			int count = 0;
			List<BuildingVO> buildings = DataProvider.GetAllPurchasableBuildingsOfType(type, worldType);

			foreach (BuildingVO vo in buildings)
			{
				bool hasMetPurchaseCondition = DataProvider.HasMetPurchaseConditionForBuildingId(vo.id);
				if (hasMetPurchaseCondition && DataProvider.IsBuildingUnlocked(vo.id))
				{
					count++;
				}
			}

			return count;
        }
        public void UpdateMysteryBoxData()
        {
            var data = DataProvider.GetMysteryBoxDataOfType(DataProvider.GIFT_BOX_SHOP_ID);
			LoadObjectIntoContext("mysteryBox", data);
			// The mystery box counts as unlocked above real level 4 in the active world.
			bool mysteryBoxUnlocked = DataProvider.GetRealPlayerLevel(World.ActiveWorld) > 4;
			SetValue("mysteryBox.mysteryBoxLocked", mysteryBoxUnlocked ? "mysteryBoxUnlocked" : "mysteryBoxLocked", WorldType.First);
        }

        public void SetDiscoveredBuilding(Sprite sprite, string name)
        {
			SetValue(DISCOVERED_BUILDING_IMAGE_KEY, sprite, WorldType.First);
			SetValue(DISCOVERED_BUILDING_TITLE_KEY, name, WorldType.First);
		}

        public void SetNewWinterChestImage(WinterChestState state)
        {
			SetValue(DISCOVERED_WINTER_CHEST_IMG, state.ToString(), WorldType.First);
		}

		public void SetInfoPopup(string title, string description, string imageState = "off")
		{
			SetValue(INFO_POPUP_TITLE_KEY, title, WorldType.First);
			SetValue(INFO_POPUP_DESCRIPTION_KEY, description, WorldType.First);
		    SetValue(INFO_POPUP_TITLE_IMAGE_KEY, imageState, WorldType.First);
        }
		public void SetAreaTransitionsPopup(string imageState)
		{
			SetValue(AREA_TRANSITIONS, imageState, WorldType.First);
		}
		public void SetTownSwitchState(string state)
		{
			SetValue(UI_TOWNSWITCH_STATE, state, WorldType.First);
		}
		public void SetWinterChestBonusSwitchState(string state)
		{
			SetValue(UI_WINTER_CHEST_BONUS_STATE, state, WorldType.First);
		}

		public void SetDiamondPopupDescription(string description)
		{
			SetValue(INFO_DIAMOND_DESCRIPTION_KEY, description, WorldType.First);
		}

		public void SetAccumulatedCurrencyPopup(string title, string description, string descriptonDouble, string amount, string buttonState)
		{
			SetValue(ACCUMULATED_CURRENCY_POPUP_TITLE_KEY, title, WorldType.First);
			SetValue(ACCUMULATED_CURRENCY_POPUP_DESCRIPTION_KEY, description, WorldType.First);
			SetValue(ACCUMULATED_CURRENCY_POPUP_DESCRIPTION_DOUBLE_KEY, descriptonDouble, WorldType.First);
		    SetValue(ACCUMULATED_CURRENCY_POPUP_DESCRIPTION_DOUBLE_AMOUNT_KEY, amount, WorldType.First);
			SetValue(UI_REWARDED_DOUBLE_OFFLINE_GAIN_REWARDED_BUTTON_STATE, buttonState, WorldType.First);
        }
        
		/// <summary>
		/// Shows the double-gold remaining time and progress. The colour is active while any time
		/// remains.
		/// </summary>
		public void UpdateRemainingTimeContext(int value, WorldType worldType)
		{
            UpdateDoubleGoldProductionColor(value > 0, worldType);
			// Example: 3725 seconds → 62 minutes total → "01:02:05". Hours are not wrapped at 24.
			int allSeconds = value % 60;
            int allMinutes = value / 60;
			int minutes = allMinutes % 60;
			int hours = allMinutes / 60;
			SetValue(DOUBLE_GOLD_PRODUCTION_TIME_TEXT, string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, allSeconds), worldType);
            // The fill is value / 28800, so 14400 gives 0.5. Values above 28800 give a fill above
            // 1.
            SetValue(DOUBLE_GOLD_PRODUCTION_TIME_FIll, value / 28800f, worldType);
        }

		public void UpdateEventTimerContainer(bool value)
		{
			SetValue(EVENT_REMAINING_TIME_ACTIVE, value, WorldType.First);
		}

		/// <summary>
		/// Turning the feature on or off resets the timer colour to the inactive pair; later time
		/// ticks recolour it. The top bar moves only for the First and Third worlds.
		/// </summary>
		public void UpdateDoubleGoldProductionActive(bool value, WorldType worldType)
		{
			SetValue(DOUBLE_GOLD_PRODUCTION_ACTIVE, value, worldType);
			UpdateDoubleGoldProductionColor(false, worldType);
			if (worldType == WorldType.First)
			{
				UpdateTopBarPosition(value);
            }

			if (worldType == WorldType.Third)
			{
				UpdateWinterTopBarPosition(value);
			}
        }

		/// <summary>
		/// Shows or hides the sunset crate-timer rewarded button, resets its colour to inactive and
		/// shifts the sunset top bar.
		/// </summary>
		public void UpdateCrateTimerRewardedActive(bool value)
		{
			SetValue(SUNSET_CRATE_TIMER_REWARDED_BUTTON_ACTIVE, value, WorldType.First);
			UpdateSunsetCrateTimerColor(false);
			UpdateSunsetTopBarPosition(value);
		}

		public void UpdateCrateTimerRewardedActiveWinter(bool value)
		{
			SetValue(WINTER_CRATE_TIMER_REWARDED_BUTTON_ACTIVE, value, WorldType.First);
			UpdateWinterCrateTimerColor(false);
			UpdateWinterTopBarPosition(value);
		}

		public void UpdateCrateTimerRemaining(float value)
		{
			// Minutes are not wrapped at 60, so 3725.4 seconds shows as "62:05". Fractions of a
			// second are truncated.
			int allSeconds = (int)(value % 60f);
			int allMinutes = (int)(value / 60f);
			SetValue(SUNSET_CRATE_TIMER, $"{allMinutes:00}:{allSeconds:00}", WorldType.First);
		}

	    public void UpdateStarterpackTimerRemaining(TimeSpan timeSpan)
        {
            // TotalHours is used so that spans longer than a day keep counting up, for example
            // "26:00:00", instead of wrapping.
            SetValue(STARTERPACK_REMAINING_TIME, $"{(int)timeSpan.TotalHours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}", WorldType.First);
	    }

        public void UpdateWinterCrateTimerRemaining(float value)
		{
			int allSeconds = (int)(value % 60f);
			int allMinutes = (int)(value / 60f);
			SetValue(WINTER_CRATE_TIMER, $"{allMinutes:00}:{allSeconds:00}", WorldType.First);
		}

		public void UpdateCrateTimerActive(bool value)
		{
			SetValue(SUNSET_CRATE_TIMER_ACTIVE, value, WorldType.First);
			UpdateSunsetCrateTimerColor(value);
		}
        
        public void UpdateWinterCrateTimerActive(bool value)
		{
			SetValue(WINTER_CRATE_TIMER_ACTIVE, value, WorldType.First);
			UpdateWinterCrateTimerColor(value);
		}

		/// <summary>
		/// Computes the slow and fast crate times for the faster-crates popup from the second-world
		/// crateSpawnTime.
		/// </summary>
		public void UpdateFasterCratesPopupSlowFastTexts()
		{
			var defaultSpawnTime = DataProvider.GetSingleData<GameConfig>("Data/second_world_data").crateSpawnTime;
			if (DataProvider.HasPurchasedDropIncrease())
			{
				// The 2X purchase halves the base, and the 4X purchase halves it again but only if
				// 2X is also owned. A base of 10 becomes 5, then 2.5, and the fast value is always
				// half of that: 1.25.
				defaultSpawnTime *= 0.5f;
				if (DataProvider.HasPurchasedDropIncrease4X())
				{
					defaultSpawnTime *= 0.5f;
				}
				SetValue(SUNSET_FASTERCRATE_2XICON_ACTIVE, true, WorldType.First);
			}
			else
			{
				SetValue(SUNSET_FASTERCRATE_2XICON_ACTIVE, false, WorldType.First);
			}
			var defaultSpawnTime2X = defaultSpawnTime *0.5f;
			SetValue(SUNSET_FASTERCRATE_SLOW_TIME, defaultSpawnTime, WorldType.First);
			SetValue(SUNSET_FASTERCRATE_FAST_TIME, defaultSpawnTime2X, WorldType.First);
		}

		/// <summary>
		/// When value is true, the text and drop-shadow colours are (3,202,46) and (0,83,17).
		/// Otherwise they are (144,29,68) and (65,8,29). The two crate-timer colour methods below
		/// use the same pairs.
		/// </summary>
		public void UpdateDoubleGoldProductionColor(bool value, WorldType worldType)
		{
			Color32 colorNormal = new Color32(3, 202, 46, 255);
			Color32 colorNormalDrop = new Color32(0, 83, 17, 255);
			if (!value)
			{
                colorNormal = new Color32(144, 29, 68, 255);
				colorNormalDrop = new Color32(65, 8, 29, 255);
            }
			
			SetValue(DOUBLE_GOLD_PRODUCTION_COLOR, colorNormal, worldType);
			SetValue(DOUBLE_GOLD_PRODUCTION_COLOR_DROP, colorNormalDrop, worldType);
		}
        public void UpdateSunsetCrateTimerColor(bool value)
        {
            Color32 colorNormal = new Color32(3, 202, 46, 255);
			Color32 colorNormalDrop = new Color32(0, 83, 17, 255);
			if (!value)
			{
				colorNormal = new Color32(144, 29, 68, 255);
				colorNormalDrop = new Color32(65, 8, 29, 255);
			}

			SetValue(SUNSET_CRATE_TIMER_BUTTON_COLOR, colorNormal, WorldType.First);
			SetValue(SUNSET_CRATE_TIMER_BUTTON_COLOR_DROP, colorNormalDrop, WorldType.First);
		}

		public void UpdateWinterCrateTimerColor(bool value)
		{
			Color32 colorNormal = new Color32(3, 202, 46, 255);
			Color32 colorNormalDrop = new Color32(0, 83, 17, 255);
			if (!value)
			{
				colorNormal = new Color32(144, 29, 68, 255);
				colorNormalDrop = new Color32(65, 8, 29, 255);
			}

			SetValue(WINTER_CRATE_TIMER_BUTTON_COLOR, colorNormal, WorldType.First);
			SetValue(WINTER_CRATE_TIMER_BUTTON_COLOR_DROP, colorNormalDrop, WorldType.First);
		}

		public void UpdateTopBarPosition(bool value)
		{
			SetValue(TOPBAR_POSITION, value, WorldType.First);
		}
		public void UpdateWinterTopBarPosition(bool value)
		{
			SetValue(WINTER_TOPBAR_POSITION, value, WorldType.First);
		}
		public void UpdateSunsetTopBarPosition(bool value)
		{
			SetValue(SUNSET_TOPBAR_POSITION, value, WorldType.First);
		}

		/// <summary>
		/// Exactly one world and shop flag pair is true, the one matching worldType. An unknown
		/// value sets all six to false.
		/// </summary>
		public void SetWorld(WorldType worldType)
		{
			SetValue(UI_WORLD_MAIN, worldType == WorldType.First, WorldType.First);
            SetValue(UI_SHOP_GREENLAND, worldType == WorldType.First, WorldType.First);
			SetValue(UI_WORLD_SUNSET, worldType == WorldType.Second, WorldType.First);
            SetValue(UI_SHOP_SUNSET, worldType == WorldType.Second, WorldType.First);
			SetValue(UI_WORLD_WINTER, worldType == WorldType.Third, WorldType.First);
			SetValue(UI_SHOP_WINTER, worldType == WorldType.Third, WorldType.First);
		}

		public void UpdateGreenlandIsFull(bool isFull)
		{
			SetValue(UI_INGAME_NOTIFICATION_GREEENLAND_FULL, isFull, WorldType.First);
        }

		public void UpdateAchievementUIState(bool hasNew)
        {
            SetValue(UI_INGAME_NOTIFICATION_NEW_ACHIEVEMENT, hasNew, WorldType.First);
		}

		public void UpdateSunsetIsFull(bool isFull)
        {
            SetValue(UI_INGAME_NOTIFICATION_SUNSET_FULL, isFull, WorldType.First);
        }

		public void UpdateWinterIsFull(bool isFull)
		{
			SetValue(UI_INGAME_NOTIFICATION_WINTER_FULL, isFull, WorldType.First);
		}

		public void UpdateWorldButtons(bool value)
		{
			SetValue(UI_WORLD_BUTTON_CHANGE, value, WorldType.First);
		}

        public void UpdateGreenlandWorldButtons(bool value)
        {
            SetValue(UI_GREENLAND_WORLD_BUTTON_CHANGE, value, WorldType.First);
        }
        public void UpdateSunsetWorldButtons(bool value)
        {
            SetValue(UI_SUNSETLAND_WORLD_BUTTON_CHANGE, value, WorldType.First);
        }
        public void UpdateWinterWorldButtons(bool value)
        {
			SetValue(UI_WINTER_WORLD_BUTTON_CHANGE, value, WorldType.First);
        }

	    public void UpdateSunsetButtonAnimation(bool value)
	    {
			SetValue(SUNSET_BUTTON_ANIMATION, value, WorldType.First);
	    }
        public void UpdatePrestigeBadgeButtonAnimation(bool value)
	    {
			SetValue(PRESTIGE_BADGE_BUTTON_ANIMATION, value, WorldType.First);
	    }	    
		public void UpdatePrestigeButtonAnimation(bool value)
	    {
			SetValue(PRESTIGE_BUTTON_ANIMATION, value, WorldType.First);
	    }
	    public void UpdateWinterChestButtonAnimation(bool value)
	    {
			SetValue(WINTERCHEST_BUTTON_ANIMATION, value, WorldType.First);
	    }

		public void UpdateWinterButtonAnimation(bool value)
		{
			SetValue(WINTER_BUTTON_ANIMATION, value, WorldType.First);
		}

        public void SetShopButtonNoticationImage(bool hasNewItemInShop)
        {
            SetValue(UI_SHOP_NOTIFICATION_NEW_ITEM, hasNewItemInShop, WorldType.First);
        }

        public void SetShopBackground(string backgroundState)
        {
            SetValue(SHOP_BACKGROUND, backgroundState, WorldType.First);
        }

		public void UpdateRemoveAdsText()
		{
			SetValue(REMOVEADS_TEXT_ACTIVE, !DataProvider.IsRemoveAds(), WorldType.First);
        }

        /// <summary>
        /// Sets the new-item badge and remembers the current store ids for the next comparison.
        /// </summary>
        public void UpdateShopNotification(List<StoreItemData> storeListItems, bool forceNotification)
		{
            bool hasNewItem = false;
            // On the first call there is nothing to compare with, so no badge is shown, even when
            // forced.
            if (StoreItems.Count == 0)
            {
                hasNewItem = false;
            }
            else
            {
                // A shorter list is never treated as new. Otherwise any id not seen last time sets
                // the badge.
                if (storeListItems.Count >= StoreItems.Count)
                {
                    foreach (var storeItem in storeListItems)
                    {
                        if (!StoreItems.Contains(storeItem.id))
                        {
                            hasNewItem = true;
                            break;
                        }
                    }
                }
                if (forceNotification)
                {
                    hasNewItem = true;
                }
            }
            // The remembered ids are replaced on every call, so an item counts as new only once.
            StoreItems.Clear();
            foreach (var storeItem in storeListItems)
            {
                StoreItems.Add(storeItem.id);
            }
			SetValue(UI_INGAME_NOTIFICATION_SHOP_NEW, hasNewItem, WorldType.First);
		}

        public void UpdateSettingsMusicSoundButtons()
        {
            PlayerData playerData = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            Color32 colorNormal = new Color32(55, 177, 102,255);
			Color32 colorDisabled = new Color32(109, 120, 113, 255);
			string sound;
            string music;
			Color32 soundColor = playerData.AudioEnabled ? colorNormal : colorDisabled;
			Color32 musicColor = playerData.MusicEnabled ? colorNormal : colorDisabled; ;
            sound = playerData.AudioEnabled ? "ON" : "OFF";
            music = playerData.MusicEnabled ? "ON" : "OFF";
			SetValue(UI_SETTINGS_SOUND_IMAGE, soundColor, WorldType.First);
			SetValue(UI_SETTINGS_MUSIC_IMAGE, musicColor, WorldType.First);
            SetValue(UI_SETTINGS_SOUND_TEXT, "SOUND " + sound, WorldType.First);
            SetValue(UI_SETTINGS_MUSIC_TEXT, "MUSIC " + music, WorldType.First);
		}

        /// <summary>
        /// The same state is written to all four rewarded buttons, so they always show alike.
        /// </summary>
        public void SetRewardedButtonState(string state)
		{
			SetValue(UI_REWARDED_DOUBLE_OFFLINE_GAIN_BUTTON_STATE, state, WorldType.First);
            SetValue(UI_REWARDED_DOUBLE_GOLD_PRODUCTION_BUTTON_STATE, state, WorldType.First);
            SetValue(UI_REWARDED_MYSTERYBOX_RESPIN_BUTTON_STATE, state, WorldType.First);
			SetValue(UI_REWARDED_FASTERCRATES_BUTTON_STATE, state, WorldType.First);
		}

        /// <summary>
        /// Plays the currency-gain effect: a floating amount at the tagged target, a merge effect,
        /// and a world-specific particle that flies to the currency icon, which then pulses.
        /// </summary>
        public void PlayBonusAnimation(string floatingBonusObjectName)
        {
            Debug.Log("played world change bonus animation");
            GameObject icon = GameObject.FindGameObjectWithTag("CurrencyIcon");
            string effect = "goldFX";
            // The effect name follows the active world. Any other world keeps "goldFX".
            switch (World.ActiveWorld)
            {
                case WorldType.First:
                    effect = "goldFX";
                    break;
                case WorldType.Second:
                    effect = "bucksFX";
                    break;
                case WorldType.Third:
                    effect = "winterFX";
                    break;
            }

            // Without an object tagged "CurrencyIcon", nothing is spawned and the earned total is
            // not reset.
            if (icon != null)
            {
                Vector3 targetPosition = GameObject.FindGameObjectWithTag(floatingBonusObjectName).transform.position;
                var floatingBonusFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("floatingBonusFX");
                var mergeFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("mergeFX");
                var pos = targetPosition;
                // The effects are placed one unit past the camera's z, and their scale follows
                // orthographicSize so they keep the same size on screen at any zoom.
                pos.z = Camera.main.transform.position.z + 1;
                floatingBonusFX.transform.position = pos;
                floatingBonusFX.transform.localScale = Vector3.one / 10f * Camera.main.orthographicSize;

                var floatingGameObject = floatingBonusFX.GetComponent<FloatingGameObject>();
                // The accumulated total is formatted with the "##.0" pattern and then reset to 0,
                // so each total is shown once.
                var tempTotalEarned = GetTotalEarnedCoin();
                var totalCoin = GetTotalEarnedCoin();
                var postfix = Utils.GetFormattedValue(tempTotalEarned, ref totalCoin);
                var finalCashText = totalCoin.ToString("##.0") + postfix;
                SetTotalEarnedCoin(0);
                floatingGameObject.SetText(finalCashText, Color.white);
                floatingGameObject.SetText(finalCashText);
                floatingGameObject.SetImageType((FloatingGameObjectType)World.ActiveWorld);
                floatingGameObject.Animate();

                mergeFX.transform.position = pos;
                mergeFX.transform.localScale = Vector3.one / 10f * Camera.main.orthographicSize;

	            float movementTime = 1f;
                var xpFX =  ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject(effect);
                xpFX.transform.position = targetPosition;
                xpFX.transform.localScale = Vector3.one / 8f * Camera.main.orthographicSize;

                // The particle travels to the icon in movementTime seconds and is deactivated one
                // movementTime later.
                LeanTween.move(xpFX, icon.transform.position, movementTime)
                    .setOnComplete(() =>
                    {
                        LeanTween.delayedCall(movementTime, () =>
                        {
                            xpFX.SetActive(false);
                        });
                    });


                // After movementTime, any running tween on the icon is cancelled and its scale
                // reset. It then scales to 2× and back, each over 0.15 s.
                LeanTween.delayedCall(movementTime, () =>
                {
                    LeanTween.cancel(icon);
                    icon.transform.localScale = Vector3.one;
                    LeanTween.scale(icon, Vector3.one * 2, 0.15f).setEase(LeanTweenType.easeOutCubic)
                    .setOnComplete(() =>
                    {
                        LeanTween.scale(icon, Vector3.one, 0.15f).setEase(LeanTweenType.easeInCubic);
                    });
                });
            }
        }
        /// <summary>
        /// Running total shown by PlayBonusAnimation. Callers set it, and the animation clears it.
        /// </summary>
        private double _totalEarned;

        public void SetTotalEarnedCoin(double totalEarned)
        {
            _totalEarned = totalEarned;
        }

        public double GetTotalEarnedCoin()
        {
            return _totalEarned;
        }

	    public void SetEventPopupState(WinterEventPopupState state, WinterChestState youGotState = WinterChestState.None)
	    {
	    	// The popup state is written in lower case. The "you got" state is written only for
	    	// EventEnd.
	    	SetValue(UI_EVENTPOPUP_STATE, state.ToString().ToLower(), WorldType.First);
			if (state == WinterEventPopupState.EventEnd)
			{
				SetValue(UI_EVENTPOPUP_YOUGOT_STATE, youGotState.ToString(), WorldType.First);
			}
	    }

	    /// <summary>
	    /// The first positive prestige state sets PrestigeTutorial to 1, starts the badge animation
	    /// and persists player data. Badge visibility and id are updated on every call.
	    /// </summary>
	    public void UpdatePrestigeBadges(int prestigeState)
		{
			PlayerData playerData = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
			if (playerData != null)
			{
				if (playerData.PrestigeTutorial == 0)
				{
					if (prestigeState > 0)
					{
						playerData.PrestigeTutorial = 1;
						UpdatePrestigeBadgeButtonAnimation(true);
						DataProvider.PersistPlayerData();
					}
				}
			}

			SetValue(TOPBAR_PRESTIGE_BADGE_STATE, prestigeState > 0, WorldType.First);
			SetValue(TOPBAR_PRESTIGE_BADGE_ID, prestigeState, WorldType.First);
		}

	    /// <summary>
	    /// Picks the pack for the current loop: (LoopCount − 1 + Count) % Count. With 3 packs,
	    /// LoopCount 1 gives index 0 and LoopCount 0 gives index 2. Callers check
	    /// AvailablePacks.Any() first, because a count of zero would divide by zero.
	    /// </summary>
	    private int IterateLoopCountFunc()
	    {
		    PlayerData playerData = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
		    int tempIndex = playerData.StarterPackData.LoopCount - 1;
		    tempIndex += _gameDataContext.AvailablePacks.Count;
		    tempIndex %= _gameDataContext.AvailablePacks.Count;
		    return (int) _gameDataContext.AvailablePacks[tempIndex];
	    }
	    

		/// <summary>
		/// Chooses the starter-pack button image index from available worlds and remove-ads status.
		/// The base indices run 0–5.
		/// </summary>
		public void SetStarterpackButtonImageState()
		{
			PlayerData playerData = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
			var isBuckAvailable = playerData.GetExperience(WorldType.Second) > 0;
            var isWinterAvailable = playerData.GetExperience(WorldType.Third) > 0;
            var isRemoveAdsActive = DataProvider.IsRemoveAds();

            var index = -1;
			// Winter experience takes precedence over bucks experience. Each pair differs by
			// whether ads are removed: winter 4/5, bucks 0/2, neither 1/3.
			if (isWinterAvailable)
			{
			    index = isRemoveAdsActive ? 5 : 4;
			}
			else if (isBuckAvailable)
			{
			    index = isRemoveAdsActive ? 2 : 0;
			}
			else
			{
			    index =  isRemoveAdsActive ? 3 : 1;
			}

		    // After the first loop, City adds 6 and Mayor adds 12, giving 18 possible images.
		    // Example: bucks without remove ads in a Mayor loop gives 12.
		    if (playerData.StarterPackData.LoopCount > 0)
		    {
			    if (AvailablePacks.Any())
			    {
				    IterateLoopCount = IterateLoopCountFunc();
				    switch ((PackState) IterateLoopCount)
				    {
					    case PackState.City:
						    index +=6;
						    break;
					    case PackState.Mayor:
						    index +=12;
						    break;
				    }
			    }
		    }

			BottomPanelView.UpdateStarterPackButton(index);
		}
		
		/// <summary>
		/// Fills the starter-pack popup title, item state and reward text. The reward is based on
		/// current gold-per-second rates.
		/// </summary>
		public void UpdateStarterpackPopup(string titleText, string state)
		{
			PlayerData playerData = DataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
			var isBuckAvailable = playerData.GetExperience(WorldType.Second) > 0;
            var isWinterAvailable = playerData.GetExperience(WorldType.Third) > 0;

			SetValue(STARTERPACK_POPUP_TITLE_TEXT, titleText, WorldType.First);
			
			// A null state is derived from remove-ads status; a given state is used as is.
			if(state == null) { state =  DataProvider.IsRemoveAds() ?  "disableRemoveAds" :  "enableRemoveAds";}
			else { Debug.Log("STATE STATE STATE "+state);}
			SetValue(STARTERPACK_POPUP_ITEM_STATE, state, WorldType.First);
			
			var itemState = isBuckAvailable? "coinsandbucks" : "coins";
			if (isWinterAvailable)
			{
				SetValue(STARTERPACK_POPUP_ITEM_COINSBUCKS_STATE, "coinsbucksandazteccoins", WorldType.First);
			}
			else
			{
				SetValue(STARTERPACK_POPUP_ITEM_COINSBUCKS_STATE, itemState, WorldType.First);
			}

			// The reward multiplies each world's rate by 7200 seconds with remove ads, or 5400
			// without. At 10 gold per second without remove ads, this is 54000.
			float remainingTime = DataProvider.IsRemoveAds() ? 7200 : 5400;
			double CoinRewardBasedOnEarning = _gameDataContext.GetCurrentGoldPerSecond(WorldType.First) * remainingTime;
			double dollarRewardBasedOnEarning = _gameDataContext.GetCurrentGoldPerSecond(WorldType.Second) * remainingTime;
			double winterCoinRewardBasedOnEarning = _gameDataContext.GetCurrentGoldPerSecond(WorldType.Third) * remainingTime;
			
			double temCoin = CoinRewardBasedOnEarning;
			string coinPostFix = Utils.GetFormattedValue(CoinRewardBasedOnEarning, ref temCoin);
			var coinNumberFormat = temCoin >= 1000 ? "{0:F2}{1}" : "{0}{1}";
			var coinColor = "#545E66FF";
			string Coins = $"<color={coinColor}>{string.Format(coinNumberFormat, temCoin.ToString("#.##"), coinPostFix)}</color>";
			
			double temDollar = dollarRewardBasedOnEarning;
			string dollarPostFix = Utils.GetFormattedValue(dollarRewardBasedOnEarning, ref temDollar);
			var dollarNumberFormat = temDollar >= 1000 ? "{0:F2}{1}" : "{0}{1}";
			var dollarColor = "#545E66FF";
			string Dollars = $"<color={dollarColor}>{string.Format(dollarNumberFormat, temDollar.ToString("#.##"), dollarPostFix)}</color>";
			
			double temWinterCoin = winterCoinRewardBasedOnEarning;
			string winterCoinPostFix = Utils.GetFormattedValue(winterCoinRewardBasedOnEarning, ref temWinterCoin);
			var winterCoinNumberFormat = temWinterCoin >= 1000 ? "{0:F2}{1}" : "{0}{1}";
			var winterCoinColor = "#545E66FF";
			string WinterCoins = $"<color={winterCoinColor}>{string.Format(winterCoinNumberFormat, temWinterCoin.ToString("#.##"), winterCoinPostFix)}</color>";
			// Winter shows three currencies, bucks two, and otherwise only coins under a separate
			// key.
			if (isWinterAvailable)
			{
				SetValue(STARTERPACK_POPUP_ITEM_COINSBUCKS_DESCRIPTION_TEXT, Coins + " COINS\n" + Dollars+ " DIAMONDS\n" + WinterCoins + " AZTEC COINS", WorldType.First);
			}
			else if (isBuckAvailable)
			{
				SetValue(STARTERPACK_POPUP_ITEM_COINSBUCKS_DESCRIPTION_TEXT, Coins + " COINS\n" + Dollars+ " DIAMONDS", WorldType.First);
			}
			else
			{
				SetValue(STARTERPACK_POPUP_ITEM_COINS_DESCRIPTION_TEXT, Coins + " COINS", WorldType.First);
			}
		}
	}
