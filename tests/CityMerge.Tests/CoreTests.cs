using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Controls;
using BrataRen.Framework.Core.App;
using BrataRen.Framework.Core.EventSystem;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.ABTest;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.DataPolicy;
using BrataRen.Framework.Services.User;
using Entitas;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace CityMerge.Tests.Core
{
    static class Engine
    {
        /// Empties the scene and timers and points the save folder at the given (or a new) folder, as a fresh start does.
        public static string Fresh(string folder = null)
        {
            EngineLoop.Reset();
            folder = folder ?? Directory.CreateTempSubdirectory("citymerge-core-").FullName;
            Application.persistentDataPath = folder;
            return folder;
        }

        public static void Run(float seconds)
        {
            for (float t = 0f; t < seconds; t += 0.05f) EngineLoop.Step(0.05f);
        }
    }

    public class FrameworkCoreTests
    {
        [Fact]
        public void GGAppInitRegistersAndWiresTheCoreServicesAndAnnouncesItOnce()
        {
            Engine.Fresh();
            typeof(GGApp).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            int completes = 0;
            EventDispatcher.Handler onComplete = (type, payload) => completes++;
            EventDispatcher.AddEventListener(CoreAppConsts.GGEvent.GGAPP_INIT_COMPLETE, onComplete, false);
            GGAppConfig config = new GGAppConfig("citymerge-test", data => { }, (code, message) => { },
                (key, extra) => { }, () => { }, () => { });

            GGApp.Init(config);
            GGApp.Init(config);
            EventDispatcher.RemoveEventListener(CoreAppConsts.GGEvent.GGAPP_INIT_COMPLETE, onComplete);

            Assert.Equal(1, completes);
            ServiceLocator locator = ServiceLocator.Instance;
            Assert.IsType<PlayerPrefsPersistencyService>(locator.GetService<IPersistencyService>());
            Assert.NotNull(locator.GetService<IAnalyticsService>());
            Assert.NotNull(locator.GetService<IGDPRClientService>());
            Assert.NotNull(locator.GetService<IABTestService>());
            // The user id comes from the injected persistence during Awake.
            Assert.False(string.IsNullOrEmpty(locator.GetService<IUserService>().GetUserID()));
        }

        [Fact]
        public void PersistenceKeepsValuesAndKeysForANewInstanceOnTheSameSaveFolder()
        {
            string folder = Engine.Fresh();
            PlayerPrefsPersistencyService store = new PlayerPrefsPersistencyService();
            store.SetInt("coins", 42);
            store.SetLong("lastSeen", 1L << 40);
            store.SetString("name", "Ada");
            store.SetBool("music", true);
            store.SetFloat("volume", 0.25f);
            store.SetInt("dropped", 7);
            store.Remove("dropped");
            store.PersistData();

            Engine.Fresh(folder);
            PlayerPrefsPersistencyService again = new PlayerPrefsPersistencyService();

            Assert.Equal(42, again.GetInt("coins"));
            Assert.Equal(1L << 40, again.GetLong("lastSeen", 0));
            Assert.Equal("Ada", again.GetString("name"));
            Assert.True(again.GetBool("music"));
            Assert.Equal(0.25f, again.GetFloat("volume", 0f));
            Assert.False(again.HasKey("dropped"));
            Assert.Equal(new[] { "coins", "lastSeen", "music", "name", "volume" }, again.GetKeys().Select(k => (string)k).OrderBy(k => k, StringComparer.Ordinal));
        }

        [Fact]
        public void EventDispatcherDropsAOnceListenerAfterOneEventAndKeepsTheOtherUntilRemoved()
        {
            string type = "core-test-" + Guid.NewGuid();
            List<string> heard = new List<string>();
            EventDispatcher.Handler once = (t, p) => heard.Add("once " + p["n"]);
            EventDispatcher.Handler kept = (t, p) => heard.Add("kept " + p["n"]);
            EventDispatcher.AddEventListener(type, once, true);
            EventDispatcher.AddEventListener(type, kept, false);

            EventDispatcher.DispatchEvent(type, new Dictionary<string, object> { { "n", 1 } });
            EventDispatcher.DispatchEvent("other-" + type, new Dictionary<string, object> { { "n", 0 } });
            EventDispatcher.DispatchEvent(type, new Dictionary<string, object> { { "n", 2 } });
            EventDispatcher.RemoveEventListener(type, kept);
            EventDispatcher.DispatchEvent(type, new Dictionary<string, object> { { "n", 3 } });

            Assert.Equal(new[] { "once 1", "kept 1", "kept 2" }, heard);
        }

        class Receiver : IActionReceiver
        {
            public readonly List<string> calls = new List<string>();
            public bool OnActionTrigger(string actionID, EventSystem current) { calls.Add("trigger " + actionID); return true; }
            public bool OnActionEnd(string actionID, EventSystem current) { calls.Add("end " + actionID); return true; }
        }

        [Fact]
        public void InputManagerTurnsAPressAndAReleaseIntoTheMouseActions()
        {
            Engine.Fresh();
            Receiver receiver = new Receiver();
            InputManager.Inst.BindReceiver(InputManager.LeftMouseDown, receiver);
            InputManager.Inst.BindReceiver(InputManager.LeftMouseUp, receiver);

            Input.SetMouseButton(0, true);
            EngineLoop.Step(0.02f);
            Assert.Equal(new[] { "trigger LeftMouseDown" }, receiver.calls);
            EngineLoop.Step(0.02f);
            Input.SetMouseButton(0, false);
            EngineLoop.Step(0.02f);
            EngineLoop.Step(0.02f);

            Assert.Equal(new[] { "trigger LeftMouseDown", "end LeftMouseDown", "trigger LeftMouseUp", "end LeftMouseUp" }, receiver.calls);
        }

        [Fact]
        public void GeneratedMembersAddReplaceAndRemoveAComponentAndTheGroupFollows()
        {
            Pools pools = new Pools();
            pools.SetAllPools();
            Group grids = pools.game.GetGroup(GameMatcher.Grid);
            Entity cell = pools.game.CreateEntity().AddGrid(new CityIntVector2(1, 1), new CityIntVector2(2, 3));
            pools.game.CreateEntity().AddShake(1f, 2f);

            Assert.Same(cell, grids.GetSingleEntity());
            Assert.Equal(3, cell.grid.gridPosition.y);

            cell.ReplaceGrid(new CityIntVector2(1, 1), new CityIntVector2(4, 5));
            Assert.Equal(4, cell.grid.gridPosition.x);
            Assert.Same(cell, grids.GetSingleEntity());

            cell.RemoveGrid();
            Assert.False(cell.hasGrid);
            Assert.Equal(0, grids.count);
        }
    }
}
