/*
 * Switches between named sets of active and inactive GameObjects from a bound string. The string
 * selects the State whose stateId matches it. That state's enabledState objects are activated and
 * its disabledState objects deactivated. An empty or unmatched id leaves every object as it was.
 */
using System.Collections.Generic;
using UnityEngine;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class StateBinding : ComponentBinding<Transform, string>
    {
        public List<State> states;     

        protected override void OnValueChanged(string value)
        {
            if (string.IsNullOrEmpty(value)) { return; }
            SetState(value);
        }

        private void SetActiveObjects(List<GameObject> targets, bool active)
        {
            foreach (var obj in targets)
            {
                obj.SetActive(active);
            }
        }

        // Private Methods     
        private void SetState(string stateId)
        {
            var state = GetStateData(stateId);
            if (state != null)
            {
                SetActiveObjects(state.enabledState, true);
                // Deactivation runs second, so an object listed in both lists ends up inactive.
                SetActiveObjects(state.disabledState, false);          
            }
        }

        private State GetStateData(string stateId)
        {
            // With duplicate ids, List.Find returns the first matching state.
            return states.Find(o => o.stateId == stateId);
        }
    }
}
