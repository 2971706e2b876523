using System;
using System.Collections.Generic;

namespace BrataRen.Framework.Services.DataPolicy
{
    /// <summary>
    /// The ad networks that receive data under the consent (Resources/NetworkList); a change of the list asks EEA
    /// users for consent again.
    /// </summary>
    [Serializable]
    public class AdNetworkList
    {
        public List<string> networks = new List<string>();

        public override bool Equals(object i_other)
        {
            AdNetworkList other = i_other as AdNetworkList;
            if (other == null) {
                return false;
            }
            List<string> mine = networks ?? new List<string>();
            List<string> theirs = other.networks ?? new List<string>();
            if (mine.Count != theirs.Count) {
                return false;
            }
            HashSet<string> set = new HashSet<string>(mine, StringComparer.OrdinalIgnoreCase);
            return set.SetEquals(theirs);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (string network in networks ?? new List<string>()) {
                hash ^= StringComparer.OrdinalIgnoreCase.GetHashCode(network ?? "");
            }
            return hash;
        }
    }
}
