/*
 * Plays the enemy side one unit at a time, driven by repeated Tick calls from Grid until Tick
 * reports the turn done. Each unit first moves to the reachable hex with the highest MoveCost,
 * which adds shot value, return-fire penalties and a pull toward players. It then fires at the
 * hitable player with the highest ShootCost. The "costs" are scores where higher is better:
 * WeightedHex sorts ascending and the last entry is chosen. InitState builds a per-turn move queue
 * and distance cache, and a null cache marks that no turn is under way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AI {
    public Grid gameGrid;
    public HexGrid grid;
    
    /// <summary>
    /// Holds MoveDistance results for the current AI turn; InitState empties it, and it is set to
    /// null when the turn ends.
    /// </summary>
    Dictionary<Pair<HexGrid.HexPos, HexGrid.HexPos>, int> distanceCache;
    /// <summary>
    /// Enemy units still waiting for their go this turn, taken from the front.
    /// </summary>
    List<Unit> unitsToMove;
    /// <summary>
    /// The unit acting now; null between units.
    /// </summary>
    Unit activeUnit;
    /// <summary>
    /// Time.time of the last shot and the last move; Tick waits 1.5 s and 1 s after them so each
    /// action can play out.
    /// </summary>
    float shootTime;
    float moveTime;

    List<Unit> Enemies() {
        return gameGrid.enemyUnits;
    }
    List<Unit> Players() {
        return gameGrid.playerUnits;
    }

    /// <summary>
    /// Gets the grid distance between two positions from HexGrid.Distance and caches it by position
    /// pair, so repeated MoveCost calls within a turn reuse it.
    /// </summary>
    int MoveDistance(HexGrid.HexPos a, HexGrid.HexPos b) {
        Pair<HexGrid.HexPos,HexGrid.HexPos> p = new Pair<HexGrid.HexPos, HexGrid.HexPos>(a, b);
        if (!distanceCache.ContainsKey(p)) {
            var ha = grid.GetHex(a);
            var hb = grid.GetHex(b);
            int dist = grid.Distance(ha, hb, 15);

            Pair<HexGrid.HexPos, HexGrid.HexPos> pFlip = new Pair<HexGrid.HexPos, HexGrid.HexPos>(a, b);
            distanceCache[p] = dist;
            distanceCache[pFlip] = dist;
        }
        return distanceCache[p];
    }

    /// <summary>
    /// Scores e shooting target from hex pos. The hit chance comes from HitFunction, with the
    /// height bonus only when pos is raised and the target is not. It is scaled by 100 for a kill,
    /// 60 if the target stands raised, and 40 otherwise. Example: a 0.8 hit chance on a 1-health
    /// target gives 80.
    /// </summary>
    float ShootCost(Unit e, HexGrid.Hex pos, Unit target) {
        float dist = (grid.RayStart(pos) - grid.RayStart(target.cell.hex)).magnitude;
        float hitProb = e.HitFunction(dist, pos.raised && !target.cell.hex.raised);
        

        if (target.health == 1) // We weight more if it will kill
            return hitProb * 100.0f;
        else if (target.cell.hex.raised) // Weight some if target will be safer
            return hitProb * 60.0f;
        else
            return hitProb * 40.0f; // Weight some to just shoot
    }

    /// <summary>
    /// Penalty for shooter firing back at e on pos, using the shooter's height advantage: -200 per
    /// unit of hit chance if e has 1 health, otherwise -30. Example: a 0.5 hit chance on a 1-health
    /// unit gives -100.
    /// </summary>
    float DamageCost(Unit e, HexGrid.Hex pos, Unit shooter) {
        float dist = (grid.RayStart(pos) - grid.RayStart(shooter.cell.hex)).magnitude;
        float hitProb = shooter.HitFunction(dist, shooter.cell.hex.raised && !pos.raised);
        if (e.health == 1) // We weight more if it will kill
            return -200.0f * hitProb;
        else
            return -30.0f * hitProb;
    }

    bool ShootFirst(Unit e) {
        return false;
    }

    /// <summary>
    /// Scores standing on h. For each player hitable from h, it adds e's shot score plus the
    /// return-fire penalty. When hasFreeShot holds, the first shot scoring 75 or more is counted
    /// with no return fire; on a 1-health target that needs a hit chance of at least 0.75. Then,
    /// only when h is low ground, it subtracts 3 per step to each player also on low ground, which
    /// pulls e toward them.
    /// </summary>
    float MoveCost(Unit e, HexGrid.Hex h, bool hasFreeShot=true) {
        float cost = 0.0f;
        List<Unit> hitable = grid.HitableUnits(h, Players());

        bool freeShot = hasFreeShot;
        foreach (var u in hitable) {
            float shootCost = ShootCost(e, h, u);
            if (shootCost >= 75.0f && freeShot) { // Can get a free kill shot
                freeShot = false;
                cost += shootCost;
                continue;
            }
            float damageCost = DamageCost(e, h, u);
            cost += (shootCost + damageCost);
        }
        foreach (var u in Players()) {
            if (!h.raised && !u.cell.hex.raised) {
                float dist = MoveDistance(h.gridPos, u.cell.hex.gridPos) * -3.0f;
                cost += dist;
            }
        }
        return cost;
    }

    // Selects a new good cell for unit e to move to.
    private HexGrid.Hex SelectNewPosition(Unit e, bool hasFreeShot=true) {
        var walkable = grid.WalkableHexes(e.cell.hex, e.moveDistance);
        // The current hex joins the candidates, so staying put is scored too.
        walkable.Add(e.cell.hex);

        WeightedHex[] weighted = new WeightedHex[walkable.Count];
        int wi = 0;
        foreach (var h in walkable) {
            float cost = MoveCost(e, h, hasFreeShot);
            weighted[wi++] = new WeightedHex(cost, h);
        }

        // The ascending sort puts the best score last; among equal scores, which one ends last is
        // not fixed.
        Array.Sort(weighted);
        WeightedHex wBestHex = weighted[weighted.Length-1];
        return wBestHex.hex;
    }

    /// <summary>
    /// Picks the hitable player with the best ShootCost from e's current hex and returns that
    /// player's hex, or null when no player is hitable.
    /// </summary>
    HexGrid.Hex SelectTarget(Unit e) {
        var hitable = grid.HitableUnits(e.cell.hex, Players());
        if (hitable.Count == 0) {
            return null;
        }

        WeightedHex[] weighted = new WeightedHex[hitable.Count];
        int wi = 0;
        foreach (var u in hitable) {
            float cost = ShootCost(e, e.cell.hex, u);
            weighted[wi++] = new WeightedHex(cost, u.cell.hex);
        }

        Array.Sort(weighted);
        WeightedHex wBestHex = weighted[weighted.Length-1];
        return wBestHex.hex;
    }

    void InitState() {
        distanceCache = new Dictionary<Pair<HexGrid.HexPos, HexGrid.HexPos>, int>();
        // Copying means taking units off the queue leaves Grid's own list unchanged.
        unitsToMove = new List<Unit>(Enemies()); // copy
        activeUnit = null;
    }

    /// <summary>
    /// Fires at the best target; with none in reach, it gives up the unit's shot so Tick can move
    /// on to the next unit.
    /// </summary>
    void Shoot() {
        var target = SelectTarget(activeUnit);
        if (target != null) {
            activeUnit.Shoot(target.objects[0]);
            shootTime = Time.time;            
        } else {
            activeUnit.canShoot = false;
        }
    }
    void Move() {
        // canShoot is passed as hasFreeShot, so a unit that can still shoot may count a kill shot
        // from its new spot as free.
        var hex = SelectNewPosition(activeUnit, activeUnit.canShoot);
        if (!hex.gridPos.Equals(activeUnit.cell.hex.gridPos))
            activeUnit.MoveTo(hex);
        // The move is spent and the 1 s pause starts even when the unit stays where it is.
        moveTime = Time.time;
        activeUnit.canMove = false;
    }

    /***
     * Returns true when finished AI
     */
    public bool Tick() {
        // A null cache means a new AI turn is starting.
        if (distanceCache == null) InitState();

        if (Time.time - shootTime < 1.5f) return false;
        if (Time.time - moveTime < 1.0f) return false;
        if (unitsToMove.Count == 0 && activeUnit == null) { // Done
            // Nulling the cache makes the next Tick rebuild the queue for a fresh turn.
            distanceCache = null;
            return true;
        }
        if (activeUnit == null) {
            activeUnit = unitsToMove[0];
            unitsToMove.RemoveAt(0);
        }
        // While the unit is still driving, moveTime keeps moving forward, so the pause starts only
        // once the unit stops.
        if (activeUnit.moving) { moveTime = Time.time; return false; }
        // With both actions left the unit moves first and returns; its shot comes on a later tick,
        // after the pause.
        if (activeUnit.canMove && activeUnit.canShoot) {
            if (ShootFirst(activeUnit)) {
                Shoot();
                return false;
            }
            Move();
            return false;
        }
        if (activeUnit.canMove) {
            Move();
        }
        if (activeUnit.canShoot) {
            Shoot();
        }
        // The unit is released only when both actions are spent; otherwise the same unit continues
        // on the next tick.
        if (!activeUnit.canMove && !activeUnit.canShoot) {
            activeUnit = null;
        }

        return false;
    }

    /// <summary>
    /// Pairs a score with a hex and orders by score alone; comparing with any other object reports
    /// equal.
    /// </summary>
    private struct WeightedHex: IComparable
    {
        public float weight;
        public HexGrid.Hex hex;
        public WeightedHex(float weight, HexGrid.Hex hex)
        {
            this.weight = weight;
            this.hex = hex;
        }

        public int CompareTo(object obj) {
            if (obj is WeightedHex) {
                WeightedHex o = (WeightedHex)obj;
                if (this.weight < o.weight)
                    return -1;
                if (this.weight > o.weight)
                    return 1;
                return 0;
            }
            return 0;
        }
    }
}
