/*
 * Pays out the coins and crates a world earned while the app was away, and schedules local
 * notifications as the app goes to the background. Each instance is tied to one entry of the
 * worlds array. On pause, it stores the current time under QUIT_TIME_KEY and schedules
 * notifications. On resume, GiveAccumulatedResources reads that stored time back, caps the elapsed
 * seconds at maxOfflineTime and credits currency and crates. When the earning world is not the
 * active one, the welcome-back popup waits for a world change. The doubling methods reuse
 * doubleCoinAmount from the last payout.
 */
using Entitas;
using System;
using UnityEngine;
using System.Linq;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using BrataRen.Framework.Notification;
using BrataRen.CityMerge.WorldArea;
using BrataRen.CityMerge.Components;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.Notifications;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.Tutorial;

namespace BrataRen.CityMerge.Controllers
{
    public class BackgroundSpawnController : IInitializeSystem
    {
        public const string QUIT_TIME_KEY       = "quit_time";
        public const string FIRST_INSTALL_KEY   = "first_install";

        /// <summary>
        /// These fields are cached from the world selected by worldType in the constructor.
        /// </summary>
        WorldManager worldManager;
        readonly World _world;
        readonly World[] _worlds;
        CrateSpawnController crateSpawnController;

        DataProvider dataProvider;
        IPersistencyService database;
        GameConfig gameConfig;
        GameDataContext gameDataContext;
        UINavigationController uiNavigationController;
        MergeCityNavigationController mergeCityNavigationController;

        public MysteryBoxPanelController mysteryBoxPanelController;
        INotification notificationManager;

        WGridController gridController;

        /// <summary>
        /// newVal and newVal2x are passed by ref to the formatter, and the values they hold
        /// afterwards are what the popups print. doubleCoinAmount is the last offline payout, which
        /// the rewarded doubling methods credit again.
        /// </summary>
        double newVal = 0, newVal2x = 0, doubleCoinAmount = 0;

        /// <summary>
        /// When set, the next pause callback skips its tracking and reward branch and then clears
        /// the flag.
        /// </summary>
        bool lastEndGameFromInterstitial = false;

        /// <summary>
        /// Written by the First world's payout and read by the Second world's delayed start
        /// tracking through _worlds[0].
        /// </summary>
        public long firstWorldOfflineCoin;

        public int firstWorldOfflineBox;

        public BackgroundSpawnController(World[] worlds, WorldType worldType, CrateSpawnController crateSpawnController, GameDataContext gameDataContext)
        {
            _worlds = worlds;
            // worldType is cast to an index, so the enum order must match the order of the worlds
            // array.
            _world  =  _worlds[(int)worldType];
            this.gridController = _world.GridController;
            worldManager        = _world.WorldManager;
            this.crateSpawnController = crateSpawnController;
            this.gameDataContext = gameDataContext;
            this.uiNavigationController = _world.NavigationController;
            this.mergeCityNavigationController = _world.MergeCityNavigationController;
        }

        public void Initialize()
        {
            dataProvider    = ServiceLocator.Instance.GetService<DataProvider>();
            gameConfig      = _world.WorldConfig;
            database        = ServiceLocator.Instance.GetService<IPersistencyService>();
            notificationManager = ServiceLocator.Instance.GetService<INotification>();

            SceneAttachment.AddPauseListener(OnApplicationPause);

            // The key's presence alone marks a first launch, so this start event is tracked only
            // once per install.
            if (!database.HasKey(FIRST_INSTALL_KEY) )
            {
                database.SetBool(FIRST_INSTALL_KEY, true);

                StartGameTracker.Track(0, 0, 0, 0);
            }


            if (_world.Type == WorldType.First) {
                TrackerPayload.IncreaseGameIndex();
            }
        }


