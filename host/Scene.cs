/*
 * Builds the game's scene in code and starts it. Load creates every root inactive: the cameras, a
 * terrain collider, the event system, the Canvas with the HUD, the world top bars and one panel
 * per Screens entry with its UIView. It then reparents the Nesting pairs, hands shared objects to
 * the HUD, places the tutorial targets and attaches the bindings from the Bindings table, and adds
 * Main last before switching the roots on. Locate and Below find objects through the "Holder"
 * wrappers that Bind.Add puts around ActiveBinding targets, so order matters: Nesting must run
 * before any binding that uses a nested path. List screens get a ListComponentBinding and an item
 * template under the inactive Prefabs root, and that template carries the "row:" bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrataRen.CityMerge;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.UI;
using Game.Scripts.Controllers.UI.Panels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CityMerge.Host {
    /// <summary>
    /// The game's scene as Unity would load it, laid out in code: cameras, the terrain collider, the event systems, the UI
    /// canvas with the HUD (MergeCityNavigationController) and one object per screen, and the object that carries Main.
    /// Objects are built inactive and then switched on in scene order, so every Awake sees the whole scene.
    /// </summary>
    public static class Scene {
        /// <summary>Every screen the code looks up by viewId, and the UIView type it casts it to, in scene order (a later one is drawn above).</summary>
        public static readonly KeyValuePair<string, Type>[] Screens = {
            View<ShopPanelView>("shop_panel_view"),
            View<ShopPanelView>("shop_panel_view_Second"),
            View<ShopPanelView>("shop_panel_view_Third"),
            View<BottomPanelView>("bottom_panel_view"),
            View<SettingsView>("settings_panel"),
            View<AchievementPanelView>("achievement_panel"),
            View<EventPanelView>("event_panel"),
            View<WinterChestPanel>("winter_chest_panel"),
            View<NewWinterChestPanel>("new_winter_chest_info_panel"),
            View<PrestigePanelView>("prestige_panel"),
            View<PrestigeAcceptView>("prestige_info_panel"),
            View<PrestigeAcceptView>("prestige_accept_panel"),
            View<StarterPackPanelView>("starter_pack_panel"),
            View<RemoveAdsPanelView>("remove_ads_popup"),
            View<RateUsPanelView>("rate_us"),
            View<AccumulatedCurrencyPanelView>("accumulated_currency_panel"),
            View<DoubledPanelView>("doubled_panel"),
            View<DiamondPanelView>("diamond_panel"),
            View<DoubleGoldProductionPanelView>("double_gold_production_panel"),
            View<FasterCratesPanelView>("faster_crates_popup"),
            View<MysteryBoxPanelView>("mystery_panel"),
            View<NewBuildingPanelView>("new_building_panel"),
            View<CurrShopRedirectPanelView>("currency_redirect_shop_view"),
            View<CurrencyShopPanelView>("currency_shop_view"),
            View<DropIncreaseShopView>("drop_increase_shop_panel"),
            View<WarningPanelView>("warning_panel"),
            View<InfoPanelView>("info_panel"),
            View<ErrorPanelView>("error_panel"),
            View<EventErrorPanelView>("event_error_panel"),
            View<UIView>("loading_panel"),
            View<UIView>("transitions_panel"),
        };

        /// <summary>Screens that are part of the HUD and stay shown (the inspector's alwaysShow).</summary>
        static readonly HashSet<string> AlwaysShown = new HashSet<string> { "bottom_panel_view" };

        /// <summary>HUD objects that the code finds by tag (FX fly to them), and the HUD buttons that carry a tag.</summary>
        static readonly string[] HudTags = { "CurrencyIcon", "ExperienceBarPivot", "XpIcon" };

        /// <summary>The HUD's top bar of each world (its name, the gamedata flag that shows it, the suffix of its world's values, its world).</summary>
        static readonly string[][] Bars = {
            new[] { "GreenlandBar", GameDataContext.UI_WORLD_MAIN, "", "First" },
            new[] { "SunsetBar", GameDataContext.UI_WORLD_SUNSET, ".Second", "Second" },
            new[] { "WinterBar", GameDataContext.UI_WORLD_WINTER, ".Third", "Third" },
        };

        /// <summary>The two states of a rewarded-video button (gamedata SetRewardedButtonState): the ad offered, or the video loading.</summary>
        const string RewardedButton = "watchRewarded:watchAd", RewardedLoading = "loadingVideo:loading";

        /// <summary>
        /// The scene's data bindings: the object (a path under the Canvas, "row:&lt;list path&gt;" the row template of that list),
        /// where the binding sits ("" on the object, else a child of that name, made when missing), the binding type, its
        /// gamedata path, and for a StateBinding its states as "state:shown,shown" (what one state shows, the others hide). An
        /// ActiveBinding sits on a holder put around its object, and shows or hides it.
        /// </summary>
        static readonly Bind[] Bindings = Bars.SelectMany(WorldBar).Concat(new[] {
            new Bind("changeMainWorldButton", "", typeof(ActiveBinding), GameDataContext.UI_GREENLAND_WORLD_BUTTON_CHANGE),
            new Bind("changeSunsetWorldButton", "", typeof(ActiveBinding), GameDataContext.UI_SUNSETLAND_WORLD_BUTTON_CHANGE),
            new Bind("changeWinterWorldButton", "", typeof(ActiveBinding), GameDataContext.UI_WINTER_WORLD_BUTTON_CHANGE),
            new Bind("changeMainWorldButton", "fullBadge", typeof(ActiveBinding), GameDataContext.UI_INGAME_NOTIFICATION_GREEENLAND_FULL),
            new Bind("changeSunsetWorldButton", "fullBadge", typeof(ActiveBinding), GameDataContext.UI_INGAME_NOTIFICATION_SUNSET_FULL),
            new Bind("changeWinterWorldButton", "fullBadge", typeof(ActiveBinding), GameDataContext.UI_INGAME_NOTIFICATION_WINTER_FULL),
            new Bind("", "gemsText", typeof(TextBinding), GameDataContext.PLAYER_HARD_CURR_KEY),
            new Bind("shopButton", "newBadge", typeof(ActiveBinding), GameDataContext.UI_SHOP_NOTIFICATION_NEW_ITEM),
            new Bind("shopButton", "greenland", typeof(ActiveBinding), GameDataContext.UI_SHOP_GREENLAND),
            new Bind("shopButton", "sunset", typeof(ActiveBinding), GameDataContext.UI_SHOP_SUNSET),
            new Bind("shopButton", "winter", typeof(ActiveBinding), GameDataContext.UI_SHOP_WINTER),
            new Bind("dropIncreaseButton", "", typeof(ActiveBinding), GameDataContext.UI_INGAME_SHOPBUTTON_ACTIVE),
            new Bind("dropIncreaseButton", "newBadge", typeof(ActiveBinding), GameDataContext.UI_INGAME_NOTIFICATION_SHOP_NEW),
            new Bind("removeAdsButton", "", typeof(ActiveBinding), GameDataContext.UI_INGAME_REMOVEADS_ACTIVE),
            new Bind("StarterPackButton", "", typeof(ActiveBinding), GameDataContext.UI_STARTERPACK_BUTTON_ACTIVE),
            new Bind("StarterPackButton", "starterPackTimeText", typeof(TextBinding), GameDataContext.STARTERPACK_REMAINING_TIME),
            new Bind("achievementsButton", "newBadge", typeof(ActiveBinding), GameDataContext.UI_INGAME_NOTIFICATION_NEW_ACHIEVEMENT),
            new Bind("prestigeButton", "", typeof(ActiveBinding), GameDataContext.PRESTIGE_BUTTON_ACTIVE),
            new Bind("PrestigeBadgeButton", "", typeof(ActiveBinding), GameDataContext.TOPBAR_PRESTIGE_BADGE_STATE),
            new Bind("townSwitchBonusButton", "", typeof(StateBinding), GameDataContext.UI_TOWNSWITCH_STATE,
                "greenlandBonus:greenland", "sunsetlandBonus:sunsetland", "winterlandBonus:winterland", "disableBonus:"),
            new Bind("winterChestBonusButton", "", typeof(ActiveBinding), GameDataContext.UI_WINTER_CHEST_BONUS_ACTIVE),
            new Bind("winterChestBonusButton", "", typeof(StateBinding), GameDataContext.UI_WINTER_CHEST_BONUS_STATE,
                "bronzeChestBonus:bronze", "silverChestBonus:silver", "goldChestBonus:gold", "disableChestBonus:"),
            new Bind("GreenlandBar/doubleGoldButton", "", typeof(ActiveBinding), GameDataContext.DOUBLE_GOLD_PRODUCTION_ACTIVE),
            new Bind("GreenlandBar/doubleGoldButton", "doubleGoldTimeText", typeof(TextBinding), GameDataContext.DOUBLE_GOLD_PRODUCTION_TIME_TEXT),
            new Bind("SunsetBar/sunsetCrateTimerRewardedButton", "", typeof(ActiveBinding), GameDataContext.SUNSET_CRATE_TIMER_REWARDED_BUTTON_ACTIVE),
            new Bind("SunsetBar/sunsetCrateTimerRewardedButton", "sunsetCrateTimerText", typeof(ActiveBinding), GameDataContext.SUNSET_CRATE_TIMER_ACTIVE),
            new Bind("SunsetBar/sunsetCrateTimerRewardedButton", "sunsetCrateTimerText", typeof(TextBinding), GameDataContext.SUNSET_CRATE_TIMER),
            new Bind("WinterBar/winterlandDoubleGoldProduction", "", typeof(ActiveBinding), GameDataContext.DOUBLE_GOLD_PRODUCTION_ACTIVE + ".Third"),
            new Bind("WinterBar/winterlandDoubleGoldProduction", "doubleGoldTimeText", typeof(TextBinding), GameDataContext.DOUBLE_GOLD_PRODUCTION_TIME_TEXT + ".Third"),
            new Bind("WinterBar", "winterCrateTimerText", typeof(ActiveBinding), GameDataContext.WINTER_CRATE_TIMER_ACTIVE),
            new Bind("WinterBar", "winterCrateTimerText", typeof(TextBinding), GameDataContext.WINTER_CRATE_TIMER),

            new Bind("bottom_panel_view/progressBarButton", "crateTimerText", typeof(TextBinding), "spawn.crateTimer"),
            new Bind("bottom_panel_view/progressBarButton", "maxCrates", typeof(ActiveBinding), "maxCrates"),
            new Bind("bottom_panel_view", "tapHand", typeof(ActiveBinding), "showTapHand"),

            new Bind("info_panel", "titleText", typeof(TextBinding), GameDataContext.INFO_POPUP_TITLE_KEY),
            new Bind("info_panel", "descriptionText", typeof(TextBinding), GameDataContext.INFO_POPUP_DESCRIPTION_KEY),
            new Bind("info_panel", "", typeof(StateBinding), GameDataContext.INFO_POPUP_TITLE_IMAGE_KEY, "off:", "onGift:gift", "onSunset:sunset", "onWinter:winter", "onMovie:movie"),
            new Bind("warning_panel", "titleText", typeof(TextBinding), GameDataContext.WARNING_POPUP_TITLE_KEY),
            new Bind("warning_panel", "descriptionText", typeof(TextBinding), GameDataContext.WARNING_POPUP_DESCRIPTION_KEY),
            new Bind("warning_panel/Accept", "Text", typeof(TextBinding), GameDataContext.WARNING_POPUP_ACCEPT_KEY),
            new Bind("diamond_panel", "descriptionText", typeof(TextBinding), GameDataContext.INFO_DIAMOND_DESCRIPTION_KEY),
            new Bind("error_panel", "errorText", typeof(TextBinding), GameDataContext.UI_POPUP_REWARDED_ERROR_TEXT),
            new Bind("new_building_panel", "titleText", typeof(TextBinding), GameDataContext.DISCOVERED_BUILDING_TITLE_KEY),
            new Bind("transitions_panel", "", typeof(StateBinding), GameDataContext.AREA_TRANSITIONS, "greenland:greenland", "sunsetland:sunsetland", "winterland:winterland"),

            new Bind("accumulated_currency_panel", "titleText", typeof(TextBinding), GameDataContext.ACCUMULATED_CURRENCY_POPUP_TITLE_KEY),
            new Bind("accumulated_currency_panel", "descriptionText", typeof(TextBinding), GameDataContext.ACCUMULATED_CURRENCY_POPUP_DESCRIPTION_KEY),
            new Bind("accumulated_currency_panel", "doubleText", typeof(TextBinding), GameDataContext.ACCUMULATED_CURRENCY_POPUP_DESCRIPTION_DOUBLE_KEY),
            new Bind("accumulated_currency_panel", "doubleAmountText", typeof(TextBinding), GameDataContext.ACCUMULATED_CURRENCY_POPUP_DESCRIPTION_DOUBLE_AMOUNT_KEY),
            new Bind("accumulated_currency_panel", "", typeof(StateBinding), GameDataContext.UI_REWARDED_DOUBLE_OFFLINE_GAIN_REWARDED_BUTTON_STATE,
                "doubleOffline:closeButton,doubleOfflineGainRewardedButton", "extraDoubleOffline:ExtraCloseButton,extraDoubleOfflineGainRewardedButton"),
            new Bind("accumulated_currency_panel/doubleOfflineGainRewardedButton", "", typeof(StateBinding), GameDataContext.UI_REWARDED_DOUBLE_OFFLINE_GAIN_BUTTON_STATE, RewardedButton, RewardedLoading),
            new Bind("accumulated_currency_panel/extraDoubleOfflineGainRewardedButton", "", typeof(StateBinding), GameDataContext.UI_REWARDED_DOUBLE_OFFLINE_GAIN_BUTTON_STATE, RewardedButton, RewardedLoading),

            new Bind("mystery_panel/title", "", typeof(TextMeshProBinding), GameDataContext.MYSTERY_BOX_OPEN_TITLE),
            new Bind("mystery_panel", "nameText", typeof(TextBinding), GameDataContext.MYSTERY_BOX_BUILDING_NAME),
            new Bind("mystery_panel/rewardedContainer/watchAdsText/respinButton", "costText", typeof(TextBinding), GameDataContext.MYSTERY_BOX_RESPIN_PRICE),
            new Bind("mystery_panel/rewardedContainer/watchAdsText/rewardedButton", "", typeof(StateBinding), GameDataContext.UI_REWARDED_MYSTERYBOX_RESPIN_BUTTON_STATE, RewardedButton, RewardedLoading),
            new Bind("double_gold_production_panel/doubleProductionRewardedButton", "", typeof(StateBinding), GameDataContext.UI_REWARDED_DOUBLE_GOLD_PRODUCTION_BUTTON_STATE, RewardedButton, RewardedLoading),
            new Bind("double_gold_production_panel", "", typeof(StateBinding), GameDataContext.UI_POPUP_DOUBLEGOLD_FILL_STATE, "First:greenlandFill", "Second:sunsetFill", "Third:winterFill"),
            new Bind("faster_crates_popup", "slowTimeText", typeof(TextBinding), GameDataContext.SUNSET_FASTERCRATE_SLOW_TIME),
            new Bind("faster_crates_popup", "fastTimeText", typeof(TextBinding), GameDataContext.SUNSET_FASTERCRATE_FAST_TIME),
            new Bind("faster_crates_popup", "twoTimesIcon", typeof(ActiveBinding), GameDataContext.SUNSET_FASTERCRATE_2XICON_ACTIVE),
            new Bind("faster_crates_popup/fasterCratesRewardedButton", "", typeof(StateBinding), GameDataContext.UI_REWARDED_FASTERCRATES_BUTTON_STATE, RewardedButton, RewardedLoading),
            new Bind("drop_increase_shop_panel/purchaseButton", "costText", typeof(TextBinding), GameDataContext.DROP_INCREASE_COST),

            new Bind("winter_chest_panel", "bronzeTargetText", typeof(TextBinding), GameDataContext.WINTER_CHEST_BAR_BRONZE_TEXT),
            new Bind("winter_chest_panel", "silverTargetText", typeof(TextBinding), GameDataContext.WINTER_CHEST_BAR_SILVER_TEXT),
            new Bind("winter_chest_panel", "goldTargetText", typeof(TextBinding), GameDataContext.WINTER_CHEST_BAR_GOLD_TEXT),
            new Bind("winter_chest_panel", "badgeText", typeof(TextBinding), GameDataContext.UI_POPUP_BADGE_TEXT),
            new Bind("winter_chest_panel", "coinText", typeof(TextBinding), GameDataContext.UI_POPUP_COIN_TEXT),
            new Bind("winter_chest_panel", "bucksText", typeof(TextBinding), GameDataContext.UI_POPUP_BUCKS_TEXT),
            new Bind("new_winter_chest_info_panel", "chestText", typeof(TextBinding), GameDataContext.UI_NEW_WINTER_CHEST_POPUP_TITLE),
            new Bind("new_winter_chest_info_panel", "badgeText", typeof(TextBinding), GameDataContext.UI_NEW_WINTER_CHEST_POPUP_BADGE_TEXT),
            new Bind("new_winter_chest_info_panel", "coinText", typeof(TextBinding), GameDataContext.UI_NEW_WINTER_CHEST_POPUP_COIN_TEXT),
            new Bind("new_winter_chest_info_panel", "bucksText", typeof(TextBinding), GameDataContext.UI_NEW_WINTER_CHEST_POPUP_BUCKS_TEXT),
            new Bind("new_winter_chest_info_panel", "", typeof(StateBinding), GameDataContext.DISCOVERED_WINTER_CHEST_IMG, "Bronze:bronzeChest", "Silver:silverChest", "Gold:goldChest"),
            new Bind("event_panel", "", typeof(StateBinding), GameDataContext.UI_EVENTPOPUP_STATE, "soon:soon,CloseButton", "go:go,GoButton,CancelButton",
                "eventrunning:running,PrizeButton,CloseButton", "eventrunningmaxclaimed:running,maxClaimed,CloseButton", "eventend:ended,GoButton,CloseButton"),
            new Bind("event_panel", "", typeof(StateBinding), GameDataContext.UI_EVENTPOPUP_YOUGOT_STATE, "None:", "Bronze:gotBronze", "Silver:gotSilver", "Gold:gotGold"),

            new Bind("prestige_panel", "infoText", typeof(TextBinding), GameDataContext.PRESTIGE_INFO_TEXT),
            new Bind("prestige_info_panel", "infoText", typeof(TextBinding), GameDataContext.PRESTIGE_INFO_TEXT_ACCEPT),
            new Bind("prestige_info_panel", "infoText2", typeof(TextBinding), GameDataContext.PRESTIGE_INFO_TEXT_ACCEPT2),
            new Bind("prestige_accept_panel", "infoText", typeof(TextBinding), GameDataContext.PRESTIGE_INFO_TEXT_ACCEPT),
            new Bind("prestige_accept_panel", "infoText2", typeof(TextBinding), GameDataContext.PRESTIGE_INFO_TEXT_ACCEPT2),

            new Bind("starter_pack_panel", "titleText", typeof(TextBinding), GameDataContext.STARTERPACK_POPUP_TITLE_TEXT),
            new Bind("starter_pack_panel", "coins/descriptionText", typeof(TextBinding), GameDataContext.STARTERPACK_POPUP_ITEM_COINS_DESCRIPTION_TEXT),
            new Bind("starter_pack_panel", "coinsBucks/descriptionText", typeof(TextBinding), GameDataContext.STARTERPACK_POPUP_ITEM_COINSBUCKS_DESCRIPTION_TEXT),
            new Bind("starter_pack_panel", "", typeof(StateBinding), GameDataContext.STARTERPACK_POPUP_ITEM_COINSBUCKS_STATE,
                "coins:coins", "coinsandbucks:coinsBucks", "coinsbucksandazteccoins:coinsBucks,aztecCoins"),
            new Bind("starter_pack_panel", "", typeof(StateBinding), GameDataContext.STARTERPACK_POPUP_ITEM_STATE, "enableRemoveAds:removeAds", "disableRemoveAds:",
                "faster:fasterCrates,removeAds", "faster_remove:fasterCrates", "more_mystery:moreMystery,removeAds", "more_mystery_remove:moreMystery"),

            new Bind("shop_panel_view", "giftBoxTimeText", typeof(TextBinding), GameDataContext.MYSTERY_BOX_REPLENISH_TIME),
            new Bind("shop_panel_view_Second", "giftBoxTimeText", typeof(TextBinding), GameDataContext.MYSTERY_BOX_REPLENISH_TIME),
            new Bind("shop_panel_view_Third", "giftBoxTimeText", typeof(TextBinding), GameDataContext.MYSTERY_BOX_REPLENISH_TIME),
            new Bind("shop_panel_view/mysteryBoxButton", "", typeof(StateBinding), "mysteryBox.mysteryBoxLocked", "mysteryBoxLocked:giftBoxLock", "mysteryBoxUnlocked:"),
            new Bind("shop_panel_view_Second/mysteryBoxButton", "", typeof(StateBinding), "mysteryBox.mysteryBoxLocked", "mysteryBoxLocked:giftBoxLock", "mysteryBoxUnlocked:"),
            new Bind("shop_panel_view_Third/mysteryBoxButton", "", typeof(StateBinding), "mysteryBox.mysteryBoxLocked", "mysteryBoxLocked:giftBoxLock", "mysteryBoxUnlocked:"),
            new Bind("currency_shop_view", "", typeof(StateBinding), GameDataContext.SHOP_BACKGROUND, "onecurrency:oneItemBackground",
                "twocurrency:twoItemsBackground", "threecurrency:threeItemsBackground", "fourcurrency:fourItemsBackground", "fivecurrency:fiveItemsBackground"),
            new Bind("currency_shop_view", "removeAdsIncluded", typeof(ActiveBinding), GameDataContext.REMOVEADS_TEXT_ACTIVE),
            new Bind("settings_panel/localNotificationsToggle", "", typeof(ToggleBinding), GameDataContext.PLAYER_LOCAL_NOTIFICATIONS_KEY),
            new Bind("settings_panel/SoundToggler", "Text", typeof(TextBinding), GameDataContext.UI_SETTINGS_SOUND_TEXT),
            new Bind("settings_panel/SoundToggler", "", typeof(ImageColorBinding), GameDataContext.UI_SETTINGS_SOUND_IMAGE),
            new Bind("settings_panel/MusicToggler", "Text", typeof(TextBinding), GameDataContext.UI_SETTINGS_MUSIC_TEXT),
            new Bind("settings_panel/MusicToggler", "", typeof(ImageColorBinding), GameDataContext.UI_SETTINGS_MUSIC_IMAGE),

            new Bind("row:shop.items", "nameText", typeof(TextBinding), "displayName"),
            new Bind("row:shop.items", "costText", typeof(TextBinding), "shopCost"),
            new Bind("row:shop.items", "", typeof(StateBinding), "state",
                "purchasable:buyButton", "unlockedNotPurchasable:buyButton", "unlockedRewardedVideo:rewardedButton", "locked:lockedMark"),
            new Bind("row:currShop.items", "titleText", typeof(TextBinding), "title"),
            new Bind("row:currShop.items", "costText", typeof(TextBinding), "priceText"),
            new Bind("row:achievements.items", "nameText", typeof(TextBinding), "displayName"),
            new Bind("row:achievements.items", "progressText", typeof(TextBinding), "progress"),
            new Bind("row:achievements.items", "rewardText", typeof(TextBinding), "reward"),
            new Bind("row:achievements.items", "", typeof(StateBinding), "buttonState", "Active:ProgressSlider", "Claim:claimButton", "Done:doneMark"),
        }).ToArray();

        /// <summary>A world's top bar: shown while its world is active, with its coins, level, XP, gold per second and winter badge.</summary>
        static Bind[] WorldBar(string[] bar) {
            // A bar's fields are its object name, the gamedata flag, the value suffix and the
            // world name. For SunsetBar the suffix ".Second" turns each player key into its Sunset
            // variant, and the badge path becomes TOPBAR_BADGE_STATE + ".Second". Greenland's
            // empty suffix keeps the plain keys.
            string name = bar[0], suffix = bar[2];
            // The first entry wraps the bar in a "GreenlandBarHolder"-style holder, because it is
            // an ActiveBinding. The winterBadge StateBinding sits on a child named winterBadge and
            // makes bronzeBadge, silverBadge and goldBadge under it. "None:" shows none of them.
            return new[] {
                new Bind(name, "", typeof(ActiveBinding), bar[1]),
                new Bind(name, "coinsText", typeof(TextBinding), GameDataContext.PLAYER_SOFT_CURR_KEY + suffix),
                new Bind(name, "levelText", typeof(TextBinding), GameDataContext.PLAYER_LEVEL_UI_KEY + suffix),
                new Bind(name, "xpText", typeof(TextBinding), GameDataContext.PLAYER_EXP_TEXT_UI_KEY + suffix),
                new Bind(name, "goldPerSecondText", typeof(TextBinding), GameDataContext.GOLD_PER_SEC + suffix),
                new Bind(name, "winterBadge", typeof(StateBinding), GameDataContext.TOPBAR_BADGE_STATE + "." + bar[3],
                    "None:", "Bronze:bronzeBadge", "Silver:silverBadge", "Gold:goldBadge"),
            };
        }

        /// <summary>Objects the scene nests (the object, its parent; paths under the Canvas), as the code shows and hides them together.</summary>
        static readonly string[][] Nesting = {
            new[] { "mystery_panel/watchAdsText", "mystery_panel/rewardedContainer" },
            new[] { "mystery_panel/lockButton2", "mystery_panel/rewardedContainer" },
            new[] { "mystery_panel/rewardedButton", "mystery_panel/rewardedContainer/watchAdsText" },
            new[] { "mystery_panel/respinButton", "mystery_panel/rewardedContainer/watchAdsText" },
            new[] { "doubleGoldButton", "GreenlandBar" },
            new[] { "sunsetCrateTimerRewardedButton", "SunsetBar" },
            new[] { "winterlandDoubleGoldProduction", "WinterBar" },
        };

        /// <summary>The building shops, whose panel covers the lower part of the screen only: the grid above them stays in reach.</summary>
        static readonly HashSet<string> LowerPanels = new HashSet<string> { "shop_panel_view", "shop_panel_view_Second", "shop_panel_view_Third" };

        /// <summary>HUD fields that refer to an object of a screen (the field, the object's path under the Canvas): one object, not two.</summary>
        static readonly string[][] SharedWithHud = {
            new[] { "winterChestButton", "bottom_panel_view/winterChestButton" },
        };

        /// <summary>Objects placed where the tutorial's highlights show them (canvas pixels from the bottom left, as the tutorial data gives them; the others sit in the middle).</summary>
        static readonly KeyValuePair<string, Vector2>[] Placed = {
            new KeyValuePair<string, Vector2>("bottom_panel_view/progressBarButton", new Vector2(540f, 100f)),
            new KeyValuePair<string, Vector2>("shopButton", new Vector2(970f, 110f)),
        };

        /// <summary>Row badges: a row field's object, hidden until the code shows it, and the text it shows.</summary>
        static readonly string[][] RowBadges = { new[] { "NewImage", "NEW" } };

        /// <summary>
        /// HUD buttons that get a tag: the button's name directly under the Canvas, and the tag set
        /// on it.
        /// </summary>
        static readonly KeyValuePair<string, string>[] TaggedHudButtons = {
            new KeyValuePair<string, string>("townSwitchBonusButton", "bonus"),
            new KeyValuePair<string, string>("winterChestBonusButton", "winter_chest_bonus"),
        };

        /// <summary>
        /// Screens that list context items: the view type, its field holding the list binding (null: the binding is found
        /// as a child), its field holding the item root, the context path of the list, and the item's component type.
        /// </summary>
        static readonly ListSpec[] Lists = {
            new ListSpec(typeof(ShopPanelView), "shopListComponentBinding", "shopItemRoot", "shop.items", typeof(ShopItemController)),
            new ListSpec(typeof(CurrencyShopPanelView), null, "shopItemRoot", "currShop.items", typeof(ShopItemController)),
            new ListSpec(typeof(AchievementPanelView), "achievementListComponentBinding", "achievementItemRoot", "achievements.items", typeof(AchievementItemController)),
        };

        /// <summary>Row children that the row's code reads a component from (field of the row type -> component).</summary>
        static readonly KeyValuePair<string, Type>[] RowParts = {
            new KeyValuePair<string, Type>("buildingImage", typeof(Image)),
        };

        /// <summary>
        /// One list screen's wiring, read by AddList. View is matched by exact type, so a subclass
        /// of a listed view gets no list.
        /// </summary>
        sealed class ListSpec {
            public readonly Type View, Item;
            /// <summary>
            /// BindingField may be null, in which case AddList assigns the binding to no field.
            /// RootField must name a field that already holds a GameObject.
            /// </summary>
            public readonly string BindingField, RootField, Path;

            public ListSpec(Type view, string bindingField, string rootField, string path, Type item) {
                View = view;
                BindingField = bindingField;
                RootField = rootField;
                Path = path;
                Item = item;
            }
        }

        /// <summary>
        /// One row of the Bindings table. At is resolved by Locate, or by "row:" matching in
        /// AddList. Child is a slash path walked below that object. Path is the gamedata path
        /// written to the binding.
        /// </summary>
        sealed class Bind {
            public readonly string At, Child, Path;
            /// <summary>
            /// The binding component type to add. It must derive from ComponentBinding, since Add
            /// casts to it.
            /// </summary>
            readonly Type type;
            /// <summary>
            /// Empty for anything but a StateBinding, through the params argument. Each entry must
            /// contain a colon, or the stateId Substring in Add throws.
            /// </summary>
            readonly string[] states;

            public Bind(string at, string child, Type type, string path, params string[] states) {
                At = at;
                Child = child;
                this.type = type;
                Path = path;
                this.states = states;
            }

            /// <summary>Adds the binding at the object, with the component it drives (ComponentBinding&lt;TComponent, TData&gt;) when missing.</summary>
            public void Add(Transform target) {
                // Each segment of Child is found through holders or made blank. For example,
                // "coins/descriptionText" on starter_pack_panel makes coins first, then
                // descriptionText inside it.
                if (Child.Length > 0) foreach (string name in Child.Split('/')) target = Part(target, name);
                // The binding goes on the target itself unless a holder is put around it below.
                GameObject carrier = target.gameObject;
                if (type == typeof(ActiveBinding)) {
                    // An ActiveBinding gets a zero-size "<name>Holder" sibling. Below and Locate
                    // step through any child whose name ends in "Holder", so later paths such as
                    // "GreenlandBar/doubleGoldButton" still resolve after the target moves inside.
                    carrier = Scene.Child(target.parent.gameObject, target.name + "Holder", false);
                    // The holder takes the target's sibling index, so the draw order among
                    // siblings stays the same.
                    carrier.transform.SetSiblingIndex(target.GetSiblingIndex());
                    // Reparented with worldPositionStays false, so the target keeps its local
                    // layout inside the zero-size holder. The holder, not the target, is what the
                    // binding switches, which leaves the target's own active flag free for other
                    // code.
                    target.SetParent(carrier.transform, false);
                }
                // Reads the component the binding drives from the first generic argument of its
                // direct base type. A binding whose base type is not generic yields null and gets
                // nothing added.
                Type driven = type.BaseType.IsGenericType ? type.BaseType.GetGenericArguments()[0] : null;
                // Only a Component type is added, and only when missing. A second binding on the
                // same carrier reuses the component the first one added.
                if (driven != null && typeof(Component).IsAssignableFrom(driven) && carrier.GetComponent(driven) == null) carrier.AddComponent(driven);
                // A fresh binding component is added per table row. Two rows on the same object,
                // such as the ActiveBinding and TextBinding on sunsetCrateTimerText, give the
                // holder and the text separate bindings.
                ComponentBinding binding = (ComponentBinding)carrier.AddComponent(type);
                binding.path = Path;
                StateBinding stateBinding = binding as StateBinding;
                // Every binding type other than StateBinding is finished once its path is set.
                if (stateBinding == null) return;
                stateBinding.states = new List<State>();
                // Takes the text after the first colon and splits it on commas, dropping empties.
                // "go:go,GoButton,CancelButton" gives three names, while "disableBonus:" gives
                // none.
                Func<string, string[]> shown = spec => spec.Substring(spec.IndexOf(':') + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Every object that any state shows, each once, in first-seen order. These are the
                // objects the state binding controls.
                string[] all = states.SelectMany(shown).Distinct().ToArray();
                foreach (string spec in states) {
                    // The stateId is the text before the first colon. A spec with no colon makes
                    // IndexOf return -1, and Substring then throws.
                    State state = new State { stateId = spec.Substring(0, spec.IndexOf(':')) };
                    // Each controlled object lands in exactly one list per state. For
                    // townSwitchBonusButton, state "greenlandBonus" enables greenland and disables
                    // sunsetland and winterland, while "disableBonus" disables all three. Part
                    // returns the same child on every call, so the states share objects.
                    foreach (string name in all) (shown(spec).Contains(name) ? state.enabledState : state.disabledState).Add(Part(target, name).gameObject);
                    // States are added in table order, so their order matches the strings given to
                    // Bind.
                    stateBinding.states.Add(state);
                }
            }

            /// <summary>The object's part of that name (through holders), made as a blank child when the scene has none.</summary>
            static Transform Part(Transform target, string name) {
                // Looks up the name through holders first and makes a zero-size blank child only
                // when it is absent. Repeated calls with one name therefore return one object
                // rather than duplicates.
                return Below(target, name) ?? Scene.Child(target.gameObject, name, false).transform;
            }
        }

        /// <summary>The child of that name, or one inside a holder among the children.</summary>
        static Transform Below(Transform t, string name) {
            // Direct children are checked before any holder, so a direct child wins over a
            // same-named object inside a holder. Among duplicates, the first by sibling index is
            // returned.
            for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).name == name) return t.GetChild(i);
            for (int i = 0; i < t.childCount; i++) {
                // Recurses only into children whose names end in "Holder", so nested holders are
                // searched to any depth. Other subtrees are not searched.
                Transform found = t.GetChild(i).name.EndsWith("Holder") ? Below(t.GetChild(i), name) : null;
                if (found != null) return found;
            }
            // Null when no match exists. Callers such as Part then create the object, and Locate
            // passes the null on.
            return null;
        }

        /// <summary>The object at a path under the Canvas, holders left out.</summary>
        static Transform Locate(Transform canvas, string path) {
            Transform t = canvas;
            // Empty segments are dropped, so the path "" returns the Canvas itself. That is how
            // Bind("", "gemsText") puts gemsText straight under the Canvas.
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
                // Once a segment is missing, the result stays null for the rest of the path
                // instead of throwing.
                t = t == null ? null : Below(t, part);
            }
            return t;
        }

        /// <summary>
        /// The UIView constraint makes the cast in Load's screen loop hold for every Screens entry.
        /// </summary>
        static KeyValuePair<string, Type> View<T>(string id) where T : UIView {

            return new KeyValuePair<string, Type>(id, typeof(T));
        }

        /// <summary>Builds the scene and wakes it; returns the root objects in scene order.</summary>
        public static List<GameObject> Load() {
            // Roots are collected in creation order. Activation at the end follows this list, so
            // the order here is the wake order.
            List<GameObject> roots = new List<GameObject>();

            // All three cameras share one setup: tagged, orthographic, and placed at z = -10
            // looking toward the origin. Only the main and UI cameras are kept, and the UI camera
            // goes to the HUD.
            Camera main = AddCamera(roots, "Main Camera", "MainCamera");
            AddCamera(roots, "DragCamera", "DragCamera");
            Camera ui = AddCamera(roots, "UICamera", "UICamera");

            GameObject terrain = Root(roots, "Terrain");
            // Puts the ground on the "Terrain" layer so that layer-filtered physics queries can
            // hit it.
            terrain.layer = LayerMask.NameToLayer("Terrain");
            BoxCollider ground = terrain.AddComponent<BoxCollider>();
            // A 400 by 400 box only 0.01 deep, centered at (25, 5), gives a flat plane of collider
            // around the play area.
            terrain.transform.position = new Vector3(25f, 5f, 0f);
            ground.size = new Vector3(400f, 400f, 0.01f);

            Root(roots, "EventSystem").AddComponent<EventSystem>();

            // Only the Canvas root is made with a RectTransform, since it and every UI child use
            // rect layout.
            GameObject canvas = Root(roots, "Canvas", true);
            canvas.layer = LayerMask.NameToLayer("UI");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
            // The HUD component sits on the Canvas itself, and its cam field is set to the UI
            // camera before any Awake runs.
            MergeCityNavigationController hud = canvas.AddComponent<MergeCityNavigationController>();
            hud.cam = ui;
            canvas.AddComponent<UIEventSystem>();
            // The Canvas's context component targets "gamedata", the context the Bindings table's
            // paths are written against.
            canvas.AddComponent<ContextComponent>().targetContextId = "gamedata";
            // Holds the list item templates. It is never activated (see the final loop), so the
            // templates never wake and serve only as clone sources.
            GameObject prefabs = Root(roots, "Prefabs");
            foreach (KeyValuePair<string, string> tagged in TaggedHudButtons) {
                // Find looks only under the Canvas by name or path. A button that is not there is
                // skipped silently rather than made.
                Transform button = canvas.transform.Find(tagged.Key);
                if (button != null) button.gameObject.tag = tagged.Value;
            }
            // Each tagged HUD object is a child with area, named after its tag, so code that finds
            // objects by tag reaches it.
            foreach (string tag in HudTags) Child(canvas, tag).tag = tag;
            // The bars are made before the screens. Later siblings draw above earlier ones, so
            // every screen covers the bars.
            foreach (string[] bar in Bars) Child(canvas, bar[0], false);
            foreach (KeyValuePair<string, Type> screen in Screens) {
                GameObject panel = Child(canvas, screen.Key);
                // AlwaysShown screens get no tap-catching background. The three shops get a
                // lower-part background and every other screen a full one.
                if (!AlwaysShown.Contains(screen.Key)) Background(panel, LowerPanels.Contains(screen.Key));
                // The view component is added while the panel is inactive, so its Awake waits
                // until the Canvas is switched on.
                UIView view = (UIView)panel.AddComponent(screen.Value);
                view.alwaysShow = AlwaysShown.Contains(screen.Key);
                // Only exact type matches get a list. Each of the three ShopPanelView screens
                // therefore gets its own list and its own template.
                foreach (ListSpec list in Lists) if (list.View == screen.Value) AddList(view, list, prefabs);
            }
            // Order matters here. mystery_panel/watchAdsText must be moved into rewardedContainer
            // before "mystery_panel/rewardedContainer/watchAdsText" can be found as the parent of
            // rewardedButton and respinButton.
            foreach (string[] nest in Nesting) canvas.transform.Find(nest[0]).SetParent(canvas.transform.Find(nest[1]), false);
            foreach (string[] shared in SharedWithHud) {
                // The field is looked up by name on the HUD type and must be public, since
                // GetField is called without binding flags.
                FieldInfo f = typeof(MergeCityNavigationController).GetField(shared[0]);
                // Removes the HUD's own object for that field, so only the screen's object remains
                // and the two references cannot diverge.
                UnityEngine.Object.Destroy(((Component)f.GetValue(hud)).gameObject);
                // The field gets the component of its own declared type from the screen's object.
                // For winterChestButton, that is the bottom panel's button.
                f.SetValue(hud, canvas.transform.Find(shared[1]).GetComponent(f.FieldType));
            }
            foreach (KeyValuePair<string, Vector2> place in Placed) {
                // Converts bottom-left canvas pixels to a position relative to the centre. On a
                // 1080 by 1920 screen, (540, 100) becomes (0, -860) and (970, 110) becomes (430,
                // -850).
                Locate(canvas.transform, place.Key).localPosition = new Vector3(place.Value.x - UnityEngine.Screen.width / 2f, place.Value.y - UnityEngine.Screen.height / 2f, 0f);
            }
            // Row bindings are skipped here, because AddList has already put them on the
            // templates. Every other binding is attached through Locate, so its object must
            // already exist by this point.
            foreach (Bind bind in Bindings) if (!bind.At.StartsWith("row:")) bind.Add(Locate(canvas.transform, bind.At));


            // Main is the last root added, so it wakes after the HUD, screens and bindings have
            // all woken.
            Root(roots, "Main").AddComponent<Main>();

            // Activation follows the order of the roots list. The Prefabs root is left inactive so
            // its templates stay dormant.
            foreach (GameObject root in roots) if (root != prefabs) root.SetActive(true);
            return roots;
        }

        /// <summary>The list binding on the view's item root, with an item template (kept inactive, as a prefab) to clone per row.</summary>
        static void AddList(UIView view, ListSpec spec, GameObject prefabs) {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // The view must already hold a GameObject in that field, whether public or private.
            // The list components are built on that object.
            GameObject root = (GameObject)spec.View.GetField(spec.RootField, flags).GetValue(view);
            root.AddComponent<ScrollRect>();
            root.AddComponent<VerticalLayoutGroup>();
            ListComponentBinding binding = root.AddComponent<ListComponentBinding>();
            binding.path = spec.Path;
            // The scroll content is the root itself, so cloned rows become its children and the
            // vertical layout stacks them.
            binding.scrollContent = root.transform;
            // The template is a child of Prefabs named after the item type, with the item
            // component added. It stays inactive through its parent.
            binding.prefab = (ListItemComponentBinding)Child(prefabs, spec.Item.Name).AddComponent(spec.Item);
            foreach (KeyValuePair<string, Type> part in RowParts) {
                FieldInfo f = spec.Item.GetField(part.Key, flags);
                // Missing fields and non-GameObject values give null, and that part is skipped.
                GameObject child = f == null ? null : f.GetValue(binding.prefab) as GameObject;
                // The component is added only when missing, so the row code that reads it from
                // that child finds one.
                if (child != null && child.GetComponent(part.Value) == null) child.AddComponent(part.Value);
            }
            foreach (string[] badge in RowBadges) {
                FieldInfo f = spec.Item.GetField(badge[0], flags);
                GameObject shown = f == null ? null : f.GetValue(binding.prefab) as GameObject;
                // Item types without the badge field, or whose field holds no object, get no
                // badge.
                if (shown == null) continue;
                // The badge starts hidden on the template, so every clone starts hidden until the
                // row's code shows it.
                shown.SetActive(false);
                // The badge text sits in a zero-size "Text" child holding the given string, such
                // as "NEW".
                Child(shown, "Text", false).AddComponent<Text>().text = badge[1];
            }
            // Bindings on the template are copied into every row cloned from it. Each template
            // gets only the rows whose path matches its own list path.
            foreach (Bind bind in Bindings) if (bind.At == "row:" + spec.Path) bind.Add(binding.prefab.transform);

            // With a null BindingField, as for CurrencyShopPanelView, no view field is assigned.
            if (spec.BindingField != null) spec.View.GetField(spec.BindingField, flags).SetValue(view, binding);
        }

        /// <summary>
        /// A popup's background, as its prefab has it: an image over the whole screen (or, for a lower panel, the lower part) that
        /// takes the taps, so that nothing under the popup is reached while it is open.
        /// </summary>
        static void Background(GameObject panel, bool lower) {
            // Stretches the panel over its whole parent. Anchors at 0 and 1 with a zero sizeDelta
            // make it match the Canvas.
            RectTransform whole = (RectTransform)panel.transform;
            whole.anchorMin = Vector2.zero;
            whole.anchorMax = Vector2.one;
            whole.sizeDelta = Vector2.zero;
            RectTransform back = (RectTransform)Child(panel, "background").transform;
            if (lower) {
                // The lower panel is 45% of the screen height, centred 27.5% below the middle. It
                // therefore spans from the bottom edge up to 5% below centre: on a 1920 screen it
                // is 864 tall, centred at -528, covering -960 to -96.
                back.sizeDelta = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height * 0.45f);
                back.localPosition = new Vector3(0f, -UnityEngine.Screen.height * 0.275f, 0f);
            } else {
                // A full background stretches like the panel, covering the whole screen.
                back.anchorMin = Vector2.zero;
                back.anchorMax = Vector2.one;
                back.sizeDelta = Vector2.zero;
            }
            // The Image is what catches taps: a UI Image is a raycast target by default, and it
            // blocks what lies under it.
            back.gameObject.AddComponent<Image>();
        }

        static Camera AddCamera(List<GameObject> roots, string name, string tag) {
            // Created inactive through Root, like every other root.
            GameObject go = Root(roots, name);
            go.tag = tag;
            go.transform.position = new Vector3(0f, 0f, -10f);
            Camera cam = go.AddComponent<Camera>();
            cam.orthographic = true;
            return cam;
        }

        static GameObject Root(List<GameObject> roots, string name, bool rect = false) {
            GameObject go = new GameObject(name);
            // Inactive from the start, so no component added in Load wakes before the final
            // activation loop.
            go.SetActive(false);
            if (rect) go.AddComponent<RectTransform>();
            roots.Add(go);
            return go;
        }

        /// <summary>A UI child; without area (as a blank placeholder) where the scene gives no layout, so it takes no touches.</summary>
        static GameObject Child(GameObject parent, string name, bool area = true) {
            // Every UI child gets a RectTransform. With area it keeps Unity's default size;
            // without area it is zero by zero and catches no touches.
            GameObject go = new GameObject(name);
            RectTransform rect = go.AddComponent<RectTransform>();
            if (!area) rect.sizeDelta = Vector2.zero;

            // Inherits the parent's layer, so everything under the Canvas stays on the UI layer.
            go.layer = parent.layer;
            // Parented with worldPositionStays false, so the child's local values stay as set
            // rather than being adjusted to keep a world pose.
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
