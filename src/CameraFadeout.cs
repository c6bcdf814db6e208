using UnityEngine;

/// <summary>
/// Switches to the transparent material when the camera comes within startFade, fading to zero
/// alpha at endFade.
/// </summary>
public class CameraFadeout : MonoBehaviour {
  public Material normal;
  public Material transparent;
  
  public float startFade = 1.5f;
  public float endFade = 0.7f;


  MeshRenderer mesh;
  Camera mainCamera;

  // Use this for initialization
  void Start () {
    mesh = GetComponent<MeshRenderer>();
    mainCamera = Camera.main;
    // One copy of its own, faded through sharedMaterial: reading material would make a new copy
    // of the shared asset every frame.
    transparent = new Material(transparent);
  }
  
  // Update is called once per frame
  void Update () {
    float sqrDist = (mainCamera.transform.position - transform.position).sqrMagnitude;
    // Compared squared to avoid a square root when the camera is far.
    if (sqrDist < startFade * startFade) {
      // Color is taken before the material swap so the tint carries over.
      var oldColor = mesh.sharedMaterial.color;

      mesh.sharedMaterial = transparent;
      mesh.sharedMaterial.color = oldColor;

      sqrDist = Mathf.Sqrt(sqrDist);
      var alpha = Mathf.Clamp(sqrDist, endFade, startFade);
      // Maps distance onto 0..1, e.g. with 1.5 and 0.7 a distance of 1.1 gives 0.5.
      alpha = (alpha - endFade) / (startFade - endFade);
      print (alpha);

      var color = oldColor;
      color.a = alpha;

      mesh.sharedMaterial.color = color;
    } else {
      mesh.material = normal;
    }
  }
}
