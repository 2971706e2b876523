/*
 * Update polls the engine's Input once per frame and turns each change into Trigger or End calls.
 * Those calls reach the receivers bound through BindReceiver, which are kept in one dictionary by
 * action id. ReceiversOf drops destroyed Unity receivers and hands back a copy, so a callback may
 * bind more receivers without breaking the loop. The frame's EventSystem is passed along, and each
 * receiver decides for itself about the pointer over UI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrataRen.CityMerge.Controls
{
    /// <summary>
    /// Turns the player's input into named actions: each frame it reads the engine's Input and tells the receivers
    /// bound to an action when the action is triggered and when it ends.
    /// </summary>
    public class InputManager : Singleton<InputManager>
    {
        public const string LeftMouseDown = "LeftMouseDown";
        public const string LeftMouseUp = "LeftMouseUp";
        public const string RotateCameraClockwise = "RotateCameraClockwise";
        public const string RotateCameraCounterClockwise = "RotateCameraCounterClockwise";

        /// <summary>
        /// These keys work as held actions: the action is triggered on every frame the key is down
        /// and ended on the frame it is released.
        /// </summary>
        private static readonly KeyValuePair<string, KeyCode>[] heldKeyActions = {
            new KeyValuePair<string, KeyCode>(RotateCameraClockwise, KeyCode.E),
            new KeyValuePair<string, KeyCode>(RotateCameraCounterClockwise, KeyCode.Q)
        };

        private readonly Dictionary<string, List<IActionReceiver>> receivers = new Dictionary<string, List<IActionReceiver>>();

        public void BindReceiver(string actionId, IActionReceiver receiver)
        {
            List<IActionReceiver> list;
            // The first bind of an action id creates its list; an id that was never bound has no
            // entry and yields no receivers.
            if (!receivers.TryGetValue(actionId, out list)) {
                list = new List<IActionReceiver>();
                receivers.Add(actionId, list);
            }
            // A receiver bound twice to one action is kept once, so it is called once per trigger.
            if (!list.Contains(receiver)) {
                list.Add(receiver);
            }
        }

        void Update()
        {
            EventSystem current = EventSystem.current;

            if (Input.GetMouseButtonDown(0)) {
                Trigger(LeftMouseDown, current);
            }
            // On the release frame LeftMouseDown ends first, then LeftMouseUp is triggered and
            // ended at once, so receivers see a full down-then-up pair within that frame.
            if (Input.GetMouseButtonUp(0)) {
                End(LeftMouseDown, current);
                Trigger(LeftMouseUp, current);
                End(LeftMouseUp, current);
            }

            foreach (KeyValuePair<string, KeyCode> action in heldKeyActions) {
                if (Input.GetKey(action.Value)) {
                    Trigger(action.Key, current);
                }
                if (Input.GetKeyUp(action.Value)) {
                    End(action.Key, current);
                }
            }
        }

        private void Trigger(string actionId, EventSystem current)
        {
            foreach (IActionReceiver receiver in ReceiversOf(actionId)) {
                receiver.OnActionTrigger(actionId, current);
            }
        }

        private void End(string actionId, EventSystem current)
        {
            foreach (IActionReceiver receiver in ReceiversOf(actionId)) {
                receiver.OnActionEnd(actionId, current);
            }
        }

        private IActionReceiver[] ReceiversOf(string actionId)
        {
            List<IActionReceiver> list;
            if (!receivers.TryGetValue(actionId, out list)) {
                return new IActionReceiver[0];
            }
            // UnityEngine.Object overloads ==, so a destroyed component compares equal to null;
            // such receivers are removed from the stored list for good, while receivers that are
            // not Unity objects are kept.
            list.RemoveAll(r => r is Object && (Object)r == null);
            return list.ToArray();
        }
    }
}
