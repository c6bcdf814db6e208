using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grid grown outward from (0,0) by adding one random unadded neighbour at a time, so the cells
/// always form one connected patch. Rows use offset layout: odd rows sit half a hex to the right.
/// </summary>
public class HexGrid {

    public struct HexPos {
        public int x, y;
        
        public HexPos (int x, int y) {
            this.x = x;
            this.y = y;
        }

        public override string ToString ()
        {
            return "(" + x + "," + y + ")";
        }

        public override bool Equals (object p)
        {
            if (!(p is HexPos))
                return false;
            
            HexPos pp = (HexPos)p;
            return pp.x == x && pp.y == y;
        }

        public override int GetHashCode ()
        {
            // Distinct positions can share a hash, e.g. (1,0) and (0,5144) both give 15432. That
            // is allowed, because Equals still separates them.
            return (x * 15432) + (y * 3);
        }
    }
    
    public class Hex {
        public Vector3 worldPos;
        public HexPos gridPos;
        public bool raised;
        public Cell cell;
        public List<Unit> objects;
    }
    
    //local
    private struct Node {
        public HexPos pos;
        public int distance;
        
        public Node (HexPos pos, int distance) {
            this.pos = pos;
            this.distance = distance;
        }
    }
    
    public readonly float sqrt3 = Mathf.Sqrt(3);
    public readonly float hexSize, gap;
    //has all the info
    public Hex[] hexes;
    private Dictionary<HexPos, Hex> posToHex;
    private HashSet<HexPos> neighbours, added;
    
    public HexGrid (int cells, int raisedCells, float hexSize, float gap) {
        this.hexSize = hexSize;
        this.gap = gap;
        
        //initialisation
        hexes = new Hex[cells];
        neighbours = new HashSet<HexPos> ();
        added = new HashSet<HexPos> ();
        posToHex = new Dictionary<HexGrid.HexPos, HexGrid.Hex> ();
        
        //add the first tile manually
        neighbours.Add (new HexPos (0, 0));
        
        //loop
        for (int i = 0; i < cells; i++) {
            //select an unadded tile from the neighbours to this one
            //pick a random unadded hex of them all in an inefficient way
            int sel = 1;
            // The sentinel is always replaced. Every added cell puts its six neighbours in the
            // set, so at least one unadded position always remains. On the first pass that
            // position is (0,0).
            HexPos pick = new HexPos (-100, -100); //soemthing out the range
            foreach (HexPos p in neighbours) {
                if (!added.Contains (p)) {
                    // Reservoir sampling: the k-th unadded candidate replaces the pick with chance
                    // 1/k, so every candidate ends up equally likely. The int Range excludes its
                    // max, so the first candidate is always taken.
                    if (UnityEngine.Random.Range (0, sel) == 0)
                        pick = p;
                    sel++;
                }
            }
            
            
            //add the selected hex to the grid list
            hexes[i] = addCell (pick.x, pick.y);
            // Add throws on a duplicate key. The pick is never already added, so no duplicate
            // reaches here.
            posToHex.Add (pick, hexes[i]);
        }
        
        //selecting which should be raised
        int[] raisedSelect = new int[cells];
        for (int i = 0; i < cells; i++)
            raisedSelect[i] = i;
        // The shuffled indices give a random set of distinct hexes. raisedCells must not exceed
        // cells, or the next loop indexes past the array.
        Utils.Shuffle (raisedSelect);
        
        for (int i = 0; i < raisedCells; i++) {
            int hIndex = raisedSelect[i];
            hexes[hIndex].raised = true;
            // Only the height changes; gridPos stays the same, so lookups by position still work.
            hexes[hIndex].worldPos = WorldPos (hexes[hIndex].gridPos, true);
        }
    }
    
    //converting between grid coordinates and world positions
    //correct for hex size
    public Vector3 WorldPos (int x, int y, bool raised = false) {
        // y % 2 is -1 for negative odd rows, which still gives the half shift. CellNeighbours
        // makes the same test, so both stay consistent.
        float offset = (y % 2 == 0) ? 0f : 0.5f;
        // With hexSize 1 and gap 1, cell (1,1) sits at x = 1.732 * 1.5 ≈ 2.598 and z = 1.5.
        float worldX = hexSize * sqrt3 * (x + offset) * gap;
        float worldZ = hexSize * 1.5f * y * gap;
        float worldY = raised ? 0.5f : 0f;
        return new Vector3 (worldX, worldY, worldZ);
    }
    
