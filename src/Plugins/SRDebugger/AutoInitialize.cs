/*
 * Unity calls the empty OnLoad once after the runtime loads, so it has no effect.
 */
using UnityEngine;

namespace SRDebugger
{
    public static class AutoInitialize
    {
        [RuntimeInitializeOnLoadMethod]
        public static void OnLoad()
        {
        }
    }
}
