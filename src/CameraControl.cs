/*
 * Orbits the camera around lookAt in spherical coordinates: alpha turns around the vertical axis,
 * theta is the height angle and r the distance. Keys and the scroll wheel change the targets
 * nalpha, ntheta and nr, and each frame the current values ease 5% of the way toward them.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour {

    public Vector3 lookAt = new Vector3(0,0,0);
    public float minDistance = 10.0f;
    public float maxDistance = 100.0f;
    public float rotateSpeed = 0.02f;
    public float tiltSpeed = 0.01f;
    private float r = 20;
    private float theta = 0.2f;
    private float alpha = 0;

    private float nr = 20f;
    private float ntheta = 0.2f;
    private float nalpha = 0;


    void Update() {
        float y = (Mathf.Sin(theta) * r);
        float dt = (Mathf.Cos(theta) * r);
        float x = -Mathf.Cos(alpha) * dt;
        float z = Mathf.Sin(alpha) * dt;
        // The position uses last frame's eased values, so input shows one frame later.
        transform.position = lookAt + new Vector3(x, y, z);
        transform.LookAt(lookAt);

        if (Input.GetKey(KeyCode.A)) {
            nalpha += rotateSpeed;
        }
        if (Input.GetKey(KeyCode.D)) {
            nalpha -= rotateSpeed;
        }
        if (Input.GetKey(KeyCode.W)) {
            // Tilt stays between 0.1 and π/2 - 0.1 radians, so the camera never reaches the ground
            // plane or straight overhead.
            ntheta = Mathf.Min(ntheta + tiltSpeed, Mathf.PI / 2f - 0.1f);
        }
        if (Input.GetKey(KeyCode.S)) {
            ntheta = Mathf.Max(ntheta - tiltSpeed, 0.1f);
        }

        float wheel = Input.GetAxis("Mouse ScrollWheel");
        if (wheel != 0)
        {
            nr = Mathf.Clamp(nr + wheel * 10.0f, minDistance, maxDistance);
        }

        // Example: theta at 0.2 easing toward 0.7 becomes 0.225 after one frame.
        alpha = Mathf.Lerp(alpha, nalpha, 0.05f);
        theta = Mathf.Lerp(theta, ntheta, 0.05f);
        r = Mathf.Lerp(r, nr, 0.05f);
    }
}
