using UnityEngine;

public class PlayMusic : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Needs an AudioSource on this GameObject; plays once at start.
        AudioSource ac = GetComponent<AudioSource>();
        ac.Play();
	}
	
	// Update is called once per frame
	void Update () {
	}
}
