/*
 * Turns the player's stored hard currency into first-world soft currency once per controller
 * instance, and shows a popup with the result. The first call to Ready does the setup: it fetches
 * the data provider, looks up and registers the "diamond_panel" view, and binds its close button.
 * It then runs the exchange and pushes the panel only when coins were awarded. A single instance
 * is kept in a static field, created by Create and read through Instance.
 */
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using BrataRen.CityMerge.Data;
using UnityEngine.Events;
using BrataRen.CityMerge.WorldArea;

namespace BrataRen.CityMerge.UI
{
    public class DiamondPanelController : IUIController
    {
        private readonly UINavigationController _navigationController;
        private readonly GameDataContext _context;
        private BrataRen.CityMerge.UI.Views.DiamondPanelView _panelView;
        private DataProvider _dataProvider;

        /// <summary>
        /// Multiplier per diamond above the baseline, applied together with the gold-per-minute
        /// rate passed to Ready.
        /// </summary>
        private const float DiamondPrice = 1.1866666f;
        private const int InitialHardCurrencyValue = 20;

        /// <summary>
        /// Set at the end of the first Ready call even when no coins were paid, so every later
        /// Ready call does nothing.
        /// </summary>
        private bool _isOpenedBefore;
        
        private static DiamondPanelController _instance;

        public DiamondPanelController(UINavigationController navigationController, GameDataContext context)
        {
            _navigationController = navigationController;
            _context = context;
        }

        public static DiamondPanelController Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Only the first call builds the instance; later calls return it and ignore their
        /// arguments. Instance is null until this has run once.
        /// </summary>
        public static DiamondPanelController Create(UINavigationController uiNavigationController, GameDataContext gameDataContext)
        {
            return _instance ?? (_instance = new DiamondPanelController(uiNavigationController, gameDataContext));
        }

        private void OnPanelClose()
        {
            _navigationController.CloseView(_panelView.viewId, false);
        }
        
        public void OnViewAppear()
        {
        }

        public void OnViewDisappear()
        {
        }

        private void Show(double diamonds,int coins)
        {
            var message = string.Format("Diamonds are being removed.\nYou had <color=#1560e8>{0}</color> diamonds.\nYou have been rewarded with\n<color=#c95200>{1}</color> coins. Happy spending!", diamonds, coins);
            // The message is stored on the shared context before the view is pushed.
            _context.SetDiamondPopupDescription(message);

            _navigationController.PushView("diamond_panel", false);
        }
        
        public void Ready(double currentGoldPerMinuteCurrency)
        {
            if(!_isOpenedBefore)
            {
                _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

                _panelView = _navigationController.GetRegisteredView<DiamondPanelView>("diamond_panel");
                _navigationController.RegisterController(this, "diamond_panel");
                _panelView.BindOnCloseButton(OnPanelClose);

                // Read before ExchangeDiamonds zeroes the balance, so the message shows the full
                // amount held, baseline included.
                var currency = _dataProvider.GetPlayerHardCurrency();
                var coins = ExchangeDiamonds(currentGoldPerMinuteCurrency);
                
                if(coins > 0)
                    Show(currency,coins);

                _isOpenedBefore = true;
            }
        }

        private int ExchangeDiamonds(double currentGoldPerMinuteCurrency)
        {
            var exchangeSoftCurrency = 0;

            // Only diamonds above the baseline of 20 are paid out; e.g. 30 diamonds at a rate of
            // 100 give 10 × 1.1866666 × 100 ≈ 1186.67, truncated to 1186 coins.
            var totalhardCurrency = _dataProvider.GetPlayerHardCurrency() - InitialHardCurrencyValue;
            if (totalhardCurrency > 0)
            {
                var totalSoftCurrency = (float) totalhardCurrency * DiamondPrice * currentGoldPerMinuteCurrency;
                exchangeSoftCurrency = (int) totalSoftCurrency;
                _dataProvider.SetPlayerSoftCurrency(_dataProvider.GetPlayerSoftCurrency(WorldType.First) + exchangeSoftCurrency, WorldType.First);
            }
            
            // The balance goes to zero in every case, including when it was at or under the
            // baseline and nothing was paid.
            _dataProvider.SetPlayerHardCurrency(0);

            return exchangeSoftCurrency;
        }
    }
}
