using UnityEngine;

namespace BrataRen.CityMerge.FPS {
  public class FramePerSecond {
    float deltaTime = 0.0f;
    public static float fps { get; private set; }

    public void Update () {
      // Smooths frame time with a 10% moving average and publishes its reciprocal as the static
      // fps.
      deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
      fps = 1.0f / deltaTime;
    }
  }
}