        void OnApplicationPause (bool pause)
        {				
            // Remaining boost time is saved on both pause and resume, before any of the branches
            // below.
            CityMergeServices.GetStackableService().SaveRemainingTime();
            Debug.Log("### 11111 lastendgamefromint : " +lastEndGameFromInterstitial );
            if (pause)
            {
                // The quit time is saved on every pause, even when the interstitial flag skips the
                // rest of the method.
                SaveCurrentTime();
            }

            if(!lastEndGameFromInterstitial){

                Debug.Log("### 22222 pause value : " +pause);
                if (pause) {
                    Debug.Log("### 33333 worldtype : " +_world.Type);
                    if(_world.Type == WorldType.First)
                    {
                        Debug.Log("### 44444 endgmae : " );
                        database.SetBool("sendEndgame", true);
                        Debug.Log ("Send end game event : " + EndGameTracker.typeInt);
                    }
                } else {
                    // EndGameTracker.typeInt chooses the resume handling. A 0 advances the game
                    // index for the First world, and a 1 sets the flag so that the next pause
                    // callback is skipped.
                    if (EndGameTracker.typeInt == 0) {
                        if (_world.Type == WorldType.First) {
                            TrackerPayload.IncreaseGameIndex();
                        }
                    } else if (EndGameTracker.typeInt == 1) {
                        lastEndGameFromInterstitial = true;
                    }
                    GiveAccumulatedResources();
    			}
            }else{
                lastEndGameFromInterstitial = false;
            }
        }


        public void SaveCurrentTime()
        {
            // DateTime.ToBinary keeps the Kind with the ticks, and GiveAccumulatedResources reads
            // it back with FromBinary.
            string timeString = DateTime.Now.ToBinary().ToString();
            database.SetString(QUIT_TIME_KEY, timeString);
            database.PersistData();


            // Only the First world's instance clears existing notifications, so the schedulers
            // below can add fresh ones.
            if (_world.Type == WorldType.First) {
                notificationManager.ClearAll();
                notificationManager.CancelAll();
            }

            if (dataProvider.GetLocalNotificationsEnabled() && dataProvider.GetIsAskForLocalNotification())
            {
                ScheduleDay1Notification();
                ScheduleDay7Notification();
                ScheduleLandFullNotification();
                ScheduleBankFullNotification();
                ScheduleDoubleCoinExpiredNotification();
                ScheduleGiftBoxNotification();
            }
        }

        private void ScheduleDay1Notification()
        {
            // Each scheduler adds its notification only when none with that id exists, and then
            // always calls Notify for the id. Here the delay is one day in milliseconds.
            if (!notificationManager.HasNotificationWithId(NotificationIdList.Day1Retention))
            {
                notificationManager.Add(
                    new NotificationData(NotificationIdList.Day1Retention, "Merge Gems!",
                        "Its been a while. Those gems won’t merge themselves!",
                        (long) new TimeSpan(1, 0, 0, 0).TotalMilliseconds, null)
                );
            }

            notificationManager.Notify(NotificationIdList.Day1Retention, null);
        }

        private bool IsReadyForGiftNotification()
        {
            // Seeded with true, so this returns true only when every world's gift box is ready to
            // claim.
            return _worlds.Aggregate(true, (bool current, World world) => current && world.GiftBoxReplenishController.ReadyForClaim);
        }

        private void ScheduleGiftBoxNotification()
        {
            bool hasGiftBefore = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").HasGiftBefore;

            if (IsReadyForGiftNotification() && hasGiftBefore)
            {
                if (!notificationManager.HasNotificationWithId(NotificationIdList.GiftBox))
                {
                    // The delay comes from this world's gift box timer, even though readiness was
                    // checked across all worlds.
                    notificationManager.Add(
                        new NotificationData(NotificationIdList.GiftBox, "Merge Gems!",
                            "Free Gift Box is now available!",
                            _world.GiftBoxReplenishController.TimerMilliseconds, null)
                    );
                }

                notificationManager.Notify(NotificationIdList.GiftBox, null);
            }
        }
        
