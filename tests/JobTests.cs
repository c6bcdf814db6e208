/*
 * Plays the game through Host as a player would, feeding it text commands for keys, scroll,
 * pointer, clicks, button presses and waits, then reads the scene, the grid and the static Stats.
 * Every fact begins with Host.Start, mostly with seed 1, and the tile coordinates used below
 * depend on that seed's layout. The helpers find a unit by its tile and read its health and hit
 * texts from fixed child indices. The shared engine collection keeps these facts from running in
 * parallel with RuleTests, since both use static engine and Stats state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test a job of shared/jobs.md, played through the example's scene as a player gives input.
[Collection("engine")]
public class JobTests {
    /// <summary>
    /// Each command goes through Host.Run before the next one starts.
    /// </summary>
    internal static void Play(params string[] commands) {
        foreach (var c in commands)
            Host.Run(c);
    }

    // Seed 1: players on (-4,6), (-7,5), (-8,5); enemies on (-3,1), (-4,2), (0,6).
    internal static void StartFromAbove(int seed = 1) {
        Host.Start(seed);
        // The Camera fact shows W tilting the camera up and scroll moving it away; as there, a
        // wait follows the keys before anything is read.
        Play("key W 4", "scroll 1", "wait 2");
    }

    /// <summary>
    /// GameObject.Find's result is converted to bool by the engine's object test, so a name that
    /// finds nothing gives false.
    /// </summary>
    internal static bool Shown(string name) => GameObject.Find(name);
    /// <summary>
    /// Single both fetches the unit and checks that the tile holds exactly one object; an empty
    /// tile or a second object throws and fails the fact.
    /// </summary>
    internal static Unit At(int x, int y) => Host.Cell(x, y).hex.objects.Single();
    /// <summary>
    /// Both texts sit under the unit's first child, at grandchildren 0 and 1; the health text shows
    /// one dot per point, so a new tank reads three dots and one hit leaves two.
    /// </summary>
    static string Health(Unit u) => u.transform.GetChild(0).GetChild(0).GetComponent<Text>().text;
    static Text HitText(Unit u) => u.transform.GetChild(0).GetChild(1).GetComponent<Text>();
    static Color Shade(Cell c) => c.GetComponent<MeshRenderer>().material.color;
    /// <summary>
    /// Players come first, then enemies, copied into a new list so that later removals from the
    /// grid leave it unchanged.
    /// </summary>
    static List<Unit> Tanks() => Host.grid.playerUnits.Concat(Host.grid.enemyUnits).ToList();

    /// <summary>
    /// Compares by distance, not per coordinate, so the tolerance covers an error in any direction.
    /// </summary>
    internal static void Near(Vector3 expected, Vector3 actual, float within = 0.01f) {
        Assert.True((expected - actual).magnitude < within, $"expected {expected}, got {actual}");
    }

    /// <summary>
    /// Health is set to 1 so that one Hit call kills each unit. The loop walks a copy because a
    /// dead unit leaves the grid's lists, as Shoot shows. The 0.2-second wait lets the objects be
    /// destroyed, the same wait after which Shoot finds its target gone.
    /// </summary>
    static void Destroy(List<Unit> units) {
        foreach (var u in units.ToList()) {
            u.health = 1;
            u.Hit();
        }
        Play("wait 0.2");
    }

    [Fact]
    public void StartLevel() {
        Host.Start(1);
        var cells = Host.Cells();
        Assert.Equal(100, cells.Count);
        Assert.Equal(20, cells.Count(c => c.hex.raised));
        var grid = cells[0].grid;
        // Breadth-first walk from the first cell over every neighbour that exists, raised or not;
        // seen.Add is false for a tile already reached, so each is queued once, and reaching all
        // 100 means the map is connected.
        var seen = new HashSet<HexGrid.HexPos> { cells[0].hex.gridPos };
        var todo = new Queue<HexGrid.HexPos>(seen);
        while (todo.Count > 0) {
            var p = todo.Dequeue();
            foreach (var n in grid.CellNeighbours(p.x, p.y))
                if (grid.GetHex(n) != null && seen.Add(n))
                    todo.Enqueue(n);
        }
        Assert.Equal(100, seen.Count);

        // A fresh start uses entry 0 of Stats.players and Stats.enemies; UpgradeAndNextLevel
        // checks entry 1 after one win.
        Assert.Equal(Stats.players[0], Host.grid.playerUnits.Count);
        Assert.Equal(Stats.enemies[0], Host.grid.enemyUnits.Count);
        var tanks = Tanks();
        // As many distinct cells as tanks means no two tanks share a tile.
        Assert.Equal(tanks.Count, tanks.Select(u => u.cell).Distinct().Count());
        Assert.All(tanks, u => {
            Assert.False(u.cell.hex.raised);
            Assert.Same(u, u.cell.hex.objects.Single());
            Assert.Equal("•••", Health(u));
        });
        Assert.True(Shown("EndTurnButton") && Shown("RestartButton"));
        Assert.False(Shown("Canvas/WinPanel") || Shown("Canvas/LosePanel"));
    }

    [Fact]
    public void PointAtATile() {
        StartFromAbove();
        var empty = Host.Cell(-3, 3);
        Play("point -3 3");
        Assert.Equal(empty.mouseOverColor, Shade(empty));
        Play("point -2 3");
        Assert.Equal(empty.color, Shade(empty));

        var walkable = Host.Cell(-5, 5);
        Play("click -4 6", "point -5 5");
        // Hovering a tile that the selected tank can reach blends the hover and walkable colours
        // half and half.
        Assert.Equal(Color.Lerp(walkable.mouseOverColor, walkable.walkableColor, 0.5f), Shade(walkable));
    }

    [Fact]
    public void Select() {
        StartFromAbove();
        var tank = At(-4, 6);
        Play("click -4 6");
        Assert.True(Host.Cell(-4, 6).selected);
        Assert.Equal(Host.Cell(-4, 6).selectedColor, Shade(Host.Cell(-4, 6)));
        var reach = tank.grid.WalkableHexes(tank.cell.hex, tank.moveDistance).Select(h => h.cell);
        // Ordering both sides by hash code compares them as sets, since the grid and the cell list
        // need not give the tiles in the same order.
        Assert.Equal(reach.OrderBy(c => c.GetHashCode()), Host.Cells().Where(c => c.walkableOver).OrderBy(c => c.GetHashCode()));
        // Two of the three enemies are marked hitable and show a chance; (-3,1) shows none.
        Assert.Equal(new[] { Host.Cell(-4, 2), Host.Cell(0, 6) }.ToHashSet(), Host.Cells().Where(c => c.hitableOver).ToHashSet());
        Assert.Equal("31% to hit", HitText(At(-4, 2)).text);
        Assert.True(HitText(At(-4, 2)).enabled && HitText(At(0, 6)).enabled);
        Assert.False(HitText(At(-3, 1)).enabled);

        var enemy = At(-4, 2);
        // Selecting an enemy drops the player selection, shows the enemy's own reach and marks the
        // player tank with the same 31% seen from the other side.
        Play("click -4 2");
        Assert.False(Host.Cell(-4, 6).selected);
        Assert.False(HitText(enemy).enabled);
        Assert.Equal(enemy.grid.WalkableHexes(enemy.cell.hex, enemy.moveDistance).Count, Host.Cells().Count(c => c.walkableOver));
        Assert.True(Host.Cell(-4, 6).hitableOver);
        Assert.Equal("31% to hit", HitText(tank).text);

        Play("click -3 3");
        Assert.DoesNotContain(Host.Cells(), c => c.walkableOver || c.hitableOver || c.selected);
        Assert.DoesNotContain(Tanks(), u => HitText(u).enabled);
    }

    [Fact]
    public void Move() {
        StartFromAbove();
        var tank = At(-4, 6);
        Vector3 from = tank.transform.position;
        // A right click on (-3,3) leaves the tank in place and still free to move, so that tile is
        // not a move target.
        Play("click -4 6", "rclick -3 3");
        Assert.Same(tank, At(-4, 6));
        Assert.True(tank.canMove);

        Play("rclick -5 5", "wait 0.5");
        Assert.True(tank.moving);
        // The tank ends at the tile's world position plus 0.875 in y, which Near checks after the
        // move.
        Vector3 to = tank.grid.WorldPos(-5, 5) + new Vector3(0, 0.875f, 0);
        // Half a second in, the tank is between its start and its goal in x, at least 0.1 from
        // each end, so it glides rather than jumps.
        Assert.InRange(tank.transform.position.x, to.x + 0.1f, from.x - 0.1f);
        // Another tank, selected while that tile is still free, is sent there once it is taken.
        var other = At(-7, 5);
        Play("click -7 5", "wait 1");
        Assert.False(tank.moving);
        Assert.Same(tank, At(-5, 5));
        Assert.Empty(Host.Cell(-4, 6).hex.objects);
        Near(to, tank.transform.position);
        // With (-5,5) now taken, the right click leaves the second tank unmoved and its move
        // unspent.
        Play("rclick -5 5", "wait 0.1");
        Assert.False(other.moving);
        Assert.True(other.canMove);
        Assert.Same(other, At(-7, 5));

        // A tank that has moved shows no reach when selected again but can still shoot from its
        // new tile.
        Play("click -5 5");
        Assert.DoesNotContain(Host.Cells(), c => c.walkableOver);
        Assert.True(Host.Cell(-4, 2).hitableOver);
    }

    [Fact]
    public void Shoot() {
        StartFromAbove();
        // 1.5 seconds covers the move, which Move found finished after 0.5 plus 1 seconds.
        Play("click -4 6", "rclick -5 5", "wait 1.5", "click -5 5");
        var shooter = At(-5, 5);
        var target = At(-4, 2);
        // The test expects this shot to hit and take one dot; it also starts the particles and
        // sound on the tank's second and third children and spawns hit particles.
        Play("rclick -4 2");
        Assert.Equal("••", Health(target));
        Assert.False(shooter.canShoot);
        Assert.True(shooter.transform.GetChild(1).GetComponent<ParticleSystem>().isPlaying);
        Assert.True(shooter.transform.GetChild(2).GetComponent<AudioSource>().isPlaying);
        Assert.True(Shown("HitParticles(Clone)"));
        // The tank's up axis, not its forward axis, is expected to point at the target, with no y
        // part.
        Near(new Vector3(1.905f / 2, 0, -1.65f * 3).normalized, shooter.transform.rotation * Vector3.up);

        // A second shot in the same turn does nothing because canShoot is already false, so health
        // stays at 2.
        Play("click -5 5", "rclick -4 2");
        Assert.Equal(2, target.health);

        // Next turn's shot, made sure to hit, takes the last dot.
        shooter.canShoot = true;
        shooter.accuracy = 10;
        target.health = 1;
        Play("click -5 5", "rclick -4 2");
        Assert.DoesNotContain(target, Host.grid.enemyUnits);
        Assert.Empty(Host.Cell(-4, 2).hex.objects);
        Assert.True(Shown("Explosion(Clone)"));
        // Within 0.2 seconds the unit is destroyed, and the engine's object test then reads false.
        Play("wait 0.2");
        Assert.False(target);
    }

    [Fact]
    public void EndTurn() {
        StartFromAbove();
        var enemies = Host.grid.enemyUnits.ToList();
        var from = enemies.Select(u => u.cell).ToList();
        Play("press EndTurnButton");
        Assert.False(Shown("EndTurnButton") || Shown("RestartButton"));
        Play("wait 0.5");
        // Half a second into the enemy turn the first enemy is moving while the second has spent
        // nothing, so enemies act one at a time.
        Assert.True(enemies[0].moving);
        Assert.True(enemies[1].canMove && enemies[1].canShoot);
        Play("wait 30");
        Assert.True(Shown("EndTurnButton") && Shown("RestartButton"));
        // NotEqual on the two cell sequences passes if at least one enemy ended on another tile.
        Assert.NotEqual(from, enemies.Select(u => u.cell));
        Assert.All(Tanks(), u => Assert.True(u.canMove && u.canShoot));
    }

    /// <summary>
    /// Polls in 0.1-second steps until some cell is shapeshifting, giving up without failing after
    /// 600 steps, 60 seconds of game time; the asserts that follow fail if no shift began.
    /// </summary>
    static void UntilShifting() {
        for (int i = 0; i < 600 && !Host.Cells().Any(c => c.shapeshifting); i++)
            Play("wait 0.1");
    }

    [Fact]
    public void GroundShift() {
        StartFromAbove();
        Play("press EndTurnButton", "wait 30");
        // After the first enemy turn some tiles are marked to tremble, and a marked tile shakes,
        // its position changing within 0.1 seconds.
        var marked = Host.Cells().Where(c => c.tremble).ToList();
        Assert.NotEmpty(marked);
        Vector3 at = marked[0].transform.position;
        Play("wait 0.1");
        Assert.NotEqual(at, marked[0].transform.position);

        // The first player tank's tile is marked as well, so the shift is also checked on an
        // occupied tile; each marked tile's raised state is saved for comparison.
        var tank = Host.grid.playerUnits[0];
        tank.cell.tremble = true;
        marked.Add(tank.cell);
        var raised = marked.ToDictionary(c => c, c => c.hex.raised);
        Play("press EndTurnButton");
        UntilShifting();
        Assert.False(Shown("EndTurnButton"));
        Play("wait 1");
        // One second in, the tank's tile is short of its final z scale of 200 and the tank, riding
        // the tile, has risen only part of the way; 1.1 seconds later every marked tile has
        // flipped.
        Assert.InRange(tank.cell.transform.localScale.z, 101, 199);
        Assert.InRange(tank.transform.position.y, 0.9f, 1.85f);
        Play("wait 1.1");
        Assert.All(marked, c => Assert.NotEqual(raised[c], c.hex.raised));
        Assert.Equal(200, tank.cell.transform.localScale.z);
        Assert.Equal(1.875f, tank.transform.position.y, 3);
        // New trembling tiles are already marked for the next turn, and control returns with every
        // tank refreshed.
        Assert.Contains(Host.Cells(), c => c.tremble);
        Assert.True(Shown("EndTurnButton"));
        Assert.All(Tanks(), u => Assert.True(u.canMove && u.canShoot));
    }

    [Fact]
    public void WinAndLose() {
        Host.Start(1);
        // Destroy kills every enemy without playing a turn; winning shows only the win panel, and
        // losing does the same with the lose panel.
        Destroy(Host.grid.enemyUnits);
        Assert.True(Shown("Canvas/WinPanel"));
        Assert.False(Shown("Canvas/LosePanel") || Shown("EndTurnButton") || Shown("RestartButton"));

        Host.Start(1);
        Destroy(Host.grid.playerUnits);
        Assert.True(Shown("Canvas/LosePanel"));
        Assert.False(Shown("Canvas/WinPanel") || Shown("EndTurnButton") || Shown("RestartButton"));
    }

    [Fact]
    public void RestartAfterALostLevel() {
        StartFromAbove();
        Play("press EndTurnButton", "wait 0.5");
        // The enemy's turn is under way when the last player tank goes.
        var old = Tanks();
        var map = Host.Cells();
        Destroy(Host.grid.playerUnits);
        // A tremble mark is set just before the retry to check that retrying clears it.
        Host.Cells()[0].tremble = true;
        Play("press RetryButton");
        Assert.False(Shown("Canvas/LosePanel") || Shown("Canvas/WinPanel"));
        Assert.True(Shown("EndTurnButton") && Shown("RestartButton"));
        // Retrying keeps the same cell objects but destroys every old tank; the six new ones match
        // seed 1's three players and three enemies, and the tiles hold these tanks and nothing
        // else.
        Assert.All(old, u => Assert.False(u));
        Assert.Equal(map, Host.Cells());
        var tanks = Tanks();
        Assert.Equal(6, tanks.Count);
        Assert.Equal(tanks.ToHashSet(), Host.Cells().SelectMany(c => c.hex.objects).ToHashSet());
        Assert.DoesNotContain(Host.Cells(), c => c.tremble);

        // The interrupted enemy turn does not block the next one: the enemies move and give
        // control back.
        var from = Host.grid.enemyUnits.Select(u => u.cell).ToList();
        Play("press EndTurnButton");
        Assert.False(Shown("EndTurnButton"));
        Play("wait 30");
        Assert.True(Shown("EndTurnButton"));
        Assert.NotEqual(from, Host.grid.enemyUnits.Select(u => u.cell));
    }

    [Fact]
    public void UpgradeAndNextLevel() {
        var upgrades = new (string button, Func<int> stat)[] {
            ("HealthButton", () => Stats.playerHealth),
            ("AccuracyButton", () => Stats.playerAccuracy),
            ("MoveButton", () => Stats.playerMove),
        };
        foreach (var (button, stat) in upgrades) {
            // Stats is static and outlives a fact, so its values are saved here and restored in
            // finally, letting each upgrade and every later fact start from the same numbers.
            int[] saved = { Stats.level, Stats.playerHealth, Stats.playerAccuracy, Stats.playerMove,
                            Stats.enemyHealth, Stats.enemyAccuracy, Stats.enemyMove };
            try {
                Host.Start(1);
                Destroy(Host.grid.enemyUnits);
                int before = stat();
                Play("press " + button);
                // The chosen player stat rises by one, the level goes to 1, and the three enemy
                // stats together rise by exactly one, whichever it is.
                Assert.Equal(before + 1, stat());
                Assert.Equal(1, Stats.level);
                Assert.Equal(saved[4] + saved[5] + saved[6] + 1, Stats.enemyHealth + Stats.enemyAccuracy + Stats.enemyMove);
                // Each tank of the new level carries the current Stats values.
                Assert.Equal(Stats.players[1], Host.grid.playerUnits.Count);
                Assert.Equal(Stats.enemies[1], Host.grid.enemyUnits.Count);
                Assert.All(Host.grid.playerUnits, u => Assert.Equal((Stats.playerHealth, Stats.playerAccuracy, Stats.playerMove), (u.health, u.accuracy, u.moveDistance)));
                Assert.All(Host.grid.enemyUnits, u => Assert.Equal((Stats.enemyHealth, Stats.enemyAccuracy, Stats.enemyMove), (u.health, u.accuracy, u.moveDistance)));
                Assert.True(Shown("EndTurnButton"));
            } finally {
                (Stats.level, Stats.playerHealth, Stats.playerAccuracy, Stats.playerMove) = (saved[0], saved[1], saved[2], saved[3]);
                (Stats.enemyHealth, Stats.enemyAccuracy, Stats.enemyMove) = (saved[4], saved[5], saved[6]);
            }
        }
    }

    /// <summary>
    /// Angle about the vertical axis, measured from the negative x axis toward positive z.
    /// </summary>
    static float Azimuth(Vector3 p) => MathF.Atan2(p.z, -p.x);
    /// <summary>
    /// Angle above the ground plane, from height over distance.
    /// </summary>
    static float Elevation(Vector3 p) => MathF.Asin(p.y / p.magnitude);

    [Fact]
    public void Camera() {
        Host.Start(1);
        var camera = UnityEngine.Camera.main.transform;
        Play("key A 0.0167", "wait 0.0167");
        // One frame of A turns the camera by about 0.001 radians; each later check follows a
        // five-second wait.
        Assert.Equal(0.001f, Azimuth(camera.position), 4);
        Play("key A 1", "wait 5");
        Assert.Equal(1.22f, Azimuth(camera.position), 2);
        Play("key D 0.5", "wait 5");
        Assert.Equal(0.62f, Azimuth(camera.position), 2);
        Play("key W 10", "wait 5");
        // Holding W or S far longer than needed shows the limits: elevation stays 0.1 radians away
        // from straight up and from the ground.
        Assert.Equal(MathF.PI / 2 - 0.1f, Elevation(camera.position), 2);
        Play("key S 10", "wait 5");
        Assert.Equal(0.1f, Elevation(camera.position), 2);
        Play("scroll 20", "wait 5");
        // Scrolling likewise keeps the distance from the origin between 10 and 100.
        Assert.Equal(100, camera.position.magnitude, 1);
        Play("scroll -20", "wait 5");
        Assert.Equal(10, camera.position.magnitude, 1);
        // At distance 10, the point 10 ahead along the camera's forward axis lands at the origin,
        // so the camera looks at the origin.
        Near(Vector3.zero, camera.position + camera.rotation * Vector3.forward * 10);
    }

    [Fact]
    public void FadeNearTheCamera() {
        Host.Start(1);
        var tank = Host.grid.playerUnits[0];
        var body = tank.transform.GetChild(1);
        var fade = body.GetComponent<CameraFadeout>();
        Vector3 home = tank.transform.position;
        // Puts the tank 1.1 below the camera for a frame.
        tank.transform.position = UnityEngine.Camera.main.transform.position + new Vector3(0, -1.1f, 0);
        Play("wait 0.0167");
        var material = body.GetComponent<MeshRenderer>().sharedMaterial;
        // The body then uses a copy of the transparent material, named after it, at half alpha.
        Assert.StartsWith(fade.transparent.name, material.name);
        Assert.Equal(0.5f, material.color.a, 3);
        // Staying near makes no new copy a frame.
        Play("wait 0.0167");
        Assert.Same(material, body.GetComponent<MeshRenderer>().sharedMaterial);
        tank.transform.position = home;
        Play("wait 0.0167");
        // Moving away brings back the normal material's colour.
        Assert.Equal(fade.normal.color, body.GetComponent<MeshRenderer>().material.color);
    }

    [Fact]
    public void TextFacesTheCamera() {
        Host.Start(1);
        Play("key A 1", "key W 1");
        var camera = UnityEngine.Camera.main.transform;
        Assert.All(Tanks(), u => {
            // The text holder turns with the camera: its forward and up axes match the camera's.
            Near(camera.rotation * Vector3.forward, u.transform.GetChild(0).rotation * Vector3.forward);
            Near(camera.rotation * Vector3.up, u.transform.GetChild(0).rotation * Vector3.up);
        });
    }

    [Fact]
    public void Music() {
        Host.Start(1);
        Assert.True(GameObject.Find("Music").GetComponent<AudioSource>().isPlaying);
    }
}
