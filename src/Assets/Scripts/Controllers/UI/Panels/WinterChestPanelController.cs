/*
 * Drives the winter chest panel. It shows the three chest targets and a progress bar built from
 * third-world currency. It moves the player's chest tier up when that currency reaches the next
 * limit, and fills the bottom ribbon with the reward for the chest the user selects. The
 * constructor registers the controller, subscribes to currency and world changes and binds the
 * panel's buttons. Each currency event moves the tier up by at most one, marks its claim ready in
 * all three worlds and persists player data; the new-chest info panel opens at once in the third
 * world or waits on a flag until the world changes to it.
 */
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using BrataRen.CityMerge;
using System.Collections.Generic;
using System;
using BrataRen.CityMerge.Data;
using Game.Scripts.Data;
using Game.Scripts.Controllers.GAchievement;
using UnityEngine;

namespace Game.Scripts.Controllers.UI.Panels
{
    public class WinterChestPanelController : IUIController
    {
        private readonly UINavigationController _navigationController;
        private readonly GameDataContext _gameDataContext;
        private readonly WinterChestPanel _winterChestPanel;

        private readonly DataProvider _dataProvider;
        /// <summary>
        /// Set when a tier is reached while another world is active. OnWorldChangeEventHandler
        /// clears it and opens the info panel once the third world becomes active, so the notice
        /// still appears later.
        /// </summary>
        private bool _openNewWinterChestInfoPanel;

        /// <summary>
        /// Initializes a new instance of the <see cref="WinterChestPanelController"/> class.
        /// </summary>
        /// <param name="navigationController">The navigation controller to use for navigation.</param>
        /// <param name="gameDataContext">The game data context to use for data bindings</param>
        public WinterChestPanelController(UINavigationController navigationController, GameDataContext gameDataContext)
        {
            _navigationController = navigationController;
            _gameDataContext = gameDataContext;

            // The view must already be registered under this id, because the Bind calls and Init
            // below use it straight away.
            _winterChestPanel = navigationController.GetRegisteredView<WinterChestPanel>("winter_chest_panel");

            navigationController.RegisterController(this, "winter_chest_panel");

            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            // OnCurrencyChanged runs on currency changes in any world and does the filtering to
            // the third world itself.
            _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").CurrencyChangedEvent += OnCurrencyChanged;
            // A static event; it lets a tier notice deferred by OnCurrencyChanged appear once the
            // player enters the third world.
            BrataRen.CityMerge.WorldArea.World.WorldChangeEventHandler += OnWorldChangeEventHandler;

            _winterChestPanel.BindOnCloseButton(OnPanelClose);
            _winterChestPanel.BindOnBronzeButton(OnBronzeChestClicked);
            _winterChestPanel.BindOnSilverButton(OnSilverChestClicked);
            _winterChestPanel.BindOnGoldButton(OnGoldChestClicked);


            _winterChestPanel.Init();
        }

        private void OnWorldChangeEventHandler(global::BrataRen.CityMerge.WorldArea.WorldType oldType)
        {
            // Both conditions are needed: the flag alone would open the panel in the wrong world,
            // and the world check alone would open it on every return to the third world.
            if (_openNewWinterChestInfoPanel && BrataRen.CityMerge.WorldArea.World.ActiveWorld == global::BrataRen.CityMerge.WorldArea.WorldType.Third)
            {
                _openNewWinterChestInfoPanel = false;
                _navigationController.PushView("new_winter_chest_info_panel", false);
            }
        }

