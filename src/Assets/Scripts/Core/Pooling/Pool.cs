/*
 * Keeps a list of inactive clones of one prefab under a shared parent object and hands them out by
 * activating them. Init creates the parent and the first size clones. GetPooledObject reuses or
 * adds clones. Cleanup destroys the clones and the parent, then empties the list, so Init has to
 * run before the other calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using BrataRen.Framework.Services;

namespace BrataRen.Framework.Pooling {

  [Serializable]
  public class Pool {
    /// <summary>
    /// Key that PoolProvider compares against request ids.
    /// </summary>
    public string Id;
    [SerializeField]
    private GameObject prefab;
    [SerializeField]
    private int size;

    private Transform parent;

    private List<GameObject> pool = new List<GameObject> ();

    public void Init () {
      if(parent == null) { parent = new GameObject(prefab.name + "_pool").transform; }

      for(int i = 0; i < size; i++) {
        AddClone ();
      }
    }

    public GameObject GetPooledObject () {
      // Scans in list order and returns the first inactive clone. An entry that Unity reports as
      // null, such as a destroyed clone, is first replaced in place by a fresh clone.
      for(int i = 0; i < pool.Count; i++) {
        if(pool[i] == null){
          pool[i] = CreateClone ();
        }

        if(pool[i].activeSelf == false) {
          pool[i].SetActive (true);
          return pool[i];
        }
      }
      
      // Otherwise extend our pool by another object.
      GameObject g = AddClone ();
      // Reached only when every entry is active, so each such call grows the pool by one clone.
      g.SetActive (true);
      return g;
    }

    /// <summary>
    /// Adds an additional clone into the internal pool
    /// </summary>
    private GameObject AddClone () {
      GameObject g = CreateClone ();

      pool.Add (g);
      return g;
    }

    /// <summary>
    /// Creates and organises the clone
    /// </summary>
    private GameObject CreateClone () {
      GameObject clone = UnityEngine.Object.Instantiate (prefab, Vector3.zero, Quaternion.identity);

      clone.transform.SetParent (parent);
      clone.SetActive (false);

      return clone;
    }

    public void Cleanup () {
      foreach (GameObject o in pool) {
        UnityEngine.Object.Destroy (o);
      }

      UnityEngine.Object.Destroy (parent.gameObject);
      pool.Clear ();
    }
  }
}