        private void ScheduleDay7Notification()
        {
            if (!notificationManager.HasNotificationWithId(NotificationIdList.Day7Retention))
            {
                notificationManager.Add(
                    new NotificationData(NotificationIdList.Day7Retention, "Merge Gems!",
                        "Your gems are losing their luster. Come back and tend to them!",
                        (long) new TimeSpan(7, 0, 0, 0).TotalMilliseconds, null)
                );
            }

            notificationManager.Notify(NotificationIdList.Day7Retention, null);
        }

        private void ScheduleBankFullNotification()
        {
            if (!notificationManager.HasNotificationWithId(NotificationIdList.MaxGoldAway))
            {
                notificationManager.Add(
                    new NotificationData(NotificationIdList.MaxGoldAway, Application.productName,
                        "Your bank is full. Come back to spend your gold and discover new gems!",
                        (long) new TimeSpan(0, 0, (int) (gameConfig.maxOfflineTime / 60f), 0).TotalMilliseconds, null)
                );
            }

            notificationManager.Notify(NotificationIdList.MaxGoldAway, null);
        }

        private void ScheduleLandFullNotification()
        {
            // Each purchased drop upgrade halves the spawn interval with integer division. For
            // example, 30 becomes 15, then 7 with both upgrades.
            long notificationOffset = (long)gameConfig.crateSpawnTime;

            if (dataProvider.HasPurchasedDropIncrease())
            {
                notificationOffset /= 2;
            }

            if (dataProvider.HasPurchasedDropIncrease4X()) {
                notificationOffset /= 2;
            }

            // Sums empty cells over all worlds. The delay is that count times the interval, so 10
            // cells at 7 seconds gives 70 seconds.
            int emptyCellCount = _worlds.Sum(w => w.GridController.GetNumEmptyCells());

            if (!notificationManager.HasNotificationWithId(NotificationIdList.LandFull))
            {
                notificationManager.Add(
                    new NotificationData(NotificationIdList.LandFull, Application.productName,
                        "Your board is full. So many gem boxes to open!",
                        (long) new TimeSpan(0, 0, 0, emptyCellCount * (int) notificationOffset).TotalMilliseconds, null)
                );
            }

            notificationManager.Notify(NotificationIdList.LandFull, null);
        }

        private void ScheduleDoubleCoinExpiredNotification()
        {
            // Scheduled only while this world still has boost time left, using those remaining
            // seconds as the delay.
            float remainDCTime = CityMergeServices.GetStackableService().RemainingTime[(int)_world.Type];

            if (remainDCTime > 0)
            {
                if (!notificationManager.HasNotificationWithId(NotificationIdList.DoubleCoinExpired))
                {
                    notificationManager.Add(
                        new NotificationData(NotificationIdList.DoubleCoinExpired, Application.productName,
                            "Your Double Coin Production Boost has expired! Activate it again for more coins!",
                            (long) new TimeSpan(0, 0, 0, (int) remainDCTime).TotalMilliseconds, null)
                    );
                }

                notificationManager.Notify(NotificationIdList.DoubleCoinExpired, null);
            }
        }



