/*
 * Every frame, turns the object so its forward axis points opposite the camera's forward, or along
 * it when reverseFace is set. The chosen up axis follows the camera's rotation.
 */
using UnityEngine;


public class CameraFacingBillboard : MonoBehaviour {
  public enum Axis { up, down, left, right, forward, back };

  private Camera referenceCamera;
  public bool reverseFace = false;
  public Axis axis = Axis.up;

  public Vector3 GetAxis (Axis refAxis) {
    // Maps the enum to a unit vector. Axis.up, and any value not listed, falls through to
    // Vector3.up.
    switch(refAxis) {
      case Axis.down:
         return Vector3.down;
      case Axis.forward:
        return Vector3.forward;
      case Axis.back:
        return Vector3.back;
      case Axis.left:
        return Vector3.left;
      case Axis.right:
        return Vector3.right;
    }


    //default is Vector3.up
    return Vector3.up;
  }

  void Awake () {
    // Uses the main camera when no reference camera is set.
    if(!referenceCamera) { 
      referenceCamera = Camera.main; 
    }
  }

  void Update () {
    // A point one unit away along the camera's back direction, or forward direction when reversed.
    // LookAt turns the object toward that point.
    Vector3 targetPos = transform.position + referenceCamera.transform.rotation * (reverseFace ? Vector3.forward : Vector3.back); 
    Vector3 targetOrientation = referenceCamera.transform.rotation * GetAxis(axis); 
    transform.LookAt(targetPos, targetOrientation); 
  }
}
