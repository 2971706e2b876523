/*
 * Defines fixed integer ids, 1 to 6, for each kind of notification, so callers can refer to them
 * by name rather than by number.
 */
using BrataRen.CityMerge.Data;
using BrataRen.Framework;
using BrataRen.Framework.Services;

namespace BrataRen.CityMerge.Notifications {
  public static class NotificationIdList {
    public static readonly int Day1Retention = 1;
    public static readonly int Day7Retention = 2;
    public static readonly int LandFull = 3;
    public static readonly int MaxGoldAway = 4;
    public static readonly int DoubleCoinExpired = 5;
    public static readonly int GiftBox = 6;
  }
}