        public void GiveAccumulatedResources()
        {

            // A resume caused by a rewarded video does not pay out offline rewards. The active
            // world only tracks a start event, after a one-second delay.
            if (database.HasKey(QUIT_TIME_KEY) && ShopPanelController.IsWatchingRewardingVideo && _world.Type == World.ActiveWorld)
            {
                LeanTween.delayedCall(1, () => {
                    StartGameTracker.Track(0, 0, 0, 0);
                });
            }

            if (database.HasKey(QUIT_TIME_KEY) && !ShopPanelController.IsWatchingRewardingVideo)
            {
                // The fallback is the current time, which would give an elapsed time of about
                // zero.
                string timeString = database.GetString(QUIT_TIME_KEY, DateTime.Now.ToBinary().ToString());

                DateTime oldDate = DateTime.FromBinary(Convert.ToInt64(timeString));

                if (_world.Type == WorldType.Third)
                {
                    // The Third world freezes its buildings using the quit time before any
                    // earnings are computed.
                    _world.FrozenHouseController.FreezeOfflineBuilding(oldDate);
                }

                TimeSpan diff = DateTime.Now.Subtract(oldDate);

                float diffSeconds = (float) diff.TotalSeconds;
                // Negative spans, such as a clock moved backwards, become 0. Long absences are
                // capped at maxOfflineTime.
                diffSeconds = Mathf.Clamp(diffSeconds, 0, gameConfig.maxOfflineTime);

                PlayerData playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");

                bool hasMaxLevelBuilding = playerData.HasMaxLevelBuilding(_world.Type);

                long partyEndTimeInMilli = playerData.PartyEndTime;
                // PartyEndTime goes to the DateTime constructor, which reads the value as ticks.
                DateTime partyEndTimeDate = new DateTime(partyEndTimeInMilli);

                TimeSpan partyTimeDiff = partyEndTimeDate.Subtract(DateTime.Now);

                // partyDiff is the party time to credit. A max-level building or a party still
                // running counts the whole offline span. Otherwise it counts the seconds between
                // quitting and the party's end, or 0 if the party ended before quitting.
                float partyDiff;
                if (hasMaxLevelBuilding) { partyDiff = diffSeconds; } else
                if (partyTimeDiff.TotalMilliseconds >= 0) { partyDiff = diffSeconds; } else
                {
                    TimeSpan partyQuitTimeDiff = partyEndTimeDate.Subtract(oldDate);
                    partyDiff = (partyQuitTimeDiff.TotalMilliseconds > 0) ? (float) partyQuitTimeDiff.TotalSeconds : 0;
                }

                switch (_world.Type) {
                    case WorldType.First:
                        {
                            // The First world keeps its results in public fields for the Second
                            // world's tracking call.
                            firstWorldOfflineCoin = GiveAccumulatedSoftCurrency(diffSeconds, 0);
                            firstWorldOfflineBox = GiveAccumulatedCrates(diffSeconds);
                            CityMergeServices.GetStackableService().DecreaseOfflineRemainingTime(diffSeconds, _world.Type);
                            break;
                        }
                    case WorldType.Second:
                        {
                            // The Second world credits its currency and crates inside the delayed
                            // call, one second later, and sends them with the First world's stored
                            // numbers.
                            LeanTween.delayedCall(1, () => {

                                StartGameTracker.Track(_worlds[0].BackgroundSpawnController.firstWorldOfflineCoin, 
                                    _worlds[0].BackgroundSpawnController.firstWorldOfflineBox,
                                GiveAccumulatedSoftCurrency(diffSeconds, partyDiff), GiveAccumulatedCrates(diffSeconds));
                            });

                            CityMergeServices.GetStackableService().DecreaseOfflineRemainingTime(diffSeconds, _world.Type);
                            break;
                        }
                    case WorldType.Third:
                        {
                            GiveAccumulatedSoftCurrency(diffSeconds, 0);
                            GiveAccumulatedCrates(diffSeconds);
                            CityMergeServices.GetStackableService().DecreaseOfflineRemainingTime(diffSeconds, _world.Type);
                            break;
                        }
                }
            }


        }