    public Vector3 WorldPos (HexPos h, bool raised = false) {
        return WorldPos (h.x, h.y, raised);
    }
    
    
    //what are the grid coords of the surrounding hexes? (as HexPos)
    public HexPos[] CellNeighbours (int x, int y) {
        // The neighbour offsets follow the same row parity as the half shift in WorldPos. Changing
        // one without the other breaks adjacency.
        int offsetParity = (y % 2 == 0) ? 0 : 1;
        HexPos[] d = new HexPos[6];
        //top to bottom
        d[0] = new HexPos (x + offsetParity - 1, y - 1);
        d[1] = new HexPos (x + offsetParity, y - 1);
        d[2] = new HexPos (x - 1, y);
        d[3] = new HexPos (x + 1, y);
        d[4] = new HexPos (x + offsetParity - 1, y + 1);
        d[5] = new HexPos (x + offsetParity, y + 1);
        return d;
    }
    
    private Hex addCell (int x, int y) {
        Hex h = new Hex ();
        h.worldPos = WorldPos (x, y);
        h.gridPos = new HexPos (x, y);
        h.raised = false;
        h.objects = new List<Unit> ();
        
        foreach (HexPos n in CellNeighbours (x, y)) {
            neighbours.Add (n);
        }
        added.Add (h.gridPos);
        
        return h;
    }
    
    public Hex GetHex (HexPos pos) {
        if (posToHex.ContainsKey (pos))
            return posToHex[pos];
        return null;
    }

    /// <summary>
    /// Breadth-first search. It returns hexes 1..maxDistance steps away, reached through empty
    /// hexes on the start's level. The start itself is left out.
    /// </summary>
    public List<Hex> WalkableHexes (Hex start, int maxDistance) {
        List<Hex> results = new List<Hex> ();
        HashSet<HexPos> closed = new HashSet<HexPos> ();

        //start is already visited, don't check neighbours
        Queue<Node> toVisit = new Queue<Node> ();
        toVisit.Enqueue (new Node (start.gridPos, 0));
        // Marking a hex when it is queued, not when it is visited, keeps each hex in the queue
        // only once.
        closed.Add (start.gridPos);

        //while exploring
        while (toVisit.Count > 0) {
            Node current = toVisit.Dequeue ();
            if (current.distance != 0) {
                Hex currentHex = GetHex (current.pos);
                results.Add (currentHex);
            }
            //no point exploring from here if we can't get any further
            if (current.distance < maxDistance) {
                //check walkable
                HexPos[] neighbourPositions = CellNeighbours (current.pos.x, current.pos.y);
                foreach (HexPos neighbourPos in neighbourPositions) {
                    Hex currentHex = GetHex (neighbourPos);
                    //if it doesn't exist, continue
                    if (currentHex == null)
                        continue;
                    //if it's already visited, continue
                    if (closed.Contains (neighbourPos))
                        continue;
                    //if it's not on the same level, continue
                    if (currentHex.raised != start.raised)
                        continue;
                    //if it has something on it, continue
                    if (currentHex.objects.Count != 0)
                        continue;

                    closed.Add (neighbourPos);
                    toVisit.Enqueue (new Node (neighbourPos, current.distance + 1));
                }
            }
        }

        return results;
    }


    /// <summary>
    /// Column plus row difference is not the true step count in offset rows. (0,1) and (1,2) are
    /// adjacent, yet this returns 2.
    /// </summary>
    public static int HexDistance (HexPos a, HexPos b) {
        //1 for each step
        int dx = Mathf.Abs (a.x - b.x);
        int dy = Mathf.Abs (a.y - b.y);
        //x vertical, y horizontal
        //seems it's at best dy/2 + dx or worst dy + dx
        return dx + dy;
    }

