/*
 * Builds and owns the block grid, finds matches on it, turns them into removals and bonus blocks,
 * refills empty tiles by gravity and spawning, and runs the turn and end-of-round flow once the
 * board comes to rest. After a swap, UpdateMatches scans the grid. When it finds matches,
 * ActionMatches removes them, then EnqueueAttacks runs once blocks settle, then DropBlocks refills
 * the grid, and UpdateMatches runs again once blocks settle. This repeats until a pass finds no
 * match. That pass takes the round-ended branch, which advances the turn, starts enemy attacks,
 * checks the move or time limit and reshuffles when no move remains. Static flags such as
 * InitialDrop, Wiping, BonusesSpawned, PlayerMatchMade and LoopInProgress carry state between
 * these passes and coroutines. Init must run first because it creates Tiles and BlockGroups, which
 * every other method reads. Darkening overlays are tracked with one static flag per overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CustomUtils;

public partial class Board : MonoSingleton<Board> {

	/// <summary>
	/// Prefab pooled once per grid cell in Init; it must carry a Tile component.
	/// </summary>
	public GameObject tilePrefab;
	public RectTransform tileHolder;
	/// <summary>
	/// Init sets this layout to a fixed column count equal to Settings.Inst.cols.
	/// </summary>
	public GridLayoutGroup tileGrid;
	/// <summary>
	/// Init switches this on while tiles are created and sized, then switches it off again.
	/// </summary>
	public GameObject boardUi;
    public bool useDarkenator;
    /// <summary>
    /// Each entry is keyed by its suit into BlockGroups. Some code also indexes this array directly
    /// by an Element cast to int, so entries are expected in Element order.
    /// </summary>
    public BlockGroup[] blockObjects;
    /// <summary>
    /// Bonus prefabs that ActionMatches hands out: the bomb for a five-tile line, the other two for
    /// T and L shaped crossings.
    /// </summary>
    public GameObject bombBlock, tMatchBlock, lMatchBlock;
    public Animator darkenator, darkenatorFull, darkenatorStage, darkenatorEnviro;
    public float blockMatchCooldown = 0f;
    public float blockInitialSpeed;
    public float blockGravity;
    /// <summary>
    /// Delay step between new blocks spawned in the same column. The nth block in a column waits n
    /// times this value before it falls.
    /// </summary>
    public float blockDropInterval;
    /// <summary>
    /// Divides blockDropInterval once BonusesSpawned is set, so refills during end-of-round bonuses
    /// fall faster. A value of 2 halves every delay.
    /// </summary>
    public float bonusBlockSpeedMultiplier;
    public AnimationCurve[] bounceCurves;
    /// <summary>
    /// When true, EnqueueAttacks holds the refill back until the attack queue is no longer active.
    /// When false, it refills at once.
    /// </summary>
    public bool waitForWispsToDropBlocks;
    public float darkenatorOutDelay;
    public float gachaBlockChance;
    public BoardThemePieces[] boardThemes;
    public bool lanternMatchAround;
    public float bonusWispInterval, bonusWispSpeedMultiplier;

    /// <summary>
    /// Jagged grid indexed [row][col]. Row 0 is the top: new blocks spawn above row 0, and
    /// FindFullTileAbove searches toward lower row indices.
    /// </summary>
    public Tile[][] Tiles { get; private set; }
    /// <summary>
    /// Invoked at the end of every UpdateMatches. CheckMatch subscribes the ClearCurrentMatches of
    /// each tile in a plain match.
    /// </summary>
    public event Action clearMatches;
    /// <summary>
    /// World distance between the first two tiles of row 0, so the grid needs at least two columns.
    /// SpawnNewBlock uses it to place new blocks 1.5 tiles above row 0.
    /// </summary>
    public float TileDistance { get { return (Tiles[0][0].transform.position - Tiles[0][1].transform.position).magnitude; } }
    /// <summary>
    /// Moves left in turn-limited segments. For example, MatchLimit 20 at Game.Turn 1 gives 20, and
    /// at Turn 21 gives 0. Every other segment type reports 0.
    /// </summary>
    public int TurnsLeft { get { 
			switch(Levels.Inst.CurrentSegment.type) {
			case LevelSegment.Type.ScoreAttackMoves:
			case LevelSegment.Type.TargetBlockMoves:
			case LevelSegment.Type.Origami:
				return ((TurnAttackSegment) Levels.Inst.CurrentSegment).MatchLimit - (Game.Turn - 1);
			}
			return 0;
		} }
    /// <summary>
    /// Set by EorBonus when the end-of-round sequence starts. While set, no bonus blocks are
    /// awarded, turns are not counted and the reshuffle on a dead board is skipped.
    /// </summary>
    public bool BonusesSpawned { get; private set; }
    public bool BonusesSpawnFinished { get; private set; }
	private float _timeLeft;
	/// <summary>
	/// Clamped at zero on set, so overshooting the timer, for example by setting -0.3, stores
	/// exactly 0, which the TimeLeft == 0 round-end checks compare against.
	/// </summary>
	public float TimeLeft {
		get { return _timeLeft; }
		set { _timeLeft = Mathf.Max(value, 0f); }
	}
    /// <summary>
    /// Largest match size in the current ActionMatches pass. It is reset to 0 when a pass ends with
    /// no matches.
    /// </summary>
    public static int BiggestMatch { get; private set; }
    /// <summary>
    /// Scratch fields reused between calls: fullTileAbove in DropBlocks and specialTile in
    /// ActionMatches.
    /// </summary>
    private Tile fullTileAbove, specialTile;
    /// <summary>
    /// The two tiles of the player's last swap. CheckSpecialTile places a bonus block on whichever
    /// of them lies in the match while Game.UserSelection is set.
    /// </summary>
    public static Tile TileSwapped1 { get; set; }
    public static Tile TileSwapped2 { get; set; }
    /// <summary>
    /// Temporary holder so SwapBlocks can exchange two blocks.
    /// </summary>
    private Block blockCache;
    /// <summary>
    /// Filled from blockObjects in Init. Add throws if two groups share a suit.
    /// </summary>
    public static Dictionary<Element, BlockGroup> BlockGroups { get; private set; }
    /// <summary>
    /// Chosen per match in ActionMatches and read by CheckSpecialTile, so it must be assigned
    /// before that lookup runs.
    /// </summary>
    private GameObject bonusBlock;
    private Match newMatch;
    /// <summary>
    /// Last trap blocker examined by IsTrapBlocked.
    /// </summary>
    private TrapBlocker tb;

    /// <summary>
    /// One flag per overlay that SetDarken drives. A request for the state already held is ignored.
    /// </summary>
    public static bool FullDarkened { get; private set; }
    public static bool DarkOn { get; private set; }
    public static bool DarkHalf { get; private set; }
    public static bool StageDarkened { get; private set; }
    public static bool EnviroDarkened { get; private set; }

    public static Dictionary<string, LevelSpecifiedBlocks> BlockSetupLookup { get; set; }

    /// <summary>
    /// Holds the pending wait-then-drop coroutine from EnqueueAttacks when waitForWispsToDropBlocks
    /// is set.
    /// </summary>
    public static IEnumerator DropBlocksCheck { get; private set; }
    /// <summary>
    /// Set by DropBlocks and WipeCoroutine. While true, ActionMatches does nothing and a pass with
    /// no match is not reverted. UpdateMatches clears it 0.5 seconds later.
    /// </summary>
    public static bool InitialDrop { get; private set; }
    /// <summary>
    /// When set, the next DropBlocks destroys every Block whose tile points at a different block,
    /// then clears the flag.
    /// </summary>
    public static bool checkForDeadBlocks;

    /// <summary>
    /// Time of the last "Match_Pre" play. ActionMatches uses it to reset the "Match" sound
    /// selection after a quiet gap.
    /// </summary>
    private float matchSoundLastPlayTime;
    /// <summary>
    /// Callback stored by the latest SetDarken call and run by DarkenFinish.
    /// </summary>
    private Action onDarkenToggle;

    //Polish.
    public static int ComboScore { get; set; }
    /// <summary>
    /// True while a chain of match passes runs after a player move. It is set at the start of
    /// UpdateMatches (except during an initial drop) and cleared when a pass ends with no match or
    /// is reverted.
    /// </summary>
    public static bool LoopInProgress { get; set; }
    /// <summary>
    /// Marks that the current chain came from a player move. It gates turn increments and the enemy
    /// turn, and is cleared when the chain ends.
    /// </summary>
    public static bool PlayerMatchMade {get;set;}
    /// <summary>
    /// Makes the next round-ended pass skip the enemy turn and turn counting, then clears itself
    /// there.
    /// </summary>
    public static bool DisregardScoringForDrop { get; set; }
    public static bool Wiping { get; private set; } //Something weird where it was aready False when set back to false in internal function
    public static List<Block> Lanterns { get; set; }
    /// <summary>
    /// Per-element streak of consecutive player-move passes that matched that element, used as an
    /// index into Game.Inst.sameElementMatchMultipliers.
    /// </summary>
    public static Dictionary<Element, int> sameElementMatches { get; set; }
    /// <summary>
    /// Limits SpawnRandomCloud to one cloud until UpdateMatches resets the flag at the end of an
    /// enemy-turn pass.
    /// </summary>
    public static bool CloudSpawned { get; set; }


	#region standard
	/// <summary>
	/// Must run before any other board method. It loads block sets, indexes blockObjects by suit
	/// into BlockGroups, and builds the row by column tile grid.
	/// </summary>
	public void Init() {
        BlockSetupLookup = RemoteOTA.Inst.GetBlockSets();
        BlockGroups = new Dictionary<Element, BlockGroup>();
        blockObjects.ForEach(g => { BlockGroups.Add(g.suit, g); });
        LoopInProgress = false;
		boardUi.SetActive(true);
		// Square tiles sized to fill the holder width. For example, a width of 700 with 7 columns
		// gives 100 per side.
		float tileSize = tileHolder.rect.width / Settings.Inst.cols;
        Tiles = new Tile[Settings.Inst.rows][];
        // Tiles are created row by row, so the grid's fixed column count lays each one out at its
        // own row and column.
        for(int i = 0; i < Tiles.Length; i++) {
            Tiles[i] = new Tile[Settings.Inst.cols];
            for(int j = 0; j < Tiles[i].Length; j++) {
                Tile tile = Pooling.Instantiate(tilePrefab, tileHolder).GetComponent<Tile>();
                tile.RT.sizeDelta = new Vector2(tileSize, tileSize);
                tile.row = i;
                tile.col = j;
                tile.name = "Tile_" + i + "_" + j;
                Tiles[i][j] = tile;
            }
        }
        tileGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        tileGrid.constraintCount = Settings.Inst.cols;
        boardUi.SetActive(false);
    }
    /// <summary>
    /// Places a stone blocker on every stoneTiles position and links block and tile both ways. It
    /// also resets both bonus flags, ready for a new level.
    /// </summary>
    public void SpawnBlockers() {
        foreach (GridPos stone in Levels.Inst.CurrentLevel.levelBlockers.stoneTiles) {
            Tile tile = Tiles.GetItem(stone);
            // Uses the segment's own blockerTile prefab when one is assigned, otherwise
            // Game.Inst.stoneBlock. The new block is placed at the tile's position.
            RectTransform stoneRT = (RectTransform) Pooling.Instantiate((Levels.Inst.CurrentSegment.blockerTile ? Levels.Inst.CurrentSegment.blockerTile : Game.Inst.stoneBlock), UI.Inst.blockHolder, tile.RT.position).transform;
            stoneRT.localScale = tile.RT.localScale;
            tile.CurrentBlock = stoneRT.GetComponent<Block>();
            tile.CurrentBlock.CurrentTile = tile;
        }
        BonusesSpawned = false;
        BonusesSpawnFinished = false;
    }
    /// <summary>
    /// Places the level's traps. Urns, brambles, swamps, navigation blocks, lanterns and clouds go
    /// in at once. Freeze, grass and chains wait until blocks have settled, because they bind to
    /// blocks that must already sit on their tiles.
    /// </summary>
    public void SpawnInitialTraps() {
        // Egg swaps run only when the special event code equals the value checked here and the
        // level defines egg positions.
        if (SpecialEvent.EventCode == "EST" && Levels.Inst.CurrentLevel.levelBlocks != null && Levels.Inst.CurrentLevel.levelBlocks.eggBlocks != null) {
            foreach(GridPos eggGridPos in Levels.Inst.CurrentLevel.levelBlocks.eggBlocks) {
                Tile eggBlockTile = Tiles.GetItem(eggGridPos);
                    // A tile is swapped only if it has a block and that block's element group has
                    // an egg prefab.
                    if(eggBlockTile.CurrentBlock && blockObjects[(int) eggBlockTile.CurrentBlock.element].egg) {
                        // The block is replaced when the egg at this position is not yet
                        // collected. Fire blocks are replaced whether collected or not.
                        if(!EasterHunt.S_IsEggCollected(new GridPos(eggBlockTile.row, eggBlockTile.col)) || eggBlockTile.CurrentBlock.element == Element.Fire) {
                            eggBlockTile.CurrentBlock = Pooling.Swap(eggBlockTile.CurrentBlock.gameObject, blockObjects[(int) eggBlockTile.CurrentBlock.element].egg).GetComponent<Block>();
                            eggBlockTile.CurrentBlock.CurrentTile = eggBlockTile;
                            // The new block is linked back to its tile and given its grid position
                            // as InitPos.
                            eggBlockTile.CurrentBlock.InitPos = new GridPos(eggBlockTile.row, eggBlockTile.col);
                        }
                    }
                }
        }
        if (Levels.Inst.CurrentLevel.levelBlockers.urnTiles != null)
            foreach (TrapSpec urn in Levels.Inst.CurrentLevel.levelBlockers.urnTiles)
                Traps.Inst.SpawnUrn(Tiles.GetItem(urn.pos), urn.health);
        if (Levels.Inst.CurrentLevel.levelBlockers.brambleTiles != null)
            foreach (GridPos bramble in Levels.Inst.CurrentLevel.levelBlockers.brambleTiles)
                Traps.Inst.SpawnBramble(Tiles.GetItem(bramble));
        if (Levels.Inst.CurrentLevel.levelBlockers.swampTiles != null)
            foreach (GridPos swamp in Levels.Inst.CurrentLevel.levelBlockers.swampTiles)
                Traps.Inst.SpawnSwamp(Tiles.GetItem(swamp));
        if (Levels.Inst.CurrentLevel.levelBlockers.navigationTiles != null)
            foreach (GridPos navigation in Levels.Inst.CurrentLevel.levelBlockers.navigationTiles)
                Traps.Inst.SpawnNavigationBlock(Tiles.GetItem(navigation));
        if (Levels.Inst.CurrentLevel.levelBlockers.lanternTiles != null)
            foreach (GridPos lantern in Levels.Inst.CurrentLevel.levelBlockers.lanternTiles)
                Traps.Inst.SpawnLantern(Tiles.GetItem(lantern));
        if (Levels.Inst.CurrentLevel.levelBlockers.cloudTiles != null)
            foreach (GridPos cloud in Levels.Inst.CurrentLevel.levelBlockers.cloudTiles)
                Traps.Inst.SpawnCloud(Tiles.GetItem(cloud));

        // Runs once Game.BlocksSettled becomes true.
        StartCoroutine(EdUtils.WaitForCondition(() => Game.BlocksSettled, () => {
            if (Levels.Inst.CurrentLevel.levelBlockers.frozenTiles != null)
                foreach (TrapSpec frozen in Levels.Inst.CurrentLevel.levelBlockers.frozenTiles)
                    Traps.Inst.SpawnFreeze(Tiles.GetItem(frozen.pos), frozen.health);
            if (Levels.Inst.CurrentLevel.levelBlockers.grassTiles != null)
                foreach (TrapSpec grass in Levels.Inst.CurrentLevel.levelBlockers.grassTiles)
                    Traps.Inst.SpawnGrass(Tiles.GetItem(grass.pos), grass.health);
            if (Levels.Inst.CurrentLevel.levelBlockers.chainRows != null)
                foreach (int chainRow in Levels.Inst.CurrentLevel.levelBlockers.chainRows)
                    Traps.Inst.SpawnChain(Direction.Horizontal, chainRow);
            if (Levels.Inst.CurrentLevel.levelBlockers.chainCols != null)
                foreach (int chainCol in Levels.Inst.CurrentLevel.levelBlockers.chainCols)
                    Traps.Inst.SpawnChain(Direction.Vertical, chainCol);
        }));
    }
    /// <summary>
    /// Precondition: t.CurrentBlock is not null, which the scan loops check first. Chain, urn and
    /// frozen blockers always stop a tile from joining a run. Grass stops it only while its health
    /// is above 1.
    /// </summary>
    private bool IsTrapBlocked(Tile t) {
        tb = t.CurrentBlock.CurrentTrapBlocker;
        return tb && (tb.type == TrapBlocker.Type.Chain || tb.type == TrapBlocker.Type.Urn || tb.type == TrapBlocker.Type.Frozen || (tb.type == TrapBlocker.Type.Grass && tb.Health > 1));
    }

    /// <summary>
    /// Finds every run of matching blocks and decides what happens next. With matches it hands off
    /// to ActionMatches. With none it either reverts the player's swap or closes the turn: turn
    /// count, enemy turn, limit checks and reshuffle.
    /// </summary>
    public void UpdateMatches(bool delayOverride = false) {
        if (Game.Inst.EndOfRound) return;
        if (!InitialDrop) LoopInProgress = true;
        Game.InitialAttack = false;
        // The list is reused across passes. CheckMatch appends plain matches to it during the
        // scans below.
        if (currentMatches == null) currentMatches = new List<Match>();
        else currentMatches.Clear();
        // Run length of the current row or column scan. It resets to 2 instead of 1 when a
        // wildcard ends one run, because that wildcard also starts the next run.
        int tilesInARow; //Tiles of same color in a row
        for(int i = 0; i < Settings.Inst.rows; i++) {
            tilesInARow = 1;
            for(int j = 1; j < Settings.Inst.cols; j++) {
                // If this tile or either of the previous two has no block, the comparison is
                // skipped and the run count is left unchanged.
                if (!Tiles[i][j].CurrentBlock || !Tiles[i][j - 1].CurrentBlock || (j > 1 && !Tiles[i][j - 2].CurrentBlock)) {
                    continue;
                }
                // The pair extends the run when the elements are equal, when this block is Any,
                // when the first block of the row is Any, or when the previous block is Any and
                // the one before it equals this one. For example, Fire, Any, Fire continues a run,
                // while Fire, Any, Water breaks it after the Any.
                if(Tiles[i][j].CurrentBlock.element == Tiles[i][j - 1].CurrentBlock.element || (Tiles[i][j - 1].CurrentBlock.element == Element.Any && j == 1) || 
                    (Tiles[i][j].CurrentBlock.element == Element.Any || (Tiles[i][j - 1].CurrentBlock.element == Element.Any && Tiles[i][j - 2].CurrentBlock.element == Tiles[i][j].CurrentBlock.element))) {
                    if (!IsTrapBlocked(Tiles[i][j]) && !IsTrapBlocked(Tiles[i][j - 1])) {
                        tilesInARow++;
                        continue;
                    }
                }
                // The run ended at column j - 1. CheckMatch records it only if it is long enough.
                CheckMatch(i, j - 1, tilesInARow, Direction.Horizontal);
                // For example, Fire, Any, Water: the break at Water records Fire, Any, then
                // restarts the count at 2 so that Any, Water can grow into a new run.
                tilesInARow = (Tiles[i][j - 1].CurrentBlock.element == Element.Any ? 2 : 1);
                // A chained tile cannot start a run, so the scan jumps past it.
                if (Tiles[i][j].CurrentBlock.CurrentTrapBlocker && Tiles[i][j].CurrentBlock.CurrentTrapBlocker.type == TrapBlocker.Type.Chain) j++;
            }
            // Closes the run that reaches the last column.
            CheckMatch(i, Settings.Inst.cols - 1, tilesInARow, Direction.Horizontal);
        }
        // Any two special blocks side by side form a size-2 match, whatever minTilesForMatch is
        // set to.
        for(int i = 0; i < Settings.Inst.rows; i++) {
            for(int j = 1; j < Settings.Inst.cols; j++) {
                if (!Tiles[i][j].CurrentBlock || !Tiles[i][j - 1].CurrentBlock) continue;
                if (Tiles[i][j - 1].CurrentBlock.IsSpecial && Tiles[i][j].CurrentBlock.IsSpecial) {
                    List<Tile> tilesMatched = new List<Tile>();
                    tilesMatched.Add(Tiles[i][j - 1]);
                    tilesMatched.Add(Tiles[i][j]);
                    currentMatches.Add(new Match(Direction.Horizontal, tilesMatched, 2));
                }
            }
        }
        // Same scan as the row pass, down each column, with rows and columns swapped.
        for(int j = 0; j < Settings.Inst.cols; j++) {
            tilesInARow = 1;
            for(int i = 1; i < Settings.Inst.rows; i++) {
                if (!Tiles[i][j].CurrentBlock || !Tiles[i - 1][j].CurrentBlock || (i > 1 && !Tiles[i - 2][j].CurrentBlock)) {
                    continue;
                }
                if (Tiles[i][j].CurrentBlock.element == Tiles[i - 1][j].CurrentBlock.element || (Tiles[i - 1][j].CurrentBlock.element == Element.Any && i == 1) || 
                    (Tiles[i][j].CurrentBlock.element == Element.Any || (Tiles[i - 1][j].CurrentBlock.element == Element.Any && Tiles[i - 2][j].CurrentBlock.element == Tiles[i][j].CurrentBlock.element))) {
                    if (!IsTrapBlocked(Tiles[i][j]) && !IsTrapBlocked(Tiles[i - 1][j])) {
                        tilesInARow++;
                        continue;
                    }
                }
                CheckMatch(i - 1, j, tilesInARow, Direction.Vertical);
                tilesInARow = (Tiles[i - 1][j].CurrentBlock.element == Element.Any ? 2 : 1);
                if (Tiles[i][j].CurrentBlock.CurrentTrapBlocker && Tiles[i][j].CurrentBlock.CurrentTrapBlocker.type == TrapBlocker.Type.Chain) i++;
            }
            CheckMatch(Settings.Inst.rows - 1, j, tilesInARow, Direction.Vertical);
        }
        // Vertical counterpart of the adjacent special-block pairs.
        for(int j = 0; j < Settings.Inst.cols; j++) {
            for(int i = 1; i < Settings.Inst.rows; i++) {
                if (!Tiles[i][j].CurrentBlock || !Tiles[i - 1][j].CurrentBlock) continue;
                if (Tiles[i - 1][j].CurrentBlock.IsSpecial && Tiles[i][j].CurrentBlock.IsSpecial) {
                    List<Tile> tilesMatched = new List<Tile>();
                    tilesMatched.Add(Tiles[i - 1][j]);
                    tilesMatched.Add(Tiles[i][j]);
                    currentMatches.Add(new Match(Direction.Vertical, tilesMatched, 2));
                }
            }
        }
        //Strip out crazily wrong matches (wisp destroyed early?)
        for(int i = currentMatches.Count - 1; i >= 0; i--) {
            // A match is kept if at least one of its tiles holds a block with no trap blocker or
            // only a lantern. Matches whose blocks are all trapped or missing are dropped.
            for(int j = 0; j < currentMatches[i].tiles.Count; j++) {
                if (currentMatches[i].tiles[j].CurrentBlock && (!currentMatches[i].tiles[j].CurrentBlock.CurrentTrapBlocker || currentMatches[i].tiles[j].CurrentBlock.CurrentTrapBlocker.type == TrapBlocker.Type.Lantern))
                    break;
                else if (j == currentMatches[i].tiles.Count - 1) {
                    currentMatches.RemoveAt(i);
                    break;
                }
            }
        }
        // The per-tile match lists were only needed to find crossings during this scan, so they
        // are cleared before the next pass.
        for(int j = 0; j < Settings.Inst.cols; j++) {
            for(int i = 0; i < Settings.Inst.rows; i++) {
                Tiles[i][j].CurrentMatches = null;
            }
        }

        #region Match History
        // Streaks update only on the first pass after a player move, before Game.MatchMade is set.
        // Elements not matched in this pass lose their streak.
        if (!Game.MatchMade && currentMatches.Count > 0) {
            if (sameElementMatches == null) sameElementMatches = new Dictionary<Element, int>();
            Element[] keys = sameElementMatches.Keys.ToArray();
            for(int i = keys.Length - 1; i >= 0; i--) {
                bool found = false;
                foreach(Match m in currentMatches)
                    if(m.suit == keys[i])
                        found = true;
                if (!found)
                    sameElementMatches.Remove(keys[i]);
            }
            // A newly matched element starts at 0. An element matched again goes up by 1, capped
            // at the last multiplier index. Two Fire matches in one pass count twice, for example
            // 0 then 1.
            foreach(Match m in currentMatches) {
                if(m.suit != Element.Any) {
                    if (sameElementMatches.ContainsKey(m.suit)) {
                        sameElementMatches[m.suit] = Mathf.Min(sameElementMatches[m.suit] + 1, Game.Inst.sameElementMatchMultipliers.Length - 1);
                    } else {
                        sameElementMatches.Add(m.suit, 0);
                    }
                }
            }
        }
        #endregion Match History

        //Revert if player swap caused no valid match
        if ((currentMatches.Count == 0 || !CheckTutorialElementMatched()) &&
            !InitialDrop && !BonusesSpawned && !Game.MatchMade && !Game.Inst.allowCheating && !Controls.SwordPowerUp && !Controls.BombPowerUp && !Boosts.Inst.TurnAfterBoost) {
            // A pass with no match, or without the element the tutorial asks for, undoes the swap
            // unless this is an initial drop, the bonus phase, a cascade after a match, a cheat
            // mode or a power-up or boost turn.
            Game.Inst.RevertSelection();
            Game.ReadyForMatchCheck = true;
            PlayerMatchMade = false;
            LoopInProgress = false;
        }
        else if (currentMatches.Count == 0) { //Round ended
            // The chain of cascades is over: the combo popup is checked with the accumulated
            // score, and the score is reset.
            LoopInProgress = false;
            UI.Inst.CheckComboPopup(ComboScore);
            ComboScore = 0;

            if (Game.Inst.EndOfRound) {
                StartCoroutine(EorBonus());
            }
            else if (DisregardScoringForDrop || (!Game.InitialAttack && Wiping)) {
                Game.Inst.SelectionReady();
                DisregardScoringForDrop = false;
                if (!Wiping && PlayerMatchMade) {
                    Game.Turn++;
                }

                if (Boosts.Inst.TurnAfterSwordBoost) {
                    Boosts.Inst.TurnAfterSwordBoost = false;
                    // Assigns the property to itself, which runs its setter again with the same
                    // count.
                    SaveData.Swords = SaveData.Swords;
                }
                PlayerMatchMade = false;
            }
            else { //Enemy turn 
                if (Boosts.Inst.SwordUsedThisTurn) Boosts.Inst.SwordUsedThisTurn = false;
                // Outside combat, any player match that was not a sword move counts as a turn.
                if (Levels.Inst.CurrentSegment.type != LevelSegment.Type.Combat && !BonusesSpawned && !Controls.SwordPowerUp && PlayerMatchMade) { //Increment turn
                    Game.Turn++;
                }
                else if (AttackQueue.EnemyTurn) {
                    if (!BonusesSpawned) {
                        Game.Turn++;
                    }
                    if (Game.TurnsTilTrap > 1) Game.TurnsTilTrap--;
                    else if (Game.TurnsTilTrap == 1) {
                        Game.TurnsTilTrap = Enemy.TurnsBetweenTrap;
                    }
                    Game.Inst.TurnComplete();
                    //Reset Attack
                    if (Enemy.TurnsTilDamageMultiplerReset > 0) {
                        // The enemy's damage multiplier lasts a set number of enemy turns. When
                        // the count reaches 0 it returns to 1.
                        Enemy.TurnsTilDamageMultiplerReset--;
                        if (Enemy.TurnsTilDamageMultiplerReset == 0) {
                            Enemy.DamageMultiplier = 1f;
                            UI.Inst.enemyStatusAnim.SetTrigger("Up_Off");
                        }
                    }
                }
                // With the sword power-up active, the attack phase below is skipped entirely.
                if (Controls.SwordPowerUp) {
                    //Do nothing, pause the game
                }
                else {
                    if (Game.Inst.attackMode == AttackMode.ConsolidatedAttack) {
                        AttackQueue.Inst.EnqueueAttack(new ConsolidatedAttack());
                    }
                    else if (Game.Inst.attackMode == AttackMode.SeparatedWispAttacks && Levels.Inst.CurrentSegment.type == LevelSegment.Type.Combat) {
                        // Any fractional pending damage above zero is raised to at least 1.
                        if (UI.Inst.playerAbilityBar.PendingDamage > 0) {
                            UI.Inst.playerAbilityBar.PendingDamage = Mathf.Max(UI.Inst.playerAbilityBar.PendingDamage, 1);
                        }
                        if (UI.Inst.enemyAbilityBar.PendingDamage > 0) {
                            UI.Inst.enemyAbilityBar.PendingDamage = Mathf.Max(UI.Inst.enemyAbilityBar.PendingDamage, 1);
                        }
                        if (UI.Inst.playerAbilityBar.ReadyAttack || UI.Inst.enemyAbilityBar.ReadyAttack) {
                            if (AttackQueue.EnemyTurn) Game.Inst.EnemyAttack();
                            else AttackQueue.Inst.EnqueueAttack(new CharacterAttack(UI.Inst.playerAbilityBar));
                        }
                        // Only the side whose turn it is heals, using its pending heal-match
                        // count.
                        if(Enemy.PendingHealMatches > 0 && AttackQueue.EnemyTurn) {
                            StartCoroutine(Enemy.Inst.Heal(Enemy.PendingHealMatches));
                        } else if(Player.PendingHealMatches > 0 && !AttackQueue.EnemyTurn) {
                            StartCoroutine(Player.Inst.Heal(Player.PendingHealMatches));
                        }
                    }
                    #region Enemy Turn
                    // A combat player match hands the turn over. If it was the enemy's turn and
                    // the player is not stunned, control returns to the player. Otherwise the
                    // enemy attacks, or a stunned player loses one stun turn.
                    if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Combat && PlayerMatchMade) {
                        if (AttackQueue.EnemyTurn && Player.StunnedTurnsLeft == 0) {
                            AttackQueue.EnemyTurn = false;
                            if (NUF.Inst.TutorialFinished)
                                SetDarken(DarkenatorType.Board, false);
                            Game.Inst.SelectionReady();

                            if (Player.TurnsTilDamageMultiplerReset > 0) {
                                Player.TurnsTilDamageMultiplerReset--;
                                if (Player.TurnsTilDamageMultiplerReset == 0) {
                                    Player.DamageMultiplier = 1f;
                                    UI.Inst.playerStatusAnim.SetTrigger("Up_Off");
                                }
                            }
                        }
                        else {
                            if (Player.StunnedTurnsLeft > 0) {
                                Player.StunnedTurnsLeft--;
                                // When the last stun turn ends and the enemy ability is a stun,
                                // its effect object is removed after 0.5 seconds.
                                if (Player.StunnedTurnsLeft == 0 && Abilities.AbilityLookup[Enemy.Character.abilityCode] is StunAbility) {
                                    Game.Inst.StartCoroutine(EdUtils.Delay(0.5f, () => {
                                        Pooling.Destroy(((StunAbility)Abilities.CurrentAbility).stunEffectInstance.gameObject);
                                    }));
                                    Player.Character.characterAnim.SetFloat("Health", Player.HealthPct);
                                }
                            }
                            // The trap attack is queued on the last turn of the countdown, before
                            // the countdown restarts on the enemy's turn.
                            if (Game.TurnsTilTrap == 1)
                                AttackQueue.Inst.EnqueueAttack(new TrapAttack());

                            if(!Game.InitialAttack && !Enemy.SpecialAttacking)
                                SetDarken(DarkenatorType.Board, true);
                            if (NUF.Inst.ContinueNufBeforeAttack) {
                                NUF.Inst.DontUndarkenOnContinue = true;
                                NUF.Inst.ContinueNufBeforeAttack = false;
                                NUF.Inst.ContinueTutorial();
                                NUF.Inst.WaitForAttackWarning = true;
                            }
                            // Attack choice order: continue a multi-stage special attack, fire a
                            // special attack when the ability bar is full, otherwise a normal
                            // attack.
                            if (Enemy.MultiStageSpecialAttacking) {
                                AttackQueue.Inst.EnqueueAttack(new ContinueMultiSpecialAttack());
                            }
                            else if (UI.Inst.enemyAbilityBar.NormalisedValue == 1f) {
                                AttackQueue.Inst.EnqueueAttack(new EnemySpecialAttack());
                            }
                            else {
                                AttackQueue.Inst.EnqueueAttack(new EnemyAttack());
                            }
                        }
                    #endregion
                    }
                    else if (Levels.Inst.CurrentSegment is TurnAttackSegment) { //Match attack move limit
                        // Turn-limited segments show the remaining moves. The "Red" trigger fires
                        // at exactly one move left, and "NumChange" fires after the first turn.
                        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.LimitLeft, TurnsLeft.ToString());
                        if (TurnsLeft == 1) {
                            UI.Inst.limitLeftAnims[(int) Levels.Inst.CurrentSegment.type].SetTrigger("Red");
                        } else if (Game.Turn > 1) {
                            UI.Inst.limitLeftAnims[(int) Levels.Inst.CurrentSegment.type].SetTrigger("NumChange");
                        }
                        Game.ReadyForMatchCheck = true;
                    }
                    // Each enemy-turn pass may grow one cloud next to an existing cloud, unless a
                    // cloud was destroyed this turn. Both cloud flags are then reset.
                    if (Traps.Inst.Clouds != null && Traps.Inst.Clouds.Count > 0 && !InitialDrop && !BonusesSpawned && !Traps.CloudDestroyed)
                        SpawnRandomCloud();
                    Traps.CloudDestroyed = CloudSpawned = false;
                }
                // The selection lock is released only when no player match is pending and no enemy
                // attack is queued.
                if(!PlayerMatchMade && !AttackQueue.PendingEnemyAttack) {
                    Game.SelectionLocked = false;
                }
                Boosts.Inst.TurnAfterBoost = false;
                BiggestMatch = 0;
                if (Game.Inst.attackMode == AttackMode.SeparatedWispAttacks) {
                    Game.ReadyForMatchCheck = true;
                }

                // The move limit is reached when MatchLimit <= Turn - 1. For example, limit 20 at
                // Turn 21, which TurnsLeft shows as 0. Time attack ends at TimeLeft 0 once Turn is
                // above 2.
                if (!BonusesSpawned &&
                    ((Levels.Inst.CurrentSegment is TurnAttackSegment && ((TurnAttackSegment) Levels.Inst.CurrentSegment).MatchLimit <= Game.Turn - 1) ||
                    (Levels.Inst.CurrentSegment.type == LevelSegment.Type.TimeAttack && TimeLeft == 0 && Game.Turn > 2))) { //Round End

                    // CheckEndConditions runs once no wisp is active for 3 frames in a row.
                    StartCoroutine(EdUtils.WaitForConditionForFrames(() => Effects.Inst.AllActiveWisps.Count == 0, 3, CheckEndConditions));
                    Game.Inst.HideHint();

                    UI.Inst.limitLeftAnims[(int) Levels.Inst.CurrentSegment.type].SetBool("Red", false);
                }
                else if(!(Levels.Inst.CurrentSegment is CombatSegment) || Controls.SwordPowerUp) {
                    Game.Inst.SelectionReady();
                }
            }
            if (PlayerMatchMade && Boosts.Inst.TurnAfterSwordBoost) {
                Boosts.Inst.TurnAfterSwordBoost = false;
                SaveData.Swords = SaveData.Swords;
            }
            PlayerMatchMade = false;

            // A board with no possible move left is re-dealt, keeping trapped blocks, except
            // during the bonus phase.
            Simulator.Inst.UpdatePossibleMatches();
            if (Simulator.Inst.possibleMatches.Count == 0 && !BonusesSpawned)
                Wipe(false, true);
        }
        else if (delayOverride) {
            ActionMatches();
        } else {
            // Matches are removed only after current block movement has stopped.
            StartCoroutine(EdUtils.WaitForCondition(() => Game.BlocksSettled, ActionMatches));
        }
        if (clearMatches != null) clearMatches.Invoke();
        // The initial-drop flag is kept for half a second, so passes started during that time are
        // still treated as part of the initial drop.
        if (InitialDrop) StartCoroutine(EdUtils.Delay(0.5f, () => { InitialDrop = false; }));
    }

    /// <summary>
    /// Turns the matches from this pass into removals. It picks a bonus block and the tile that
    /// will receive it for each match, tells each block its place in the match, then waits for
    /// blocks to settle before queuing attacks and refilling.
    /// </summary>
    private void ActionMatches() {
        if (InitialDrop) return;
        Simulator.Inst.HasMatches();
        if (currentMatches.Count > 0) {
            // After a gap longer than matchSoundResetTime, the "Match" audio item's _lastChosen is
            // set to -1 before the sound plays.
            if (AudioParameters.Inst.matchSoundResetTime < Time.time - matchSoundLastPlayTime)
                AudioController.GetAudioItem("Match")._lastChosen = -1;
            AudioController.Play("Match_Pre");
            matchSoundLastPlayTime = Time.time;
        }
        BiggestMatch = 0;
        for (int i = 0; i < currentMatches.Count; i++) {
            Match match = currentMatches[i];
            BiggestMatch = Mathf.Max(BiggestMatch, match.size);
            // Gacha matches add a note and never earn a bonus block.
            if (match.suit == Element.Gacha) {
                SaveData.Notes++;
            }
            else if (!BonusesSpawned && !Game.Inst.disableFurtherBonusBlocks) {
                // Bonus priority: T shape, then L shape, then a line of 5 (bomb), then a line of 4
                // (the suit's directional block). Each needs the story level that unlocks it. Any
                // other match gets none.
                if (match.specialType == Match.SpecialType.TMatch && SaveData.StoryLevel >= NUF.Inst.matchTStoryLevel) {
                    bonusBlock = tMatchBlock;
                }
                else if (match.specialType == Match.SpecialType.LMatch && SaveData.StoryLevel >= NUF.Inst.matchLStoryLevel) {
                    bonusBlock = lMatchBlock;
                }
                else if (match.size == 5 && SaveData.StoryLevel >= NUF.Inst.match5StoryLevel) {
                    bonusBlock = bombBlock;
                    AudioController.Play("Match5");
                }
                else if (match.size == 4 && SaveData.StoryLevel >= NUF.Inst.match4StoryLevel && BlockGroups.ContainsKey(match.suit)) {
                    bonusBlock = BlockGroups[match.suit].directional;
                    AudioController.Play("Match4");
                }
                else bonusBlock = null;
            }
            else bonusBlock = null;

            // The bonus goes to the first tile that CheckSpecialTile accepts. When none is
            // accepted, it goes to the match's backupSpecialTileSpawn.
            bool specialTileFound = false;
            for (int j = 0; j < match.tiles.Count; j++) {
                specialTile = CheckSpecialTile(match.tiles[j], match);
                if (specialTile) {
                    specialTile.CurrentBlock.SpawnOnRemove = bonusBlock;
                    specialTile.CurrentBlock.MatchDir = match.direction;
                    specialTileFound = true;
                    break;
                }
            }
            if (bonusBlock && !specialTileFound)
                match.backupSpecialTileSpawn.CurrentBlock.SpawnOnRemove = bonusBlock;

            for (int j = 0; j < match.tiles.Count; j++) {
                Tile t = match.tiles[j];
                if (t.CurrentBlock) {
                    // Position from 0 to 1 along the match. For example, a three-tile match gives
                    // 0, 0.5 and 1.
                    t.CurrentBlock.PositionInMatch = (float) j / (match.tiles.Count - 1);
                    t.CurrentBlock.CurrentMatchSize = match.tiles.Count;
                    t.CurrentBlock.Match(t, MatchEffect.Regular, false, false);
                }
            }

            //Two combining special blocks clear every matchable special block
            if (match.tiles[0].CurrentBlock && match.tiles[1].CurrentBlock && match.tiles.Count == 2) {
                // The check runs after Match was called on both tiles, so it fires only if both
                // tiles still hold a block and both are a bomb, L or T block.
                BlockType first = match.tiles[0].CurrentBlock.type;
                BlockType second = match.tiles[1].CurrentBlock.type;
                if ((first == BlockType.Bomb || first == BlockType.MatchL || first == BlockType.MatchT) &&
                    (second == BlockType.Bomb || second == BlockType.MatchL || second == BlockType.MatchT)) {
                    for (int r = 0; r < Settings.Inst.rows; r++) {
                        for (int c = 0; c < Settings.Inst.cols; c++) {
                            Tile t = Tiles[r][c];
                            if (t.CurrentBlock && t.IsSpecialBlockMatchable)
                                t.CurrentBlock.Match(t, MatchEffect.Regular, false, true);
                        }
                    }
                }
            }
        }
        // Setting MatchMade keeps later passes in this chain from reverting or updating element
        // streaks.
        Game.UserSelection = false;
        Game.MatchMade = true;
        StartCoroutine(EdUtils.WaitForCondition(() => Game.BlocksSettled, EnqueueAttacks));
    }

    /// <summary>
    /// Check if block matched by the player corresponds to the element matched in the directions from the tutorial.
    /// </summary>
    private bool CheckTutorialElementMatched() {
        // Everything passes when there is no tutorial, or when it waits for Empty or Any.
        if (!NUF.Inst || NUF.Inst.WaitForElementMatch == Element.Empty || NUF.Inst.WaitForElementMatch == Element.Any)
            return true;
        foreach (Match m in currentMatches)
            if (m.suit == NUF.Inst.WaitForElementMatch)
                return true;
        return false;
    }

    /// <summary>
    /// Called when the move or time limit runs out. Score segments with at least one star go to the
    /// end bonus. Origami and target-block segments that are won end elsewhere. Every other case
    /// plays the fail animation where it exists and ends the round as a loss after 1.5 seconds plus
    /// EorDelay.
    /// </summary>
    public void CheckEndConditions() {
        if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.ScoreAttackTime || Levels.Inst.CurrentSegment.type == LevelSegment.Type.ScoreAttackMoves) {
            if ((Game.CurrentStars) > 0) {
                if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.ScoreAttackTime || Levels.Inst.CurrentSegment.type == LevelSegment.Type.ScoreAttackMoves)
                    LevelEndBonus();
                else {
                    Game.Inst.StartCoroutine(EdUtils.Delay(1.0f, () => { Game.Inst.EndRound(true); }));
                }
            } else {
            Game.Inst.StartCoroutine(EdUtils.Delay(1.5f + UI.Inst.EorDelay, () => { Game.Inst.EndRound(false); }));
            }
        } else if(Levels.Inst.CurrentSegment.type == LevelSegment.Type.Origami) {
            if(((OrigamiSegment) Levels.Inst.CurrentSegment).IsWon) {
                //Win, carried on in other script
            } else {
                Game.Inst.StartCoroutine(EdUtils.Delay(1.5f + UI.Inst.EorDelay, () => { Game.Inst.EndRound(false); }));
            }
        } else if(Levels.Inst.CurrentSegment.type == LevelSegment.Type.TargetBlockMoves) {
            if (((TargetBlockMovesSegment) Levels.Inst.CurrentSegment).IsWon) {
                //Win, carried on in other script
            } else {
                Player.Character.characterAnim.SetTrigger("Fail");
                Game.Inst.StartCoroutine(EdUtils.Delay(1.5f + UI.Inst.EorDelay, () => { Game.Inst.EndRound(false); }));
            }
        } else {
            if(Player.Character)
                Player.Character.characterAnim.SetTrigger("Fail");
            Game.Inst.StartCoroutine(EdUtils.Delay(1.5f + UI.Inst.EorDelay, () => { Game.Inst.EndRound(false); }));
        }
    }

    public void LevelEndBonus() {
        StartCoroutine(LevelEndBonusCoroutine());
    }
    /// <summary>
    /// Does nothing once bonuses have started or the round has ended. In move-limited score attack
    /// it first starts the victory effects and swaps the music.
    /// </summary>
    private IEnumerator LevelEndBonusCoroutine() {
        if (!BonusesSpawned && !Game.Inst.EndOfRound) {
            if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.ScoreAttackMoves) {
                Pooling.Instantiate(Effects.Inst.victoryStarsEffectPrefab, Levels.Inst.CurrentSegment.EnvT.parent);
                Player.Character.characterAnim.SetTrigger("Victory");
                AudioController.Stop("Music_Main");
                AudioController.Stop("Music_HighScore");
                AudioController.Stop("Music_HighScore_2");
                AudioController.Stop("Music_HighScore_3");
                AudioController.Stop("Music_Time");
                AudioController.Stop("Music_Time_SpeedUp");
                AudioController.Play("Music_Win");
                AudioController.Play("Ending_Start");
                AudioController.Play("Ending_Loop");
                AudioController.Play("Ending_Crowd");


            }

            if (Levels.Inst.CurrentSegment.type != LevelSegment.Type.Exploration)
                yield return new WaitForSeconds(UI.Inst.EorDelay);

            // Outside combat, the bonus sequence waits until no wisp is active and blocks are
            // still.
            if(Levels.Inst.CurrentSegment.type != LevelSegment.Type.Combat)
                while (Effects.Inst.AllActiveWisps.Count > 0 || !Game.BlocksSettled)
                    yield return null;

            Game.SelectionLocked = true;
            StartCoroutine(EorBonus());
        }
    }
	/// <summary>
	/// End-of-round sequence. Setting BonusesSpawned at the start makes repeat calls do nothing. It
	/// shows the victory message, removes the darkening, fires or spawns the bonus blocks, and
	/// calls LevelEnd.
	/// </summary>
	public IEnumerator EorBonus() {
        if (!BonusesSpawned) {
            Game.Inst.StopTimers();
            UI.Inst.tapPromptBomb.SetActive(false);
            UI.Inst.swordBonusAnim.SetTrigger("Off");
            BonusesSpawned = true;
            while (Effects.Inst.AllActiveWisps.Count > 0 || !Game.BlocksSettled)
                yield return null;

            // For example, with a MatchLimit of 20, at Turn 22 or later the level ends at once
            // with no bonus sequence.
            if ((Levels.Inst.CurrentSegment is TurnAttackSegment && ((TurnAttackSegment) Levels.Inst.CurrentSegment).MatchLimit <= Game.Turn - 2) || (Levels.Inst.CurrentSegment.type == LevelSegment.Type.TimeAttack && TimeLeft == 0 && Game.Turn > 2)) { //Stop bonuses if no wisps left
                Game.Inst.LevelEnd(true);
                yield break;
            }

            VOHandler.Inst.LevelVictory();
            AudioController.Stop("Music_Main");
            AudioController.Stop("Music_HighScore");
            AudioController.Stop("Music_HighScore_2");
            AudioController.Stop("Music_HighScore_3");
            AudioController.Stop("Music_Time");
            AudioController.Stop("Music_Time_SpeedUp");
            AudioController.Play("Music_Win");
            AudioController.Play("Ending_Start");
            AudioController.Play("Ending_Loop");
            AudioController.Play("Ending_Crowd");

            UI.Inst.goodOnYa.SetActive(true);
            // The victory text depends on the segment type: score, combat, or every other type.
            switch(Levels.Inst.CurrentSegment.type) {
            case LevelSegment.Type.ScoreAttackTime:
            case LevelSegment.Type.ScoreAttackMoves:
                UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.VictoryText, UI.Inst.highScoreVictoryText);
                break;
            case LevelSegment.Type.Combat:
                UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.VictoryText, UI.Inst.combatVictoryText);
                break;
            default:
                UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.VictoryText, UI.Inst.directedMatchVictoryText);
                break;
            }
            yield return new WaitForSeconds(Game.Inst.popUpTime);

            SetDarken(DarkenatorType.Full, false);
            SetDarken(DarkenatorType.Board, false);
            UI.Inst.goodOnYa.SetActive(false);

            // Measured here so that minEorTime covers the bonus phase from this point.
            float startTime = Time.time;
            yield return new WaitForSeconds(Game.Inst.bonusBlockSpawnInterval);

            if (Levels.Inst.CurrentSegment.type != LevelSegment.Type.Combat && Levels.Inst.CurrentSegment.type != LevelSegment.Type.Exploration && Levels.Inst.CurrentSegment.type != LevelSegment.Type.Origami) {
                Player.Character.characterAnim.SetTrigger("Victory");
                Pooling.Instantiate(Effects.Inst.victoryStarsEffectPrefab, Levels.Inst.CurrentSegment.EnvT.parent);
            }

            if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.ScoreAttackTime || Levels.Inst.CurrentSegment.type == LevelSegment.Type.ScoreAttackMoves) {
                // Score segments set off the special blocks already on the board. Every other
                // segment spawns new bonus blocks.
                yield return StartCoroutine(TriggerBonuses());
            }
            else yield return StartCoroutine(SpawnBonuses());

            yield return StartCoroutine(EdUtils.WaitForConditionForDuration(() => Game.BlocksSettled, 0.2f));
            // Waits out whatever is left of minEorTime, but at least 1 second. For example, with
            // minEorTime 6 and 4 seconds used, it waits 2. With 5.5 seconds used, it waits 1.
            yield return new WaitForSeconds(Mathf.Max(1, Game.Inst.minEorTime - (Time.time - startTime)));
            Game.Inst.LevelEnd(true);
		}
	}
    /// <summary>
    /// Fires the special blocks one at a time. After each one it waits for blocks to settle,
    /// refills, and waits again. It stops when TriggerSpecial finds none.
    /// </summary>
    private IEnumerator TriggerBonuses() {
        while(TriggerSpecial()) {
            while (!Game.BlocksSettled)
                yield return null;
            DropBlocks();
            while (!Game.BlocksSettled)
                yield return null;
        }
    }

    /// <summary>
    /// Scans from the bottom row up, left to right, and matches the first bomb, line, L or T block
    /// it finds. Returns false when none is left.
    /// </summary>
    private bool TriggerSpecial() {
        for(int r = Settings.Inst.rows - 1; r >= 0; r--) {
            for(int c = 0; c < Settings.Inst.cols; c++) {
                if(Tiles[r][c].CurrentBlock && Tiles[r][c].CurrentBlock) {
                    if( Tiles[r][c].CurrentBlock.type == BlockType.Bomb ||
                        Tiles[r][c].CurrentBlock.type == BlockType.Horizontal ||
                        Tiles[r][c].CurrentBlock.type == BlockType.MatchL ||
                        Tiles[r][c].CurrentBlock.type == BlockType.MatchT ||
                        Tiles[r][c].CurrentBlock.type == BlockType.Vertical) {

                        Tiles[r][c].CurrentBlock.Match(Tiles[r][c], MatchEffect.Regular, false, false);
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Collects every special block with a type other than None, bottom row first.
    /// </summary>
    private List<Block> FindBonusBlocks() {
        Block b;
        List<Block> result = new List<Block>();
        for (int r = Settings.Inst.rows - 1; r >= 0; r--) {
            for (int c = 0; c < Settings.Inst.cols; c++) {
                b = Tiles[r][c].CurrentBlock;
                if (b && b.type != BlockType.None && b.IsSpecial)
                    result.Add(b);
            }
        }
        return result;
    }

    /// <summary>
    /// Picks random tiles, rejecting empty picks, tiles for which IsPossibleBonusTile is true, and
    /// tiles already queued. Returns null once the attempt count reaches
    /// Simulator.Inst.maxRandomAttempts.
    /// </summary>
    private Tile GetBonusTile(Queue<Tile> bonusTiles) {
        Tile bonusTile = null;
        int attempts = 0;
        while(attempts < Simulator.Inst.maxRandomAttempts && (!bonusTile || IsPossibleBonusTile(bonusTile) || bonusTiles.Contains(bonusTile))) {
            bonusTile = Tiles[UnityEngine.Random.Range(0, Settings.Inst.rows)][UnityEngine.Random.Range(0, Settings.Inst.cols)];
            attempts++;
        }
        return (attempts == Simulator.Inst.maxRandomAttempts ? null : bonusTile);
    }
    private bool IsPossibleBonusTile(Tile bonusTile) {
        // True for a tile whose block is not Regular, or whose element is Any, Empty or Origami.
        return (bonusTile && bonusTile.CurrentBlock && (bonusTile.CurrentBlock.type != BlockType.Regular || (bonusTile.CurrentBlock.element == Element.Any || bonusTile.CurrentBlock.element == Element.Empty || bonusTile.CurrentBlock.element == Element.Origami)));
    }


    /// <summary>
    /// Queues wisp and charge attacks from this pass (unless attacks are consolidated), then
    /// refills the board, at once or after the attack queue goes idle.
    /// </summary>
    public void EnqueueAttacks() {
        if(Game.Inst.attackMode != AttackMode.ConsolidatedAttack) {
            if (AttackQueue.CurrentDamageWisps.Count > 0)
                AttackQueue.Inst.EnqueueAttack(new WispAttack());

            if (Game.Inst.attackMode == AttackMode.SeparatedWispAttacks && AttackQueue.CurrentChargeWisps.Count > 0) {
                // Charge wisps go to the enemy's attack on its turn, otherwise to a character
                // attack.
                if (AttackQueue.EnemyTurn) Game.Inst.EnemyAttack();
                else AttackQueue.Inst.EnqueueAttack(new CharacterAttack());
            }
        }
        if (waitForWispsToDropBlocks) {
            DropBlocksCheck = EdUtils.WaitForCondition(() => !AttackQueue.QueueActive, () => { DropBlocks(); });
            StartCoroutine(DropBlocksCheck);
        }
        else DropBlocks();
    }

    /// <summary>
    /// Chooses whether this tile receives the match's bonus block. Returns null when the match has
    /// no bonus. During tutorials, fixed positions take priority. After a player swap, a swapped
    /// tile is chosen. In a cascade, only the match's backup tile is chosen.
    /// </summary>
    private Tile CheckSpecialTile(Tile tile, Match currentMatch) {
        if (!bonusBlock) return null;
        //Tutorial levels place the special block at a fixed position
        if (SaveData.StoryLevel == NUF.Inst.forceMatch4PosStoryLevel && !NUF.Inst.TutorialFinished && tile.row == 3 && tile.col == 4)
            return tile;
        if (SaveData.StoryLevel == NUF.Inst.forceMatch5PosStoryLevel && !NUF.Inst.TutorialFinished && tile.row == 3 && tile.col == 4)
            return tile;
        if (SaveData.StoryLevel == NUF.Inst.forceMatchTPosStoryLevel && !NUF.Inst.TutorialFinished && tile.row == 2 && tile.col == 3)
            return tile;
        if (SaveData.StoryLevel == NUF.Inst.forceMatchLPosStoryLevel && !NUF.Inst.TutorialFinished && tile.row == 4 && tile.col == 3)
            return tile;
        if (Game.UserSelection) {
            if (TileSwapped1 == tile) return TileSwapped1;
            if (TileSwapped2 == tile) return TileSwapped2;
        }
        else if (currentMatch.backupSpecialTileSpawn == tile) {
            return currentMatch.backupSpecialTileSpawn;
        }
        return null;
    }
	#endregion standard

	#region Matching
	List<Match> currentMatches;

	/// <summary>
	/// Turns a finished run ending at (lastTileRow, lastTileCol) into a Match. A run that crosses
	/// an earlier run in the other direction is merged into it as an L or T shape instead of being
	/// added on its own.
	/// </summary>
	void CheckMatch(int lastTileRow, int lastTileCol, int length, Direction direction) {
		// Also rejects runs that end on a stone block.
		if(length < Settings.Inst.minTilesForMatch || (Tiles[lastTileRow][lastTileCol].CurrentBlock && Tiles[lastTileRow][lastTileCol].CurrentBlock.type == BlockType.Stone)) //Not enough Tiles matched
		{
			return;
		}
        List<Tile> matchedTiles = new List<Tile>();
        // Tiles are collected from the start of the run to its end. For example, a horizontal run
        // ending at column 4 with length 3 gives columns 2, 3, 4. Any empty tile drops the whole
        // run.
        for(int i = length; i > 0; i--) {
            switch(direction) {
			case Direction.Horizontal:
				if (!Tiles[lastTileRow][lastTileCol - (i - 1)].CurrentBlock) return;
				matchedTiles.Add(Tiles[lastTileRow][lastTileCol - (i - 1)]);
				break;
			case Direction.Vertical:
				if (!Tiles[lastTileRow - (i - 1)][lastTileCol].CurrentBlock) return;
				matchedTiles.Add(Tiles[lastTileRow - (i - 1)][lastTileCol]);
				break;
			}
        }

        newMatch = new Match(direction, matchedTiles, matchedTiles.Count);
        Match.SpecialType specialType = Match.SpecialType.None;
        for (int i = 0; i < matchedTiles.Count; i++) {
            if (matchedTiles[i].CurrentMatches == null) {
                matchedTiles[i].CurrentMatches = new List<Match>();
            }
            else {
                // A tile already in a match of the other direction marks a crossing, if both runs
                // are shorter than maxTilesForMatch. The new tiles join that earlier match, and
                // its centre moves to the shared tile.
                for (int j = 0; j < matchedTiles[i].CurrentMatches.Count; j++) {
                    if (matchedTiles[i].CurrentMatches[j].tiles.Contains(matchedTiles[i]) &&
                        matchedTiles[i].CurrentMatches[j].size < Settings.Inst.maxTilesForMatch &&
                        newMatch.size < Settings.Inst.maxTilesForMatch &&
                        matchedTiles[i].CurrentMatches[j].direction != direction) {

                        matchedTiles[i].CurrentMatches[j].CenterPosition = matchedTiles[i].RT.position;
                        foreach(Tile t in matchedTiles) {
                            if (!matchedTiles[i].CurrentMatches[j].tiles.Contains(t)) {
                                matchedTiles[i].CurrentMatches[j].tiles.Add(t);
                                if (t.CurrentMatches == null) t.CurrentMatches = new List<Match>();
                                t.CurrentMatches.Add(matchedTiles[i].CurrentMatches[j]);
                            }
                        }

                        // Counts the shared tile's four neighbours that are in the merged match.
                        // Example: row 5 columns 2 to 4 crossed by column 3 rows 5 to 7 gives
                        // left, right and row 6, which is 3, so a T. Column 2 rows 5 to 7 gives 2,
                        // so an L.
                        int intersecting = 0;
                        if (matchedTiles[i].row > 0 && matchedTiles[i].CurrentMatches[j].tiles.Contains(Tiles[matchedTiles[i].row - 1][matchedTiles[i].col])) intersecting++;
                        if (matchedTiles[i].row < Settings.Inst.rows - 1 && matchedTiles[i].CurrentMatches[j].tiles.Contains(Tiles[matchedTiles[i].row + 1][matchedTiles[i].col])) intersecting++;
                        if (matchedTiles[i].col > 0 && matchedTiles[i].CurrentMatches[j].tiles.Contains(Tiles[matchedTiles[i].row][matchedTiles[i].col - 1])) intersecting++;
                        if (matchedTiles[i].col < Settings.Inst.cols - 1 && matchedTiles[i].CurrentMatches[j].tiles.Contains(Tiles[matchedTiles[i].row][matchedTiles[i].col + 1])) intersecting++;
                        if (intersecting >= 3) specialType = matchedTiles[i].CurrentMatches[j].specialType = Match.SpecialType.TMatch;
                        else specialType = matchedTiles[i].CurrentMatches[j].specialType = Match.SpecialType.LMatch;
                        break;
                    }
                }
            }
            // After a T, the remaining tiles are not linked to the new match. After an L, they
            // still are.
            if (specialType != Match.SpecialType.TMatch) {
                matchedTiles[i].CurrentMatches.Add(newMatch);
            }
            else break;
        }

        // Only a run that merged with nothing becomes its own match. A merged run lives on inside
        // the earlier match.
        if (specialType == Match.SpecialType.None) {
            currentMatches.Add(newMatch);
            for (int i = 0; i < newMatch.tiles.Count; i++) {
                clearMatches += newMatch.tiles[i].ClearCurrentMatches;
                newMatch.tiles[i].ClearCurrentMatchesRegistered = true;
            }
            newMatch.CenterPosition = JalrovexUtils.AveragePosition(newMatch.tiles);
        }
    }
    #endregion Matching

    #region Dropping Blocks
	/// <summary>
	/// Each value represents a column on the board
	/// </summary>
	int[] dropPositions;

    /// <summary>
    /// Fills every empty tile. It pulls existing blocks down, spawns new blocks for the gaps left
    /// at the top, rebinds swamps, and starts UpdateMatches once everything settles. Passing
    /// initialDrop true uses the level's starting layout for new blocks.
    /// </summary>
    public void DropBlocks(bool initialDrop = false) {
        InitialDrop = initialDrop;
        dropPositions = new int[Settings.Inst.cols];
        List<GridPos> nullBlocks = new List<GridPos>();
        // The scan starts at the bottom row. A tile emptied by a pull sits higher up and is
        // reached later in the same scan, so gaps move up each column until only top cells stay
        // empty.
        for (int i = Settings.Inst.rows - 1; i >= 0; i--) {
            for (int j = Settings.Inst.cols - 1; j >= 0; j--) {
                if (Tiles[i][j].CurrentBlock == null) {
                    fullTileAbove = FindFullTileAbove(Tiles[i][j]);
                    if (fullTileAbove) {
                        Tiles[i][j].CurrentBlock = fullTileAbove.CurrentBlock;
                        Tiles[i][j].CurrentBlock.CurrentTile = Tiles[i][j];
                        fullTileAbove.CurrentBlock = null;
                        Tiles[i][j].DropBlock();
                    }
                    else nullBlocks.Add(new GridPos(i, j));
                }
            }
        }

        // Copies the board's elements into the simulator before new elements are chosen, so the
        // generator works from the blocks that remain.
        for (int i = 0; i < Settings.Inst.cols; i++) {
            for (int j = 0; j < Settings.Inst.rows; j++) {
                Simulator.Inst.SetBlock(j, i, Tiles[j][i].CurrentBlock ? Tiles[j][i].CurrentBlock.element : Element.Empty);
            }
        }

		// On later refills, a roll at or below the level's cascadeChance uses the cascade
		// generator, but only after the tutorial is finished.
		var cascadeRoll = UnityEngine.Random.Range(0f, 1f);
		bool doCascade = cascadeRoll <= Levels.Inst.CurrentLevel.cascadeChance;
        Element[][] crunchedBlocks;
        if (initialDrop) {
            if (Levels.Inst.CurrentLevel.levelBlocks != null)
                crunchedBlocks = Simulator.Inst.GetCrunchedBlockSet(Levels.Inst.CurrentLevel.levelBlockers.navigationTiles, Levels.Inst.CurrentLevel.levelBlocks.elements);
            else
                crunchedBlocks = Simulator.Inst.GetCrunchedBlockSet(Levels.Inst.CurrentLevel.levelBlockers.navigationTiles, null);
        }
        else if (NUF.Inst.TutorialFinished && doCascade)
            crunchedBlocks = Simulator.Inst.GetCascadeBlockSet();
        else crunchedBlocks = Simulator.Inst.GetCrunchedBlockSet();
		
        // The gaps were collected from the bottom up, so in each column the lowest empty cell
        // spawns first and falls first.
        foreach (GridPos pos in nullBlocks) {
            SpawnNewBlock(pos, crunchedBlocks[pos.r][pos.c]);
        }

        #region Swamp Blocking
        // Blocks may have moved onto swamp tiles, so each swamp binds to the block now on its
        // tile, unless that block carries a navigation blocker.
        for(int r = Settings.Inst.rows - 1; r >= 0; r--) {
            for (int c = Settings.Inst.cols - 1; c >= 0; c--) {
                foreach(var swamp in Traps.Inst.SwampTiles) {
                    var t = Tiles[r][c];
                    if(swamp.CurrentTile == t) {
                        if (!t || !t.CurrentBlock || !t.CurrentBlock.CurrentTrapBlocker || t.CurrentBlock.CurrentTrapBlocker.type != TrapBlocker.Type.Navigation) {
                            t.CurrentBlock.CurrentTrapBlocker = swamp;
                            swamp.CurrentBlock = t.CurrentBlock;
                        }
                    }
                }
            }
        }
        #endregion

        // Copies the elements again so the simulator includes the newly spawned blocks.
        for (int c = 0; c < Settings.Inst.cols; c++) {
            for (int r = 0; r < Settings.Inst.rows; r++) {
                Simulator.Inst.SetBlock(r, c, Tiles[r][c].CurrentBlock ? Tiles[r][c].CurrentBlock.element : Element.Empty);
            }
        }

        // Blocks held in place by a wipe become movable again only after this refill has settled,
        // then the next match pass runs.
        StartCoroutine(EdUtils.WaitForCondition(() => Game.BlocksSettled, () => {
            for (int r = Settings.Inst.rows - 1; r >= 0; r--) {
                for (int c = Settings.Inst.cols - 1; c >= 0; c--) {
                    if (Tiles[r][c].CurrentBlock)
                        Tiles[r][c].CurrentBlock.IgnoreNextDrop = false;
                }
            }
            UpdateMatches();
        }));
        StartCoroutine(BlockSwapManager.Inst.SetBlocks());
        Simulator.Inst.UpdatePossibleMatches();
        if(checkForDeadBlocks) {
            Block[] badBlocks = FindObjectsOfType<Block>();
            for (int i = 0; i < badBlocks.Length; i++)
                if (badBlocks[i].CurrentTile)
                    if (badBlocks[i].CurrentTile.CurrentBlock != badBlocks[i])
                        Pooling.Destroy(badBlocks[i].gameObject);
            checkForDeadBlocks = false;
        }
    }


    /// <summary>
    /// Creates a block for the given element 1.5 tiles above row 0, in the target tile's column.
    /// Origami uses the segment's own block. A missing BlockGroups entry is logged and leaves the
    /// prefab null.
    /// </summary>
    private void SpawnNewBlock(GridPos pos, Element ele) {
        int r = pos.r, c = pos.c;
		dropPositions[c]++;
		GameObject prefab;
        try {
            prefab = ele == Element.Origami ? ((OrigamiSegment) Levels.Inst.CurrentSegment).block : BlockGroups[ele].regular;
        } catch(Exception e) {
            Debug.LogException(e);
            Debug.LogError("Element:" + ele);
            prefab = null;
        }
        RectTransform blockRT = (RectTransform) Pooling.Instantiate(prefab, UI.Inst.blockHolder, Tiles[r][c].RT.position.SetY(Tiles[0][0].RT.position.y + TileDistance * 1.5f)).transform;
        blockRT.localScale = Tiles[r][c].RT.localScale;
        Tiles[r][c].CurrentBlock = blockRT.GetComponent<Block>();
        Tiles[r][c].CurrentBlock.CurrentTile = Tiles[r][c];
        // The first new block in a column drops at once, and later ones wait longer. For example,
        // with an interval of 0.1, the third waits 0.3 seconds, or 0.15 during bonuses with a
        // multiplier of 2.
        if (dropPositions[c] == 1) {
            Tiles[r][c].DropBlock();
        }
        else {
            StartCoroutine(EdUtils.Delay(dropPositions[c] * (blockDropInterval / (BonusesSpawned ? bonusBlockSpeedMultiplier : 1)), () => {
                Tiles[r][c].DropBlock();
            }));
        }
	}

	/// <summary>
	/// Returns the nearest tile toward row 0 whose block can fall. Stones, blocks set to
	/// IgnoreNextDrop and blocks locked by a trap are passed over, so a block above them can fall
	/// past them.
	/// </summary>
	Tile FindFullTileAbove(Tile tile) {
        Tile t;
		for(int i = tile.row - 1; i >= 0; i--) {
            t = Tiles[i][tile.col];
            if(t.CurrentBlock != null && !t.CurrentBlock.IgnoreNextDrop && (!t.CurrentBlock.CurrentTrapBlocker || (t.CurrentBlock.CurrentTrapBlocker && !t.CurrentBlock.CurrentTrapBlocker.lockPosition))) {
                 if(t.CurrentBlock.type != BlockType.Stone) {
					// For example, an empty tile in row 6 filled from row 4 gets a DropHeight of
					// 2.
					tile.DropHeight = tile.row - i;
					return t;
				}
			}
		}
		// With nothing to pull, the new block falls from above the board. For example, row 2 gets
		// a DropHeight of 3.
		tile.DropHeight = tile.row + 1;
		return null;
	}
    #endregion Dropping Blocks

    #region Wiping
    /// <summary>
    /// Exchanges the blocks of two tiles and points each block back at its new tile. Both tiles
    /// must hold a block.
    /// </summary>
    public void SwapBlocks(Tile fromTile, Tile toTile) {
        if (!fromTile || !toTile) return;
        blockCache = toTile.CurrentBlock;
        toTile.CurrentBlock = fromTile.CurrentBlock;
        toTile.CurrentBlock.CurrentTile = toTile;
        fromTile.CurrentBlock = blockCache;
        fromTile.CurrentBlock.CurrentTile = fromTile;
    }
    public void Wipe(bool initialDrop, bool respawnTraps) {
        StartCoroutine(WipeCoroutine(initialDrop, respawnTraps));
    }
    /// <summary>
    /// Clears the board for a re-deal and refills it. When the second argument is true, blocks with
    /// a trap blocker stay. Wiping stays true until the refill has settled, so the pass it triggers
    /// does not count a turn.
    /// </summary>
    private IEnumerator WipeCoroutine(bool initialDrop, bool ignoreTraps) {
        InitialDrop = initialDrop;
        Wiping = true;
        var ignoreElements = new HashSet<Element>();
        // On a re-deal, objective blocks in target-block and origami segments are held in place
        // with IgnoreNextDrop instead of being removed.
        if(!initialDrop) {
            if(Levels.Inst.CurrentSegment is TargetBlockMovesSegment) {
                var tbms = (TargetBlockMovesSegment) Levels.Inst.CurrentSegment;
                foreach (var block in tbms.blocksToMatch) {
                    ignoreElements.Add(block.ToElement());
                }
            }
            if (Levels.Inst.CurrentSegment is OrigamiSegment) {
                ignoreElements.Add(Element.Origami);
            }
        }
        for (int r = 0; r < Settings.Inst.rows; r++) {
            for (int c = 0; c < Settings.Inst.cols; c++) {
                var t = Tiles[r][c];
                if (t.CurrentBlock) {
                    if(ignoreElements.Contains(t.CurrentBlock.element)) {
                        t.CurrentBlock.IgnoreNextDrop = true;
                    } else if (!ignoreTraps || !t.CurrentBlock.CurrentTrapBlocker) {
                        // A re-deal removes only regular blocks. An initial wipe removes
                        // everything except stones.
                        if (t.CurrentBlock.type == BlockType.Regular || (initialDrop && t.CurrentBlock.type != BlockType.Stone))
                            t.DisconnectBlock(false);
                    }
                }
            }
        }
        // Fresh lists, so blocks from before the wipe no longer count as animating or moving.
        Game.AnimatingBlocks = new List<Block>();
        Game.MovingBlocks = new List<Block>();
        DropBlocks(initialDrop);
        while(!Game.BlocksSettled) { yield return null; }
        Wiping = false;
    }
    #endregion Wiping

    /// <summary>
    /// Destroys the block on a tapped tile. With the bomb boost, it first credits the block's
    /// element to the segment's objective, then replaces it with the boost bomb. Otherwise it
    /// changes the block's type in place. The board refills once blocks settle.
    /// </summary>
    public void DestroyBlock(Tile tile) {
        if (Enemy.SpecialAttacking) AttackQueue.EnemyTurn = true;
        if (Boosts.Inst.BombBoost) {
            if(Levels.Inst.CurrentSegment is CrowdSegment) {
                ((CrowdSegment) Levels.Inst.CurrentSegment).MatchMade(tile.CurrentBlock.element);
            }
            if(Levels.Inst.CurrentSegment is ExplorationSegment) {
                var ep = (ExplorationSegment) Levels.Inst.CurrentSegment;
                if (ep && ep.ReadyForMatch && ep.CurrentObstacle != null && tile.CurrentBlock.element == ep.CurrentObstacle.element) {
                    ep.MatchMade();
                }
            }
            if(Levels.Inst.CurrentSegment is OrigamiSegment) {
                if(tile.CurrentBlock.element == Element.Origami) {
                    ((OrigamiSegment) Levels.Inst.CurrentSegment).MatchMade();
                }
            }
            if(Levels.Inst.CurrentSegment is TargetBlockTimeSegment) {
                ((TargetBlockTimeSegment) Levels.Inst.CurrentSegment).BlockMatched(tile.CurrentBlock.element);
            }
            if (Levels.Inst.CurrentSegment is TargetBlockMovesSegment) {
                ((TargetBlockMovesSegment)Levels.Inst.CurrentSegment).BlockMatched(tile.CurrentBlock.element);
            }
            tile.CurrentBlock = Pooling.Swap(tile.CurrentBlock.gameObject, Boosts.Inst.bombBlock).GetComponent<Block>();
        }
        else tile.CurrentBlock.type = (Player.AbilityLevel > 0 || Boosts.Inst.BombBoost ? BlockType.Bomb : BlockType.Horizontal);

        tile.CurrentBlock.Match(tile, MatchEffect.Regular, false, false);
		AudioController.Play("Bomb_Explo");

        // Clears the last swap so no bonus placement or revert refers to it.
        Game.Inst.LastFromTile = null;
        Game.Inst.LastToTile = null;

        StartCoroutine(EdUtils.WaitForCondition(() => Game.BlocksSettled, () => { Board.Inst.DropBlocks(); }));

        // In combat without a boost, the current ability registers contact. Otherwise the tap
        // prompt is switched off and the boost is used up.
        if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Combat && !Boosts.Inst.BombBoost)
            Abilities.CurrentAbility.Contact();
        else {
            UI.Inst.tapScreenAnim.SetTrigger("Off");
            Boosts.Inst.BombBoost = false;
        }
    }

    #region Darkenators
    /// <summary>
    /// Turns one overlay on or off. A request for the state it already has returns at once, so
    /// triggers fire only on a real change. With a positive duration, the opposite state is set
    /// after that many seconds, with default arguments and no further repeat.
    /// </summary>
    public void SetDarken(DarkenatorType type = DarkenatorType.Board, bool on = true, bool half = false, Action onFinish = null, float duration = -1) {
        Animator animToUse;
        switch(type) {
        default:
        case DarkenatorType.Board:
            if (on == DarkOn) return;
            DarkOn = on;
            // The board overlay uses the half-strength trigger whatever half is passed.
            half = true;//Always half till
            animToUse = darkenator;
            break;
        case DarkenatorType.Stage:
            if (on == StageDarkened) return;
            StageDarkened = on;
            animToUse = darkenatorStage;
            break;
        case DarkenatorType.Enviro:
            if (on == EnviroDarkened) return;
            EnviroDarkened = on;
            animToUse = darkenatorEnviro;
            break;
        case DarkenatorType.Full:
            if (on == FullDarkened) return;
            FullDarkened = on;
            animToUse = darkenatorFull;
            break;
        }

        if (on)
            animToUse.SetTrigger(half ? "HalfOn" : "DarkOn");
        else
            animToUse.SetTrigger("Off");
        DarkHalf = half;
        // Replaces any earlier callback, so only the latest call's onFinish runs when DarkenFinish
        // is called.
        onDarkenToggle = onFinish;
        if (duration > 0) {
            Game.Inst.StartCoroutine(EdUtils.Delay(duration, () => {
                SetDarken(type, !on);
            }));
        }
    }
    /// <summary>
    /// Clears pending triggers and forces every overlay to IdleOff. Resetting the flags lets the
    /// next SetDarken(on) go through instead of being ignored as a repeat.
    /// </summary>
    public void ResetDarkenators() {
        darkenator.ResetTrigger("DarkOn");
        darkenator.ResetTrigger("HalfOn");
        darkenator.ResetTrigger("Off");
        darkenatorStage.ResetTrigger("DarkOn");
        darkenatorStage.ResetTrigger("HalfOn");
        darkenatorStage.ResetTrigger("Off");
        darkenatorEnviro.ResetTrigger("DarkOn");
        darkenatorEnviro.ResetTrigger("HalfOn");
        darkenatorEnviro.ResetTrigger("Off");
        darkenatorFull.ResetTrigger("DarkOn");
        darkenatorFull.ResetTrigger("HalfOn");
        darkenatorFull.ResetTrigger("Off");
        darkenator.Play("IdleOff");
        darkenatorStage.Play("IdleOff");
        darkenatorEnviro.Play("IdleOff");
        darkenatorFull.Play("IdleOff");
        DarkOn = StageDarkened = EnviroDarkened = FullDarkened = false;
    }
    public void DarkenFinish() {
        if (onDarkenToggle != null) onDarkenToggle();
    }
    #endregion Darkenators

    /// <summary>
    /// Does nothing while an origami block is on the board. Otherwise it sets the origami prefab as
    /// SpawnOnRemove on a simulator-chosen tile before disconnecting that tile's block.
    /// </summary>
    public void SpawnRandomOrigamiBlock() {
        foreach(Tile[] tilesInRow in Tiles) {
            foreach (Tile t in tilesInRow) {
                if (t.CurrentBlock && t.CurrentBlock.type == BlockType.Origami)
                    return;
            }
        }
        var origamiPos = Simulator.Inst.GetRandomOrigamiBlockPosition();
        Tile tile = Tiles.GetItem(origamiPos);
        tile.CurrentBlock.SpawnOnRemove = ((OrigamiSegment) (Levels.Inst.CurrentSegment)).block;
        tile.DisconnectBlock(false);
    }

    /// <summary>
    /// Grows at most one cloud per flag reset. Tiles are tried in random order, and the first free
    /// regular-looking block next to an existing cloud gets a cloud. Target-block segments are
    /// notified.
    /// </summary>
    public void SpawnRandomCloud() {
        if (CloudSpawned) return;
        CloudSpawned = true;
        List<Tile> allTiles = new List<Tile>();
        foreach(Tile[] tilesInRow in Tiles)
            foreach (Tile t in tilesInRow)
                allTiles.Add(t);
        List<Tile> shuffled = allTiles.Shuffled();
        foreach(Tile t in shuffled) {
            if (t.CurrentBlock && !t.CurrentBlock.CurrentTrapBlocker && t.CurrentBlock.type != BlockType.None && t.CurrentBlock.type != BlockType.Stone) {
                foreach(TrapBlocker cloud in Traps.Inst.Clouds) {
                    if(cloud.IsAdjacent(t)) {
                        Traps.Inst.SpawnCloud(t);
                        if(Levels.Inst.CurrentSegment.type == LevelSegment.Type.TargetBlockMoves) {
                            ((TargetBlockMovesSegment) Levels.Inst.CurrentSegment).CloudSpawned();
                        }
                        return;
                    }
                }
            }
        }
    }

    public static Tile GetRandomTile() {
        return Board.Inst.Tiles[UnityEngine.Random.Range(0, Settings.Inst.rows)][UnityEngine.Random.Range(0, Settings.Inst.cols)];
    }
    /// <summary>
    /// Draws random tiles until one holds a block whose element passes IsElement.
    /// </summary>
    public static Tile GetRandomElementTile() {
        Tile t;
        do {
            t = GetRandomTile();
        } while (!t.CurrentBlock || !t.CurrentBlock.element.IsElement());
        return t;
    }

    /// <summary>
    /// A tile can be frozen only when its idle block has no trap blocker and its element has at
    /// least one freeze effect.
    /// </summary>
    public static bool IsValidFreezeTile(Tile t) {
        return t.CurrentBlock && t.CurrentBlock.CurrentState == Block.State.Idle && !t.CurrentBlock.CurrentTrapBlocker && Game.FreezeEffects[t.CurrentBlock.element].Length > 0;
    }
    /// <summary>
    /// Same idle and no-trap check as above, but limited to regular blocks.
    /// </summary>
    public static bool IsValidBombTile(Tile t) {
        return t.CurrentBlock && t.CurrentBlock.CurrentState == Block.State.Idle && !t.CurrentBlock.CurrentTrapBlocker && t.CurrentBlock.type == BlockType.Regular;
    }
}
