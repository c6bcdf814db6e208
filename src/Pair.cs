/*
 * Immutable holder of two values whose equality and hash are built from both members, so a pair
 * can serve as a dictionary or set key. Either member may be null.
 */
using UnityEngine;

//generic class for holding a pair of things

public class Pair<X, Y> {
	private X _x;
	private Y _y;
	
	public Pair (X first, Y second) {
		_x = first;
		_y = second;
	}
	
	public X first {
		get { return _x; }
	}
	
	public Y second {
		get { return _y; }
	}
    
    public override bool Equals (object obj)
    {
        if (obj == null)
            return false;
        if (obj == this)
            return true;
        Pair<X, Y> temp = obj as Pair<X, Y>;
        if (temp == null)
            return false;
        // Two null members count as equal; otherwise the member's own Equals decides.
        return ((first == null && temp.first == null) || (first != null && first.Equals (temp.first))) &&
               ((second == null && temp.second == null) || (second != null && second.Equals (temp.second)));
    }
    
    
    public override int GetHashCode ()
    {
        // Sums the member hashes, with null adding zero.
        int r = 0;
        if (first != null)
            r += first.GetHashCode ();
        if (second != null)
            r += second.GetHashCode ();
        return r;
    }
}