        /// <summary>
        /// Writes the target label for each prize tier and sets the progress bar from the player's
        /// total third-world currency. It then lets the panel refresh its buttons and big chest
        /// image for the saved state.
        /// </summary>
        private void UpdateChests()
        {
            List<WinterPrizeData> winterPrizeDataList = _dataProvider.GetSingleData<WinterPrizeDataList>("Data/Buildings/winterPrizeData").WinterPrizeData;
            WinterChestData playerWinterChestData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").WinterChestData;
            double winterCurrency = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").TotalThirdWorldCurrency;
            // Stays -1 when the prize list is empty, which skips the bar update below; otherwise
            // it ends as the last tier's limit.
            double lastLimit = -1;

            for (int i = 0; i < winterPrizeDataList.Count; i++)
            {
                WinterPrizeData winterPrizeData = winterPrizeDataList[i];
                double limit = winterPrizeData.Limit;
                lastLimit = winterPrizeData.Limit;
                // Three significant digits, upper-cased below, the same formatting the ribbon
                // amounts use.
                string displayTextOfLimit = global::Utils.FormatSigDigits(winterPrizeData.Limit, 3);
                string targetKey = String.Empty;
                // The list index is cast straight to the chest state, so the order of the prize
                // entries decides which target label each one fills.
                switch ((WinterChestState)i)
                {
                    case WinterChestState.Bronze:
                        targetKey = "ui.popup.winter_chest.bronze_target";
                        break;
                    case WinterChestState.Silver:
                        targetKey = "ui.popup.winter_chest.silver_target";
                        break;
                    case WinterChestState.Gold:
                        targetKey = "ui.popup.winter_chest.gold_target";
                        break;
                }

                _gameDataContext.SetValue(targetKey, displayTextOfLimit.ToUpper(), BrataRen.CityMerge.WorldArea.WorldType.First);
            }

            if (lastLimit > 0)
            {
                // The bar has three fixed segments, 0 to 0.37, 0.37 to 0.675 and 0.675 to 1. The
                // saved state picks the segment, and progress inside it is the currency above the
                // previous limit divided by that tier's Range.
                switch (playerWinterChestData.State)
                {
                    case WinterChestState.None:
                        // first bar logic
                        WinterPrizeData winterPrizeData = winterPrizeDataList[0];
                        _winterChestPanel.BarImage.fillAmount = (float)((winterCurrency / winterPrizeData.Range)) * 0.37f;
                        break;
                    case WinterChestState.Bronze:
                        // second bar logic
                        winterPrizeData = winterPrizeDataList[1];
                        winterCurrency = winterCurrency - winterPrizeDataList[0].Limit;
                        // For example, with a first limit of 1000, a second Range of 2000 and 1500
                        // currency, the fill is 500 / 2000 * 0.305 + 0.37 = 0.44625.
                        _winterChestPanel.BarImage.fillAmount = (float)((winterCurrency) / winterPrizeData.Range) * 0.305f + 0.37f;
                        break;
                    case WinterChestState.Silver:
                        // third bar logic
                        winterPrizeData = winterPrizeDataList[2];
                        winterCurrency = winterCurrency - winterPrizeDataList[1].Limit;
                        _winterChestPanel.BarImage.fillAmount = (float)((winterCurrency) / winterPrizeData.Range) * 0.325f + 0.675f;
                        break;
                    case WinterChestState.Gold:
                        _winterChestPanel.BarImage.fillAmount = 1;
                        break;
                }
            }

            // Runs whether or not the bar was updated, so the buttons still refresh when the prize
            // list is empty.
            _winterChestPanel.UpdateButtons(playerWinterChestData.State);
            _winterChestPanel.UpdateBigChestImage(playerWinterChestData.State, _gameDataContext);
        }


