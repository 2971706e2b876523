/*
 * Tracks stackable time per world that switches gold production on, in three-slot arrays indexed
 * by WorldType; only the First and Third slots are loaded, saved and reported. The constructor
 * starts two coroutines that each count down their own world's remaining time about once per
 * unscaled second and set that world's production flag. RegisterProvider must supply the
 * persistence service before AddStackableTime, SaveRemainingTime or DecreaseOfflineRemainingTime
 * run, because these use it. Added time is capped at eight hours.
 */
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Logger;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using System.Linq;
using UnityEngine;

namespace BrataRen.CityMerge {
  public class StackableService : IProvider, IHasOPDependency<IPersistencyService> {
    public delegate void StackableServiceHandler(int remainingTime, WorldType worldType);

    /// <summary>
    /// The cap is in seconds: 28800 is eight hours.
    /// </summary>
    private const float RemainingLimitedTime = 28800f;

    public readonly float [] RemainingTime = new float[3];
    public readonly bool [] EnableGoldProduction = new bool[3];

    private Coroutine _timeCoroutine;
    private Coroutine _winterTimeCoroutine;
    private System.Action _showCallback;

    private IPersistencyService _database;

    public event StackableServiceHandler OnTimeUpdate;

    public StackableService() {
      this.StartTimeTracking();
    }

    /// <summary>
    /// Each loop calls this on its tick, so listeners receive both worlds' times whenever either
    /// loop ticks.
    /// </summary>
    public void HandleTimeUpdate() {
      if(OnTimeUpdate != null) {
        OnTimeUpdate((int) this.RemainingTime[0], WorldType.First);
      }
      if(OnTimeUpdate != null) {
        OnTimeUpdate((int) this.RemainingTime[2], WorldType.Third);
      }
    }
    private void StartTimeTracking() {
      const int everySecond = 1;
      _timeCoroutine = SceneAttachment.AttachCoroutine(UnscaledUpdateLoop(HandleTimeUpdate, everySecond, WorldType.First));
      _winterTimeCoroutine = SceneAttachment.AttachCoroutine(UnscaledUpdateLoop(HandleTimeUpdate, everySecond, WorldType.Third));
    }

    /// <summary>
    /// Accumulates unscaled frame time. Once more than everySecond has passed, it subtracts the
    /// whole accumulated amount, for example 1.02 s, so the countdown follows real time rather than
    /// whole seconds.
    /// </summary>
    private System.Collections.IEnumerator UnscaledUpdateLoop(System.Action update, int everySecond, WorldType worldType) {
      float timeElapsed = 0;
      while(true) {
        if(timeElapsed > everySecond) {
          if(this.RemainingTime[(int)worldType] > 0) {
            this.EnableGoldProduction[(int)worldType] = true;
            // Remaining time can dip slightly below zero here. Production then switches off on the
            // next tick.
            RemainingTime[(int)worldType] -= timeElapsed;
          } else {
            this.EnableGoldProduction[(int)worldType] = false;
          }
          timeElapsed = 0;
          update();
        }

        // Increment Elapsed Time
        timeElapsed += Time.unscaledDeltaTime;
        yield return null;
      }
    }

    public void AddStackableTime(float value, WorldType worldType) {
      // For example, 28000 remaining plus 1200 added gives 29200, which is clamped to 28800. Both
      // worlds are then saved.
      this.RemainingTime[(int)worldType] = value + this.RemainingTime[(int)worldType];
      if(RemainingTime[(int)worldType] > RemainingLimitedTime) {
        this.RemainingTime[(int)worldType] = RemainingLimitedTime;
      }
      this.SaveRemainingTime();
    }

    public void SaveRemainingTime() {
      _database.SetFloat("remainingTime", RemainingTime[0], false);
      _database.SetFloat("remainingTimeWinter", RemainingTime[2], false);
    }
    /// <summary>
    /// Starts from the saved value rather than the in-memory one, subtracts the offline seconds and
    /// clamps at zero; saved 100 minus 150 offline gives 0. Any world other than First uses the
    /// winter key.
    /// </summary>
    public void DecreaseOfflineRemainingTime(float time, WorldType worldType) {
      string key;
      key = worldType == WorldType.First ? "remainingTime" : "remainingTimeWinter";
      var remainingSeconds = _database.GetFloat(key, 0);
      var newremainingSeconds = remainingSeconds - time;
      if(newremainingSeconds < 0) {
        newremainingSeconds = 0;
      }
      RemainingTime[(int)worldType] = newremainingSeconds;
      _database.SetFloat(key, newremainingSeconds);
    }
    public void KillCoroutine() {
      // Each handle is nulled after stopping, so a repeated call does nothing.
      if(_timeCoroutine != null) {
        SceneAttachment.KillCoroutine(_timeCoroutine);
        _timeCoroutine = null;
      }
      if(_winterTimeCoroutine != null) {
        SceneAttachment.KillCoroutine(_winterTimeCoroutine);
        _winterTimeCoroutine = null;
      }
    }
    #region IProvider implementation

    public void Awake() { }

    public void Destroy() { }

    public void Start() { }



    /// <summary>
    /// Loads the saved times and sets the production flags at once, without waiting for the next
    /// loop tick.
    /// </summary>
    public void RegisterProvider(IPersistencyService provider) {
      _database = provider;
      this.RemainingTime[0] = _database.GetFloat("remainingTime", 0);
      this.RemainingTime[2] = _database.GetFloat("remainingTimeWinter", 0);
      this.EnableGoldProduction[0] = RemainingTime[0] > 0;
      this.EnableGoldProduction[2] = RemainingTime[2] > 0;
    }

    #endregion
  }
}
