/*
 * Asset that owns a set of pools. Start initialises each pool in array order, Destroy cleans each
 * one up, and requests are routed to a pool by its Id.
 */
using UnityEngine;
using BrataRen.Framework.Services;

namespace BrataRen.Framework.Pooling {
  /// <summary>
  /// The object pool services for the object application
  /// </summary>
  [CreateAssetMenu(fileName = "PoolingSystem", menuName = "BrataRen/Pooling System")]
  public class PoolProvider : ScriptableObject, IProvider {
    [SerializeField]
    private Pool [] pools;
    
    public void Awake () {}
    public void Start () {
      foreach(Pool pool in pools) {
        pool.Init ();
      }
    }

    public void Destroy () {
      foreach(Pool pool in pools) {
        pool.Cleanup ();
      }
    }

    public GameObject RequestGameObject (string requestId) {
      foreach(Pool pool in pools) {
        // The first pool with a matching Id wins, so a duplicate Id shadows the later pools. An
        // unknown id falls through to null.
        if(pool.Id.Equals(requestId)){
          return pool.GetPooledObject();
        }
      }
      return null;
    }
  }
}
