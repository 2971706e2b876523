/*
 * Runs a per-world mystery box cooldown: after a claim, the box becomes available again CoolDown
 * hours later. Initialize loads the saved claim time, starts a one-second System.Timers.Timer and
 * sets the label. The timer thread sets ReadyForClaim once the time passes, while Execute
 * refreshes the label and the shop buttons each frame. Close followed by Cleanup removes the pause
 * listener and disposes the timer.
 */
using Entitas;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using System;
using System.Timers;
using UnityEngine;

namespace Game.Scripts.Controllers
{
    public class GiftBoxReplenishController : IInitializeSystem, IExecuteSystem, ICleanupSystem
    {
        /// <summary>
        /// Hours between a claim and the next free box.
        /// </summary>
        private const int CoolDown = 2;

        private readonly GameDataContext _gameDataContext;
        private readonly WorldType _worldType;
        private DataProvider _dataProvider;
        private bool _isRunning;
        private bool _updateView;
        private bool _readyForClaim;
        private System.Timers.Timer _timer;
        private DateTime _claimTime;
        private ShopPanelView _shopPanelView;

        public GiftBoxReplenishController(GameDataContext gameDataContext, WorldType worldType)
        {
            _gameDataContext = gameDataContext;
            _worldType = worldType;
        }

        public bool ReadyForClaim
        {
            get { return _readyForClaim; }
            // A pause listener is kept only while waiting. Removing before adding keeps it
            // registered at most once.
            set
            {
                _readyForClaim = value;
                if (_readyForClaim)
                {
                    SceneAttachment.RemovePauseListener(OnApplicationPause);
                }
                else
                {
                    SceneAttachment.RemovePauseListener(OnApplicationPause);
                    SceneAttachment.AddPauseListener(OnApplicationPause);
                }
            }
        }

        /// <summary>
        /// Does nothing until OnViewOpened has stored a shop panel; after that it shows either the
        /// claim button or the countdown button.
        /// </summary>
        private void UpdateButtons()
        {
            if (_shopPanelView != null)
            {
                _shopPanelView.mysteryBoxButton.gameObject.SetActive(ReadyForClaim);
                _shopPanelView.mysteryBoxCountDownButton.gameObject.SetActive(!ReadyForClaim);
            }
        }

        /// <summary>
        /// Becomes negative once the claim time has passed.
        /// </summary>
        public long TimerMilliseconds
        {
            get { return (long)_claimTime.Subtract(DateTime.UtcNow).TotalMilliseconds; }
        }

        public void Initialize()
        {
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            // The field is set directly, bypassing the setter; CheckCounter then sets the real
            // state through the property.
            _isRunning = true; _updateView = false; _readyForClaim = true;
            CheckCounter();
            InitTimer();
            UpdateText(true);
        }

        private void InitTimer()
        {
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += OnTimerTick;
            _timer.Enabled = true;
            _timer.Start();
        }

        /// <summary>
        /// On resume the in-memory claim time is reused instead of being read again. A time already
        /// past, or one with a year before 2017 such as the default DateTime, means the box is
        /// ready.
        /// </summary>
        private void CheckCounter(bool getTimeFromDatabase = true)
        {
            if (getTimeFromDatabase)
            {
                _claimTime = _dataProvider.GetPlayerMysteryBoxTime(_worldType);
            }
            if (_claimTime.Subtract(DateTime.UtcNow).TotalSeconds <= 0 || _claimTime.Year < 2017)
            {
                ReadyForClaim = true;
            }
            else
            {
                ReadyForClaim = false;
            }
        }

        /// <summary>
        /// Only resuming re-checks, because the one-second timer may not have caught up with the
        /// clock.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                CheckCounter(false);
                UpdateText();
            }
        }

        /// <summary>
        /// Runs on the timer's thread once a second and sets ReadyForClaim when the claim time has
        /// passed.
        /// </summary>
        public void OnTimerTick(object source, ElapsedEventArgs e)
        {
            if (_isRunning && !ReadyForClaim)
            {
                _claimTime.AddSeconds(-1);
                if(_claimTime.Subtract(DateTime.UtcNow).TotalSeconds <= 0)
                {
                    ReadyForClaim = true;
                }
            }
        }

        /// <summary>
        /// Shows "FREE" when ready, otherwise the remaining time as hh:mm:ss. It runs only while
        /// the view is open or during initialization.
        /// </summary>
        public void UpdateText(bool init = false)
        {
            if (_updateView || init)
            {
                var text = "FREE";
                if (!ReadyForClaim)
                {
                    var count = _claimTime.Subtract(DateTime.UtcNow);
                    text = string.Format("{0:00}:{1:00}:{2:00}", count.Hours, count.Minutes, count.Seconds);
                }
                _gameDataContext.UpdateMysteryBoxReplenishTime(text);
            }
        }

        public void Close()
        {
            _isRunning = false;
        }

        /// <summary>
        /// Only the first panel passed in is kept.
        /// </summary>
        public void OnViewOpened(ShopPanelView shopPanelView)
        {
            _updateView = true;
            if (_shopPanelView == null)
            {
                _shopPanelView = shopPanelView;
            }
            UpdateText();
        }

        public void OnViewClosed()
        {
            _updateView = false;
        }

        /// <summary>
        /// The claim time is stored in UTC and persisted before ReadyForClaim is cleared, which
        /// also registers the pause listener.
        /// </summary>
        public void ClaimMysteryBox()
        {
            var now = DateTime.UtcNow;
            _claimTime = now.AddHours(CoolDown);
            _dataProvider.SetPlayerMysteryBoxTime(_claimTime, _worldType);
            _dataProvider.PersistPlayerData();
            ReadyForClaim = false;
        }

        public void Execute()
        {
            UpdateText();
            UpdateButtons();
        }

        /// <summary>
        /// Does nothing until Close has cleared _isRunning.
        /// </summary>
        public void Cleanup()
        {
            if (_isRunning) return;
            SceneAttachment.RemovePauseListener(OnApplicationPause);
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }
        }
    }
}