    //return the path from start to end, avoiding occupied hexes
    //unoptimised
    public List<HexPos> Path (Hex start, Hex end, int maxDistance) {
        List<HexPos> results = new List<HexPos> ();
        Dictionary<HexPos, HexPos> cameFrom = new Dictionary<HexPos, HexPos> ();

        //Dijkstra
        Queue<Node> toVisit = new Queue<Node> ();
        toVisit.Enqueue (new Node (start.gridPos, 0));
        // Sentinel parent for the start. Backtracking stops at the start, so it is never followed.
        cameFrom.Add (start.gridPos, new HexPos (-100, -100));

        //while exploring
        while (toVisit.Count > 0) {
            Node current = toVisit.Dequeue ();
            // The end's parent was fixed when it was queued, so the search can stop here.
            if (current.pos.Equals (end.gridPos)) {
                break;
            }
            //no point exploring from here if we can't get any further
            if (current.distance < maxDistance) {
                //check walkable
                HexPos[] neighbourPositions = CellNeighbours (current.pos.x, current.pos.y);
                foreach (HexPos neighbourPos in neighbourPositions) {
                    Hex currentHex = GetHex (neighbourPos);
                    //if it doesn't exist, continue
                    if (currentHex == null)
                        continue;
                    //if it's already set with shorter distance, continue
                    if (cameFrom.ContainsKey (neighbourPos))
                        continue;
                    //if it's not on the same level, continue
                    if (currentHex.raised != start.raised)
                        continue;
                    //if it has something on it, continue
                    if (currentHex.objects.Count != 0)
                        continue;

                    cameFrom.Add (neighbourPos, current.pos);
                    toVisit.Enqueue (new Node (neighbourPos, current.distance + 1));
                }
            }
        }

        //backtrack
        HexPos target = end.gridPos;
        if (!cameFrom.ContainsKey (target)) {
            //we can't get there along an open path
            return null;
        }
        while (!target.Equals (start.gridPos)) {
            results.Add (target);
            target = cameFrom[target];
        }
        results.Add (target);
        results.Reverse ();
        return results;
    }

    /// <summary>
    /// Step count over same-level hexes, ignoring units. An unreachable end also returns
    /// maxDistance, so that value cannot tell "exactly max" from "farther".
    /// </summary>
    public int Distance (Hex start, Hex end, int maxDistance) {
        //cut out the bit about objects
        //check if raised

        Queue<Node> toVisit = new Queue<Node> ();
        HashSet<HexPos> closed = new HashSet<HexPos> ();
        toVisit.Enqueue (new Node (start.gridPos, 0));
        closed.Add (start.gridPos);

        //while exploring
        while (toVisit.Count > 0) {
            Node current = toVisit.Dequeue ();
            if (current.pos.Equals (end.gridPos))
                return current.distance;
            //no point exploring from here if we can't get any further
            if (current.distance < maxDistance) {
                //check walkable
                HexPos[] neighbourPositions = CellNeighbours (current.pos.x, current.pos.y);
                foreach (HexPos neighbourPos in neighbourPositions) {
                    Hex currentHex = GetHex (neighbourPos);
                    //if it doesn't exist, continue
                    if (currentHex == null)
                        continue;
                    //if it's already visited, continue
                    if (closed.Contains (neighbourPos))
                        continue;
                    //if it's not on the same level, continue
                    if (currentHex.raised != start.raised)
                        continue;

                    closed.Add (neighbourPos);
                    toVisit.Enqueue (new Node (neighbourPos, current.distance + 1));
                }
            }
        }
        return maxDistance;
    }

    //return a random grid coordinate
    public HexPos RandomHexPos () {
        int r = UnityEngine.Random.Range (0, hexes.Length);
        return hexes[r].gridPos;
    }

    //point above a hex that rays start from
    public Vector3 RayStart (Hex h) {
        // The ray starts at height 1.0 over a ground hex, or 0.5 + 1.5 = 2.0 over a raised one.
        Vector3 r = WorldPos (h.gridPos, h.raised);
        r.y += h.raised ? 1.5f : 1f;
        return r;
    }

    //should return -1f if there are any objects in the way
    public float Raycast (Hex a, Hex b) {
        Vector3 pa = RayStart (a);
        Vector3 pb = RayStart (b);

        float d = (pb - pa).magnitude;
        Ray ray = new Ray (pa, pb - pa);

        RaycastHit hit;
        // The ray runs 0.05 past the target point. Any collider hit along it counts as blocked.
        bool objectInWay = Physics.Raycast (ray, out hit, d + 0.05f);

        if (objectInWay) {
            return -1f;
        }

        // World distance, used as d by Unit.HitFunction.
        return d;
    }

    //hmm, allows duplicates
    public List<Hex> HitableHexes (Hex start, HexPos[] targets) {
        List<Hex> results = new List<Hex> ();
        // GetHex gives null for positions off the grid, and RayStart reads that hex, so every
        // target must be a grid position.
        foreach (HexPos pos in targets) {
            Hex target = GetHex (pos);
            float d = Raycast (start, target);
            if (d >= 0f)
                results.Add (target);
        }
        return results;
    }

    //from a units list
    public List<Unit> HitableUnits (Hex start, List<Unit> targets) {
        List<Unit> results = new List<Unit> ();
        foreach (Unit t in targets) {
            // Each target needs cell.hex set.
            Hex target = t.cell.hex;
            float d = Raycast (start, target);
            if (d >= 0f)
                results.Add (t);
        }
        return results;
    }
}
