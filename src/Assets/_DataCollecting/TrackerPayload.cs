/*
 * Exposes game state to the analytics service as named context values and records a few persisted
 * counters and flags. Init fetches the data provider, persistency service and analytics service
 * from the ServiceLocator and binds each analytics key to a getter here rather than to a fixed
 * value. The game pushes per-minute income and capacity through the setters into static fields
 * that hold -1 until set. The world-building getters index the array passed to Init, so Init must
 * run before any of them are read. TutorialTracker is separate: it sends a tutorial funnel event
 * once per tutorial type.
 */
using System;
using System.Collections.Generic;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.FPS;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using Newtonsoft.Json;
using UnityEngine;

namespace BrataRen.CityMerge.Trackers {
    public static class TrackerPayload {
        /// <summary>
        /// Holds -1 until SetCurrencyPerMinute is called, and "0.####" formatting then reports it
        /// as "-1".
        /// </summary>
        static double currencyPerMinute = -1;
        static double currencyPerMinuteSunset = -1;
        static double currencyPerMinuteWinter = -1;
        static float capacity = -1;

        static DataProvider dataProvider = null;
        static IPersistencyService database = null;
        
        /// <summary>
        /// Indexed by the WorldType value cast to int, so the array order must match the enum
        /// order.
        /// </summary>
        static World[] _worlds;
        
        public static void Init(World[] worlds) {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            database = ServiceLocator.Instance.GetService<IPersistencyService>();
            
            // The cast requires the registered IAnalyticsService to be the concrete
            // AnalyticsService; any other implementation throws InvalidCastException here.
            var analyticsService = (BrataRen.Framework.Services.Analytics.AnalyticsService)ServiceLocator.Instance.GetService<IAnalyticsService>();
            _worlds = worlds;
            analyticsService.AddConfigFromContext("fps", GetFPS);
            analyticsService.AddConfigFromContext("coin", GetCoins);
            analyticsService.AddConfigFromContext("bucks", GetBucks);
            analyticsService.AddConfigFromContext("xp_level", GetPlayerLevel);
            analyticsService.AddConfigFromContext("xp", GetPlayerExperience);
            analyticsService.AddConfigFromContext("gpm", GetGoldPerMinute);           
            analyticsService.AddConfigFromContext("gpm_second", GetGoldPerMinuteSunset);
            analyticsService.AddConfigFromContext("gpm_third", GetGoldPerMinuteWinter);
            analyticsService.AddConfigFromContext("capacity", GetCapacity);
            analyticsService.AddConfigFromContext("ms_timestamp", GetTimeStamp);
            analyticsService.AddConfigFromContext("gem", GetHC);
            analyticsService.AddConfigFromContext("game_index", GetPlayerGameIndex);
            analyticsService.AddConfigFromContext("revenue_cheater", IsRevenueCheater);
            analyticsService.AddConfigFromContext("world", GetWorldType);
            analyticsService.AddConfigFromContext("total_building_greenland", GetTotalBuildingGreenland);
            analyticsService.AddConfigFromContext("total_building_sunset", GetTotalBuildingSunsetland);
            analyticsService.AddConfigFromContext("total_building_winter", GetTotalBuildingWinterland);
            
            // The test and variant keys are registered only if a test key is already stored when
            // Init runs; one stored later is not picked up until Init runs again.
            if (GetTestKey() != null) {
                analyticsService.AddConfigFromContext("test_key", GetTestKey);
                analyticsService.AddConfigFromContext("variant_key", GetVariantKey);
            }
        }
        
        static string GetTotalBuildingGreenland()
        {
            return _worlds[(int)WorldType.First].GameController.GetTotalBuilding();
        }
        
        static string GetTotalBuildingSunsetland()
        {
            return _worlds[(int)WorldType.Second].GameController.GetTotalBuilding();
        }

        static string GetTotalBuildingWinterland()
        {
            return _worlds[(int)WorldType.Third].GameController.GetTotalBuilding();
        }

        public static void MarkAsRevenueCheater()
        {
            // Persisted at once, so the flag survives restarts; IsRevenueCheater reports it
            // through bool.ToString as "True" or "False".
            database.SetBool("revenue_cheater", true);
            database.PersistData();
        }

