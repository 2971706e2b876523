/*
 * Counts up time after each enable and, once lifeTime is reached, destroys or deactivates its
 * object; re-enabling restarts the count.
 */
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using UnityEngine;

namespace BrataRen.CityMerge {
  public class AutoDisable : MonoBehaviour {

    public float lifeTime;
    public bool ignoreTimeScale;
    public bool destroy;

    private WaitForSeconds delayDisable;
    private WaitForSecondsRealtime delayDisableRealtime;
    private float timeCounter;

    void Awake () {
      this.delayDisable = new WaitForSeconds(lifeTime);
      this.delayDisableRealtime = new WaitForSecondsRealtime(lifeTime);
    }

    void OnEnable () {
      timeCounter = 0;
    }

    void Update () {
      // Example: with lifeTime 2 and 0.5 s per frame, the counter reaches 2 after four frames, and
      // the fifth frame acts.
      if(this.timeCounter < this.lifeTime) {
        this.timeCounter += this.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
      } else if(this.destroy) {
        Destroy(this.gameObject);
      } else {
        this.gameObject.SetActive(false);
      }
    }
  }
}