        private long GiveAccumulatedSoftCurrency(float quitTime, double partyDiff)
        {
            float[] dcRemaining = CityMergeServices.GetStackableService().RemainingTime;
            double totalWinCount = 0;
            // Absences of 120 seconds or less earn nothing, and the method returns 0.
            if (quitTime > 120) {
                Debug.Log ("111111 quit time : " + _world.Type + " --> " + quitTime);
                foreach (Entity building in _world.GetAllBuildingEntities())
                {
                    if (_world.Type == WorldType.Second) {
                        Debug.Log ("kkkkkkkk quit time : " + _world.Type + " --> ");
                    }
                    bool isHavingFun = building.hasPartyHouse && (building.partyHouse.HavingFun);
                    bool isFrozen = building.hasFrozenHouse && (building.frozenHouse.State == FrozenHouseState.Frozen);
                    // Whole generation periods during the absence. For example, 600 seconds with a
                    // 60-second period gives 10.
                    int count = (int)(quitTime / building.softCurrencyGenerator.softCurrencyGenPeriod);
                    double rawBuildingEarning = SoftCurrencyGenFactory.Instance.GetSoftCurrencyGen(building, _world.Type);
                    // A partying building earns half per period and a frozen one earns double, and
                    // these adjusted rates are used in every sum below.
                    rawBuildingEarning /= isHavingFun ? 2 : 1;
                    rawBuildingEarning *= isFrozen ? 2 : 1;

                    double buildingEarning = count * rawBuildingEarning;

                    if (dcRemaining[(int)_world.Type] > 0 && _world.Type == WorldType.First)
                    {
                        // The First world's boost adds one more pass over the lesser of quitTime
                        // and the remaining boost time, as a fractional period count. For example,
                        // 300 boost seconds at a 60-second period and a raw earning of 50 adds
                        // 250.
                        float remainTimeForThisBuilding = quitTime > dcRemaining[(int)_world.Type] ? dcRemaining[(int)_world.Type] : quitTime;
                        buildingEarning += (rawBuildingEarning * (remainTimeForThisBuilding / building.softCurrencyGenerator.softCurrencyGenPeriod));
                    }

                    if (isHavingFun)
                    {
                        // count is reassigned here, so a building that is both partying and frozen
                        // has its party-period amount subtracted in the next block.
                        count = (int)(partyDiff / building.softCurrencyGenerator.softCurrencyGenPeriod);
                        buildingEarning += count * rawBuildingEarning;
                    }

                    if (isFrozen)
                    {
                        // The flat frozen amount is replaced by the time-split amount from
                        // GiveFrozenBuildingCurrency.
                        buildingEarning -= count * rawBuildingEarning;
                        buildingEarning += GiveFrozenBuildingCurrency(building, rawBuildingEarning);
                    }

                    totalWinCount += buildingEarning;
                }

                // Only a tenth is paid. For example, 10 periods at 50 per building gives 500, and
                // 50 is credited.
                totalWinCount *= 0.1f;

                if (_world.Type == WorldType.Third)
                {
                    ThirdWorldTotalWin = totalWinCount;
                    dataProvider.AddSoftCurrency((long)totalWinCount, _world.Type);
                }
                else { dataProvider.AddSoftCurrency((long)totalWinCount, _world.Type); }

                // Kept so a rewarded ad can credit this same amount again.
                doubleCoinAmount = totalWinCount;

                // Payouts of 1 coin or less, or any payout while the tutorial blocks popups, are
                // credited with no popup.
                if (totalWinCount > 1 && TutorialScriptLibrary.CanShowPopup())
                {
                    Debug.Log ("jjjjj");
                    newVal = totalWinCount;
                    var nextNewVal = totalWinCount * 2;
                    newVal2x = 2 * newVal;
                    var formatChar = Utils.GetFormattedValue(totalWinCount, ref newVal);
                    var nextFormatChar  = Utils.GetFormattedValue(nextNewVal, ref newVal2x);
                    if (World.ActiveWorld == _world.Type)
                    {
                        gameDataContext.SetAccumulatedCurrencyPopup("WELCOME BACK", string.Format("You earned : {0}{1}", newVal.ToString("#.##"), formatChar), "Watch an ad to double it to", string.Format("{0}{1}", newVal2x.ToString("#.##"), nextFormatChar), "doubleOffline");
                        gameDataContext.SetTotalEarnedCoin(totalWinCount);
                        uiNavigationController.PushView("accumulated_currency_panel", false);

                        Debug.Log ("******** 4444444");
                        totalSecondEarnedAccumulated = totalEarnedAccumulated;
                        // Resetting to -1 keeps OnWorldChange from showing the same popup again.
                        totalEarnedAccumulated = -1;
                    }
                    else
                    {
                        totalEarnedAccumulated = totalWinCount;
                        // Removing the handler before adding it keeps it subscribed only once,
                        // even after several payouts.
                        World.WorldChangeEventHandler -= OnWorldChange;
                        World.WorldChangeEventHandler += OnWorldChange;
                    }
                }
            }
                
            return (long)totalWinCount;
        }
            
