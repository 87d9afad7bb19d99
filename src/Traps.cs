/*
 * Places every kind of trap on the board and keeps lists of most trap types for other code to
 * walk. TriggerTrap handles an enemy attack: Bomb and Freeze pick random valid tiles and send a
 * wisp whose landing calls the matching Spawn method, while Chain picks a line and spawns at once.
 * Each Spawn method takes a trap from the pool, links it to the tile's block in both directions,
 * moves the block under blockedHolder and rechecks whether moves remain. AttackQueue.PendingTrap
 * is raised while a trap is on its way and lowered when it lands.
 */
using CustomUtils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Traps : MonoSingleton<Traps>
{
    public int turnsTilBombDetonation;
    public GameObject chainPrefab;
    public GameObject[] urnPrefabs;
    public GameObject bramblePrefab;
    public GameObject swampPrefab;
    public GameObject cloudPrefab;
    public GameObject grassPrefab;
    public GameObject navigationBlockPrefab;

    /// <summary>
    /// Start enters only Bomb, Frozen and Chain, so these are the types TriggerTrap can run. The
    /// other types are placed by calling their Spawn methods directly.
    /// </summary>
    Dictionary<TrapBlocker.Type, Action> trapMapping;
    /// <summary>
    /// Last tile chosen by Bomb, Freeze or SpawnChain. Inside the Spawn methods, their own trapTile
    /// parameter hides this field.
    /// </summary>
    Tile trapTile;

    public List<TrapBlocker> Chains { get; set; }
    public List<TrapBlocker> IceBlocks { get; set; }
    public List<TrapBlocker> GrassBlocks { get; set; }
    public List<TrapBlocker> Urns { get; set; }
    public List<TrapBlocker> Brambles { get; set; }
    public List<TrapBlocker> SwampTiles { get; set; }
    public List<TrapBlocker> Lanterns { get; set; }
    public List<TrapBlocker> Clouds { get; set; }
    public List<TrapBlocker> NavigaionBlocks { get; set; }
    public static bool CloudDestroyed { get; set; }

    public void Start()
    {
        trapMapping = new Dictionary<TrapBlocker.Type, Action>()
        {
            { TrapBlocker.Type.Bomb, Bomb },
            { TrapBlocker.Type.Frozen, Freeze },
            { TrapBlocker.Type.Chain, Chain },
        };
        Chains = new List<TrapBlocker>();
        IceBlocks = new List<TrapBlocker>();
        GrassBlocks = new List<TrapBlocker>();
        Urns = new List<TrapBlocker>();
        Brambles = new List<TrapBlocker>();
        SwampTiles = new List<TrapBlocker>();
        Lanterns = new List<TrapBlocker>();
        Clouds = new List<TrapBlocker>();
        NavigaionBlocks = new List<TrapBlocker>();
    }

    /// <summary>
    /// Transform of the trap spawned most recently. Every Spawn method overwrites it.
    /// </summary>
    RectTransform rt;
    public void TriggerTrap(TrapBlocker.Type type) {
        trapMapping[type]();
    }

    void Bomb() {
        // Draws random tiles until Board.IsValidBombTile accepts one.
        do {
            trapTile = Board.GetRandomElementTile();
        } while (!Board.IsValidBombTile(trapTile));
        // The bomb appears only when the wisp reaches the tile and calls SpawnBomb. PendingTrap
        // stays raised until that happens.
        new Effects.TrapWisp(Enemy.Character.locatorAbilityCast.position, trapTile, SpawnBomb).FloatToTile();
        AttackQueue.PendingTrap = true;
    }
    void SpawnBomb(Tile trapTile) {
        // The bomb art is picked by the block's element.
        rt = Pooling.Instantiate(JalrovexUtils.Properties(trapTile.CurrentBlock.element).bombEffect, UI.Inst.blockerHolder, trapTile.RT.position) as RectTransform;
        // Init reads the type set on the prefab. For a bomb, this starts the turn countdown, takes
        // power from the enemy variant and plays the fuse sound.
        trapTile.CurrentBlock.CurrentTrapBlocker = rt.GetComponent<TrapBlocker>().Init(trapTile);
        trapTile.CurrentBlock.CurrentTrapBlocker.CurrentBlock = trapTile.CurrentBlock;
        // The block's own art is hidden while the bomb covers it. Bombs are not added to any list
        // here.
        trapTile.CurrentBlock.anim.gameObject.SetActive(false);
        trapTile.CurrentBlock.CurrentTile = trapTile;
        // Parenting the trap to the block's transform makes it move with the block when blocks
        // drop.
        rt.SetParent(trapTile.CurrentBlock.RT);
        trapTile.CurrentBlock.RT.SetParent(UI.Inst.blockedHolder);
        AudioController.Play("Ice_Spawn");
        UpdatePossibleMoves();
        Game.Inst.UpdateHint();
        AttackQueue.PendingTrap = false;
    }

    void Freeze()
    {
        // Sends one wisp per point of the enemy variant's trapPower. Each wisp aims at a random
        // tile that Board.IsValidFreezeTile accepts.
        for (int i = 0; i < ((EnemyVariant)Enemy.Character.Variant).trapPower; i++)
        {
            do
            {
                trapTile = Board.GetRandomElementTile();
            } while (!Board.IsValidFreezeTile(trapTile));
            new Effects.TrapWisp(Enemy.Character.locatorAbilityCast.position, trapTile, SpawnFreeze).FloatToTile();
        }
        // Each landing runs SpawnFreeze, which lowers PendingTrap again.
        AttackQueue.PendingTrap = true;
    }

    public void SpawnFreeze(Tile trapTile)
    {
        // Wisp landings use full health 3, which Init shows as the Full state.
        SpawnFreeze(trapTile, 3);
    }

    public void SpawnFreeze(Tile trapTile, int health)
    {
        GameObject[] thaw = Game.FreezeEffects[trapTile.CurrentBlock.element];
        // Eclipse and Swamp themes use index 1 of the element's effect pair; every other theme
        // uses index 0.
        GameObject thawEffect = thaw[MonoSingleton<Levels>.Inst.CurrentSegment.theme == BoardTheme.Eclipse || MonoSingleton<Levels>.Inst.CurrentSegment.theme == BoardTheme.Swamp ? 1 : 0];
        rt = Pooling.Instantiate(thawEffect, UI.Inst.blockerHolder, trapTile.CurrentBlock.RT.position) as RectTransform;
        trapTile.CurrentBlock.CurrentTrapBlocker = rt.GetComponent<TrapBlocker>().Init(trapTile, health);
        IceBlocks.Add(trapTile.CurrentBlock.CurrentTrapBlocker);
        trapTile.CurrentBlock.CurrentTrapBlocker.CurrentBlock = trapTile.CurrentBlock;
        rt.SetParent(trapTile.CurrentBlock.RT);
        trapTile.CurrentBlock.RT.SetParent(UI.Inst.blockedHolder);
        // During Game.InitialAttack, sound and screen shake are left out, here and in the other
        // Spawn methods.
        if(!Game.InitialAttack) {
            AudioController.Play("Ice_Spawn");
            CameraManager.Inst.ScreenShake(.5f, .15f);
        }
        // Marks the frozen block Inactive on the next frame. TrapBlocker.Damage sets it back to
        // false when the ice breaks.
        StartCoroutine(EdUtils.NextFrame(() => trapTile.CurrentBlock.anim.SetBool("Inactive", true)));
        // The no-move check waits a frame too: the other ice wisps of the volley land in this
        // frame, and a wipe before them would change the blocks they aim at.
        StartCoroutine(EdUtils.NextFrame(UpdatePossibleMoves));
        AttackQueue.PendingTrap = false;
    }

    public void SpawnGrass(Tile trapTile, int health) {
        rt = Pooling.Instantiate(grassPrefab, UI.Inst.blockerHolder, trapTile.CurrentBlock.RT.position) as RectTransform;
        trapTile.CurrentBlock.CurrentTrapBlocker = rt.GetComponent<TrapBlocker>().Init(trapTile, health);
        GrassBlocks.Add(trapTile.CurrentBlock.CurrentTrapBlocker);
        trapTile.CurrentBlock.CurrentTrapBlocker.CurrentBlock = trapTile.CurrentBlock;
        rt.SetParent(trapTile.CurrentBlock.RT);
        trapTile.CurrentBlock.RT.SetParent(UI.Inst.blockedHolder);
        if (!Game.InitialAttack) {
            CameraManager.Inst.ScreenShake(.5f, .15f);
        }
        // A grass trap spawned at health 1 leaves the block visible, the same rule Damage applies
        // when health drops to 1.
        if(health > 1) {
            trapTile.CurrentBlock.anim.gameObject.SetActive(false);
        }
        UpdatePossibleMoves();
        AttackQueue.PendingTrap = false;
    }

    public void SpawnBramble(Tile trapTile)
    {
        // Brambles leave the block's art visible, and Init makes them not damagable, so Damage has
        // no effect on them.
        rt = Pooling.Instantiate(bramblePrefab, UI.Inst.blockerHolder, trapTile.CurrentBlock.RT.position) as RectTransform;
        trapTile.CurrentBlock.CurrentTrapBlocker = rt.GetComponent<TrapBlocker>().Init(trapTile);
        Brambles.Add(trapTile.CurrentBlock.CurrentTrapBlocker);
        trapTile.CurrentBlock.CurrentTrapBlocker.CurrentBlock = trapTile.CurrentBlock;
        rt.SetParent(trapTile.CurrentBlock.RT);
        trapTile.CurrentBlock.RT.SetParent(UI.Inst.blockedHolder);
        if (!Game.InitialAttack)
        {
            CameraManager.Inst.ScreenShake(.5f, .15f);
        }
        UpdatePossibleMoves();
        AttackQueue.PendingTrap = false;
    }

    public void SpawnSwamp(Tile trapTile) {
        // The swamp sits in chainHolder at the tile's position. Unlike the other traps, it is not
        // parented to the block, so it stays behind when the block moves.
        rt = Pooling.Instantiate(swampPrefab, UI.Inst.chainHolder, trapTile.RT.position) as RectTransform;
        trapTile.CurrentBlock.CurrentTrapBlocker = rt.GetComponent<TrapBlocker>().Init(trapTile);
        SwampTiles.Add(trapTile.CurrentBlock.CurrentTrapBlocker);
        trapTile.CurrentBlock.CurrentTrapBlocker.CurrentBlock = trapTile.CurrentBlock;
        trapTile.CurrentBlock.RT.SetParent(UI.Inst.blockedHolder);
        if (!Game.InitialAttack) {
            CameraManager.Inst.ScreenShake(.5f, .15f);
        }
        UpdatePossibleMoves();
        AttackQueue.PendingTrap = false;
    }

    public void SpawnUrn(Tile trapTile, int health)
    {
        // The urn art is picked by health: 1 picks urnPrefabs[0] and 3 picks urnPrefabs[2], so
        // health must lie between 1 and the array length.
        rt = Pooling.Instantiate(urnPrefabs[health - 1], UI.Inst.blockerHolder, trapTile.CurrentBlock.RT.position) as RectTransform;
        trapTile.CurrentBlock.CurrentTrapBlocker = rt.GetComponent<TrapBlocker>().Init(trapTile, health);
        Urns.Add(trapTile.CurrentBlock.CurrentTrapBlocker);
        trapTile.CurrentBlock.CurrentTrapBlocker.CurrentBlock = trapTile.CurrentBlock;
        rt.SetParent(trapTile.CurrentBlock.RT);
        trapTile.CurrentBlock.RT.SetParent(UI.Inst.blockedHolder);
        if (!Game.InitialAttack)
        {
            CameraManager.Inst.ScreenShake(.5f, .15f);
        }
        trapTile.CurrentBlock.anim.gameObject.SetActive(false);
        UpdatePossibleMoves();
        AttackQueue.PendingTrap = false;
    }

    public void SpawnCloud(Tile trapTile) {
        rt = Pooling.Instantiate(cloudPrefab, UI.Inst.blockerHolder, trapTile.CurrentBlock.RT.position) as RectTransform;
        trapTile.CurrentBlock.CurrentTrapBlocker = rt.GetComponent<TrapBlocker>().Init(trapTile);
        Clouds.Add(trapTile.CurrentBlock.CurrentTrapBlocker);
        trapTile.CurrentBlock.CurrentTrapBlocker.CurrentBlock = trapTile.CurrentBlock;
        rt.SetParent(trapTile.CurrentBlock.RT);
        trapTile.CurrentBlock.RT.SetParent(UI.Inst.blockedHolder);
        if (!Game.InitialAttack) {
            CameraManager.Inst.ScreenShake(.5f, .15f);
        }
        if(Board.InitialDrop) {
            UpdatePossibleMoves();
        }
        AttackQueue.PendingTrap = false;
    }

    public void SpawnLantern(Tile trapTile) {
        ElementProperties eProperly = JalrovexUtils.Properties(trapTile.CurrentBlock.element);
        // The lantern prefab comes from the block's element properties.
        rt = Pooling.Instantiate(eProperly.lanternPrefab, UI.Inst.blockerHolder, trapTile.CurrentBlock.RT.position) as RectTransform;
        trapTile.CurrentBlock.CurrentTrapBlocker = rt.GetComponent<TrapBlocker>().Init(trapTile);
        Lanterns.Add(trapTile.CurrentBlock.CurrentTrapBlocker);
        trapTile.CurrentBlock.CurrentTrapBlocker.CurrentBlock = trapTile.CurrentBlock;
        rt.SetParent(trapTile.CurrentBlock.RT);
        trapTile.CurrentBlock.RT.SetParent(UI.Inst.blockedHolder);
        if (!Game.InitialAttack) {
            CameraManager.Inst.ScreenShake(.5f, .15f);
        }
        trapTile.CurrentBlock.anim.gameObject.SetActive(false);
        UpdatePossibleMoves();
        AttackQueue.PendingTrap = false;
    }

    public void SpawnNavigationBlock(Tile trapTile) {
        rt = Pooling.Instantiate(navigationBlockPrefab, UI.Inst.blockerHolder, trapTile.CurrentBlock.RT.position) as RectTransform;
        trapTile.CurrentBlock.CurrentTrapBlocker = rt.GetComponent<TrapBlocker>().Init(trapTile);
        // TrapBlocker.Remove takes the trap off this list again, as it does for Lanterns and
        // Clouds.
        NavigaionBlocks.Add(trapTile.CurrentBlock.CurrentTrapBlocker);
        trapTile.CurrentBlock.CurrentTrapBlocker.CurrentBlock = trapTile.CurrentBlock;
        rt.SetParent(trapTile.CurrentBlock.RT);
        trapTile.CurrentBlock.RT.SetParent(UI.Inst.blockedHolder);
        if (!Game.InitialAttack) {
            CameraManager.Inst.ScreenShake(.5f, .15f);
        }
        trapTile.CurrentBlock.anim.gameObject.SetActive(false);
        UpdatePossibleMoves();
        AttackQueue.PendingTrap = false;
    }

    public void Chain()
    {
        bool canTrap = false;
        Direction dir = Direction.Horizontal;
        int dirIndex = 0;
        // Only the last column (for a row) or the first row (for a column) is checked for a free
        // block. If no attempt succeeds, nothing spawns and no trap is pending.
        for (int i = 0; i < Simulator.Inst.maxRandomAttempts && !canTrap; i++)
        {
            // Integer Random.Range excludes its upper bound, so the cast receives 0 or 1. Any
            // value other than Vertical takes the Horizontal default.
            dir = (Direction)UnityEngine.Random.Range(0, 2);
            switch (dir)
            {
                case Direction.Horizontal:
                default:
                    dirIndex = UnityEngine.Random.Range(0, Settings.Inst.rows);
                        if (Board.Inst.Tiles[dirIndex][Settings.Inst.cols - 1].CurrentBlock && !Board.Inst.Tiles[dirIndex][Settings.Inst.cols - 1].CurrentBlock.CurrentTrapBlocker)
                    {
                        canTrap = true;
                    }
                    break;
                case Direction.Vertical:
                    dirIndex = UnityEngine.Random.Range(0, Settings.Inst.cols);
                    if (Board.Inst.Tiles[0][dirIndex].CurrentBlock && !Board.Inst.Tiles[0][dirIndex].CurrentBlock.CurrentTrapBlocker)
                    {
                        canTrap = true;
                    }
                    break;
            }
        }
        if (canTrap)
        {
            SpawnChain(dir, dirIndex);
            UpdatePossibleMoves();
        }
        // After a spawn, PendingTrap stays raised and the anchor block is in Game.AnimatingBlocks.
        // TrapBlocker.SpawnFinished clears both.
        AttackQueue.PendingTrap = canTrap;
    }

    public void SpawnChain(Direction dir, int index) {
        switch (dir) {
            case Direction.Horizontal:
            default:
                // A row chain anchors on its last column and a column chain on row 0, the same
                // tiles Chain checked.
                trapTile = Board.Inst.Tiles[index][Settings.Inst.cols - 1];
                break;
            case Direction.Vertical:
                trapTile = Board.Inst.Tiles[0][index];
                break;
        }
        // A vertical chain is placed one TileDistance up from its row-0 tile and turned 90
        // degrees.
        Vector3 pos = dir == Direction.Vertical ? trapTile.RT.position + Vector3.up * Board.Inst.TileDistance : trapTile.RT.position;
        rt = Pooling.Instantiate(chainPrefab, UI.Inst.chainHolder, pos) as RectTransform;
        if(dir == Direction.Vertical) {
            rt.Rotate(0, 0, 90);
        }
        TrapBlocker chain = rt.GetComponent<TrapBlocker>();
        switch (dir) {
            case Direction.Horizontal:
            default:
                // Every block in the line points to the same chain instance, and empty tiles are
                // skipped.
                for (int i = 0; i < Settings.Inst.cols; i++) {
                    if (Board.Inst.Tiles[index][i].CurrentBlock) {
                        Board.Inst.Tiles[index][i].CurrentBlock.CurrentTrapBlocker = chain;
                    }
                }
                break;
            case Direction.Vertical:
                for (int i = 0; i < Settings.Inst.rows; i++) {
                    if (Board.Inst.Tiles[i][index].CurrentBlock) {
                        Board.Inst.Tiles[i][index].CurrentBlock.CurrentTrapBlocker = chain;
                    }
                }
                break;
        }
        
        // TrapBlocker.IsAdjacent reads dir to choose between rows and columns.
        chain.dir = dir;
        // Init with health 0 makes the chain break on its first Damage call.
        chain.Init(trapTile);
        Chains.Add(chain);
        // This sets the chain's CurrentBlock to the anchor block, so the anchor tile must hold a
        // block. IsAdjacent measures from that block.
        trapTile.CurrentBlock.CurrentTrapBlocker.CurrentBlock = trapTile.CurrentBlock;
        rt.GetComponentInChildren<Animator>().SetTrigger("In");
        if (!Game.InitialAttack)
        {
            AudioController.Play("Ice_Spawn");
            CameraManager.Inst.ScreenShake(.5f, .15f);

        }
        
        Game.AnimatingBlocks.Add(trapTile.CurrentBlock);
        UpdatePossibleMoves();
    }

    /// <summary>
    /// Recounts the possible matches. When none remain and no bonuses are on the board, it wipes
    /// the board and advances Game.Turn; the Spawn methods call it after placing a trap.
    /// </summary>
    void UpdatePossibleMoves()
    {
        // Nothing is checked during the board's initial drop.
        if (Board.InitialDrop)
        {
            return;
        }
        Simulator.Inst.RevisePossibleMatches();
        if (Simulator.Inst.possibleMatches.Count == 0 && !Board.Inst.BonusesSpawned)
        {
            Board.Inst.Wipe(false, true);
            Game.Turn++;
        }
    }
}
