/*
 * Draws and animates one hex tile. Grid's raycast sets mouseOver each frame, Select marks the
 * reachable and hitable cells of a selected unit, and Update turns these flags into one colour.
 * Cells marked tremble jitter in place until Grid starts a shapeshift. Over two seconds the
 * shapeshift moves the tile between low and raised height, carrying any unit on it, then flips
 * hex.raised.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Cell : MonoBehaviour {
    public Color color;
    public Color mouseOverColor;
    public Color walkableColor;
    public Color hitableColor;
    public Color selectedColor;
    [HideInInspector] public bool mouseOver = false;
    [HideInInspector] public bool walkableOver = false;
    [HideInInspector] public bool hitableOver = false;
    [HideInInspector] public bool selected = false;
    [HideInInspector] public bool tremble = false;
    /// <summary>
    /// Grid sets this on trembling cells; shapeshiftStart is the Time.time at which the two-second
    /// animation began.
    /// </summary>
    [HideInInspector] public bool shapeshifting = false;
    [HideInInspector] public float shapeshiftStart;

    public HexGrid grid;
    public HexGrid.Hex hex;
    Grid gameGrid;
    public float trembleAmount = 0.02f;
    /// <summary>
    /// A random offset keeps trembling cells from shaking in step.
    /// </summary>
    float tremblePhase;
    Material material;

    Vector3 position;
    List<HexGrid.Hex> walkable;
    List<HexGrid.Hex> hitable;

    void Start() {
        // Reading material gives this renderer its own copy, so colour changes stay on this tile.
        material = GetComponent<MeshRenderer>().material;
        tremblePhase = UnityEngine.Random.Range(0.0f, Mathf.PI);
        gameGrid = GameObject.Find("Grid").GetComponent<Grid>();
    }

    void Tremble() {
        if (tremble && grid != null) {
            float diff_x = Mathf.Sin(Time.time*20.1f+0.1f+tremblePhase) * trembleAmount;
            float diff_z = Mathf.Cos(Time.time*30+tremblePhase) * trembleAmount; 

            // Jitters around the resting position for the current height, not the last jittered
            // position, so offsets never build up.
            Vector3 pos = grid.WorldPos(hex.gridPos, hex.raised) +
                          new Vector3(diff_x, 0, diff_z);
            transform.position = pos;
        }
    }

    void UpdateShapeshift() {
        // hex.worldPos and hex.raised keep the start state until the end, so every frame
        // interpolates between the same two ends.
        Vector3 startPos = hex.worldPos;
        float startSize = hex.raised ? 200 : 100;
        Vector3 endPos = grid.WorldPos(hex.gridPos, !hex.raised);
        float endSize = !hex.raised ? 200 : 100;

        Vector3 localScale = transform.localScale;
        float duration = 2.0f; // 2 seconds to complete shapeshift
        // Example: 1 s after the start t is 0.5, half way before easing with Smoothstep.
        float t = (Time.time - shapeshiftStart) / duration;
        if (t >= 1.0f) {
            // On completion the height flag flips, the tile and any unit snap to the end, and both
            // flags clear so the tile returns to normal colouring.
            hex.raised = !hex.raised;
            hex.worldPos = endPos;
            transform.position = endPos;
            localScale.z = endSize;
            transform.localScale = localScale;
            if (hex.objects.Count > 0) {
                var obj = hex.objects[0];
                obj.transform.position = endPos;
                Unit.ModifyTransform(obj.transform, true, false, 0);
            }
            shapeshifting = false;
            tremble = false;
        } else {
            float p = Utils.Smoothstep(t);
            Vector3 pos = Vector3.Lerp(startPos, endPos, p);
            transform.position = pos;
            localScale.z = Mathf.Lerp(startSize, endSize, p);
            transform.localScale = localScale;
            if (hex.objects.Count > 0) {
                var obj = hex.objects[0];
                obj.transform.position = pos;
                Unit.ModifyTransform(obj.transform, true, true, p);
            }
        }
    }


	void Update () {
        // While shapeshifting the colour is left as is, and the animation runs only if tremble is
        // still set.
        if (shapeshifting) {
            if (tremble)
                UpdateShapeshift();
            return;
        }

        // Hover plus a range state blends the two colours half and half, and hitable takes
        // priority over walkable.
        if (hitableOver && mouseOver) {
            material.color = Color.Lerp(mouseOverColor, hitableColor, 0.5f);
        } else if (walkableOver && mouseOver) {
            material.color = Color.Lerp(mouseOverColor, walkableColor, 0.5f);
        } else if (mouseOver) {
            material.color = mouseOverColor;
        } else if (walkableOver) {
            material.color = walkableColor;
        } else if (hitableOver) {
            material.color = hitableColor;
        } else {
            material.color = color;
        }

        // Selection overrides every other colour.
        if (selected) {
            material.color = selectedColor;
        }

        if (mouseOver) { // Make sure its reset each frame
            mouseOver = false;
        }
        Tremble();
	}

    /// <summary>
    /// Clears earlier highlights, then acts only if a unit stands here. Walkable hexes come from
    /// its moveDistance, and hitable hexes from the cells of the other side's units. Both lists are
    /// kept even when canMove or canShoot hides them, so Deselect can clear them. With a shooter,
    /// each target shows that shooter's hit chance.
    /// </summary>
    public void Select(bool canMove=true, bool canShoot=true, Unit shooter=null) {
        Deselect();
        if (hex.objects.Count > 0) {
            var u = hex.objects[0];
            
            this.walkable = grid.WalkableHexes(hex, u.moveDistance);
            this.hitable = grid.HitableHexes(hex, gameGrid.UnitCells(!u.enemy));
            selected = true;

            if (canMove) {
                foreach (var h in walkable) {
                    h.cell.walkableOver = true;
                }
            }

            if (canShoot) {
                foreach (var h in hitable) {
                    h.cell.hitableOver = true;
                    if (shooter != null) {
                        float prob = shooter.HitProbability(h);
                        h.objects[0].ShowHitPercentage(prob);
                    }
                }
            }
        }
    }

    public void Deselect() {
        selected = false;
        // walkable and hitable are set and cleared together, so one check covers both.
        if (walkable != null) {
            foreach (var h in walkable) {
                h.cell.walkableOver = false;
            }
            foreach (var h in hitable) {
                h.cell.hitableOver = false;
                if (h.objects.Count > 0) {
                    h.objects[0].ShowHitPercentage(-1);
                }
            }
            walkable = null;
            hitable = null;
        }
    }
}
