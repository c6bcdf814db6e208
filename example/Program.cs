// The host's part: builds the objects that the scene would hold, runs the frames (60 a second of
// game time) and turns the commands typed on standard input into input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host {
    /// <summary>
    /// Show reports each of these names when an active object of that name is found; they are the
    /// names of the buttons BuildScene makes.
    /// </summary>
    public static readonly string[] buttons =
        { "EndTurnButton", "RestartButton", "HealthButton", "AccuracyButton", "MoveButton", "RetryButton" };
    /// <summary>
    /// Set by BuildScene and cleared by Frame, which then runs two more frames so that a new scene
    /// is running before the next command is read.
    /// </summary>
    static bool building;

    public static void Main(string[] args) {
        // With no argument, Random keeps its own unseeded generator; a seed fixes the sequence
        // that Random gives.
        Start(args.Length > 0 ? int.Parse(args[0]) : (int?)null);
        string line;
        while ((line = Console.ReadLine()) != null) {
            try {
                Run(line);
            } catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
                Console.WriteLine("can't read: " + line);
            }
        }
    }

    public static void Start(int? seed) {
        if (seed.HasValue)
            UnityEngine.Random.InitState(seed.Value);
        // Destroys whatever an earlier Start left, so Start can be called again for a fresh game.
        Engine.Clear();
        // When a scene load is asked for during a frame, the engine clears every object and then
        // calls this builder.
        SceneManager.Register(0, BuildScene);
        BuildScene();
        // BuildScene has set building, so this runs three frames in all.
        Frame();
    }

    /// <summary>
    /// Looked up by name on each use, since a scene reload replaces the Grid object; with no active
    /// Grid this throws.
    /// </summary>
    public static Grid grid => GameObject.Find("Grid").GetComponent<Grid>();

    /// <summary>
    /// Linear search through Cells; null when no tile has that grid position.
    /// </summary>
    public static Cell Cell(int x, int y) {
        foreach (var c in Cells())
            if (c.hex.gridPos.x == x && c.hex.gridPos.y == y)
                return c;
        return null;
    }

    /// <summary>
    /// Only direct children of the grid that have a Cell count, so the cell template under Prefabs,
    /// a grandchild, is never listed.
    /// </summary>
    public static List<Cell> Cells() {
        var cells = new List<Cell>();
        Transform root = grid.transform;
        for (int i = 0; i < root.childCount; i++) {
            var c = root.GetChild(i).GetComponent<Cell>();
            if (c != null)
                cells.Add(c);
        }
        return cells;
    }

    public static void Run(string line) {
        // A null separator splits on any whitespace and empty entries are dropped, so extra spaces
        // don't matter.
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
            return;
        switch (w[0]) {
        case "wait":
            // Runs frames with no input; "wait 0.5" is 30 frames.
            Frames(Number(w[1]), () => { });
            break;
        case "point":
        case "click":
        case "rclick":
            // -1 only moves the pointer; 0 and 1 are the left and right buttons.
            Pointer(int.Parse(w[1]), int.Parse(w[2]), w[0] == "point" ? -1 : w[0] == "click" ? 0 : 1);
            break;
        case "key":
            // Upper-cased first, so "key w 1" and "key W 1" both name KeyCode.W.
            if (!Enum.TryParse(w[1].ToUpperInvariant(), out KeyCode key))
                throw new FormatException();
            // The key is held again before each frame, since input is cleared at the end of every
            // frame; "key w 1" holds W for 60 frames.
            Frames(Number(w[2]), () => Input.HoldKey(key));
            break;
        case "scroll":
            // The wheel amount lasts only for the one frame run below.
            Input.Scroll(Number(w[1]));
            Frame();
            break;
        case "press":
            Press(w[1]);
            break;
        case "show":
            Console.Write(Show());
            break;
        default:
            Console.WriteLine("unknown command: " + w[0]);
            break;
        }
    }

    /// <summary>
    /// Invariant culture, so "0.5" reads the same whatever the machine's locale.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Frame() {
        Engine.RunFrame();
        // A scene built anew starts over two frames: the grid first, then its tiles and tanks.
        while (building) {
            // Cleared before the two frames, so if they rebuild the scene again, BuildScene sets
            // it anew and the loop runs once more.
            building = false;
            Engine.RunFrame();
            Engine.RunFrame();
        }
    }

    static void Frames(float seconds, Action input) {
        // The count is seconds times 60, rounded: 1 gives 60 frames, and 0.005 gives 0.3, so no
        // frames at all.
        for (int i = 0; i < (int)Math.Round(seconds * Engine.framesPerSecond); i++) {
            input();
            Frame();
        }
    }

    // Puts the pointer on the top of the tile, through the main camera, for a frame.
    static void Pointer(int x, int y, int button) {
        var cell = Cell(x, y);
        if (cell == null) {
            Console.WriteLine($"no tile ({x},{y})");
            return;
        }
        // At the scale of 100 that BuildScene gives, localScale.z / 200 is 0.5, the tile's height
        // from its collider, so the point sits on the top face and not inside the tile.
        Vector3 top = cell.transform.position + Vector3.up * (cell.transform.localScale.z / 200);
        // The pointer stays here for the frames that follow, until another pointer command moves
        // it.
        Input.mousePosition = Camera.main.WorldToScreenPoint(top);
        if (button >= 0)
            Input.PressMouseButton(button);
        Frame();
    }

    static void Press(string name) {
        var obj = GameObject.Find(name);
        // Find only sees active objects, so a button in a hidden panel is reported as not shown.
        var button = obj ? obj.GetComponent<Button>() : null;
        if (button == null) {
            Console.WriteLine($"no button {name} is shown");
            return;
        }
        // Marks the pointer as over UI before the click, so both the code run by the click and the
        // next frame see it; that frame clears it at its end.
        EventSystem.uiUnderPointer = obj;
        button.onClick.Invoke();
        Frame();
    }

    public static string Show() {
        var s = new StringBuilder();
        s.Append("level " + Stats.level + ", buttons:");
        foreach (var b in buttons)
            if (GameObject.Find(b))
                s.Append(" " + b);
        // The path only matches a panel that is an active child of a root Canvas.
        s.Append(GameObject.Find("Canvas/WinPanel") ? ", WIN panel" : "");
        s.Append(GameObject.Find("Canvas/LosePanel") ? ", LOSE panel" : "");
        // Throws when there is no active Music object.
        s.Append(GameObject.Find("Music").GetComponent<AudioSource>().isPlaying ? ", music playing" : ", no music");
        s.AppendLine(", camera at " + Camera.main.transform.position);
        // Player tanks first, then enemy tanks, one line each.
        foreach (var u in grid.playerUnits.Concat(grid.enemyUnits))
            s.AppendLine(Tank(u));
        s.AppendLine("map: . low, ^ raised, ~ trembling, P/E tank, * selected, w walkable, h hitable, @ pointer");
        var cells = Cells();
        // Bounds over all tiles; with no tiles the ranges stay empty, so no row is written and the
        // output holds only the header.
        int minX = int.MaxValue, maxX = int.MinValue, minY = int.MaxValue, maxY = int.MinValue;
        foreach (var c in cells) {
            minX = Math.Min(minX, c.hex.gridPos.x);
            maxX = Math.Max(maxX, c.hex.gridPos.x);
            minY = Math.Min(minY, c.hex.gridPos.y);
            maxY = Math.Max(maxY, c.hex.gridPos.y);
        }
        s.Append("    x");
        for (int x = minX; x <= maxX; x++)
            s.Append($"{x,4}");
        s.AppendLine();
        // Rows run from the largest y down, so a higher y is printed above a lower one.
        for (int y = maxY; y >= minY; y--) {
            // Four characters for each column plus two spare columns, which leaves room for the
            // start offset and for the shift of odd rows; with x from 0 to 4 the row is 28
            // characters wide.
            var row = new StringBuilder(new string(' ', 4 * (maxX - minX + 3)));
            foreach (var c in cells)
                if (c.hex.gridPos.y == y) {
                    // Odd rows start two characters further right to draw the hex offset: with
                    // minX 0, tile x 2 starts at 12 on row 0 and at 14 on row 1; a negative odd y
                    // gives -1 here, so it shifts too.
                    int at = 4 * (c.hex.gridPos.x - minX) + (y % 2 == 0 ? 4 : 6);
                    // Remove then Insert replaces exactly four characters, so the row keeps its
                    // width.
                    row.Remove(at, 4).Insert(at, Tile(c));
                }
            // TrimEnd drops the blank padding after the last tile.
            s.AppendLine($"y{y,3}" + row.ToString().TrimEnd());
        }
        return s.ToString();
    }

    static string Tank(Unit u) {
        // These indices follow the order in which Tank in BuildScene adds children: canvas 0 holds
        // health text 0 and hit text 1, and the body is child 1.
        Transform canvas = u.transform.GetChild(0);
        var hit = canvas.GetChild(1).GetComponent<Text>();
        var body = u.transform.GetChild(1);
        float alpha = body.GetComponent<MeshRenderer>().material.color.a;
        return (u.enemy ? "enemy " : "player ") + u.cell.hex.gridPos + " " + canvas.GetChild(0).GetComponent<Text>().text +
            (hit.enabled ? " \"" + hit.text + "\"" : "") + (u.moving ? " moving" : "") +
            (u.canMove ? " can move" : "") + (u.canShoot ? " can shoot" : "") +
            (body.GetComponent<ParticleSystem>().isPlaying ? " firing" : "") +
            (alpha < 1 ? $" faded to {alpha:F2}" : "");
    }

    static string Tile(Cell c) {
        Color shown = c.GetComponent<MeshRenderer>().material.color;
        // The pointer is found from the colour alone: exactly the mouse-over colour, or that
        // colour mixed half and half with the walkable or the hitable colour; Equals compares the
        // colour field by field, with no tolerance.
        bool pointer = shown.Equals(c.mouseOverColor) || shown.Equals(Color.Lerp(c.mouseOverColor, c.walkableColor, 0.5f)) ||
                       shown.Equals(Color.Lerp(c.mouseOverColor, c.hitableColor, 0.5f));
        // Only the first object on the hex decides the letter.
        string unit = c.hex.objects.Count == 0 ? " " : c.hex.objects[0].enemy ? "E" : "P";
        // A selected tile shows * even when it is hitable or walkable; the pointer mark below
        // outranks all three.
        string mark = c.selected ? "*" : c.hitableOver ? "h" : c.walkableOver ? "w" : " ";
        // Always four characters, the width that Show gives each column: height, tremble, tank,
        // then pointer or mark.
        return (c.hex.raised ? "^" : ".") + (c.tremble ? "~" : " ") + unit + (pointer ? "@" : mark);
    }

    // The objects that scene 0 holds.
    static void BuildScene() {
        // Tells Frame to run the two start-up frames this scene needs.
        building = true;
        var root = new GameObject("Grid");
        var grid = root.AddComponent<Grid>();
        var prefabs = Child("Prefabs", root);
        // Inactive, so the templates under it never Start or Update, and Find and Raycast skip
        // them; copies made from them are active, since each template's own flag is still set.
        prefabs.SetActive(false);

        var cell = Child("Cell", prefabs);
        // Pointer's localScale.z / 200 and the collider size below are both measured against this
        // scale of 100.
        cell.transform.localScale = new Vector3(100, 100, 100);
        var c = cell.AddComponent<Cell>();
        c.color = new Color(0.5f, 0.5f, 0.5f);
        c.mouseOverColor = new Color(1, 1, 0.5f);
        c.walkableColor = new Color(0.3f, 0.8f, 0.3f);
        c.hitableColor = new Color(0.9f, 0.3f, 0.2f);
        c.selectedColor = new Color(0.3f, 0.5f, 1);
        // The tile starts out in its plain colour.
        cell.AddComponent<MeshRenderer>().material = new Material { name = "Tile", color = c.color };
        // One hex tile, 0.5 high at scale 100, standing on its position (local z is up).
        var box = cell.AddComponent<BoxCollider>();
        box.size = new Vector3(0.01732f, 0.015f, 0.005f);
        box.center = new Vector3(0, 0, 0.0025f);
        grid.cell = cell;

        var hit = Child("HitParticles", prefabs);
        hit.AddComponent<ParticleSystem>();
        var explosion = Child("Explosion", prefabs);
        explosion.AddComponent<ParticleSystem>();
        // Both tank templates share the same hit and explosion templates.
        grid.tank = Tank("Tank", prefabs, new Color(0.2f, 0.4f, 0.9f), hit, explosion);
        grid.enemyTank = Tank("EnemyTank", prefabs, new Color(0.8f, 0.2f, 0.2f), hit, explosion);

        var canvas = new GameObject("Canvas");
        // Button returns the onClick event, so each listener is added straight to it; these names
        // are the ones Host.buttons lists.
        Button("EndTurnButton", canvas).AddListener(grid.EndTurn);
        Button("RestartButton", canvas).AddListener(grid.Restart);
        var win = Child("WinPanel", canvas);
        Button("HealthButton", win).AddListener(grid.PlusHealth);
        Button("AccuracyButton", win).AddListener(grid.PlusAccuracy);
        Button("MoveButton", win).AddListener(grid.PlusMove);
        // The lose panel holds only a retry button, which calls the same Restart as RestartButton.
        Button("RetryButton", Child("LosePanel", canvas)).AddListener(grid.Restart);

        // Camera.main finds a camera only by this tag.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraControl>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var music = new GameObject("Music");
        var source = music.AddComponent<AudioSource>();
        // Looping, so once played the music counts as playing for as long as it isn't stopped.
        source.clip = Clip("Music");
        source.loop = true;
        music.AddComponent<PlayMusic>();
    }

    static GameObject Child(string name, GameObject parent) {
        var obj = new GameObject(name);
        obj.transform.parent = parent.transform;
        return obj;
    }

    static UnityEngine.Events.UnityEvent Button(string name, GameObject parent) =>
        Child(name, parent).AddComponent<Button>().onClick;

    // A blank clip of a second.
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    // Children in the order Unit.Start reads them: the health canvas with the health and hit
    // texts, the body, the effects source and the engine source.
    static GameObject Tank(string name, GameObject parent, Color colour, GameObject hit, GameObject explosion) {
        var tank = Child(name, parent);
        var unit = tank.AddComponent<Unit>();
        unit.moveSpeed = 21;
        unit.hitParticles = hit;
        unit.destroyParticles = explosion;
        unit.shootSound = Clip("Shoot");
        unit.hitSound = Clip("Hit");
        unit.explodeSound = Clip("Explode");
        unit.moveSound = Clip("Move");
        var canvas = Child("HealthCanvas", tank);
        canvas.AddComponent<CameraFacingUI>();
        Child("HealthText", canvas).AddComponent<Text>();
        // Starts disabled; Tank in Show quotes the hit text only while it is enabled.
        Child("HitText", canvas).AddComponent<Text>().enabled = false;
        var body = Child("Body", tank);
        var normal = new Material { name = name, color = colour };
        body.AddComponent<MeshRenderer>().material = normal;
        // Both materials have the tank's colour and differ only in name.
        var fade = body.AddComponent<CameraFadeout>();
        fade.normal = normal;
        fade.transparent = new Material { name = name + "Transparent", color = colour };
        body.AddComponent<ParticleSystem>();
        Child("Effects", tank).AddComponent<AudioSource>();
        // Loops the move clip, the same clip object that the Unit holds as moveSound.
        var engine = Child("Engine", tank).AddComponent<AudioSource>();
        engine.clip = unit.moveSound;
        engine.loop = true;
        return tank;
    }
}
