// Stand-in for UnityEngine.Physics: ray casts against the boxes of active colliders; LayerMask over the project's layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Collider : Component {
        public bool enabled = true;

        /// <summary>World-space box of the collider.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public sealed class BoxCollider : Collider {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>The box at the object's world position (plus center), sized by size times the lossy scale.</summary>
        public override Bounds bounds {
            get {
                Vector3 s = transform.lossyScale;
                Vector3 worldSize = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z));
                return new Bounds(transform.TransformPoint(center), worldSize);
            }
        }
    }

    public struct RaycastHit {
        internal Collider hitCollider;
        internal float distance;

        public Collider collider { get { return hitCollider; } }
        public Transform transform { get { return hitCollider == null ? null : hitCollider.transform; } }
        public Vector3 point { get; internal set; }
    }

    public static class Physics {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        /// <summary>Every enabled collider on an active object of the masked layers whose box the ray enters, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject go in EngineLoop.SceneObjects()) {
                if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
                foreach (Collider c in go.GetComponents<Collider>()) {
                    float d;
                    if (!c.enabled || !c.bounds.IntersectRay(ray, out d) || d > maxDistance) continue;
                    hits.Add(new RaycastHit { hitCollider = c, point = ray.GetPoint(d), distance = d });
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public struct LayerMask {
        /// <summary>The project's layers: Unity's built-in ones, then the ones the game's code and prefabs name.</summary>
        static readonly string[] names = {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Terrain", "Buildings", "Crate", "DragLayer"
        };

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName ?? ""); }
    }
}
