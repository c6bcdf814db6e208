/*
 * Drives one tank-like piece on the hex board. MoveTo asks HexGrid.Path for a route, turns it into
 * a smoothed world-space curve, and Update then moves along it until it moves the unit into the
 * destination hex's object list. Shooting uses HexGrid raycasts to get a distance, which
 * HitFunction turns into a hit chance, and a hit lowers the target's health until it is destroyed.
 * canMove and canShoot allow one of each per turn until EndTurn resets them. Start must run before
 * any shot or move, because it looks up the text and audio children.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Unit : MonoBehaviour {

    private const string healthDot = ".";

    [HideInInspector]
    public HexGrid grid;
	
	//how to move
	public int moveDistance = 3;
	
	public int accuracy = 1;
	
	[HideInInspector]
	public Cell cell;
	
	//reference to the grid
	[HideInInspector]
	public Grid gameGrid;
	
	//starting health
	public int startHealth = 3;
	
	//is this an enemy?
	[HideInInspector]
	public bool enemy;
	
	//current health
	[HideInInspector]
	public int health;
	
	//are we allowed to one each?
	[HideInInspector]
	public bool canMove, canShoot;
	
	/// <summary>
	/// Path points advanced per second along the smoothed curve, not world units.
	/// </summary>
	public float moveSpeed = 1f;
	[HideInInspector]
	public bool moving;
	/// <summary>
	/// Time.time when the current move began; Update measures progress from it.
	/// </summary>
	private float moveStart;
	private List<Vector3> path;
	/// <summary>
	/// Grid position resolved to a hex only on arrival, when the unit's hex lists are changed.
	/// </summary>
	private HexGrid.HexPos destination;
	
	private Text healthText, hitText;
	
	public GameObject hitParticles, destroyParticles;
	
	public AudioClip shootSound, hitSound, explodeSound, moveSound;
	private AudioSource effectsSource, moveSource;
	
	/// <summary>
	/// Takes a fraction, so 0.456 shows "45% to hit"; any negative value hides the label.
	/// </summary>
	public void ShowHitPercentage (float p) {
        if (p >= 0f) {
            hitText.enabled = true;
            hitText.text = Mathf.FloorToInt (p * 100f) + "% to hit";
        } else {
            hitText.enabled = false;
        }
	}
	
	public void MoveTo (HexGrid.Hex destination) {
	    if (moving) {
	        Debug.LogWarning ("Already moving!");
	        return;
	    }
	    
		if (canMove) {
		    // The route must fit within moveDistance, must not change level, and must not cross
		    // occupied hexes.
		    List<HexGrid.HexPos> p = grid.Path (cell.hex, destination, moveDistance);
			// No open path (the tile was taken since it was highlighted): no move, and the move
			// is kept.
			if (p != null) {
			    canMove = false;
				int index = 0;
				Vector3[] points = new Vector3[p.Count];
				foreach (HexGrid.HexPos sp in p) {
					// All points use the starting hex's height; paths never change level.
					points[index++] = grid.WorldPos (sp, cell.hex.raised);
				}
	    		path = new List<Vector3> ();
				// With 20 slices, each pair of neighbouring hexes gives 21 points; a three-hex
				// route gives 1 + 2 × 21 = 43.
				foreach (Vector3 node in Utils.NewCatmullRom (points, 20, false)) {
					path.Add (node);
				}
				moving = true;
				moveSource.Play ();
		        moveStart = Time.time;
		        this.destination = destination.gridPos;
			}
		}
	}
	
	/// <summary>
	/// Lifts the model above its hex: 0.875 on the ground or 1.375 on a raised hex. When shapeshift
	/// is set, the height is blended between those values by tt instead. Unless posOnly is set, it
	/// also tilts the model −90° about X, which is applied after every LookRotation here.
	/// </summary>
	public static void ModifyTransform (Transform t, bool posOnly = false, bool shapeshift = false, float tt = 0f) {
	    Unit tank = t.gameObject.GetComponent<Unit> ();
	    Vector3 position = t.position;

	    if (!shapeshift) {
	        position.y += 0.875f;
	        if (tank.cell.hex.raised) {
	            position.y += 0.5f;
	        }
	    } else {
	        if (!tank.cell.hex.raised) {
	            position.y += Mathf.Lerp (0.875f, 1.375f, tt);
	        } else {
	            position.y += Mathf.Lerp (1.375f, 0.875f, tt);
	        }
	    }
        t.position = position;
	    
	    if (!posOnly) {
	        t.rotation = t.rotation * Quaternion.Euler (-90, 0, 0);
	    }
	}
	
	public void Remove () {
	    //remove from hex
	    cell.hex.objects.Remove (this);
	    //remove GameObject
	    gameGrid.RemoveTank (this);
	}
	
	/// <summary>
	/// Loses one health point per hit; at zero or below the unit explodes and is removed from the
	/// board.
	/// </summary>
	public void Hit () {
	    health--;
	    
	    //killed
	    if (health <= 0) {
	        effectsSource.PlayOneShot (explodeSound);
	        // Moves the sound source out from under this object, so the explosion keeps playing
	        // after the unit is destroyed 0.1 s later; the source is destroyed itself after 4 s.
	        effectsSource.transform.parent = transform.parent; //stop getting destroyed with us...
	        GameObject.Destroy (effectsSource.gameObject, 4f);
	        Instantiate (destroyParticles, transform.position, Quaternion.identity);
	        // Clears this unit from its hex's object list, so path searches treat the hex as free
	        // again.
	        Remove ();
	        GameObject.Destroy (gameObject, 0.1f);
	    }
	    //just dented
	    else {
	        effectsSource.PlayOneShot (hitSound, 0.8f);
	        Instantiate (hitParticles, transform.position, Quaternion.identity);
	        healthText.text = HealthStr ();
	    }
	}
	
	public void Shoot (Unit target) {	    
	    if (canShoot) {
	        // The shot is used up before the roll, so a miss still ends this turn's shooting.
	        canShoot = false;
		    Vector3 vTarget = grid.RayStart (target.cell.hex);
		    Vector3 vCurrent = grid.RayStart (cell.hex);
		    
		    Vector3 direction = vTarget - vCurrent;
		    // Flattening the direction keeps the turret turning only about the vertical axis.
		    direction.y = 0f;
            transform.rotation = Quaternion.LookRotation (-direction, Vector3.up);
	        transform.rotation = transform.rotation * Quaternion.Euler (-90, 0, 0);
            effectsSource.PlayOneShot (shootSound);
            ParticleSystem p = GetComponentInChildren<ParticleSystem> ();
            p.Play ();

	        //hit chance 
	        float hitChance = UnityEngine.Random.Range (0f, 1f);
	        if (hitChance < HitProbability (target.cell.hex)) {
	            target.Hit ();
	        }
	    }
	}

    //core function for probability of hitting
    public float HitFunction (float d, bool raisedAdvantage = false) {
        return HitFunction (d, accuracy, raisedAdvantage);
    }

    /// <summary>
    /// Worked example: with accuracy 1, the hit chance falls linearly from 1 at distance 1.5 to a
    /// floor of 0.01 at distance 9, so distance 5.25 gives 1 − 3.75/7.5 = 0.5. A raised advantage
    /// treats accuracy as 2, which moves that range to 3–12. A distance of zero or less, including
    /// the −1 that Raycast returns when the line is blocked, gives 0.
    /// </summary>
    public float HitFunction (float d, int accuracy, bool raisedAdvantage = false) {
        if (d > 0) {
            //affect by being on a high platform
            int effectiveAccuracy;
            if (raisedAdvantage)
                effectiveAccuracy = accuracy + 1;
            else
                effectiveAccuracy = accuracy;

            //clamp between 1.5 accuracy and 3(accuracy + 2)
            float minD = effectiveAccuracy * 1.5f;
            float maxD = 3f * (effectiveAccuracy + 2);
            d = Mathf.Clamp (d, minD, maxD);
            //compute hit probability 0-1
            float prob = 1f - (d - minD)/(maxD - minD);
            //clamp at least 1% chance of hit
            return Mathf.Max(prob, 0.01f);
        } else {
            //on the same square, permanently concealed
            return 0.00f;
        }
    }
	
    public float HitProbability (HexGrid.Hex target) {
        //is this target lower and are we higher
        bool raisedAdvantage = !target.raised && cell.hex.raised;
        //raw adjusted hit probability
        float d = grid.Raycast (cell.hex, target);
        return HitFunction (d, raisedAdvantage);
	}
	
	//health display
	private string HealthStr () {
	    // One bullet character per health point; zero health gives an empty string.
	    string r = String.Empty;
	    for (int i = 0; i < health; i++) {
            r += "•";
	    }
	    return r;
	}
	
	//reset counts
	public void EndTurn () {
	    canMove = true;
	    canShoot = true;
	}
	
	// Use this for initialization
	void Start () {
		//health stuff
		healthText = transform.GetChild (0).GetComponentInChildren<Text> ();
		health = startHealth;
        healthText.text = HealthStr ();
        hitText = transform.GetChild (0).GetChild (1).GetComponent<Text> ();
        
        //movement
        canMove = true;
        canShoot = true;
        
        // Depends on child order: child 0 holds the labels, child 2 the effects audio, and child 3
        // the movement audio.
        effectsSource = transform.GetChild (2).GetComponent<AudioSource> ();
        moveSource = transform.GetChild (3).GetComponent<AudioSource> ();
	}
	
	// Update is called once per frame
	void Update () {
		//lerp
		if (moving) {
			// Fractional index into the path list; the move ends once it reaches the last index.
			float d = (Time.time - moveStart) * moveSpeed;
			if (d >= path.Count - 1) {
			    moveSource.Stop ();
				moving = false;
				path = null;
				//change tile
				HexGrid.Hex previous = cell.hex;
				previous.objects.Remove (this);
				HexGrid.Hex newHex = grid.GetHex (destination);
				newHex.objects.Add (this);
				cell = newHex.cell;
					
                // Snaps to the exact hex centre, because the last curve sample and frame timing
                // may leave it slightly off.
                transform.position = grid.WorldPos (newHex.gridPos, newHex.raised);
				ModifyTransform (transform, true);
			} else {
				Vector3 p = Utils.LerpPath (path, d);
				transform.position = p;
				
				
				// Looks at a point a little ahead; LookRotation(p − pp) faces away from travel,
				// which matches the −direction used in Shoot. Near the end of the path the
				// rotation is left as it is.
				float next = d + 0.1f;
				if (next < path.Count - 1) {
					Vector3 pp = Utils.LerpPath (path, next);
					transform.rotation = Quaternion.LookRotation (p - pp, Vector3.up);
					ModifyTransform (transform);
				} else {
					ModifyTransform (transform, true);
				}
			}
		}//end if moving
	}
}
