// Stand-in for UnityEngine.Camera: screen/world conversions for an orthographic (or perspective) camera over Screen's size.
using System;

namespace UnityEngine {
    public sealed class Camera : Behaviour {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main {
            get {
                foreach (GameObject go in EngineLoop.SceneObjects()) {
                    if (!go.activeInHierarchy || go.tag != "MainCamera") continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

        float HalfHeightAt(float distance) {
            return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        /// <summary>Screen pixels (z = distance in front of the camera) to world space.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) {
            float halfH = HalfHeightAt(position.z);
            float vx = position.x / Screen.width, vy = position.y / Screen.height;
            Vector3 local = new Vector3((vx - 0.5f) * 2f * halfH * aspect, (vy - 0.5f) * 2f * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>World space to screen pixels; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = HalfHeightAt(local.z);
            if (halfH == 0f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, local.z);
            return new Vector3((local.x / (2f * halfH * aspect) + 0.5f) * Screen.width, (local.y / (2f * halfH) + 0.5f) * Screen.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position) {
            if (orthographic) {
                Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(origin, transform.forward);
            }
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
            return new Ray(transform.position, far - transform.position);
        }
    }
}