        public static string IsRevenueCheater()
        {
            return database.GetBool("revenue_cheater", false).ToString();
        }

        public static string GetWorldType()
        {
            string _worldTypeString = string.Empty;
            if (World.ActiveWorld == WorldType.First) {
                _worldTypeString = "greenland";
            } else if (World.ActiveWorld == WorldType.Second) {
                _worldTypeString = "sunsetland";
            } else if(World.ActiveWorld == WorldType.Third){
                _worldTypeString = "winterland";
            }
            // Returns an empty string if the active world is none of the three types.
            return _worldTypeString;
        }

        static string GetHC() {
            // "0.####" keeps up to four decimals and drops trailing zeros, so 12.345678 becomes
            // "12.3457" and 5.0 becomes "5".
            return dataProvider.GetPlayerHardCurrency().ToString("0.####");
        }
        
        static string GetFPS() {
            return FramePerSecond.fps.ToString();
        }
        
        static string GetTestKey() {
            return database.GetString("test_key", null);
        }

        static string GetVariantKey() {
            return database.GetString("variant_key", null);
        }

        static string GetCoins() {
            // "coin" is the first world's soft currency and "bucks" is the second world's; no key
            // here reports the third world's soft currency.
            return dataProvider.GetPlayerSoftCurrency(WorldType.First).ToString("0.####");
        }

        static string GetBucks() {
            return dataProvider.GetPlayerSoftCurrency(WorldType.Second).ToString("0.####");
        }

        static string GetPlayerLevel() {
            // Adds 1 to the stored level, so a stored level 0 is reported as "1".
            return (dataProvider.GetPlayerLevel(WorldType.First) + 1).ToString();
        }

        static string GetPlayerExperience() {
            // Experience is read from the data loaded under "Data/defaultPlayerData", not from the
            // GetPlayerLevel call used for the level.
            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            return playerData.GetExperience(WorldType.First).ToString();
        }
        
        static string GetGoldPerMinute() {
            return currencyPerMinute.ToString("0.####");
        }
        
        static string GetGoldPerMinuteSunset() {
            return currencyPerMinuteSunset.ToString("0.####");
        }
        
        static string GetGoldPerMinuteWinter() {
            return currencyPerMinuteWinter.ToString("0.####");
        }
        
        static string GetCapacity() {
            return capacity.ToString();
        }

        public static void SetCurrencyPerMinute(double value) {
            currencyPerMinute = value;
        }

        public static void SetCurrencyPerMinuteSunset(double value) {
            currencyPerMinuteSunset = value;
        }

        public static void SetCurrencyPerMinuteWinter(double value) {
            currencyPerMinuteWinter = value;
        }

        public static void SetCapacity(float value) {
            capacity = value;
        }

        public static string GetTimeStamp() {
            // Sends UTC ticks, which count 100-nanosecond units since 0001-01-01, rather than a
            // Unix value.
            return DateTime.UtcNow.Ticks.ToString();
        }

        public static void IncreaseGameIndex() {
            // Reads the counter, adds one, writes it back and persists, so each call advances
            // "game_index" by exactly one on disk.
            var index = database.GetInt("game_index");
            index += 1 ;
            database.SetInt("game_index", index);
            database.PersistData();
        }
        
        static string GetPlayerGameIndex() {
            var index = database.GetInt("game_index");
            return index.ToString();
        }
    }
    
    public static class TutorialTracker {
        static IAnalyticsService analytics;
        /// <summary>
        /// Kept only in memory: a tutorial type is reported at most once per run, and the list is
        /// empty again after a restart.
        /// </summary>
        static List<string> trackedTutorials = new List<string>();
        
        public static void Init() {
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
        }

        public static void TrackTutorial(string type, int step) {
            // Fetches the analytics service on first use, so TrackTutorial works even if Init was
            // never called.
            if (analytics == null)
                Init();
            // The step passed on later calls for an already reported type is ignored.
            if (trackedTutorials.Contains(type))
                return;
            trackedTutorials.Add(type);
            var eventType  = "tutorial_funnel";
            var eventPayload = new Dictionary<string, string>();
            eventPayload.Add("type", type);
            eventPayload.Add("step", step.ToString());
            analytics.TrackEvent(eventType, eventPayload);
        }
    }
}