        public double ThirdWorldTotalWin{ get; set;}

        /// <summary>
        /// Splits a frozen building's offline time around its EndTime. Time up to the end pays the
        /// full rate, and time after it pays half. For example, quitting at 0 with the end at 300
        /// seconds, now at 900, a period of 60 and a rate of 20 gives 5 times 20 plus 10 times 10,
        /// which is 200.
        /// </summary>
        double GiveFrozenBuildingCurrency(Entity building, double rawBuildingEarning)
        {
            double result = 0;
            if (building.hasFrozenHouse)
            {
                DateTime beginDate      = new DateTime(building.frozenHouse.BeginTime);
                DateTime endTime        = new DateTime(building.frozenHouse.EndTime);
                DateTime currentTime    = DateTime.Now;

                string timeString   = database.GetString(QUIT_TIME_KEY, DateTime.Now.ToBinary().ToString());
                DateTime oldDate    = DateTime.FromBinary(Convert.ToInt64(timeString));
                // Caps "now" at the quit time plus maxOfflineTime, so the split covers the same
                // capped span as the payout.
                if (currentTime.Subtract(oldDate).TotalSeconds > gameConfig.maxOfflineTime) currentTime = oldDate.AddSeconds(gameConfig.maxOfflineTime);

                // The earlier of the end time and the capped now, minus the quit time. This is
                // negative when freezing ended before quitting, and exactly 0 pays nothing.
                double timeFromQuitToEndTime = (endTime < currentTime ? endTime : currentTime).Subtract(oldDate).TotalSeconds;


                if (timeFromQuitToEndTime > 0)
                { //quit before end time
                    int count               = (int)(timeFromQuitToEndTime / building.softCurrencyGenerator.softCurrencyGenPeriod);
                    result += count * rawBuildingEarning;

                    double timeFromEndToCurrentTime = currentTime.Subtract(endTime).TotalSeconds;
                    if (timeFromEndToCurrentTime > 0)
                    {
                        count               = (int)(timeFromEndToCurrentTime / building.softCurrencyGenerator.softCurrencyGenPeriod);
                        result += count * rawBuildingEarning * 0.5f;
                    }
                } else if (timeFromQuitToEndTime < 0)
                { //quit after end time
                    // The whole capped absence is paid at the rate passed in.
                    double timeFromQuitToCurrentTime = currentTime.Subtract(oldDate).TotalSeconds;
                    int count               = (int)(timeFromQuitToCurrentTime / building.softCurrencyGenerator.softCurrencyGenPeriod);
                    result += count * rawBuildingEarning;
                }
            }
            
            return result;
        }

        double totalEarnedAccumulated = -1, totalSecondEarnedAccumulated = -1;
        /// <summary>
        /// Shows a deferred welcome-back popup once this world becomes the active one, then
        /// unsubscribes. It does nothing while no positive amount is stored.
        /// </summary>
        private void OnWorldChange(WorldType oldtype)
        {
            if (totalEarnedAccumulated > 0 && World.ActiveWorld == _world.Type)
            {
                var formatChar = Utils.GetFormattedValue(totalEarnedAccumulated, ref this.newVal);
                var nextFormatChar = Utils.GetFormattedValue(totalEarnedAccumulated * 2, ref this.newVal2x);
                gameDataContext.SetAccumulatedCurrencyPopup("WELCOME BACK", string.Format("You earned : {0}{1}", newVal.ToString("#.##"), formatChar), "Watch an ad to double it to", string.Format("{0}{1}", newVal2x.ToString("#.##"), nextFormatChar), "doubleOffline");
                gameDataContext.SetTotalEarnedCoin(totalEarnedAccumulated);
                uiNavigationController.PushView("accumulated_currency_panel", false);

                Debug.Log ("******** 5555555");
                totalSecondEarnedAccumulated = totalEarnedAccumulated;
                totalEarnedAccumulated = -1;

                World.WorldChangeEventHandler -= OnWorldChange;
            }
        }


