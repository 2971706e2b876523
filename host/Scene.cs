using System;
using System.Collections.Generic;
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
        /// <summary>Every screen the code looks up by viewId, and the UIView type it casts it to.</summary>
        public static readonly KeyValuePair<string, Type>[] Screens = {
            View<ShopPanelView>("shop_panel_view"),
            View<ShopPanelView>("shop_panel_view_Second"),
            View<ShopPanelView>("shop_panel_view_Third"),
            View<SettingsView>("settings_panel"),
            View<CurrencyShopPanelView>("currency_shop_view"),
            View<DiamondPanelView>("diamond_panel"),
            View<DoubleGoldProductionPanelView>("double_gold_production_panel"),
            View<DoubledPanelView>("doubled_panel"),
            View<DropIncreaseShopView>("drop_increase_shop_panel"),
            View<ErrorPanelView>("error_panel"),
            View<EventErrorPanelView>("event_error_panel"),
            View<AccumulatedCurrencyPanelView>("accumulated_currency_panel"),
            View<AchievementPanelView>("achievement_panel"),
            View<FasterCratesPanelView>("faster_crates_popup"),
            View<CurrShopRedirectPanelView>("currency_redirect_shop_view"),
            View<InfoPanelView>("info_panel"),
            View<MysteryBoxPanelView>("mystery_panel"),
            View<NewBuildingPanelView>("new_building_panel"),
            View<RateUsPanelView>("rate_us"),
            View<RemoveAdsPanelView>("remove_ads_popup"),
            View<BottomPanelView>("bottom_panel_view"),
            View<PrestigeAcceptView>("prestige_accept_panel"),
            View<PrestigeAcceptView>("prestige_info_panel"),
            View<PrestigePanelView>("prestige_panel"),
            View<NewWinterChestPanel>("new_winter_chest_info_panel"),
            View<EventPanelView>("event_panel"),
            View<StarterPackPanelView>("starter_pack_panel"),
            View<WarningPanelView>("warning_panel"),
            View<WinterChestPanel>("winter_chest_panel"),
            View<UIView>("loading_panel"),
            View<UIView>("transitions_panel"),
        };

        /// <summary>Screens that are part of the HUD and stay shown (the inspector's alwaysShow).</summary>
        static readonly HashSet<string> AlwaysShown = new HashSet<string> { "bottom_panel_view" };

        /// <summary>HUD objects that the code finds by tag (FX fly to them), and the HUD buttons that carry a tag.</summary>
        static readonly string[] HudTags = { "CurrencyIcon", "ExperienceBarPivot", "XpIcon" };

        /// <summary>
        /// The scene's data bindings: the object (a path under the Canvas, "" the Canvas, "row:<list path>" each row of that list),
        /// where the binding sits ("" on the object; a name: a new child of that name with the component the binding drives; "^": a
        /// holder put around the object, whose ActiveBinding shows and hides it), the binding type, its gamedata path, and for a
        /// StateBinding its states as "state:+shown,-hidden" (children of the object).
        /// </summary>
        static readonly Bind[] Bindings = {
            new Bind("changeMainWorldButton", "^", typeof(ActiveBinding), GameDataContext.UI_GREENLAND_WORLD_BUTTON_CHANGE),
            new Bind("changeSunsetWorldButton", "^", typeof(ActiveBinding), GameDataContext.UI_SUNSETLAND_WORLD_BUTTON_CHANGE),
            new Bind("changeWinterWorldButton", "^", typeof(ActiveBinding), GameDataContext.UI_WINTER_WORLD_BUTTON_CHANGE),
            new Bind("", "coinsText", typeof(TextBinding), GameDataContext.PLAYER_SOFT_CURR_KEY),
            new Bind("", "gemsText", typeof(TextBinding), GameDataContext.PLAYER_HARD_CURR_KEY),
            new Bind("", "levelText", typeof(TextBinding), GameDataContext.PLAYER_LEVEL_UI_KEY),
            new Bind("", "xpText", typeof(TextBinding), GameDataContext.PLAYER_EXP_TEXT_UI_KEY),
            new Bind("settings_panel/localNotificationsToggle", "", typeof(ToggleBinding), GameDataContext.PLAYER_LOCAL_NOTIFICATIONS_KEY),
            new Bind("settings_panel/SoundToggler", "Text", typeof(TextBinding), GameDataContext.UI_SETTINGS_SOUND_TEXT),
            new Bind("settings_panel/SoundToggler", "", typeof(ImageColorBinding), GameDataContext.UI_SETTINGS_SOUND_IMAGE),
            new Bind("settings_panel/MusicToggler", "Text", typeof(TextBinding), GameDataContext.UI_SETTINGS_MUSIC_TEXT),
            new Bind("settings_panel/MusicToggler", "", typeof(ImageColorBinding), GameDataContext.UI_SETTINGS_MUSIC_IMAGE),
            new Bind("row:shop.items", "state", typeof(StateBinding), "state", "purchasable:+buyButton,-rewardedButton",
                "unlockedNotPurchasable:+buyButton,-rewardedButton", "unlockedRewardedVideo:+rewardedButton,-buyButton", "locked:-buyButton,-rewardedButton"),
        };

        /// <summary>Objects the scene nests (the object, its parent; paths under the Canvas), as the code shows and hides them together.</summary>
        static readonly string[][] Nesting = {
            new[] { "mystery_panel/watchAdsText", "mystery_panel/rewardedContainer" },
            new[] { "mystery_panel/lockButton2", "mystery_panel/rewardedContainer" },
            new[] { "mystery_panel/rewardedButton", "mystery_panel/rewardedContainer/watchAdsText" },
            new[] { "mystery_panel/respinButton", "mystery_panel/rewardedContainer/watchAdsText" },
        };

        /// <summary>HUD fields that refer to an object of a screen (the field, the object's path under the Canvas): one object, not two.</summary>
        static readonly string[][] SharedWithHud = {
            new[] { "winterChestButton", "bottom_panel_view/winterChestButton" },
        };

        /// <summary>Row badges: a row field's object, hidden until the code shows it, and the text it shows.</summary>
        static readonly string[][] RowBadges = { new[] { "NewImage", "NEW" } };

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

        sealed class ListSpec {
            public readonly Type View, Item;
            public readonly string BindingField, RootField, Path;

            public ListSpec(Type view, string bindingField, string rootField, string path, Type item) {
                View = view;
                BindingField = bindingField;
                RootField = rootField;
                Path = path;
                Item = item;
            }
        }

        sealed class Bind {
            public readonly string At, Child, Path;
            readonly Type type;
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
                GameObject carrier = target.gameObject;
                if (Child == "^") {
                    carrier = Scene.Child(target.parent.gameObject, target.name + "Holder");
                    target.SetParent(carrier.transform, false);
                } else if (Child.Length > 0) {
                    carrier = Scene.Child(target.gameObject, Child, false);
                }
                Type driven = type.BaseType.IsGenericType ? type.BaseType.GetGenericArguments()[0] : null;
                if (driven != null && typeof(Component).IsAssignableFrom(driven) && carrier.GetComponent(driven) == null) carrier.AddComponent(driven);
                ComponentBinding binding = (ComponentBinding)carrier.AddComponent(type);
                binding.path = Path;
                StateBinding stateBinding = binding as StateBinding;
                if (stateBinding == null) return;
                stateBinding.states = new List<State>();
                foreach (string spec in states) {
                    string[] parts = spec.Split(':');
                    State state = new State { stateId = parts[0] };
                    foreach (string name in parts[1].Split(',')) {
                        (name[0] == '+' ? state.enabledState : state.disabledState).Add(target.Find(name.Substring(1)).gameObject);
                    }
                    stateBinding.states.Add(state);
                }
            }
        }

        static KeyValuePair<string, Type> View<T>(string id) where T : UIView {

            return new KeyValuePair<string, Type>(id, typeof(T));
        }

        /// <summary>Builds the scene and wakes it; returns the root objects in scene order.</summary>
        public static List<GameObject> Load() {
            List<GameObject> roots = new List<GameObject>();

            Camera main = AddCamera(roots, "Main Camera", "MainCamera");
            AddCamera(roots, "DragCamera", "DragCamera");
            Camera ui = AddCamera(roots, "UICamera", "UICamera");

            GameObject terrain = Root(roots, "Terrain");
            terrain.layer = LayerMask.NameToLayer("Terrain");
            BoxCollider ground = terrain.AddComponent<BoxCollider>();
            terrain.transform.position = new Vector3(25f, 5f, 0f);
            ground.size = new Vector3(400f, 400f, 0.01f);

            Root(roots, "EventSystem").AddComponent<EventSystem>();

            GameObject canvas = Root(roots, "Canvas", true);
            canvas.layer = LayerMask.NameToLayer("UI");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
            MergeCityNavigationController hud = canvas.AddComponent<MergeCityNavigationController>();
            hud.cam = ui;
            canvas.AddComponent<UIEventSystem>();
            canvas.AddComponent<ContextComponent>().targetContextId = "gamedata";
            GameObject prefabs = Root(roots, "Prefabs");
            foreach (KeyValuePair<string, string> tagged in TaggedHudButtons) {
                Transform button = canvas.transform.Find(tagged.Key);
                if (button != null) button.gameObject.tag = tagged.Value;
            }
            foreach (string tag in HudTags) Child(canvas, tag).tag = tag;
            foreach (KeyValuePair<string, Type> screen in Screens) {
                UIView view = (UIView)Child(canvas, screen.Key).AddComponent(screen.Value);
                view.alwaysShow = AlwaysShown.Contains(screen.Key);
                foreach (ListSpec list in Lists) if (list.View == screen.Value) AddList(view, list, prefabs);
            }
            foreach (string[] nest in Nesting) canvas.transform.Find(nest[0]).SetParent(canvas.transform.Find(nest[1]), false);
            foreach (string[] shared in SharedWithHud) {
                FieldInfo f = typeof(MergeCityNavigationController).GetField(shared[0]);
                UnityEngine.Object.Destroy(((Component)f.GetValue(hud)).gameObject);
                f.SetValue(hud, canvas.transform.Find(shared[1]).GetComponent(f.FieldType));
            }
            foreach (Bind bind in Bindings) if (!bind.At.StartsWith("row:")) bind.Add(bind.At.Length == 0 ? canvas.transform : canvas.transform.Find(bind.At));


            Root(roots, "Main").AddComponent<Main>();

            foreach (GameObject root in roots) if (root != prefabs) root.SetActive(true);
            return roots;
        }

        /// <summary>The list binding on the view's item root, with an item template (kept inactive, as a prefab) to clone per row.</summary>
        static void AddList(UIView view, ListSpec spec, GameObject prefabs) {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            GameObject root = (GameObject)spec.View.GetField(spec.RootField, flags).GetValue(view);
            root.AddComponent<ScrollRect>();
            root.AddComponent<VerticalLayoutGroup>();
            ListComponentBinding binding = root.AddComponent<ListComponentBinding>();
            binding.path = spec.Path;
            binding.scrollContent = root.transform;
            binding.prefab = (ListItemComponentBinding)Child(prefabs, spec.Item.Name).AddComponent(spec.Item);
            foreach (KeyValuePair<string, Type> part in RowParts) {
                FieldInfo f = spec.Item.GetField(part.Key, flags);
                GameObject child = f == null ? null : f.GetValue(binding.prefab) as GameObject;
                if (child != null && child.GetComponent(part.Value) == null) child.AddComponent(part.Value);
            }
            foreach (string[] badge in RowBadges) {
                FieldInfo f = spec.Item.GetField(badge[0], flags);
                GameObject shown = f == null ? null : f.GetValue(binding.prefab) as GameObject;
                if (shown == null) continue;
                shown.SetActive(false);
                Child(shown, "Text", false).AddComponent<Text>().text = badge[1];
            }
            foreach (Bind bind in Bindings) if (bind.At == "row:" + spec.Path) bind.Add(binding.prefab.transform);

            if (spec.BindingField != null) spec.View.GetField(spec.BindingField, flags).SetValue(view, binding);
        }

        static Camera AddCamera(List<GameObject> roots, string name, string tag) {
            GameObject go = Root(roots, name);
            go.tag = tag;
            go.transform.position = new Vector3(0f, 0f, -10f);
            Camera cam = go.AddComponent<Camera>();
            cam.orthographic = true;
            return cam;
        }

        static GameObject Root(List<GameObject> roots, string name, bool rect = false) {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            if (rect) go.AddComponent<RectTransform>();
            roots.Add(go);
            return go;
        }

        /// <summary>A UI child; without area (as a blank placeholder) where the scene gives no layout, so it takes no touches.</summary>
        static GameObject Child(GameObject parent, string name, bool area = true) {
            GameObject go = new GameObject(name);
            RectTransform rect = go.AddComponent<RectTransform>();
            if (!area) rect.sizeDelta = Vector2.zero;

            go.layer = parent.layer;
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
