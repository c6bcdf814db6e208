/*
 * Runs a match on a hex map. Start builds the map with one Cell object per hex and places both
 * sides' tanks using the static Stats; a Plus method raises Stats and reloads the scene. Update
 * checks for a win or loss first, then runs one of three phases: the player's turn, the AI's turn
 * through AI.Tick, or the ground shapeshift that follows it. EndTurn hands play to the AI; when
 * Tick reports done, units are reset and trembling cells flip height, then new cells are marked
 * and play returns to the player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Grid : MonoBehaviour {
    public GameObject cell;
    public GameObject tank;
    public GameObject enemyTank;
    /// <summary>
    /// Live units per side; RemoveTank takes units out, and an empty list decides the match.
    /// </summary>
    [HideInInspector] public List<Unit> playerUnits;
    [HideInInspector] public List<Unit> enemyUnits;

    HexGrid grid;
    Cell selectedCell;

    AI ai;
    
    /// <summary>
    /// Phase flags: shapeshiftGround takes precedence over playerTurn in Update, and
    /// shapeshiftInited marks that the shapeshift timers have started.
    /// </summary>
    bool playerTurn = true;
    bool shapeshiftGround = false;
    bool shapeshiftInited = false;
    public float spacing = 2;

    Button endTurnButton;
    Button restartButton;
    GameObject winPanel;
    GameObject losePanel;

    /// <summary>
    /// Links each hex and its Cell both ways. The -90 degree x rotation turns the cell's z axis
    /// upward, so the doubled z scale doubles the height of raised hexes.
    /// </summary>
    public void Generate() {
        grid = new HexGrid(100, 20, 1, 1.1f);
        foreach (var h in grid.hexes) {
            GameObject obj = Instantiate(cell, h.worldPos, Quaternion.Euler(-90, 0, 0));
            obj.transform.parent = transform;
            var c = obj.GetComponent<Cell>();
            c.hex = h;
            c.grid = grid;
            h.cell = c;
            if (h.raised) {
                Vector3 vec = obj.transform.localScale;
                vec.z *= 2;
                obj.transform.localScale = vec;
            }
        }
    }

    /// <summary>
    /// Picks two bases at least minBaseSeparation apart, stopping after 1000 tries. Each unit then
    /// gets a random empty, low hex within max(maxUnitSeparation, unit count) of its base; for
    /// example, 3 units with separation 5 land within 5 steps, and 8 units within 8. After 1000
    /// failed tries the last random hex is used as is.
    /// </summary>
    public void PlaceUnits(int player, int enemy, int minBaseSeparation=10, int maxUnitSeparation=5) {
        int tries = 0;

        var playerBase = grid.RandomHexPos();
        var enemyBase = grid.RandomHexPos();
        while (HexGrid.HexDistance(playerBase, enemyBase) < minBaseSeparation && tries < 1000) {
            enemyBase = grid.RandomHexPos();
            tries++;
        }

        int n = player;
        while (player > 0) {
            var pos = grid.RandomHexPos();
            tries = 0;
            while ((HexGrid.HexDistance(playerBase, pos) > Mathf.Max(maxUnitSeparation, n) ||
                    grid.GetHex(pos).objects.Count > 0 || 
                    grid.GetHex(pos).raised) && tries < 1000) {
                pos = grid.RandomHexPos();
                tries++;
            }
            SpawnTank(pos, true);
            player--;  
        }

        n = enemy;
        while (enemy > 0) {
            var pos = grid.RandomHexPos();
            tries = 0;
            while ((HexGrid.HexDistance(enemyBase, pos) > Mathf.Max(maxUnitSeparation, n) ||
                    grid.GetHex(pos).objects.Count > 0 || 
                    grid.GetHex(pos).raised) && tries < 1000) {
                pos = grid.RandomHexPos();
                tries++;
            }
            SpawnTank(pos, false);
            enemy--;  
        }
    }

    /// <summary>
    /// Places a tank on the hex at its height and registers it in the hex's objects and its side's
    /// list. It copies that side's move, health and accuracy from Stats.
    /// </summary>
    public void SpawnTank(HexGrid.HexPos h, bool player) {
        var hex = grid.GetHex(h);
        var pos = grid.WorldPos(hex.gridPos, hex.raised);
        var obj = Instantiate(player?tank:enemyTank, pos, Quaternion.identity);
        obj.transform.parent = transform;

        var unit = obj.GetComponent<Unit>();
        unit.gameGrid = this;
        unit.grid = grid;
        unit.cell = hex.cell;
        Unit.ModifyTransform(unit.transform, false, false, 0);
        hex.objects.Add(unit);
        if (player) {
            unit.enemy = false;
            unit.moveDistance = Stats.playerMove;
            unit.startHealth = Stats.playerHealth;
            unit.accuracy = Stats.playerAccuracy;
            playerUnits.Add(unit);
        } else {
            unit.enemy = true;
            unit.moveDistance = Stats.enemyMove;
            unit.startHealth = Stats.enemyHealth;
            unit.accuracy = Stats.enemyAccuracy;
            enemyUnits.Add(unit);
        }
    }

    public void RemoveTank(Unit u) {
        if (u.enemy)
            enemyUnits.Remove(u);
        else
            playerUnits.Remove(u);
    }

    /// <summary>
    /// Returns the grid positions of one side's units; Cell.Select asks for the side opposite the
    /// selected unit to find targets.
    /// </summary>
    public HexGrid.HexPos[] UnitCells(bool enemy) {
        var units = enemy?enemyUnits:playerUnits;
        HexGrid.HexPos[] unitCells = new HexGrid.HexPos[units.Count];
        int i = 0;
        foreach (var u in units) {
            unitCells[i++] = u.cell.hex.gridPos;
        }
        return unitCells;
    }

    /// <summary>
    /// The level index is capped at each table's last entry; for example, with three entries and
    /// level 5, entry 2 is used.
    /// </summary>
    void LevelStart() {
        int player = Stats.players[Mathf.Min(Stats.players.Length-1, Stats.level)];
        int enemy = Stats.enemies[Mathf.Min(Stats.enemies.Length-1, Stats.level)];
        PlaceUnits(player, enemy, 10, 5);
    }

    void Start() {
        endTurnButton = GameObject.Find("Canvas/EndTurnButton").GetComponent<Button>();
        restartButton = GameObject.Find("Canvas/RestartButton").GetComponent<Button>();
        winPanel = GameObject.Find("Canvas/WinPanel");
        winPanel.SetActive(false);
        losePanel = GameObject.Find("Canvas/LosePanel");
        losePanel.SetActive(false);

        // The lists must exist before LevelStart, since SpawnTank adds to them.
        playerUnits = new List<Unit>();
        enemyUnits = new List<Unit>();
        ai = new AI();
        Generate();
        LevelStart();
    }

    void UpdatePlayer() {
        var ray = Camera.main.ScreenPointToRay (Input.mousePosition);
        RaycastHit hit;

        Cell ourCell = null;

        // The cell under the mouse is marked for hover this frame; a hit on a non-cell object
        // leaves ourCell null.
        if (Physics.Raycast (ray, out hit)) {
            GameObject objectHit = hit.transform.gameObject;
            ourCell = objectHit.GetComponent<Cell> ();
            if (ourCell != null) {
                ourCell.mouseOver = true;
            }
        }

        // A left click drops the old selection and selects the clicked cell. Player units show
        // only the actions they have left, while enemy units always show both ranges with their
        // own hit chance on each target.
        if (Input.GetMouseButtonDown(0)) {
            if (selectedCell) {
                selectedCell.Deselect();
                selectedCell = null;
            }
            if (ourCell)
            {
                selectedCell = ourCell;
                if (selectedCell.hex.objects.Count > 0) {
                    var u = selectedCell.hex.objects[0];
                    if (!u.enemy) {
                        selectedCell.Select(u.canMove, u.canShoot, shooter: u);
                    } else {
                        selectedCell.Select(true, true, shooter: u);
                    }
                }
            }

        }
        
        // Move or Shoot!
        if (ourCell != null && Input.GetMouseButtonDown(1) && selectedCell != null) {
            // A right click acts with the selected player unit. canMove needs no check here,
            // because walkableOver is set only when Select ran with canMove.
            if (selectedCell.hex.objects.Count > 0) {
                var u = selectedCell.hex.objects[0];
                if (!u.enemy && ourCell.walkableOver && !u.moving) {
                    selectedCell.Deselect();
                    u.MoveTo(ourCell.hex);
                }
                // Shooting needs hitableOver and canShoot, and the target is the first object on
                // the clicked hex.
                if (!u.enemy && ourCell.hitableOver && !u.moving && u.canShoot) {
                    selectedCell.Deselect();
                    var to = ourCell.hex.objects[0];
                    u.Shoot(to);
                }
            }
        }
    }

    /// <summary>
    /// Gives every unit on both sides its move and shot back; called at each turn change.
    /// </summary>
    void ResetUnits() {
        foreach (var u in playerUnits) {
            u.canMove = true;
            u.canShoot = true;
        }

        foreach (var u in enemyUnits) {
            u.canMove = true;
            u.canShoot = true;
        }
    }

    void UpdateAI() {
        bool finished = ai.Tick();

        if (finished) {
            ResetUnits();
            // The ground shapeshift follows the AI's turn; with shapeshiftInited false, its timers
            // start on the next frame.
            shapeshiftGround = true;
            shapeshiftInited = false;
        }
    }

    /// <summary>
    /// Marks up to ten cells for the next shapeshift: five anywhere and five raised, and picks may
    /// repeat. Marked cells jitter until the shapeshift flips them.
    /// </summary>
    void MarkTremble() {
        for (int i = 0; i < 5; i++) {
            var pos = grid.RandomHexPos();
            var h = grid.GetHex(pos);
            h.cell.tremble = true;
        }
        for (int i = 0; i < 5; i++) {
            var pos = grid.RandomHexPos();
            while (!grid.GetHex(pos).raised) {
                pos = grid.RandomHexPos();
            }
            var h = grid.GetHex(pos);
            h.cell.tremble = true;
        }
    }
    
    void UpdateShapeshift() {
        // On the first frame of the phase, every trembling cell starts its two-second animation at
        // the same time.
        if (!shapeshiftInited) {
            foreach (var h in grid.hexes) {
                if (h.cell.tremble) {
                    h.cell.shapeshiftStart = Time.time;
                    h.cell.shapeshifting = true;
                }
            }
            shapeshiftInited = true;
        }

        // The phase ends once no cell is still shapeshifting; each Cell clears its own flag when
        // it finishes.
        bool shapeshiftDone = true;
        foreach (var h in grid.hexes) {
            if (h.cell.shapeshifting) {
                shapeshiftDone = false;
                break;
            }
        }

        if (shapeshiftDone) {
            MarkTremble();
            shapeshiftGround = false;
            playerTurn = true;
            ShowButtons();
        }
    }

    public void EndTurn() {
        // Ignored outside the player's turn. It passes the AI its references each time and clears
        // any selection, so no highlights remain during the AI turn.
        if (playerTurn) {
            ResetUnits();
            playerTurn = false;
            ai.gameGrid = this;
            ai.grid = grid;
            HideButtons();
            if (selectedCell != null) {
                selectedCell.Deselect();
                selectedCell = null;
            }
        }
    }

    public void Restart() {
        // Each pass takes the first unit, so the loop ends only once Remove has shrunk the list.
        while (playerUnits.Count > 0) {
            var u = playerUnits[0];
            u.Remove();
            Destroy(u.gameObject);
        }
        while (enemyUnits.Count > 0) {
            var u = enemyUnits[0];
            u.Remove();
            Destroy(u.gameObject);
        }
        LevelStart();
        // A lost level ends in the enemy turn: the player plays next and the AI starts afresh.
        playerTurn = true;
        ai = new AI();

        // Clears pending tremble marks from the lost level.
        foreach (var h in grid.hexes) {
            h.cell.tremble = false;
        }
        winPanel.SetActive(false);
        losePanel.SetActive(false);
        ShowButtons();
    }

    void ShowButtons() {
        endTurnButton.gameObject.SetActive(true);
        restartButton.gameObject.SetActive(true);
    }

    void HideButtons() {
        endTurnButton.gameObject.SetActive(false);
        restartButton.gameObject.SetActive(false);
    }

    void IncrEnemyStat() {
        // An int Range excludes its upper bound of 3, so exactly one of the three stats rises.
        int x = UnityEngine.Random.Range(0, 3);
        if (x == 0) {
            Stats.enemyAccuracy++;
        }
        if (x == 1) {
            Stats.enemyHealth++;
        }
        if (x == 2) {
            Stats.enemyMove++;
        }
    }

    /// <summary>
    /// Raises a player stat and the level, raises one random enemy stat, and reloads the first
    /// scene; Stats is static, so the new values survive the reload.
    /// </summary>
    public void PlusHealth() {
        Stats.playerHealth++;
        Stats.level++;
        IncrEnemyStat();
        SceneManager.LoadScene(0);
    }

    public void PlusAccuracy() {
        Stats.level++;
        Stats.playerAccuracy++;
        IncrEnemyStat();
        SceneManager.LoadScene(0);
    }

    public void PlusMove() {
        Stats.playerMove++;
        Stats.level++;
        IncrEnemyStat();
        SceneManager.LoadScene(0);
    }

    bool WinCondition() {
        return enemyUnits.Count == 0;
    }

    bool LoseCondition() {
        return playerUnits.Count == 0;
    }


    void Update()
    {
        // Skips the whole frame while the pointer is over UI, so a button click does not also hit
        // a cell; this pauses every phase, the AI included.
        if (EventSystem.current.IsPointerOverGameObject())
            return;

        //player can win even during ai/enemy's turn
        if (WinCondition()) {
            HideButtons();
            winPanel.SetActive(true);
            return;
        }
        // If both sides are empty the win is shown, because it is checked first.
        if (LoseCondition()) {
            HideButtons();
            losePanel.SetActive(true);
            return;
        }

        if (shapeshiftGround)
            UpdateShapeshift();
        else if (playerTurn)
            UpdatePlayer();
        else
            UpdateAI();
    }
}
