/*
 * Drives the framework core directly, without the host. Engine clears the engine loop and points
 * the save folder at a new temp folder, then advances time in fixed steps. One test checks that
 * the event dispatcher drops a listener added as once after its first event and keeps the other
 * until it is removed. The other binds a receiver to the left mouse actions and checks that a
 * simulated press and release reach it as trigger and end calls, in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrataRen.CityMerge.Controls;
using BrataRen.Framework.Core.EventSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace CityMerge.Tests.Core
{
    static class Engine
    {
        /// Empties the scene and timers and points the save folder at a new folder, as a fresh start does.
        public static void Fresh()
        {
            // Clearing the loop first means no scene objects or timers left by an earlier test
            // take part in the steps that follow.
            EngineLoop.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory("citymerge-core-").FullName;
        }

        public static void Run(float seconds)
        {
            // Steps by 0.05 s while the running total is under seconds, so Run(1) takes about 20
            // steps, any positive time shorter than one step still takes one step, and Run(0)
            // takes none.
            for (float t = 0f; t < seconds; t += 0.05f) EngineLoop.Step(0.05f);
        }
    }

    public class FrameworkCoreTests
    {
        [Fact]
        public void EventDispatcherDropsAOnceListenerAfterOneEventAndKeepsTheOtherUntilRemoved()
        {
            // The dispatcher is called through its type, so its listeners are shared. A type
            // unique to this run keeps listeners from other tests from hearing these events, and
            // keeps these from hearing theirs.
            string type = "core-test-" + Guid.NewGuid();
            List<string> heard = new List<string>();
            EventDispatcher.Handler once = (t, p) => heard.Add("once " + p["n"]);
            EventDispatcher.Handler kept = (t, p) => heard.Add("kept " + p["n"]);
            EventDispatcher.AddEventListener(type, once, true);
            EventDispatcher.AddEventListener(type, kept, false);

            EventDispatcher.DispatchEvent(type, new Dictionary<string, object> { { "n", 1 } });
            // An event of another type reaches neither listener, which is why no "0" entry appears
            // in the expected list.
            EventDispatcher.DispatchEvent("other-" + type, new Dictionary<string, object> { { "n", 0 } });
            EventDispatcher.DispatchEvent(type, new Dictionary<string, object> { { "n", 2 } });
            // After the removal, event 3 reaches no listener, so heard ends at "kept 2".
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
            // Fresh runs before binding so the input state starts clean, with no button held from
            // an earlier test.
            Engine.Fresh();
            Receiver receiver = new Receiver();
            InputManager.Inst.BindReceiver(InputManager.LeftMouseDown, receiver);
            InputManager.Inst.BindReceiver(InputManager.LeftMouseUp, receiver);

            Input.SetMouseButton(0, true);
            // A single step after the press must already bring the trigger of the down action.
            EngineLoop.Step(0.02f);
            Assert.Equal(new[] { "trigger LeftMouseDown" }, receiver.calls);
            // The button is still held on this step, and the expectation gets nothing from it. The
            // release step and the one after must bring, in order, the end of the down action and
            // then the trigger and end of the up action.
            EngineLoop.Step(0.02f);
            Input.SetMouseButton(0, false);
            EngineLoop.Step(0.02f);
            EngineLoop.Step(0.02f);

            Assert.Equal(new[] { "trigger LeftMouseDown", "end LeftMouseDown", "trigger LeftMouseUp", "end LeftMouseUp" }, receiver.calls);
        }
    }
}
