/*
 * Keeps the camera trailing a target from a fixed left-and-up offset that can be swung around the
 * target's vertical axis. Rotate actions set held-direction flags and advance the yaw angle. Each
 * LateUpdate recomputes the goal position from the distances and yaw, then eases position and
 * rotation toward it. Nothing moves until TargetObject is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrataRen.CityMerge.Controls {
    public class CameraController : MonoBehaviour, IActionReceiver {
        Transform Target;
        public float ZAxisDistOrig = 8;
        public float YAxisDistOrig = 8;
        private float ZAxisDist = 8;
        private float YAxisDist = 8;
        /// <summary>
        /// Kept in [0, 360) by UpdateInput.
        /// </summary>
        private float YAxisRot; //degrees
        bool RotateLeftPressed;
        bool RotateRightPressed;

        public Vector3 cameraStartPos;
        public Vector3 cameraStartForward;

        /// <summary>
        /// Copies the inspector distances into the working fields before Start first positions the
        /// camera.
        /// </summary>
        void Awake() {
            ZAxisDist = ZAxisDistOrig;
            YAxisDist = YAxisDistOrig;
        }

        void Start() {
            cameraStartPos = transform.position;
            cameraStartForward = transform.forward;

            UpdateCameraPosition();
        }

        private void UpdateInput() {
            if( RotateLeftPressed && !RotateRightPressed ) {
                // The step is 50 degrees per second; a 0.02 s frame adds 1 degree.
                YAxisRot += 50.0f * Time.deltaTime;
            }

            if( RotateRightPressed && !RotateLeftPressed ) {
                YAxisRot -= 50.0f * Time.deltaTime;
            }

            // Wraps the angle, so 359.5 + 1 becomes 0.5 and -1 becomes 359.
            YAxisRot = Mathf.Repeat( YAxisRot, 360 );
        }

        public bool OnActionTrigger( string actionID, EventSystem current ) {
            switch( actionID ) {
                case "RotateCameraCounterClockwise":
                    RotateRightPressed = true;
                    break;
                case "RotateCameraClockwise":
                    RotateLeftPressed = true;
                    break;
            }
            // Unknown action IDs leave the flags unchanged but still step the rotation.
            UpdateInput();

            return true;
        }

        public bool OnActionEnd( string actionID, EventSystem current ) {
            switch( actionID ) {
                case "RotateCameraCounterClockwise":
                    RotateRightPressed = false;
                    break;
                case "RotateCameraClockwise":
                    RotateLeftPressed = false;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Runs after every Update, so the camera reads the target's position for this frame.
        /// </summary>
        void LateUpdate() {
            UpdateCameraPosition();

        }        

        public Transform TargetObject {
            set {
                Target = value;
            }
        }

        void UpdateCameraPosition() {
            if( Target == null ) {
                return;
            }

            Vector3 target_pos = Target.transform.position;
            GetTargetPositionForCamera( ref target_pos );
            // At 60 fps t is about 0.05, closing 5% of the gap each frame; Lerp clamps t at 1.
            transform.position = Vector3.Lerp( transform.position, target_pos, Time.deltaTime * 3 );

            // Aims from the goal position rather than the current one, so the final view faces the
            // target.
            Quaternion lookAtCam = Quaternion.LookRotation( (Target.transform.position - target_pos) );
            Quaternion currentRot = transform.localRotation;
            transform.localRotation = Quaternion.Lerp( currentRot, lookAtCam, Time.deltaTime * 3 );
        }

        void GetTargetPositionForCamera( ref Vector3 pos ) {
            // With both distances at 8, the goal starts 8 units toward -X and 8 above the target.
            pos += Vector3.left * ZAxisDist;
            pos += Vector3.up * YAxisDist;

            pos = RotateAroundPoint( pos, Target.position, Quaternion.Euler( 0, YAxisRot, 0 ) );
        }

        private Vector3 RotateAroundPoint( Vector3 point, Vector3 pivot, Quaternion angle ) {
            // Rotates the offset from the pivot, then adds the pivot back.
            return angle * (point - pivot) + pivot;
        }
    }
}
