/*
 * Sends a debug message to the log writer obtained under the "Global" name.
 */
using BrataRen.Framework.Logger;
using UnityEngine;

namespace BrataRen.CityMerge.Logging {
  public class DebugLogging {

    public static void DebugFormat(string log) {
      GGLogger.GetLogWriter("Global").Debug(log);
    }
  }
}
