/*
 * Controls the winter event panel and exposes GoWinterLandEvent for code that should take the
 * player to the event. The constructor binds four buttons and initializes the view. Go marks the
 * start popup as seen in player data, raises the event, closes the panel and reports ConfirmOkey.
 * Cancel closes the panel and reports ConfirmCancel. The prize button closes the panel and opens
 * the winter chest panel unless the chest is already gold. Player data is read from the
 * DataProvider under Data/defaultPlayerData on each press.
 */
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.UI;
using UnityEngine.Events;

namespace Game.Scripts.Controllers.UI.Panels
{
    public class EventPanelController : IUIController
    {   
        private readonly UINavigationController _navigationController;
        private readonly GameDataContext _gameDataContext;
        private readonly EventPanelView _eventPanelView;
        private readonly BrataRen.CityMerge.Data.DataProvider _dataProvider;

        public EventPanelController(UINavigationController navigationController, GameDataContext gameDataContext)
        {
            _navigationController = navigationController;
            _gameDataContext = gameDataContext;
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            
            _eventPanelView = navigationController.GetRegisteredView<EventPanelView>("event_panel");
            navigationController.RegisterController(this, "event_panel");
            _eventPanelView.BindOnCloseButton(OnPanelClose);
            _eventPanelView.BindOnCancelButton(OnPanelCancel);
            _eventPanelView.BindOnPrizeButton(OnPrizeButtonPressed);
            _eventPanelView.BindOnGoButton(OnGoButtonPressed);
            _eventPanelView.Init();
        }
        
        public event GoWinterLand GoWinterLandEvent;

        void OnPanelClose()
        {
            _navigationController.CloseView (_eventPanelView.viewId, false);
        }
        
        void OnPanelCancel()
        {
            _navigationController.CloseView (_eventPanelView.viewId, false);
            BrataRen.CityMerge.Trackers.EventFunnelTracker.SendEvent(BrataRen.CityMerge.Trackers.EventFunnelStepType.ConfirmCancel);
        }
        
        void OnGoButtonPressed()
        {
            var winterEventData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").WinterEventData;
            winterEventData.HasSeenStartPopup = true;
            
            // The event is raised before the panel closes, so subscribers run while the panel is
            // still open.
            OnGoWinterLandEvent();
            OnPanelClose ();
            BrataRen.CityMerge.Trackers.EventFunnelTracker.SendEvent(BrataRen.CityMerge.Trackers.EventFunnelStepType.ConfirmOkey);
            
        }

        void OnPrizeButtonPressed()
        {
            OnPanelClose();
            
            // The panel is already closed here, so when the state is Gold the press only closes it
            // and opens nothing else.
            WinterChestState state = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").WinterChestData.State;

            if (state != WinterChestState.Gold)
            {
                _navigationController.PushView("winter_chest_panel", false);
            }
            
        }

        public void OnViewAppear()
        {
        }

        public void OnViewDisappear()
        {
        }
        /// <summary>
        /// Copies the delegate to a local before the null-conditional invoke; with no subscribers
        /// nothing happens.
        /// </summary>
        protected virtual void OnGoWinterLandEvent()
        {
            var handler = GoWinterLandEvent;
            handler?.Invoke();
        }
    }
}
