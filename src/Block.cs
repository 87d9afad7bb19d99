/*
 * Models one board piece as a Unity component that moves from Idle to Matched to Used. Match marks
 * an idle piece as matched, damaging or stripping trap blockers on the way, and starts its match
 * animation. Use then consumes a matched piece: it awards score and sends wisps according to the
 * current level segment type, and for bomb, horizontal, vertical, L and T pieces it calls Match on
 * other tiles' pieces, so one match can cascade across the board. Drop detaches a piece from its
 * tile, and Remove returns it to the pool. State shared with the rest of the game lives in statics
 * and singletons such as Game.AnimatingBlocks, Game.MovingBlocks, the Traps lists and Board flags,
 * so callers must run Match before Use, because Use returns at once unless the state is Matched.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

[Serializable]
public class Block : MonoBehaviour{
  /// <summary>
  /// Match moves an Idle piece to Matched, and Use moves it to Used; Use ignores any piece that is
  /// not Matched, so a repeat call on a used piece does nothing.
  /// </summary>
  public enum State{
    Idle,
    Matched,
    Used
  }

  public RectTransform RT{
    // The cast is done once and cached in _rt; Unity's null check on the cached object makes a
    // destroyed reference fetch again, and the cast throws if the transform is not a
    // RectTransform.
    get => _rt ? _rt : _rt = (RectTransform)transform;
  }

  /// <summary>
  /// Match overwrites this with the tile it is given; Use reads its row and col for blast patterns,
  /// and Drop disconnects the piece from it.
  /// </summary>
  public Tile CurrentTile{ get; set; }

  /// <summary>
  /// Use records this position for egg pieces in EasterHunt.CurrentRoundCollectedPositions.
  /// </summary>
  public CustomUtils.GridPos InitPos{ get; set; }

  public State CurrentState{ get; set; }

  public GameObject SpawnOnRemove{ get; set; }

  public Direction MatchDir{ get; set; }

  /// <summary>
  /// Passed to every wisp this piece spawns; Awake resets it to 0.
  /// </summary>
  public float PositionInMatch{ get; set; }

  public IEnumerator MovementCoroutine{ get; set; }

  public Transform TrapEffect{ get; set; }

  /// <summary>
  /// The trap overlaying this piece; its type decides whether Match is blocked, damages the trap,
  /// or strips it, and RemoveTrapBlocker sets it back to null.
  /// </summary>
  public TrapBlocker CurrentTrapBlocker{ get; set; }

  /// <summary>
  /// In Combat, only an attack piece with this flag fires the attack when its wisp lands, and for
  /// other elements it lets a wisp spawn even when spawnSingleDamageWisp is set; Use clears it at
  /// the end.
  /// </summary>
  public bool RandomBlockInMatch{ get; set; }

  /// <summary>
  /// Use applies match4PointMultiplier when this is exactly 4 and match5PointMultiplier for
  /// anything above 4, so sizes 5 and 6 score alike.
  /// </summary>
  public int CurrentMatchSize{ get; set; }

  public bool IgnoreNextDrop{ get; set; }

  /// <summary>
  /// True for every type except the four listed, so Bomb, Horizontal, Vertical, MatchL and MatchT
  /// all count as special.
  /// </summary>
  public bool IsSpecial => type != BlockType.Regular &&
                           type != BlockType.Stone &&
                           type != BlockType.Origami &&
                           type != BlockType.Egg;

  /// <summary>
  /// Use looks up this piece's points, charge effect and egg value by this element.
  /// </summary>
  public Element element;
  public BlockType type;

  /// <summary>
  /// Match sets its "Match" trigger, and Remove turns its game object back on before pooling.
  /// </summary>
  public Animator anim;
  public GameObject verticalContainer;
  public GameObject horizontalContainer;

  /// <summary>
  /// -1 means no id has been assigned yet.
  /// </summary>
  private int id = -1;
  private RectTransform _rt;

  /// <summary>
  /// While false, Match returns at once; StartCooldown clears it for the rest of one frame.
  /// </summary>
  private bool matchable{
    get => _matchable;

    set{
      _matchable = value;
    }
  }

  private bool abilityBarChecked;
  private bool _matchable;

  /// <summary>
  /// Scratch field shared by the Horizontal and Vertical loops and DelayedMatch; each of them
  /// assigns it before reading it.
  /// </summary>
  private Tile targetTile;

  /// <summary>
  /// Unity calls Awake once per component instance, so these defaults hold when the piece is first
  /// created.
  /// </summary>
  private void Awake(){
    matchable = true;

    CurrentState  = State.Idle;
    SpawnOnRemove = null;

    abilityBarChecked = false;

    PositionInMatch   = 0;
    CurrentMatchSize  = 0;

    if(id == -1){
      // Post-increment: if the counter is 0, this piece gets id 0 and the counter moves to 1.
      id = Game.BlockCounter++;
    }
  }

  /// <summary>
  /// Matches on the current tile with every default; RemoveTrapBlocker uses it to match a piece
  /// freed from a Lantern or Navigation trap.
  /// </summary>
  public void Match(){
    Match(CurrentTile);
  }

  /// <summary>
  /// specialTileMatch is true when a special piece's blast calls this, and false for an ordinary
  /// line match; animationFlagAlreadySet tells it the caller has already added the piece to
  /// Game.AnimatingBlocks.
  /// </summary>
  public void Match(Tile tile, MatchEffect effect = MatchEffect.Regular,
                    bool animationFlagAlreadySet = false,
                    bool specialTileMatch = false){
    // Only an Idle, non-Stone, matchable piece goes on, so once the piece reaches Matched at the
    // end, a second call on the same piece is ignored.
    if(CurrentState != State.Idle || type == BlockType.Stone || !matchable){
      return;
    }

    // The tile is stored before trap handling because the Bomb path below calls Use and Drop,
    // which both read CurrentTile.
    this.CurrentTile = tile;

    if(CurrentTrapBlocker){
      // A Bomb trap runs the whole life cycle at once: the trap is removed with animation, the
      // state is forced to Matched so Use will act, then the piece is used, detached from its tile
      // and pooled without playing its match trigger.
      if(CurrentTrapBlocker.type == TrapBlocker.Type.Bomb){
        RemoveTrapBlocker(true);

        CurrentState = State.Matched;

        Use();
        Drop();
        Remove();

        return;
      }

      // An Urn shields its piece from line matches; only a special blast or an active
      // Controls.SwordPowerUp gets through to the damage step below.
      if(CurrentTrapBlocker.type == TrapBlocker.Type.Urn &&
         !specialTileMatch && !Controls.SwordPowerUp){
        return;
      }

      // Lantern and Navigation traps ignore special blasts completely; only a line match on the
      // piece itself reaches the removal branch below.
      if((CurrentTrapBlocker.type == TrapBlocker.Type.Navigation ||
          CurrentTrapBlocker.type == TrapBlocker.Type.Lantern) &&
         specialTileMatch){
        return;
      }
    }

    // A line match on an untrapped piece damages the traps next to its tile; every other case,
    // meaning any trapped piece or any special blast, goes to the else branch.
    if(!specialTileMatch && !CurrentTrapBlocker){
      CustomUtils.EdUtils.ReverseForEach(MonoSingleton<Traps>.Inst.Chains,
                                         tb => {
                                           if(tb.IsAdjacent(tile) &&
                                              !specialTileMatch){
                                             tb.Damage();
                                           }
                                         });

      CustomUtils.EdUtils.ReverseForEach(MonoSingleton<Traps>.Inst.IceBlocks,
                                         tb => {
                                           if(tb.IsAdjacent(tile)){
                                             tb.Damage();
                                           }
                                         });

      CustomUtils.EdUtils.ReverseForEach(MonoSingleton<Traps>.Inst.GrassBlocks,
                                         tb => {
                                           if(tb.IsAdjacent(tile)){
                                             // A neighbouring grass piece gets a one-frame
                                             // cooldown before the damage, so no other Match call
                                             // in this frame can match that piece.
                                             tb.CurrentBlock.StartCooldown();
                                             tb.Damage();
                                           }
                                         });

      CustomUtils.EdUtils.ReverseForEach(MonoSingleton<Traps>.Inst.Urns,
                                         tb => {
                                           if(tb.IsAdjacent(tile) &&
                                              !specialTileMatch){
                                             tb.Damage();
                                           }
                                         });

      // Neighbouring lanterns are freed by an adjacent match only when lanternMatchAround is set;
      // otherwise a lantern is freed only by matching its own piece.
      if(MonoSingleton<Board>.Inst.lanternMatchAround){
        CustomUtils.EdUtils.ReverseForEach(MonoSingleton<Traps>.Inst.Lanterns,
                                           tb => {
                                             if(tb.IsAdjacent(tile) &&
                                                !specialTileMatch){
                                               tb.CurrentBlock.
                                                  RemoveTrapBlocker(true);
                                             }
                                           });
      }

      // The Lantern and Cloud passes call RemoveTrapBlocker, which removes the entry from the same
      // Traps list being walked.
      CustomUtils.EdUtils.ReverseForEach(MonoSingleton<Traps>.Inst.Clouds,
                                         tb => {
                                           if(tb.IsAdjacent(tile) &&
                                              !specialTileMatch){
                                             tb.CurrentBlock.RemoveTrapBlocker(
                                                                   true);

                                             Traps.CloudDestroyed = true;
                                           }
                                         });
    } else{
      // Chain, Urn, Grass and Frozen traps absorb the hit: the trap takes one Damage, the piece
      // stays Idle, and the cooldown stops another Match on it in this frame.
      if(CurrentTrapBlocker){
        if(CurrentTrapBlocker.type == TrapBlocker.Type.Chain ||
           CurrentTrapBlocker.type == TrapBlocker.Type.Urn   ||
           CurrentTrapBlocker.type == TrapBlocker.Type.Grass ||
           CurrentTrapBlocker.type == TrapBlocker.Type.Frozen){
          CurrentTrapBlocker.Damage();

          StartCooldown();

          return;
        }
      }

      // Cloud, Bramble and Navigation traps, and Lantern when lanternMatchAround is off, are
      // stripped instead, and the piece stays Idle behind them.
      if(CurrentTrapBlocker){
        if(CurrentTrapBlocker.type == TrapBlocker.Type.Cloud ||
           CurrentTrapBlocker.type == TrapBlocker.Type.Bramble ||
           CurrentTrapBlocker.type == TrapBlocker.Type.Navigation ||
           (CurrentTrapBlocker.type == TrapBlocker.Type.Lantern &&
            !MonoSingleton<Board>.Inst.lanternMatchAround)){
          if(CurrentTrapBlocker.type == TrapBlocker.Type.Cloud){
            Traps.CloudDestroyed = true;
          }

          // For Lantern and Navigation, RemoveTrapBlocker ends by calling Match() on the freed
          // piece unless Board.Wiping, so that piece is matched here before the cooldown starts.
          RemoveTrapBlocker(true);

          StartCooldown();

          return;
        }
      }
    }

    // When the caller has already registered the piece, it is not added to Game.AnimatingBlocks a
    // second time.
    if(!animationFlagAlreadySet){
      if(!CurrentTrapBlocker
         || (CurrentTrapBlocker.type != TrapBlocker.Type.Chain &&
             CurrentTrapBlocker.type != TrapBlocker.Type.Urn &&
             CurrentTrapBlocker.type != TrapBlocker.Type.Frozen)){
        Game.AnimatingBlocks.Add(this);
      }
    }

    // The trigger is set through WaitForCondition, so a piece whose animator is inactive gets
    // "Match" once it becomes active; the coroutine runs on the Game singleton, so disabling this
    // piece does not stop it.
    MonoSingleton<Game>.Inst.StartCoroutine(CustomUtils.EdUtils.WaitForCondition(() => anim.isActiveAndEnabled,
                                                                 () => anim.SetTrigger("Match")));

    // Only the row and column clears from Horizontal and Vertical pieces pass these effects, so
    // this sound marks pieces swept by them.
    if(effect == MatchEffect.RipVertical || effect == MatchEffect.RipHorizontal){
      AudioController.Play("Match_VertHorz");
    }

    // Element.Empty in WaitForElementMatch accepts any element; the first matching piece sets
    // ContinueTutorialOnNextTurn, hides the darken mask and resets the wait, and the inner guard
    // stops later pieces repeating this.
    if((MonoSingleton<NUF>.Inst.WaitForElementMatch == element)
       || (MonoSingleton<NUF>.Inst.WaitForElementMatch == Element.Empty)){
      if(!MonoSingleton<NUF>.Inst.ContinueTutorialOnNextTurn){
        MonoSingleton<NUF>.Inst.ContinueTutorialOnNextTurn = true;

        if(MonoSingleton<NUF>.Inst.CurrentDarkenMask){
          MonoSingleton<NUF>.Inst.CurrentDarkenMask.SetActive(false);
        }

        MonoSingleton<NUF>.Inst.WaitForElementMatch = Element.Empty;
      }
    }

    // Only a piece that reaches Matched here can be consumed by Use.
    if(!CurrentTrapBlocker ||
       (CurrentTrapBlocker.type != TrapBlocker.Type.Chain &&
        CurrentTrapBlocker.type != TrapBlocker.Type.Urn)){
      CurrentState = State.Matched;
    }
  }

  /// <summary>
  /// Consumes a Matched piece in three stages: score and popups, per-segment effects chosen by the
  /// level segment type, then for special types the blast on other tiles. Because the state becomes
  /// Used before the blast, the blast's call on this piece's own tile stops at Match's guard.
  /// </summary>
  public void Use(){
    if(CurrentState != State.Matched){
      return;
    }

    CurrentState = State.Used;

    // Gacha notes are counted only when the wisp reaches the player's hit locator, not when the
    // piece is used.
    if(element == Element.Gacha){
      AudioController.Play("Match_Music");

      var p           = transform.position;
      var target      = Player.Character.locatorHitEffect;
      var properties  = JalrovexUtils.Properties(Element.Gacha);
      
      new Effects.GeneralWisp(p,
                              target,
                              () => {
                                SaveData.Notes++;
                                Game.NotesWonInRound++;
                              },
                              properties.chargeEffect,
                              PositionInMatch).FloatToTarget();
    }

    // Egg value comes from the element's properties, and the collected position and an analytics
    // entry are appended for the round.
    if(type == BlockType.Egg){
      AudioController.Play("Block_Egg");

      var eggProps = JalrovexUtils.Properties(element);
      var eggValue = eggProps.eggValue;

      EasterHunt.CurrentRoundCollectedValue += eggValue;
      EasterHunt.CurrentRoundCollectedPositions.Add(InitPos);

      EasterHunt.CurrentRoundCollectedAnalytics.Add(new(){
                                                           {
                                                               "egg_type", element.ToString()
                                                           },
                                                           {
                                                               "egg_value", eggValue.ToString()
                                                           },
                                                           {
                                                               "egg_level_index", MonoSingleton<Levels>.Inst.CurrentLevel.number
                                                           }
                                                       });
    }

    AudioController.Play("Match");
    AudioController.Play("Match_Explo");

    // Base points come from the element's properties; the multipliers below scale them and
    // truncate through the int cast.
    var props  = JalrovexUtils.Properties(element);
    var points = props.points;

    var boardInst = MonoSingleton<Board>.Inst;
    var gameInst  = MonoSingleton<Game>.Inst;

    // The multiplier array is indexed by the count stored for this element, so that count must be
    // a valid index; for example 10 points with a 1.25 multiplier gives (int)12.5 = 12.
    if(Board.sameElementMatches != null &&
       Board.sameElementMatches.ContainsKey(element)){
      points = (int)(points *
                     gameInst.sameElementMatchMultipliers[Board.sameElementMatches[element]]);
    }

    // Score is awarded only on the player's turn; for example 10 points in a match of 4 with
    // match4PointMultiplier 1.5 becomes 15.
    if(!AttackQueue.EnemyTurn){
      if(CurrentMatchSize == 4){
        points = (int)(points * gameInst.match4PointMultiplier);
      } else if(CurrentMatchSize > 4){
        points = (int)(points * gameInst.match5PointMultiplier);
      }

      // In ScoreAttackTime the score is not added here; the ScoreAttack case below adds it when
      // the wisp lands.
      if(MonoSingleton<Levels>.Inst.CurrentSegment.type !=
         LevelSegment.Type.ScoreAttackTime){
        Game.SetScore(Game.Score + points);
        Board.ComboScore += points;
      }

      // In ScoreAttackMoves the points are added both here and again when the wisp in the case
      // below lands, so the popup shows the total; for example 15 points show as 30.
      if(MonoSingleton<Levels>.Inst.CurrentSegment.type ==
         LevelSegment.Type.ScoreAttackMoves){
        MonoSingleton<UI>.Inst.SpawnBlockScore(CurrentTile, points * 2);
      } else{
        MonoSingleton<UI>.Inst.SpawnBlockScore(CurrentTile, points);
      }
    }

    switch(MonoSingleton<Levels>.Inst.CurrentSegment.type){
      case LevelSegment.Type.Combat:
        // Combat effects stop once bonuses have spawned or while Board.DisregardScoringForDrop is
        // set.
        if(!boardInst.BonusesSpawned && !Board.DisregardScoringForDrop){
          // On the player's turn outside an enemy special attack, the charge goes to the player's
          // bar; otherwise it goes to the enemy's bar, with the last flag set, only during the
          // enemy's turn or special attack. The wisp time is stamped in both cases.
          if(element == Element.Ability){
            var uiAbilBar = MonoSingleton<UI>.Inst.playerAbilityBar;

            if(uiAbilBar &&
               !AttackQueue.EnemyTurn &&
               !Enemy.SpecialAttacking){
              new Effects.ChargeWisp(RT.position,
                                     MonoSingleton<UI>.Inst.playerAbilityBar,
                                     PositionInMatch).FloatToBar();
            } else if(MonoSingleton<UI>.Inst.enemyAbilityBar){
              if(AttackQueue.EnemyTurn || Enemy.SpecialAttacking){
                new Effects.ChargeWisp(RT.position,
                                       MonoSingleton<UI>.Inst.enemyAbilityBar,
                                       PositionInMatch,
                                       true).FloatToBar();
              }
            }

            MonoSingleton<AttackQueue>.Inst.LastAttackWistTime = Time.time;
          } else if(element == Element.Attack){
            if(!AttackQueue.EnemyTurn){
              MonoSingleton<UI>.Inst.playerAbilityBar.ReadyAttack = true;
              MonoSingleton<UI>.Inst.playerAbilityBar.PendingDamage++;
            } else{
              MonoSingleton<UI>.Inst.enemyAbilityBar.ReadyAttack = true;
              MonoSingleton<UI>.Inst.enemyAbilityBar.PendingDamage++;
            }

            new Effects.GeneralWisp(RT.position,
                                    AttackQueue.EnemyTurn ||
                                    Enemy.SpecialAttacking
                                      ? Enemy.Character.locatorHitEffect
                                      : Player.Character.locatorHitEffect,
                                    () => {
                                      if(RandomBlockInMatch){
                                        if(AttackQueue.EnemyTurn ||
                                           Enemy.SpecialAttacking){
                                          MonoSingleton<Game>.Inst.
                                                              EnemyAttack();
                                        } else{
                                          MonoSingleton<AttackQueue>.Inst.
                                               EnqueueAttack(new CharacterAttack(MonoSingleton<UI>.Inst.
                                                                                   playerAbilityBar));
                                        }
                                      }
                                    },
                                    JalrovexUtils.Properties(element).chargeEffect,
                                    PositionInMatch).FloatToTarget();
          } else if(RandomBlockInMatch ||
                    !MonoSingleton<Effects>.Inst.spawnSingleDamageWisp){
            if(element != Element.Any){
              var damagingEnemy = AttackQueue.EnemyTurn ||
                                  Enemy.SpecialAttacking;

              if(element == Element.Heal){
                if(damagingEnemy){
                  Enemy.PendingHealMatches++;
                } else{
                  Player.PendingHealMatches++;
                }

                new Effects.GeneralWisp(RT.position,
                                        AttackQueue.EnemyTurn ||
                                        Enemy.SpecialAttacking
                                          ? Enemy.Character.locatorHitEffect
                                          : Player.Character.locatorHitEffect,
                                        null,
                                        JalrovexUtils.Properties(element).chargeEffect,
                                        PositionInMatch).FloatToTarget();
              }
            }
          }
        }

        break;

      // In Exploration, ability pieces charge explorationAbilityBar, while the guard checks
      // playerAbilityBar; other pieces count only when the segment is ready and the element equals
      // the current obstacle's element, and MatchMade runs when the wisp arrives.
      case LevelSegment.Type.Exploration:
        var exSeg = (ExplorationSegment)MonoSingleton<Levels>.Inst.CurrentSegment;

        if(MonoSingleton<UI>.Inst.playerAbilityBar && element ==
           Element.Ability){
          new Effects.ChargeWisp(RT.position,
                                 MonoSingleton<UI>.Inst.
                                                   explorationAbilityBar,
                                 PositionInMatch).FloatToBar();

          MonoSingleton<AttackQueue>.Inst.LastAttackWistTime = Time.time;
        } else if(exSeg.ReadyForMatch){
          if(exSeg.CurrentObstacle != null &&
             element == exSeg.CurrentObstacle.element){
            new Effects.GeneralWisp(RT.position,
                                    MonoSingleton<UI>.Inst.
                                                      explorationMatchNeededDisplay,
                                    exSeg.MatchMade,
                                    JalrovexUtils.Properties(element).chargeEffect,
                                    PositionInMatch).FloatToTarget();
          }
        }

        break;

      // UsedMatches counts the piece as soon as it is used, while MatchMade(element) waits for the
      // wisp to reach the crowd icon.
      case LevelSegment.Type.Crowd:
        var csSeg = (CrowdSegment)MonoSingleton<Levels>.Inst.CurrentSegment;

        if(csSeg.CurrentElementRequired == element &&
           csSeg.MatchAvailable){
          csSeg.UsedMatches++;

          new Effects.GeneralWisp(RT.position,
                                  MonoSingleton<UI>.Inst.crowdElementIcon.
                                                    transform,
                                  () => csSeg.MatchMade(element),
                                  JalrovexUtils.Properties(element).chargeEffect,
                                  PositionInMatch).FloatToTarget();
        }

        break;

      // successfulMatches counts every origami piece, but RegisterMatch and the wisp happen only
      // while the segment reports ReadyForMatch.
      case LevelSegment.Type.Origami:
        if(element == Element.Origami){
          AudioController.Play("Origami_Match");

          var segment =
              (OrigamiSegment)MonoSingleton<Levels>.Inst.CurrentSegment;

          ++segment.successfulMatches;

          if(segment.ReadyForMatch){
            segment.RegisterMatch();

            new Effects.GeneralWisp(RT.position,
                                    MonoSingleton<UI>.Inst.origamiElementIcon,
                                    () => segment.MatchMade(),
                                    MonoSingleton<UI>.Inst.origamiChunk,
                                    PositionInMatch).FloatToTarget();
          }
        }

        break;

      // Combo score is added now, while the score itself is added when the wisp reaches the score
      // holder; inc is a local copy so the callback adds this piece's points.
      case LevelSegment.Type.ScoreAttackTime:
      case LevelSegment.Type.ScoreAttackMoves:
        var inc = points;
        Board.ComboScore += inc;

        new Effects.GeneralWisp(RT.position, MonoSingleton<UI>.Inst.scoreHolder.transform,
                                () => {
                                  Game.SetScore(Game.Score + inc);

                                  UI.UpdateUiElement(AnimationField.DataField.
                                                                    CurrentScore,
                                                     "Bump");
                                },
                                JalrovexUtils.Properties(element).chargeEffect,
                                PositionInMatch).FloatToTarget();

        break;

      // GetWispTarget can give no target for an element, and then neither the wisp nor
      // BlockMatched happens.
      case LevelSegment.Type.TargetBlockTime:
      case LevelSegment.Type.TargetBlockMoves:

        var tbs = (TargetBlockSegment)MonoSingleton<Levels>.Inst.CurrentSegment;
        var tar = tbs.GetWispTarget(element);

        if(tar){
          new Effects.GeneralWisp(RT.position, tar,
                                  () => tbs.BlockMatched(element),
                                  JalrovexUtils.Properties(element).chargeEffect,
                                  PositionInMatch).FloatToTarget();
        }

        break;
    }

    // Special types spread the match to other pieces, each of which calls Match with
    // specialTileMatch true, so trapped pieces take the blast rules.
    switch (type){
      case BlockType.Bomb:
        // The banner shows only when no other popup is active; UI.PopupActive stays set for 1.25
        // s, then "On" is reset and "Off" is triggered.
        if(!UI.PopupActive && !boardInst.BonusesSpawned &&
           !AttackQueue.EnemyTurn){
          UI.PopupActive = true;
          
          if(MonoSingleton<UI>.Inst.bombText.activeSelf){
            MonoSingleton<UI>.Inst.bombText.GetComponent<Animator>().
                              SetTrigger("On");
          } else{
            MonoSingleton<UI>.Inst.bombText.SetActive(true);
          }

          gameInst.StartCoroutine(CustomUtils.EdUtils.Delay(1.25f, () => {
            MonoSingleton<UI>.Inst.bombText.GetComponent<Animator>().
                              ResetTrigger("On");

            MonoSingleton<UI>.Inst.bombText.GetComponent<Animator>().
                              SetTrigger("Off");

            UI.PopupActive = false;
          }));
        }

        // Each bombPattern entry holds grid offsets and one delay; each offset is added to this
        // tile's position, so offset (-1,0) from tile (0,3) gives row -1 and is skipped. The
        // bounds tests short-circuit before GetItem, so the tile lookup only happens on the board.
        for (var i = 0; i < gameInst.bombPattern.Length; i++){
          for (var j = 0; j < gameInst.bombPattern[i].positions.Length; j++){
            var p = gameInst.bombPattern[i].positions[j];

            var newPos = p + new CustomUtils.GridPos(CurrentTile.row,
                                                     CurrentTile.col);

            if(newPos.r < 0 || newPos.r >=
               MonoSingleton<Settings>.Inst.rows ||
               newPos.c < 0 || newPos.c >=
               MonoSingleton<Settings>.Inst.cols ||
               !CustomUtils.EdUtils.GetItem(boardInst.Tiles, newPos).
                           IsSpecialBlockMatchable){
              continue;
            }

            // The coroutine runs on this piece, and each entry's pieces are matched after that
            // entry's delay.
            StartCoroutine(DelayedMatch(gameInst.bombPattern[i].delay,
                                        newPos));
          }
        }

        AudioController.Play("Bomb");

        // Outside Combat, Exploration and Origami segments, and before bonuses spawn, the
        // character plays "Match5" and the environment darkens.
        if(!boardInst.BonusesSpawned && MonoSingleton<Levels>.Inst.CurrentSegment.type
           != LevelSegment.Type.Combat &&
           MonoSingleton<Levels>.Inst.CurrentSegment.type !=
           LevelSegment.Type.Exploration && MonoSingleton<Levels>.Inst.CurrentSegment.type
           != LevelSegment.Type.Origami){
          Player.Character.characterAnim.SetTrigger("Match5");

          boardInst.SetDarken(DarkenatorType.Enviro, true, true);
        }

        break;

      // Matches every matchable piece across this piece's row, then draws the slash for that row.
      case BlockType.Horizontal:
        if(!UI.PopupActive && !boardInst.BonusesSpawned &&
           !AttackQueue.EnemyTurn){
          UI.PopupActive = true;
          
          if(MonoSingleton<UI>.Inst.cascadeText.activeSelf){
            MonoSingleton<UI>.Inst.cascadeText.GetComponent<Animator>().
                              SetTrigger("On");
          } else{
            MonoSingleton<UI>.Inst.cascadeText.SetActive(true);
          }

          gameInst.StartCoroutine(CustomUtils.EdUtils.Delay(1.25f, () => {
            MonoSingleton<UI>.Inst.cascadeText.GetComponent<Animator>().
                              ResetTrigger("On");

            MonoSingleton<UI>.Inst.cascadeText.GetComponent<Animator>().
                              SetTrigger("Off");
            UI.PopupActive = false;
          }));
        }

        // The loop also reaches this piece's own tile, but that call returns at Match's guard
        // because the state is already Used.
        for (var j = 0; j < MonoSingleton<Settings>.Inst.cols; j++){
          targetTile = boardInst.Tiles[CurrentTile.row][j];

          if(targetTile.CurrentBlock &&
             targetTile.IsSpecialBlockMatchable){
            targetTile.CurrentBlock.Match(targetTile,
                                          MatchEffect.RipHorizontal, false,
                                          true);
          }
        }

        MonoSingleton<Effects>.Inst.SpawnSlashHorizontal(CurrentTile.row);

        if(!boardInst.BonusesSpawned && MonoSingleton<Levels>.Inst.CurrentSegment.type
           != LevelSegment.Type.Combat &&
           MonoSingleton<Levels>.Inst.CurrentSegment.type !=
           LevelSegment.Type.Exploration && MonoSingleton<Levels>.Inst.CurrentSegment.type
           != LevelSegment.Type.Origami){
          Player.Character.characterAnim.SetTrigger("Match4");

          boardInst.SetDarken(DarkenatorType.Enviro, true, true);
        }

        break;

      // Same as Horizontal, but down this piece's column, with MatchEffect.RipVertical.
      case BlockType.Vertical:
        if(!UI.PopupActive && !boardInst.BonusesSpawned &&
           !AttackQueue.EnemyTurn){
          UI.PopupActive = true;
          
          if(MonoSingleton<UI>.Inst.cascadeText.activeSelf){
            MonoSingleton<UI>.Inst.cascadeText.GetComponent<Animator>().
                              SetTrigger("On");
          } else{
            MonoSingleton<UI>.Inst.cascadeText.SetActive(true);
          }

          gameInst.StartCoroutine(CustomUtils.EdUtils.Delay(1.25f, () => {
            MonoSingleton<UI>.Inst.cascadeText.GetComponent<Animator>().
                              ResetTrigger("On");

            MonoSingleton<UI>.Inst.cascadeText.GetComponent<Animator>().
                              SetTrigger("Off");

            UI.PopupActive = false;
          }));
        }

        for (var i = 0; i < MonoSingleton<Settings>.Inst.rows; i++){
          targetTile = boardInst.Tiles[i][CurrentTile.col];

          if(targetTile.CurrentBlock &&
             targetTile.IsSpecialBlockMatchable){
            targetTile.CurrentBlock.Match(targetTile,
                                          MatchEffect.RipVertical, false,
                                          true);
          }
        }

        MonoSingleton<Effects>.Inst.SpawnSlashVertical(CurrentTile.col);

        if(!boardInst.BonusesSpawned && MonoSingleton<Levels>.Inst.CurrentSegment.type
           != LevelSegment.Type.Combat &&
           MonoSingleton<Levels>.Inst.CurrentSegment.type !=
           LevelSegment.Type.Exploration && MonoSingleton<Levels>.Inst.CurrentSegment.type
           != LevelSegment.Type.Origami){
          Player.Character.characterAnim.SetTrigger("Match4");

          boardInst.SetDarken(DarkenatorType.Enviro, true, true);
        }

        break;

      // After lBlockDelay, the four diagonals from this tile are matched out to the board edges;
      // for example, from (2,2) the up-left ray hits (1,1) then (0,0).
      case BlockType.MatchL:
        AudioController.Play("Bomb");

        Pooling.Instantiate(MonoSingleton<Effects>.Inst.xEffectPrefab,
                            MonoSingleton<UI>.Inst.effectsHolder,
                            this.transform.position);

        // Game.PendingExplosions stays raised while the delay runs and drops only after all four
        // rays are done.
        Game.PendingExplosions++;

        gameInst.StartCoroutine(CustomUtils.EdUtils.Delay(gameInst.lBlockDelay,
                                     () => {
                                       // CurrentTile is read when the delay ends, not when the
                                       // piece was used.
                                       var settings = MonoSingleton<Settings>.Inst;

                                       var r = CurrentTile.row - 1;
                                       var c = CurrentTile.col - 1;

                                       while (r >= 0 && c >= 0){
                                         var targTile = boardInst.Tiles[r][c];

                                         if(targTile.CurrentBlock &&
                                            targTile.IsSpecialBlockMatchable){
                                           targTile.CurrentBlock.Match(targTile,
                                                                       MatchEffect.Regular,
                                                                       false, true);
                                         }

                                         r--;
                                         c--;
                                       }

                                       r = CurrentTile.row + 1;
                                       c = CurrentTile.col - 1;

                                       while (r < settings.rows &&
                                              c >= 0){
                                         var targTile = boardInst.
                                                                      Tiles[r][c];

                                         if(targTile.CurrentBlock &&
                                            targTile.IsSpecialBlockMatchable){
                                           targTile.CurrentBlock.Match(targTile,
                                                                       MatchEffect.Regular,
                                                                       false, true);
                                         }

                                         r++;
                                         c--;
                                       }

                                       r = CurrentTile.row - 1;
                                       c = CurrentTile.col + 1;

                                       while (r >= 0 && c < settings.cols){
                                         var targTile = boardInst.
                                                                      Tiles[r][c];

                                         if(targTile.CurrentBlock &&
                                            targTile.IsSpecialBlockMatchable){
                                           targTile.CurrentBlock.Match(targTile,
                                                                       MatchEffect.Regular,
                                                                       false, true);
                                         }

                                         r--;
                                         c++;
                                       }

                                       r = CurrentTile.row + 1;
                                       c = CurrentTile.col + 1;

                                       while (r < settings.rows &&
                                              c < settings.cols){
                                         var targTile = boardInst.
                                                                      Tiles[r][c];

                                         if(targTile.CurrentBlock &&
                                            targTile.IsSpecialBlockMatchable){
                                           targTile.CurrentBlock.Match(targTile,
                                                                       MatchEffect.Regular,
                                                                       false, true);
                                         }

                                         r++;
                                         c++;
                                       }

                                       Game.PendingExplosions--;
                                     }));

        break;

      // After tBlockDelay, the full rows just above and below and the full columns just left and
      // right of this tile are matched, each skipped at a board edge; for example, a piece on row
      // 0 has no row above.
      case BlockType.MatchT:
        AudioController.Play("Bomb");

        Pooling.Instantiate(MonoSingleton<Effects>.Inst.arrowsEffectPrefab,
                            MonoSingleton<UI>.Inst.effectsHolder.parent,
                            this.transform.position);

        // Raised while the delayed blast is pending, like the L piece's counter.
        Game.PendingExplosions++;

        gameInst.StartCoroutine(CustomUtils.EdUtils.Delay(gameInst.tBlockDelay,
                                     () => {
                                       var settings = MonoSingleton<Settings>.Inst;

                                       if(CurrentTile.row > 0){
                                         for (var j = 0;
                                              j < settings.cols;
                                              j++){
                                           var targTile = boardInst.
                                                                        Tiles[CurrentTile.
                                                                          row -
                                                                          1][j];

                                           if(targTile.CurrentBlock &&
                                              targTile.
                                                       IsSpecialBlockMatchable){
                                             targTile.CurrentBlock.Match(targTile,
                                                                         MatchEffect.Regular,
                                                                         false, true);
                                           }
                                         }
                                       }

                                       if(CurrentTile.row <
                                          settings.rows - 1){
                                         for (var j = 0;
                                              j < settings.cols;
                                              j++){
                                           var targTile = boardInst.
                                                                        Tiles[CurrentTile.
                                                                          row +
                                                                          1][j];

                                           if(targTile.CurrentBlock &&
                                              targTile.
                                                       IsSpecialBlockMatchable){
                                             targTile.CurrentBlock.Match(targTile,
                                                                         MatchEffect.Regular,
                                                                         false, true);
                                           }
                                         }
                                       }

                                       if(CurrentTile.col > 0){
                                         for (var i = 0;
                                              i < settings.rows;
                                              i++){
                                           var targTile = boardInst.
                                                                        Tiles[i][
                                                  CurrentTile.col - 1];

                                           if(targTile.CurrentBlock &&
                                              targTile.
                                                       IsSpecialBlockMatchable){
                                             targTile.CurrentBlock.Match(targTile,
                                                                         MatchEffect.Regular,
                                                                         false, true);
                                           }
                                         }
                                       }

                                       if(CurrentTile.col <
                                          settings.cols - 1){
                                         for (var i = 0;
                                              i < settings.rows;
                                              i++){
                                           var targTile = boardInst.
                                                                        Tiles[i][
                                                  CurrentTile.col + 1];

                                           if(targTile.CurrentBlock &&
                                              targTile.
                                                       IsSpecialBlockMatchable){
                                             targTile.CurrentBlock.Match(targTile,
                                                                         MatchEffect.Regular,
                                                                         false, true);
                                           }
                                         }
                                       }

                                       Game.PendingExplosions--;
                                     }));

        break;
    }

    // The flag is cleared so it affects only this use.
    RandomBlockInMatch = false;
    CurrentState       = State.Used;
  }

  /// <summary>
  /// Matches whatever piece sits at pos when the delay ends and skips an empty tile; the
  /// matchability check was done when the match was scheduled.
  /// </summary>
  private IEnumerator DelayedMatch(float sec, CustomUtils.GridPos pos){
    yield return new WaitForSeconds(sec);

    targetTile = CustomUtils.EdUtils.GetItem(MonoSingleton<Board>.Inst.Tiles,
                                             pos);

    if(targetTile.CurrentBlock){
      targetTile.CurrentBlock.Match(targetTile, MatchEffect.Regular, false,
                                    true);
    }
  }

  /// <summary>
  /// Needs CurrentTile to be set, which Match does.
  /// </summary>
  public void Drop(){
    CurrentTile.DisconnectBlock();
  }

  /// <summary>
  /// Strips any trap without animation, which destroys any trap other than a Bomb, then makes sure
  /// the animator object is on and takes the piece out of the global lists before pooling.
  /// </summary>
  public void Remove(){
    RemoveTrapBlocker(false);

    if(!anim.gameObject.activeSelf){
      anim.gameObject.SetActive(true);
    }

    Game.AnimatingBlocks.Remove(this);
    Game.MovingBlocks.Remove(this);

    Pooling.Destroy(gameObject);
  }

  /// <summary>
  /// Does nothing without a trap. Otherwise it unregisters the trap from its Traps list, then
  /// either plays its exit clip and sound or destroys it, reattaches both objects to UI holders,
  /// and clears the reference.
  /// </summary>
  public void RemoveTrapBlocker(bool animate = true){
    if(!CurrentTrapBlocker){
      return;
    }

    var traps     = MonoSingleton<Traps>.Inst;
    var trapType  = CurrentTrapBlocker.type;

    if(trapType == TrapBlocker.Type.Frozen){
      traps.IceBlocks.Remove(CurrentTrapBlocker);
    }

    if(trapType == TrapBlocker.Type.Grass){
      traps.GrassBlocks.Remove(CurrentTrapBlocker);
    }

    if(trapType == TrapBlocker.Type.Bramble){
      traps.Brambles.Remove(CurrentTrapBlocker);
    }

    if(trapType == TrapBlocker.Type.Navigation){
      traps.NavigaionBlocks.Remove(CurrentTrapBlocker);
    }

    if(trapType == TrapBlocker.Type.Chain){
      traps.Chains.Remove(CurrentTrapBlocker);
    }

    if(trapType == TrapBlocker.Type.Urn){
      traps.Urns.Remove(CurrentTrapBlocker);
    }

    if(trapType == TrapBlocker.Type.Cloud){
      traps.Clouds.Remove(CurrentTrapBlocker);
    }

    if(trapType == TrapBlocker.Type.Lantern){
      traps.Lanterns.Remove(CurrentTrapBlocker);
    }

    // Lantern, Cloud and Navigation play "Match" and other types play "Out", each from time 0 on
    // layer 0; the trap object is kept alive for the clip.
    if(animate){
      CurrentTrapBlocker.anim.Play(trapType == TrapBlocker.Type.Lantern ||
                                   trapType == TrapBlocker.Type.Cloud ||
                                   trapType == TrapBlocker.Type.Navigation
                                     ? "Match"
                                     : "Out", 0, 0);

      switch (trapType){
        case TrapBlocker.Type.Frozen:
          AudioController.Play("Ice_Explo");

          break;

        case TrapBlocker.Type.Bramble:
          AudioController.Play("Bramble_Impact");

          break;

        case TrapBlocker.Type.Grass:
          AudioController.Play("Grass_Explo");

          break;

        case TrapBlocker.Type.Navigation:
          AudioController.Play("Navigation_Explo");

          break;
      }
    } else{
      // Without animation a Bomb trap is not destroyed here.
      if(CurrentTrapBlocker.type != TrapBlocker.Type.Bomb){
        CurrentTrapBlocker.Destroy();
      }
    }

    // For these trap types, the piece's animator object is turned back on.
    if(CurrentTrapBlocker.type == TrapBlocker.Type.Urn ||
       CurrentTrapBlocker.type == TrapBlocker.Type.Lantern ||
       CurrentTrapBlocker.type == TrapBlocker.Type.Cloud ||
       CurrentTrapBlocker.type == TrapBlocker.Type.Navigation ||
       CurrentTrapBlocker.type == TrapBlocker.Type.Grass){
      anim.gameObject.SetActive(true);
    }

    // The target-block segment counts each removed trap type, except while Board.Wiping.
    if(!Board.Wiping &&
       MonoSingleton<Levels>.Inst.CurrentSegment is TargetBlockSegment){
      ((TargetBlockSegment)MonoSingleton<Levels>.Inst.CurrentSegment).
        TrapRemoved(trapType);
    }

    // A Swamp trap goes under chainHolder, and every other type goes under effectsHolder.
    CurrentTrapBlocker.RT.SetParent(CurrentTrapBlocker.type ==
                                    TrapBlocker.Type.Swamp
                                      ? MonoSingleton<UI>.Inst.chainHolder
                                      : MonoSingleton<UI>.Inst.effectsHolder);

    // The reference must be null before the Match() call below; otherwise Match would take the
    // trapped branch again instead of matching the piece.
    CurrentTrapBlocker = null;

    RT.SetParent(MonoSingleton<UI>.Inst.blockHolder);

    // trapType is the local copy taken earlier, because CurrentTrapBlocker is already null at this
    // point.
    if(trapType == TrapBlocker.Type.Lantern ||
       trapType == TrapBlocker.Type.Navigation){
      if(!Board.Wiping){
        Match();
      }
    }
  }

  /// <summary>
  /// Blocks Match on this piece until the next frame; the reset coroutine runs on the Game
  /// singleton, so it runs even if this piece is disabled.
  /// </summary>
  private void StartCooldown(){
    matchable = false;

    MonoSingleton<Game>.Inst.StartCoroutine(
        CustomUtils.EdUtils.NextFrame(() => matchable = true));
  }

  /// <summary>
  /// Keeps a disabled piece out of the global animating and moving lists, in the same way that
  /// Remove does.
  /// </summary>
  void OnDisable(){
    Game.AnimatingBlocks.Remove(this);
    Game.MovingBlocks.Remove(this);
  }
}
