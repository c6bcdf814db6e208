/*
 * Checks the rules under the jobs directly: the hit chance curve, movement on the hex grid, line
 * of sight, spline paths, Pair equality and the enemy's choice of target. Some facts build a
 * HexGrid or Unit themselves; others start seed 1 through Host and then rearrange the grid by
 * hand.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules that the jobs rest on.
[Collection("engine")]
public class RuleTests {
    [Fact]
    public void HitFunctionClampsAndRaisedAdvantage() {
        var unit = new GameObject("Unit").AddComponent<Unit>();
        // HitFunction gives 1 at 1, 0.5 at 5.25 and a floor of 0.01 at 20, while -1 gives 0 rather
        // than that floor; true as third argument moves the 0.5 point out to 7.5, and leaving out
        // the second argument matches passing 1.
        Assert.Equal(1f, unit.HitFunction(1f, 1));
        Assert.Equal(0.5f, unit.HitFunction(5.25f, 1), 4);
        Assert.Equal(0.01f, unit.HitFunction(20f, 1));
        Assert.Equal(0f, unit.HitFunction(-1f, 1));
        Assert.Equal(1f, unit.HitFunction(3f, 1, true));
        Assert.Equal(0.5f, unit.HitFunction(7.5f, 1, true), 4);
        Assert.Equal(0.5f, unit.HitFunction(5.25f), 4);
    }

    static List<HexGrid.Hex> Neighbours(HexGrid grid, HexGrid.Hex h) =>
        grid.CellNeighbours(h.gridPos.x, h.gridPos.y).Select(grid.GetHex).Where(n => n != null).ToList();

    [Fact]
    public void MovesKeepToOneLevelAndOffOccupiedTiles() {
        // Seeding the engine's random makes the grid the same on every run.
        UnityEngine.Random.InitState(3);
        var grid = new HexGrid(100, 20, 1, 1.1f);
        // A low tile with a raised neighbour and at least two low ones, so one low neighbour can
        // be blocked and one raised neighbour checked.
        var start = grid.hexes.First(h => !h.raised && Neighbours(grid, h).Any(n => n.raised) &&
                                          Neighbours(grid, h).Count(n => !n.raised) >= 2);
        var low = Neighbours(grid, start).First(n => !n.raised);
        var high = Neighbours(grid, start).First(n => n.raised);
        low.objects.Add(new GameObject("Blocker").AddComponent<Unit>());

        var walkable = grid.WalkableHexes(start, 3);
        Assert.NotEmpty(walkable);
        Assert.DoesNotContain(start, walkable);
        Assert.DoesNotContain(low, walkable);
        Assert.DoesNotContain(high, walkable);
        // Each reachable tile has a path of one to three steps, from start to goal, over adjacent,
        // empty, low tiles, and Distance never exceeds its step count.
        Assert.All(walkable, h => {
            Assert.False(h.raised);
            var path = grid.Path(start, h, 3);
            Assert.Equal(start.gridPos, path[0]);
            Assert.Equal(h.gridPos, path.Last());
            Assert.InRange(path.Count, 2, 4);
            for (int i = 1; i < path.Count; i++) {
                Assert.Contains(path[i], grid.CellNeighbours(path[i - 1].x, path[i - 1].y));
                Assert.Empty(grid.GetHex(path[i]).objects);
                Assert.False(grid.GetHex(path[i]).raised);
            }
            Assert.True(grid.Distance(start, h, 3) <= path.Count - 1);
        });
        // Path gives null for an occupied or raised goal; Distance still gives 1 for the occupied
        // neighbour and the cap passed in, 15, for the raised one.
        Assert.Null(grid.Path(start, low, 3));
        Assert.Null(grid.Path(start, high, 3));
        Assert.Equal(1, grid.Distance(start, low, 3));
        Assert.Equal(15, grid.Distance(start, high, 15));
    }

    [Fact]
    public void RaycastBlockedByARaisedTileBetweenLowOnes() {
        Host.Start(1);
        var grid = Host.Cells()[0].grid;
        int blocked = 0, clear = 0;
        // Tiles two apart along x with both ends low: a raised middle gives -1, otherwise 2 × 1.1
        // × √3, about 3.810; both cases must occur on seed 1's map.
        foreach (var a in grid.hexes) {
            var m = grid.GetHex(new HexGrid.HexPos(a.gridPos.x + 1, a.gridPos.y));
            var b = grid.GetHex(new HexGrid.HexPos(a.gridPos.x + 2, a.gridPos.y));
            if (m == null || b == null || a.raised || b.raised)
                continue;
            if (m.raised) {
                Assert.Equal(-1f, grid.Raycast(a, b));
                blocked++;
            } else {
                Assert.Equal(2 * 1.1f * Mathf.Sqrt(3), grid.Raycast(a, b), 3);
                clear++;
            }
        }
        Assert.True(blocked > 0 && clear > 0);
    }

    [Fact]
    public void CatmullRomRunsThroughItsNodes() {
        var nodes = new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 3) };
        var path = Utils.NewCatmullRom(nodes, 20, false).ToList();
        // Three nodes at 20 give 43 points, node k at index 21k; index 41.9999 lands almost on the
        // last point, and one node gives no path.
        Assert.Equal(43, path.Count);
        JobTests.Near(nodes[0], path[0], 1e-4f);
        JobTests.Near(nodes[1], path[21], 1e-4f);
        JobTests.Near(nodes[2], path[42], 1e-4f);
        JobTests.Near(nodes[2], Utils.LerpPath(path, 41.9999f), 1e-3f);
        Assert.Empty(Utils.NewCatmullRom(new[] { nodes[0] }, 20, false));
    }

    [Fact]
    public void PairEquality() {
        var a = new HexGrid.HexPos(1, 2);
        var b = new HexGrid.HexPos(3, 4);
        // Equal only with the same components in the same order and the same type arguments; null
        // components match, and equal pairs hash alike, so one finds the other's dictionary entry.
        var pair = new Pair<HexGrid.HexPos, HexGrid.HexPos>(a, b);
        var same = new Pair<HexGrid.HexPos, HexGrid.HexPos>(a, b);
        Assert.True(pair.Equals(same));
        Assert.Equal(pair.GetHashCode(), same.GetHashCode());
        Assert.Equal(5, new Dictionary<Pair<HexGrid.HexPos, HexGrid.HexPos>, int> { [pair] = 5 }[same]);
        Assert.False(pair.Equals(new Pair<HexGrid.HexPos, HexGrid.HexPos>(b, a)));
        Assert.False(pair.Equals(new Pair<HexGrid.HexPos, HexGrid.HexPos>(b, b)));
        Assert.False(pair.Equals(null));
        Assert.False(new Pair<int, int>(1, 2).Equals(new Pair<int, long>(1, 2)));
        Assert.True(new Pair<string, string>(null, "x").Equals(new Pair<string, string>(null, "x")));
        Assert.False(new Pair<string, string>(null, "x").Equals(new Pair<string, string>("x", "x")));
    }

    [Fact]
    public void AiTakesAKillShotOverAPlainOne() {
        Host.Start(1);
        JobTests.Play("wait 2");
        var game = Host.grid;
        var grid = Host.Cells()[0].grid;
        // Four empty low tiles in a row: a full-health tank, the enemy, and two tiles on a one-dot
        // tank, which is harder to hit.
        var row = grid.hexes.Select(h => new[] { 0, 1, 2, 3 }.Select(i => grid.GetHex(new HexGrid.HexPos(h.gridPos.x + i, h.gridPos.y))).ToArray())
            .First(r => r.All(h => h != null && !h.raised && h.objects.Count == 0));
        var shooter = game.enemyUnits[0];
        var near = game.playerUnits[0];
        var weak = game.playerUnits[1];
        foreach (var u in game.playerUnits.Skip(2).ToList())
            u.Remove();
        foreach (var (u, h) in new[] { (near, row[0]), (shooter, row[1]), (weak, row[3]) }) {
            // A move takes three steps, off the old tile's objects, onto the new tile's, and the
            // cell updated, so that tile and unit agree.
            u.cell.hex.objects.Remove(u);
            h.objects.Add(u);
            u.cell = h.cell;
        }
        weak.health = 1;
        shooter.canMove = false;
        // The one-dot tank two tiles off at +x is harder to hit than the full-health one beside
        // the enemy at -x, and the enemy cannot move.
        Assert.True(shooter.HitProbability(weak.cell.hex) < shooter.HitProbability(near.cell.hex));

        new AI { gameGrid = game, grid = grid }.Tick();
        Assert.False(shooter.canShoot);
        // Facing +x shows the AI shot at the one-dot tank despite the lower chance.
        JobTests.Near(new Vector3(1, 0, 0), shooter.transform.rotation * Vector3.up);
    }
}