        /// <summary>
        /// Reacts only to third-world currency. When the amount reaches the limit of the next tier,
        /// the player moves up exactly one tier, so passing two limits in one change needs a later
        /// event to reach the second.
        /// </summary>
        private void OnCurrencyChanged(BrataRen.CityMerge.WorldArea.WorldType worldType, double currency)
        {
            if (worldType == BrataRen.CityMerge.WorldArea.WorldType.Third)
            {
                List<WinterPrizeData> winterPrizeDataList = _dataProvider.GetSingleData<WinterPrizeDataList>("Data/Buildings/winterPrizeData").WinterPrizeData;
                WinterChestState winterPrizeState = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").WinterChestData.State;
                // Only used after the Gold check below, so a Gold player never looks up a tier
                // beyond Gold.
                WinterChestState nextState = winterPrizeState + 1;
                if (winterPrizeState != WinterChestState.Gold)
                {
                    WinterPrizeData nextWinterPrizeData = winterPrizeDataList[(int)nextState];
                    if (currency >= nextWinterPrizeData.Limit)
                    {
                        // Claim gift now for show
                        PlayerData playerData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
                        // Checked again on the fetched player data before incrementing, so the
                        // state cannot move past Gold.
                        if (playerData.WinterChestData.State != WinterChestState.Gold)
                        {
                            playerData.WinterChestData.State++;

                            // Outside the third world the notice waits on the flag, and
                            // OnWorldChangeEventHandler shows it later.
                            if (BrataRen.CityMerge.WorldArea.World.ActiveWorld == BrataRen.CityMerge.WorldArea.WorldType.Third)
                            {
                                _navigationController.PushView("new_winter_chest_info_panel", false);
                            }
                            else
                            {
                                _openNewWinterChestInfoPanel = true;
                            }
                            Debug.Log("----)))  " + playerData.WinterChestData.State);
                            // The new tier's claim is set to Ready separately for each of the
                            // three worlds.
                            playerData.WinterChestData.SetClaim(playerData.WinterChestData.State, BrataRen.CityMerge.WorldArea.WorldType.First, ClaimState.Ready);
                            playerData.WinterChestData.SetClaim(playerData.WinterChestData.State, BrataRen.CityMerge.WorldArea.WorldType.Second, ClaimState.Ready);
                            playerData.WinterChestData.SetClaim(playerData.WinterChestData.State, BrataRen.CityMerge.WorldArea.WorldType.Third, ClaimState.Ready);
                            if (playerData.WinterChestData.State == WinterChestState.Bronze)
                            {
                                _gameDataContext.SetWinterChestBonusSwitchState("bronzeChestBonus");
                            }
                            // Persisted once, after the state, the claims and the bonus switch are
                            // all set.
                            _dataProvider.PersistPlayerData();
                        }

                        // Deactivate chests button
                        if (playerData.WinterChestData.State == WinterChestState.Gold)
                        {
                            _gameDataContext.SetValue("ui.bottom.button.winter_chest.active", false, BrataRen.CityMerge.WorldArea.WorldType.First);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the bottom ribbon for one chosen tier. The reward amounts are that tier's
        /// CoinPrizeSec and BucksPrizeSec times the current raw per-second income of the first and
        /// second worlds. For example, 50 coins per second and 600 prize seconds give 30000, shown
        /// to three significant digits. Any other state, such as None, leaves the ribbon unchanged.
        /// </summary>
        private void SwitchBottomRibbonUi(WinterChestState state)
        {
            if (state == WinterChestState.Bronze ||
                state == WinterChestState.Silver ||
                state == WinterChestState.Gold)
            {
                List<WinterPrizeData> winterPrizeDataList = _dataProvider.GetSingleData<WinterPrizeDataList>("Data/Buildings/winterPrizeData").WinterPrizeData;

                int prizeSeconds = winterPrizeDataList[(int)(state)].CoinPrizeSec;
                double quantityCoin = AchievementManager.Instance.GetRawCurrencyPerSecond(BrataRen.CityMerge.WorldArea.WorldType.First) * prizeSeconds;
                prizeSeconds = winterPrizeDataList[(int)(state)].BucksPrizeSec;
                double quantityBuck = AchievementManager.Instance.GetRawCurrencyPerSecond(BrataRen.CityMerge.WorldArea.WorldType.Second) * prizeSeconds;

                // Uses the enum name directly, giving text such as "Winterland Silver".
                _gameDataContext.SetValue("ui.popup.winter_chest.badge_text", "Winterland " + state, BrataRen.CityMerge.WorldArea.WorldType.First);

                string stringQuantityCoinText = global::Utils.FormatSigDigits(quantityCoin, 3);
                _gameDataContext.SetValue("ui.popup.winter_chest.coin_text", stringQuantityCoinText.ToUpper(), BrataRen.CityMerge.WorldArea.WorldType.First);

                stringQuantityCoinText = global::Utils.FormatSigDigits(quantityBuck, 3);
                _gameDataContext.SetValue("ui.popup.winter_chest.bucks_text", stringQuantityCoinText.ToUpper(), BrataRen.CityMerge.WorldArea.WorldType.First);

                 _gameDataContext.SetValue("ui.popup.winter_chest.bottom_ribbon.chest", state.ToString(), BrataRen.CityMerge.WorldArea.WorldType.First);

                // After these three lines only the badge for the chosen tier is active.
                _winterChestPanel.BronzeBadgeImage.gameObject.SetActive(state == WinterChestState.Bronze);
                _winterChestPanel.SilverBadgeImage.gameObject.SetActive(state == WinterChestState.Silver);
                _winterChestPanel.GoldBadgeImage.gameObject.SetActive(state == WinterChestState.Gold);
                _gameDataContext.SetValue("ui.popup.winter_chest.big_img", state, WorldType.First);


            }
        }

        /// <summary>
        /// Each click handler updates the panel's own selection first, then the ribbon for that
        /// tier.
        /// </summary>
        private void OnSilverChestClicked()
        {
            _winterChestPanel.OnSilverChestClicked();
            SwitchBottomRibbonUi(WinterChestState.Silver);
        }

        private void OnGoldChestClicked()
        {
            _winterChestPanel.OnGoldChestClicked();
            SwitchBottomRibbonUi(WinterChestState.Gold);
        }

        private void OnBronzeChestClicked()
        {
            _winterChestPanel.OnBronzeChestClicked();
            SwitchBottomRibbonUi(WinterChestState.Bronze);
        }

        private void OnPanelClose()
        {
            _navigationController.CloseView(_winterChestPanel.viewId, false);
        }

        /// <summary>
        /// Preselects the next chest still to earn, which is the saved state plus one, or Gold once
        /// all chests are earned. It fills the ribbon for that chest, then refreshes the targets,
        /// the bar and the chest tints. For example, a Bronze player sees Silver selected while
        /// Bronze is grayed out.
        /// </summary>
        public void OnViewAppear()
        {
            WinterChestState state = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").WinterChestData.State;
            state = state == WinterChestState.Gold ? state : state + 1;
            switch (state)
            {
                case WinterChestState.Bronze:
                    _winterChestPanel.OnBronzeChestClicked();
                    break;
                case WinterChestState.Silver:
                    _winterChestPanel.OnSilverChestClicked();
                    break;
                case WinterChestState.Gold:
                    _winterChestPanel.OnGoldChestClicked();
                    break;
            }

            SwitchBottomRibbonUi(state);
            UpdateChests();
            // The tints use the earned state, not the preselected one computed above.
            UpdateChestImagesColor(_dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").WinterChestData.State);
        }

        /// <summary>
        /// Earned tiers are drawn at alpha 100 of 255 and tiers still to earn fully opaque; the
        /// default branch covers None and any other value.
        /// </summary>
        private void UpdateChestImagesColor(WinterChestState winterChestState)
        {
            
            Color32 gray = new Color32(255, 255, 255, 100);
            Color32 white = new Color32(255, 255, 255, 255);
            switch (winterChestState)
            {
                case WinterChestState.Bronze:
                    _winterChestPanel.BronzeChestImage.color = gray;
                    _winterChestPanel.SilverChestImage.color = white;
                    _winterChestPanel.GoldChestImage.color = white;
                    break;
                case WinterChestState.Silver:
                    _winterChestPanel.BronzeChestImage.color = gray;
                    _winterChestPanel.SilverChestImage.color = gray;
                    _winterChestPanel.GoldChestImage.color = white;
                    break;
                case WinterChestState.Gold:
                    _winterChestPanel.BronzeChestImage.color = gray;
                    _winterChestPanel.SilverChestImage.color = gray;
                    _winterChestPanel.GoldChestImage.color = gray;
                    break;
                default:
                    _winterChestPanel.BronzeChestImage.color = white;
                    _winterChestPanel.SilverChestImage.color = white;
                    _winterChestPanel.GoldChestImage.color = white;
                    break;
            }

            if (winterChestState == WinterChestState.Bronze)
            {
                _winterChestPanel.BronzeChestImage.color = new Color32(255, 255, 255, 100);
            }
        }

        public void OnViewDisappear()
        {
        }
    }
}
