using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    /// One row of a StateBinding: when the bound value equals stateId, enabledState is shown and disabledState hidden.
    [Serializable]
    public class State
    {
        public string stateId;
        public List<GameObject> enabledState = new List<GameObject>();
        public List<GameObject> disabledState = new List<GameObject>();
    }
}