        public void GiveDoubleOfflineGainRewarded(bool canShowExtraDouble)
        {
            // Credits the stored payout once more, whether or not the follow-up offer is shown.
            dataProvider.AddSoftCurrency((long)doubleCoinAmount, _world.Type);
            Debug.Log ("+% GiveDoubleOfflineGainRewarded canShowExtraDouble : " + canShowExtraDouble);
            Debug.Log ("+% GiveDoubleOfflineGainRewarded World.ActiveWorld : " + World.ActiveWorld);
            Debug.Log ("+% GiveDoubleOfflineGainRewarded _world.Type : " + _world.Type);
            Debug.Log ("+% GiveDoubleOfflineGainRewarded totalEarnedAccumulated : " + totalEarnedAccumulated);
            Debug.Log ("+% GiveDoubleOfflineGainRewarded totalSecondEarnedAccumulated : " + totalSecondEarnedAccumulated);
            Debug.Log ("+% GiveDoubleOfflineGainRewarded doubleCoinAmount : " + doubleCoinAmount);
            // The follow-up offer appears only for the active world, shows twice the payout as
            // earned, and offers four times after another ad.
            if (doubleCoinAmount > 0 && canShowExtraDouble && World.ActiveWorld == _world.Type)
            {
                Debug.Log ("+% GiveDoubleOfflineGainRewarded entered: " );
                var formatChar      = Utils.GetFormattedValue(doubleCoinAmount * 2, ref this.newVal);
                var nextFormatChar  = Utils.GetFormattedValue(doubleCoinAmount * 4, ref this.newVal2x);

                gameDataContext.SetAccumulatedCurrencyPopup("DOUBLE IT AGAIN?",
                    string.Format("You earned : <color=#FF8700FF>{0}{1}</color>", newVal.ToString("#.##"), formatChar), 
                    "Watch an ad to double it to", string.Format("<color=#A266FBFF>{0}</color><color=#A266FBFF>{1}</color>", newVal2x.ToString("#.##"), nextFormatChar), "extraDoubleOffline");

                gameDataContext.SetTotalEarnedCoin(doubleCoinAmount * 2);

                // The displayed amount and its suffix are also written to PlayerPrefs under these
                // keys.
                PlayerPrefs.SetString("newValhack", newVal.ToString("#.##"));
                PlayerPrefs.SetString("formatCharhack", formatChar);
                uiNavigationController.PushView("accumulated_currency_panel", false);
                Debug.Log ("+% GiveDoubleOfflineGainRewarded accumulated_currency_panel opened: " );
                totalSecondEarnedAccumulated = -1;
            }
        }

        public void GiveExtraDoubleOfflineGainRewarded()
        {
            // Credits doubleCoinAmount one more time. The value is not changed.
            dataProvider.AddSoftCurrency((long)doubleCoinAmount, _world.Type);
        }

        int GiveAccumulatedCrates(float quitTime)
        {
            if(TutorialScriptLibrary.CanShowPopup())
            {
                // Each purchased upgrade halves the crate interval, as a float. For example, 600
                // seconds with a 30-second interval and one upgrade gives 40 spawn attempts.
                float dropCountByTime = dataProvider.HasPurchasedDropIncrease() ? gameConfig.crateSpawnTime / 2.0f : gameConfig.crateSpawnTime;
                dropCountByTime /= (dataProvider.HasPurchasedDropIncrease4X()?2:1);

                int generatedCrateCount = (int)(quitTime / (dropCountByTime));
                int count = 0;

                for (int i = 0; i < generatedCrateCount; i++)
                {
                    // Each attempt runs only while the stored crate count is below maxCrates. Only
                    // spawns that succeed are counted and returned.
                    if (dataProvider.GetSingleData<int>("crate_count") < gameConfig.maxCrates)
                    {
                        bool result = crateSpawnController.SpawnWeightedCrate();

                        if (result)
                        {
                            count++;
                        }
                    }
                }

                return count;
            }

            return 0;
        }
    }
}
