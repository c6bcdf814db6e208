/*
 * Turns the object each frame to face the same way as the main camera, using the camera's up, so
 * it stays flat and upright on screen.
 */
using UnityEngine;

public class CameraFacingUI : MonoBehaviour {
    void Update() {
        Camera theCamera = Camera.main;
        transform.LookAt(transform.position + theCamera.transform.rotation * Vector3.forward,
             theCamera.transform.rotation * Vector3.up);
    }
}
