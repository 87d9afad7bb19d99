/*
 * Turns single-finger touches into block drags and swaps on the match board, routes taps to the
 * bomb and sword power-ups, and handles the Escape (back) key. Each frame, Update checks the back
 * key and then stops while the game blocks selection. Otherwise a raycast onto a tile starts a
 * drag through TileTouched, and the held block follows the finger along one locked axis. Lifting
 * the finger, or dragging past the release distance, calls TileReleased, which picks the neighbour
 * from the drag direction and asks Game to swap. fromTile, fromBlockT, touchInitPos and lockDir
 * carry the drag between frames, and the static SelectionInProgress stops new raycasts until
 * TileReleased clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CustomUtils;

public class Controls : MonoSingleton<Controls>
{
  #region Prefs
  /// <summary>
  /// Fraction of Board.TileDistance, measured in world units from the touched tile's centre, beyond
  /// which the block starts following the finger.
  /// </summary>
  public float dragLockDistance;
  public float blockLerpSpeed;
  public LayerMask tileLayers;
  /// <summary>
  /// In Exploration segments the release distance is TileDistance times this value; in other
  /// segments it is one TileDistance.
  /// </summary>
  public float multiplier;
  [Header("Dirty Debug")]
  public string cheatSequence;
  public GameObject[] screenshotDisableObjects;
  public Image screenshotBackground;
  #endregion
  #region Variables
  Tile fromTile, toTile;
  Transform fromTileT, fromBlockT;
  /// <summary>
  /// touchInitPos is the screen position where the drag began, and touchDelta is the current offset
  /// from it; the larger component of touchDelta picks both the lock axis and the swap neighbour.
  /// </summary>
  Vector2 touchInitPos, touchDelta;
  Direction lockDir;
  Tile raycastTile;
  List<EnemyVariant> enemyVariants;
  internal int curAllyIndex;
  internal AllyVariant allyVariant;
  /// <summary>
  /// Position in enemyVariants; it is set by GetEnemyIndex and stepped by the V debug key.
  /// </summary>
  int curEnemyIndex;
  int cheatProgress;
  float lastEvoTime;
  int prevTouches;
  #endregion
  #region Properties
  /// <summary>
  /// Set when a drag or a bomb placement starts and cleared at the end of TileReleased; while it is
  /// true, Update does not raycast for a new tile.
  /// </summary>
  public static bool SelectionInProgress { get; set; }
  public static bool BombPowerUp { get; set; }
  public static bool SwordPowerUp { get; set; }
  #endregion
  void Start()
  {
    // Static values outlive this component, so a power-up left pending from an earlier instance
    // would otherwise carry over.
    BombPowerUp = SwordPowerUp = false;
  }
  void Update()
  {
    // Check if back button pressed
    CheckBackButton();
    // Limit touch controls
    if(Game.SelectionLocked || Game.State == GameState.GameOver || Game.State == GameState.SpecialAttack || Board.Inst.BonusesSpawned || AttackQueue.Inst.StunLocked) return;
    // Tap-drag controls
    RaycastHit hit;
    if(Input.touchCount > 0 && !SelectionInProgress && Physics.Raycast(Camera.main.ScreenPointToRay(Input.touches[0].position), out hit, Mathf.Infinity, tileLayers))
    {
      raycastTile = hit.transform.GetComponent<Tile>();
      TileTouched(raycastTile);
    }
    if(fromBlockT && Input.touchCount > 0 && !BombPowerUp && !SwordPowerUp)
    {
      touchDelta = Input.touches[0].position - touchInitPos;
      // Distance from the tile's centre to the finger in world space, ignoring z; it is not
      // measured from the initial touch point.
      Vector2 worldDist = (Vector2)Camera.main.ScreenToWorldPoint(Input.touches[0].position) - (Vector2)fromTileT.position;
      float dist = worldDist.magnitude;
      // With TileDistance 1 and multiplier 1.5, an Exploration drag releases at 1.5 units and any
      // other drag at 1 unit, even while the finger is still down.
      if(dist > Board.Inst.TileDistance * (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Exploration ? multiplier : 1))
        TileReleased();
      else if(dist > Board.Inst.TileDistance * dragLockDistance)
      {
        // In Exploration segments the block does not follow the finger and lockDir stays None, so
        // the edge check below never matches.
        if(Levels.Inst.CurrentSegment.type != LevelSegment.Type.Exploration)
        {
          // The axis is chosen once, on the first frame past the lock distance, and ties go
          // horizontal: a touchDelta of (30,-30) locks Horizontal.
          if(lockDir == Direction.None)
            lockDir = Mathf.Abs(touchDelta.x) >= Mathf.Abs(touchDelta.y) ? Direction.Horizontal : Direction.Vertical;
          switch(lockDir)
          {
          case Direction.Horizontal: MoveHorizontal(); break;
          case Direction.Vertical: MoveVertical(); break;
          }
        }
        // Row 0 is at the top, since a positive world y points toward it. Dragging outward from an
        // edge tile, such as up from row 0 or right from the last column, snaps the block back and
        // signals SelectionReady.
        if((lockDir == Direction.Vertical && (worldDist.y > 0 && fromTile.row == 0 || worldDist.y < 0 && fromTile.row == Settings.Inst.rows - 1)) ||
          (lockDir == Direction.Horizontal && (worldDist.x > 0 && fromTile.col == Settings.Inst.cols - 1 || worldDist.x < 0 && fromTile.col == 0)))
        {
          fromTile.LerpBlock();
          Game.Inst.SelectionReady();
          return;
        }
      }
      else if(lockDir != Direction.None)
      {
        // When the finger returns inside the lock distance, the axis is freed and the block snaps
        // home, so the next pass can lock a different axis.
        lockDir = Direction.None;
        fromTile.LerpBlock();
      }
    }
    else if(Input.touchCount == 0)
    {
      if(fromTile || BombPowerUp) TileReleased();
      // A completed TileReleased sets fromTile to null, so this runs only when TileReleased
      // returned early, and it sends the block back to its tile.
      if(fromTile) fromTile.LerpBlock();
      fromTile = toTile = null;
      fromBlockT = null;
    }
  }
  void CheckBackButton()
  {
    // The back key is ignored while any direct child of NUF.Inst is active.
    bool popupActive = false;
    if(NUF.Inst.gameObject.activeInHierarchy)
      foreach(Transform child in NUF.Inst.transform)
        if(child.gameObject.activeInHierarchy) popupActive = true;
    if(Input.GetKeyDown(KeyCode.Escape) && !MapNode.BackButtonDelay && !popupActive && !ButtonDisabler.ButtonsDisabled && !Story.StoryActive && !Game.EorScreenOn)
    {
      // Outside a game, back is tried in order: PanelManager's own back, leaving character select,
      // leaving the map, popping the nav stack, and finally a quit confirmation.
      if(!Game.GameStarted)
      {
        if(PanelManager.Inst.BackButton()) return;
        if(UI.Inst.OtherCharacterSelect) CharacterManager.Inst.BackToLevelSelect();
        else if((UI.Inst.BackButtonStack.Count == 1 || UI.Inst.PrevNavPanel == "Map") && Map.Inst.MapOn) Map.Inst.Back();
        else if(UI.Inst.BackButtonStack.Count > 1 && UI.Inst.NavButtonPressed)
        {
          // Pops the top entry, clicks the entry under it, then pops that one too; with a stack of
          // [Home, Shop, Items], Shop's onClick runs and Home is left, plus whatever that click
          // adds.
          UI.Inst.BackButtonStack.RemoveLast();
          UI.Inst.BackButtonStack.Last().onClick.Invoke();
          UI.Inst.BackButtonStack.RemoveLast();
        }
        else
          UI.Inst.TriggerYesNoPopup(Localisation.Inst.GetLocalisedString("Do you wish to quit the game?", name), Game.Inst.Quit);
      }
      else if(!NUF.Inst.TutorialPanelActive)
      {
        // During a game the first back press pauses and opens the Pause panel; while paused, back
        // goes through PanelManager and unpauses only once its back stack is empty.
        if(!Game.Paused)
        {
          Game.Inst.SetPause(true);
          PanelManager.Inst.Transition(PanelID.Pause, "On");
        }
        else if(PanelManager.Inst.BackButton() && PanelManager.Inst.BackStack.Count == 0)
          Game.Inst.SetPause(false);
      }
    }
  }
  #region Move Block Methods
  void MoveHorizontal()
  {
    // Each frame the block moves blockLerpSpeed of the remaining gap toward the finger's x,
    // keeping the tile's y; at 0.5 it covers half the gap per frame.
    fromBlockT.position = Vector3.Lerp(fromBlockT.position, new Vector3(Camera.main.ScreenToWorldPoint(Input.touches[0].position).x, fromTileT.position.y, fromBlockT.position.z),
      blockLerpSpeed);
  }
  void MoveVertical()
  {
    fromBlockT.position = Vector3.Lerp(fromBlockT.position, new Vector3(fromTileT.position.x, Camera.main.ScreenToWorldPoint(Input.touches[0].position).y, fromBlockT.position.z), blockLerpSpeed);
  }
  #endregion
  #region Tile Events
  /// <summary>
  /// Rejects the touch while a block is already held, in the locked game states, on stone blocks,
  /// and on trap-blocked blocks. With the sword, Lantern and Navigation traps block the touch;
  /// without it, every trap except Bomb does.
  /// </summary>
  public void TileTouched(Tile tile)
  {
    if(fromBlockT || Game.SelectionLocked || Game.State == GameState.GameOver || Game.State == GameState.SpecialAttack ||
      Board.Inst.BonusesSpawned || AttackQueue.Inst.StunLocked || Board.InitialDrop || tile.CurrentBlock && 
      (tile.CurrentBlock.type == BlockType.Stone || tile.CurrentBlock.CurrentTrapBlocker &&
      ((SwordPowerUp && (tile.CurrentBlock.CurrentTrapBlocker.type == TrapBlocker.Type.Lantern || tile.CurrentBlock.CurrentTrapBlocker.type == TrapBlocker.Type.Navigation)) ||
      (!SwordPowerUp && tile.CurrentBlock.CurrentTrapBlocker.type != TrapBlocker.Type.Bomb)))) return;
    // Debug: holding B marks the block to spawn an L-match block (with Alt), a T-match block (with
    // Shift) or a bomb block when removed, detaches it, and resets Game's block lists and
    // pending-explosion count.
    if(Input.GetKey(KeyCode.B) && tile.CurrentBlock)
    {
      if(Input.GetKey(KeyCode.LeftAlt)) tile.CurrentBlock.SpawnOnRemove = Board.Inst.lMatchBlock;
      else if(Input.GetKey(KeyCode.LeftShift)) tile.CurrentBlock.SpawnOnRemove = Board.Inst.tMatchBlock;
      else tile.CurrentBlock.SpawnOnRemove = Board.Inst.bombBlock;
      tile.DisconnectBlock();
      Game.AnimatingBlocks = new List<Block>();
      Game.MovingBlocks = new List<Block>();
      Game.PendingExplosions = 0;
      return;
    }
    if(Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && tile.CurrentBlock)
    {
      // Ctrl+Shift with a letter picks the element of the regular block to spawn on removal; Moon
      // is used when no letter is held.
      Element element = Element.Moon;
      if(Input.GetKey(KeyCode.W)) element = Element.Water;
      else if(Input.GetKey(KeyCode.E)) element = Element.Nature;
      else if(Input.GetKey(KeyCode.F)) element = Element.Fire;
      else if(Input.GetKey(KeyCode.S)) element = Element.Sun;
      else if(Input.GetKey(KeyCode.T)) element = Element.Teal;
      else if(Input.GetKey(KeyCode.R)) element = Element.Orange;
      tile.CurrentBlock.SpawnOnRemove = Board.BlockGroups[element].regular;
      tile.DisconnectBlock();
      Game.AnimatingBlocks = new List<Block>();
      Game.MovingBlocks = new List<Block>();
      Game.PendingExplosions = 0;
      return;
    }
    if(BombPowerUp)
    {
      if(tile && tile.CurrentBlock)
      {
        // Using the bomb destroys the touched block, uses up the power-up, marks a turn as
        // following a boost, and locks further selection.
        Board.LoopInProgress = true;
        Board.PlayerMatchMade = true;
        Board.Inst.DestroyBlock(tile);
        BombPowerUp = false;
        Boosts.Inst.TurnAfterBoost = true;
        Game.SelectionLocked = true;
        UpsightJalrovex.LevelPowerUpUsed(Game.CurrentMapNode.LevelNumber, UpsightJalrovex.PowerUpType.Bomb);
      }
      return;
    }
    else if(SwordPowerUp)
    {
      if(tile && tile.CurrentBlock)
        Boosts.Inst.SliceBlock(tile);
      return;
    }
    fromTile = tile;
    fromTileT = tile.transform;
    fromBlockT = fromTile.CurrentBlock.transform;
    // Moves the held block to the end of its parent's child order.
    fromBlockT.SetAsLastSibling();
    // TileTouched is public and may run without a touch; touchInitPos then keeps its earlier
    // value.
    if(Input.touchCount > 0)
      touchInitPos = Input.touches[0].position;
    Game.Inst.HideHint();
    SelectionInProgress = true;
  }
  public void TileEntered(Tile tile)
  {
    // Remembers the last tile entered unless its block is stone or has a trap other than Bomb, or
    // the board is still in its initial drop.
    if((tile.CurrentBlock && ((tile.CurrentBlock.CurrentTrapBlocker && tile.CurrentBlock.CurrentTrapBlocker.type != TrapBlocker.Type.Bomb) || tile.CurrentBlock.type == BlockType.Stone))
      || Board.InitialDrop) return;
    toTile = tile;
  }
  public void TileReleased()
  {
    // During a special attack, only a DamageAbility blocks the release; other abilities let it
    // through.
    if(!SelectionInProgress || Game.State == GameState.GameOver || (Game.State == GameState.SpecialAttack && Abilities.CurrentAbility is DamageAbility) ||
      Board.Inst.BonusesSpawned || AttackQueue.Inst.StunLocked || Board.InitialDrop)
    {
      return;
    }
    // Power-up releases skip the swap but still reset the shared drag state below.
    if(!SwordPowerUp && !BombPowerUp)
    {
      if(fromTile)
      {
        // Swap the tiles
        Tile otherTile = null;
        // The larger screen axis picks the neighbour, and ties go to the vertical branch. A
        // touchDelta of (40,-10) selects col+1, and (5,20) selects row-1, because screen y grows
        // upward.
        if(Mathf.Abs(touchDelta.x) > Mathf.Abs(touchDelta.y))
        {
          int n = fromTile.col + (touchDelta.x > 0 ? 1 : -1);
          // A swap off the board edge leaves otherTile unset, so the drag snaps back.
          if(n >= 0 && n < Settings.Inst.cols)
            otherTile = Board.Inst.Tiles[fromTile.row][fromTile.col + (touchDelta.x > 0 ? 1 : -1)];
        }
        // A release with no drag has no direction and snaps back as well.
        else if(touchDelta.y != 0)
        {
          int n = fromTile.row + (touchDelta.y > 0 ? -1 : 1);
          if(n >= 0 && n < Settings.Inst.rows)
            otherTile = Board.Inst.Tiles[fromTile.row + (touchDelta.y > 0 ? -1 : 1)][fromTile.col];
        }
        // Here any trap on the neighbour, Bomb included, refuses the swap, as does a stone block;
        // the drag then snaps back.
        if(!otherTile || otherTile.CurrentBlock && (otherTile.CurrentBlock.CurrentTrapBlocker || otherTile.CurrentBlock.type == BlockType.Stone))
        {
          fromTile.LerpBlock();
          Game.Inst.SelectionReady();
        }
        else Game.Inst.ActionSwap(fromTile, otherTile);
      }
      else
      {
        if(fromTile) fromTile.LerpBlock();
        Game.Inst.SelectionReady();
      }
    }
    Board.TileSwapped1 = fromTile;
    // The second swapped tile is read from Game.LastToTile, not from the neighbour chosen here.
    Board.TileSwapped2 = Game.Inst.LastToTile;
    fromTile = toTile = null;
    fromBlockT = null;
    lockDir = Direction.None;
    SelectionInProgress = false;
  }
  #endregion
  public void BombPowerUpPressed()
  {
    // Needs at least one active touch. With BombPowerUp set, Update does not drag this block, and
    // lifting the finger calls TileReleased, which clears fromBlockT.
    fromBlockT = Pooling.Instantiate(Board.Inst.bombBlock, UI.Inst.effectsHolder, Input.touches[0].position.SetZ(Effects.Inst.effectsDepth));
    BombPowerUp = true;
    SelectionInProgress = true;
  }
  #region Debug
  void CheckDebugControls()
  {
    if(Input.GetKeyDown(KeyCode.C))
    {
      if(Input.GetKey(KeyCode.LeftShift))
        ((OrigamiSegment)Levels.Inst.CurrentSegment).CaptureChance = 0;
      else
        ((OrigamiSegment)Levels.Inst.CurrentSegment).CaptureChance = 1;
    }
    if(Input.GetKeyDown(KeyCode.P))
    {
      SaveData.Coins += 1000;
      SaveData.Gems += 1000;
      SaveData.Notes += 5;
      SaveData.Eggs += 5;
    }
    if(Input.GetKeyDown(KeyCode.E))
    {
      SaveData.Paper += 1000;
    }
    if(Input.GetKeyDown(KeyCode.R))
    {
      PlayerPrefs.DeleteAll();
      Caching.CleanCache();
    }
    if(Input.GetKeyDown(KeyCode.O))
    {
      SaveData.Paper = 0;
      SaveData.Gems = 0;
    }
    // A: Shift+Alt triggers the enemy's ability, Shift alone fills the enemy bar, and otherwise
    // the player or exploration bar is filled, depending on segment type.
    if(Input.GetKeyDown(KeyCode.A))
    {
      if(Input.GetKey(KeyCode.LeftShift))
      {
        if(Input.GetKey(KeyCode.LeftAlt))
          Enemy.Character.Ability.Trigger(Enemy.Character);
        else
          UI.Inst.enemyAbilityBar.Fill();
      }
      else if(Levels.Inst.CurrentSegment.type == LevelSegment.Type.Combat)
        UI.Inst.playerAbilityBar.Fill();
      else
        UI.Inst.explorationAbilityBar.Fill();
    }
    if(Input.GetKeyDown(KeyCode.S))
      Game.SetScore(Game.Score + 10);
    if(Input.GetKeyDown(KeyCode.H))
    {
      Player.Health += 9999999;
    }
    if(Input.GetKeyDown(KeyCode.K))
    {
      if(GachaGame.Inst.Active) GachaGame.Inst.StartCoroutine(GachaGame.Inst.EndGame(true));
      else if(Input.GetKey(KeyCode.LeftShift)) Game.Inst.EndRound(false);
      else Game.Inst.EndRound(true);
    }
    // D: Shift outside a game unlocks every map node and Alt unlocks every character; inside a
    // game it hits the player (Shift) or the enemy for their current health minus one.
    if(Input.GetKeyDown(KeyCode.D))
    {
      if(Input.GetKey(KeyCode.LeftShift) && !Game.GameStarted)
        DebugUnlockAllMapNodes();
      if(Input.GetKey(KeyCode.LeftAlt))
        UnlockAllCharacters();
      if(Game.GameStarted)
      {
        if(Input.GetKey(KeyCode.LeftShift))
          MonoSingleton<Player>.Inst.Hit(Player.Health - 1);
        else
          MonoSingleton<Enemy>.Inst.Hit(Enemy.Health - 1);
      }
    }
    // Shift+W restarts the round and resets tutorial progress; plain W wipes the board.
    if(Input.GetKeyDown(KeyCode.W) && !Input.GetKey(KeyCode.LeftControl))
    {
      if(Input.GetKey(KeyCode.LeftShift))
      {
        Game.Inst.RestartRoundWithTransition();
        NUF.TutorialProgress = 0;
      }
      else
        Board.Inst.Wipe(false, true);
    }
    if(Input.GetKeyDown(KeyCode.N))
    {
      DebugUnlockNextLevel();
    }
    if(Input.GetKeyDown(KeyCode.U))
      Simulator.Inst.UpdatePossibleMatches();
    if(Input.GetKeyDown(KeyCode.V))
    {
      Pooling.Destroy(Enemy.Character.gameObject);
      // Steps to the next enemy, or to the previous one with Alt. With Shift, landing on a
      // multiple of five jumps back five, so 9 becomes 10 and then 5. The lines below wrap the
      // index into the list's range. enemyVariants must first be filled by GetEnemyIndex.
      int result = Input.GetKey(KeyCode.LeftAlt) ? --curEnemyIndex : ++curEnemyIndex;
      if(result % 5 == 0 && Input.GetKey(KeyCode.LeftShift)) curEnemyIndex -= 5;
      if(curEnemyIndex == enemyVariants.Count) curEnemyIndex = 0;
      if(curEnemyIndex < 0) curEnemyIndex += enemyVariants.Count;
      if(curEnemyIndex >= enemyVariants.Count) curEnemyIndex -= enemyVariants.Count;
      Enemy.Inst.SpawnEnemy(enemyVariants[curEnemyIndex], true);
      Enemy.Character.characterAnim.Play("Idle", 0, 0);
    }
    if(Input.GetKeyDown(KeyCode.KeypadMinus))
      SaveData.Paper = 0;
    if(Input.GetKeyDown(KeyCode.O))
      ((ExplorationSegment)Levels.Inst.CurrentSegment).PassObstacle();
    if(Input.GetKeyDown(KeyCode.KeypadEnter))
      SaveData.Paper = 1;
    if(Input.GetKeyDown(KeyCode.Backspace))
      Map.Inst.Back();
    if(Input.GetKeyDown(KeyCode.Alpha1))
      Gatcha.Inst.AddChest(Rarity.Common);
    if(Input.GetKeyDown(KeyCode.Alpha2))
      Gatcha.Inst.AddChest(Rarity.Rare);
    if(Input.GetKeyDown(KeyCode.Alpha3))
      Gatcha.Inst.AddChest(Rarity.Epic);
    if(Input.GetKeyDown(KeyCode.Alpha4))
      Gatcha.Inst.AddChest(Rarity.Legendary);
    if(Input.GetKeyDown(KeyCode.Alpha8))
    {
      SaveData.Notes = 999;
      SaveData.Coins += 10000;
      SaveData.Gems += 10000;
      SaveData.Paper += 1000;
    }
    if(Input.GetKeyDown(KeyCode.KeypadMultiply))
    {
      SaveData.SetCaptured(NUF.Inst.autoSelectAlly1Code, true);
      SaveData.SetCaptured(NUF.Inst.autoSelectAlly2Code, true);
      SaveData.SetSelectedAlly(0, NUF.Inst.autoSelectAlly1Code);
      SaveData.SetSelectedAlly(1, NUF.Inst.autoSelectAlly2Code);
    }
    if(Input.GetKeyDown(KeyCode.Slash))
    {
      RemoteOTA.Inst.LoadImages();
    }
  }
  public void DebugUnlockAllMapNodes()
  {
    SaveData.Notes = 999;
    SaveData.Coins += 10000;
    SaveData.Gems += 10000;
    SaveData.Paper += 1000;
    SaveData.MenuTutorialShown("Helmets");
    SaveData.MenuTutorialShown("Swords");
    SaveData.MenuTutorialShown("Blasts");
    // Repeats until GetLevelSegment returns no segment, and each pass raises StoryLevel by one.
    while(Levels.Inst.GetLevelSegment())
      DebugUnlockNextLevel();
    SaveData.PrevUnlockedChapters = Levels.Inst.UnlockedChapters;
  }
  /// <summary>
  /// Grants the Origami segment's reward ally, advances StoryLevel, and refreshes two buttons:
  /// character select turns on at three or more unlocked allies, and the store once StoryLevel
  /// passes 9, so going from 9 to 10 enables it.
  /// </summary>
  public void DebugUnlockNextLevel()
  {
    SaveData.PrevUnlockedChapters = Levels.Inst.UnlockedChapters;
    LevelSegment segment = Levels.Inst.GetLevelSegment();
    if(segment is OrigamiSegment) SaveData.SetCaptured(((OrigamiSegment)segment).rewardAllyCode, true);
    SaveData.StoryLevel++;
    // In the editor with disableInEditor set, reaching origamiUnlockStoryLevel also grants
    // origamiUnlockCode1.
    if(SaveData.StoryLevel == NUF.Inst.origamiUnlockStoryLevel && Application.isEditor && NUF.Inst.disableInEditor)
      SaveData.SetCaptured(NUF.Inst.origamiUnlockCode1, true);
    UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.CharSelectButton, CharacterManager.Inst.AlliesUnlocked >= 3);
    UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.StoreButton, SaveData.StoryLevel > 9);
  }
  public void DebugFillMeUp()
  {
    SaveData.Notes = 999;
    SaveData.Coins += 10000;
    SaveData.Gems += 10000;
    SaveData.Paper += 1000;
    SaveData.Eggs += 9999;
    Gatcha.Inst.AddChest(Rarity.Legendary);
    Gatcha.Inst.AddChest(Rarity.Epic);
    Gatcha.Inst.AddChest(Rarity.Rare);
    Gatcha.Inst.AddChest(Rarity.Common);
  }
  public void UnlockAllCharacters()
  {
    // Marks every ally in AllyLookup as captured, and then one more code that is not taken from
    // the lookup.
    foreach(string c in CharacterManager.AllyLookup.Keys)
      SaveData.SetCaptured(c, true);
    SaveData.SetCaptured("A27S", true);
  }
  public void GetEnemyIndex()
  {
    // Copies the enemy lookup's values in their enumeration order and points curEnemyIndex at the
    // current enemy's variant; if none matches, the index keeps its earlier value.
    enemyVariants = new List<EnemyVariant>(CharacterManager.EnemyLookup.Values);
    for(int i = 0; i < enemyVariants.Count; i++)
      if(enemyVariants[i] == Enemy.Character.Variant) curEnemyIndex = i;
  }
  #endregion
  #region Public cheats
  public void SoundButtonPressed() => CheckCheat('L');
  public void MusicButtonPressed() => CheckCheat('R');
  void CheckCheat(char c)
  {
  }
  #endregion
}
