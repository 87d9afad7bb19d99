/*
 * Runs the three in-level boosts and the refill panel shown when a boost can't be used. Each
 * trigger (CandleTrigger, BombBonus, SwordBonus) first returns silently while the board is busy or
 * another boost is active. It then opens the refill panel through BoostUnavialable if the boost is
 * locked by story level, out of stock, or the game hasn't started; otherwise it spends one from
 * SaveData and raises the matching flag. HelmActive is cleared only by CandleBonus, while the bomb
 * and sword flags are cleared by their back methods or, for the sword, by SliceBlock once its
 * slices run out. Back methods refund the spent boost and lock selection for
 * backButtonInteractionCooldown seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CustomUtils;

public class Boosts : MonoSingleton<Boosts>{
    /// <summary>
    /// Value order matters because it indexes refillImages and Store.BoostPurchaseCosts, so Helmets
    /// is 0, Swords 1 and Armor 2.
    /// </summary>
    public enum Type { Helmets, Swords, Armor }
    /// <summary>
    /// Seconds that selection stays locked after BombBack or SwordBack.
    /// </summary>
    public float backButtonInteractionCooldown;

    [Header("UI")]
    public GameObject[] refillImages;
    /// <summary>
    /// Shown by SwordBonus and hidden by the first SliceBlock call of a sword use.
    /// </summary>
    public GameObject swordBackButton;

    [Header ("Candle")]
    public AnimationCurve bonusAddCurve;
    /// <summary>
    /// Fractions: extraTimePct scales the segment's time limit and extraHealthPct scales
    /// Player.MaxHealth, while extraMoves is a plain turn count.
    /// </summary>
    public float extraHealthPct, extraTimePct;
    public int extraMoves;

    [Header ("Sword")]
    public int tilesToDestroy;
    public GameObject slicePrefab;

    [Header ("Bomb")]
    public GameObject bombBlock;  

    public Type CurrentStoreBoost { get; private set; }
    public bool BombBoost { get; set; }
    public bool TurnAfterBoost { get; set; }
    /// <summary>
    /// SliceBlock sets this and SwordUsedThisTurn together on the last slice, and either one stops
    /// SwordBonus; nothing in this class clears them.
    /// </summary>
    public bool TurnAfterSwordBoost { get; set; }
    public bool SwordUsedThisTurn { get; set; }
    public bool BoostStoreOpen {
        get => _boostStoreOpen;
        set => _boostStoreOpen = value;
    }

    bool _boostStoreOpen;

    #region Helm
    public bool HelmActive { get; private set; }

    /// <summary>
    /// Slices remaining in the active sword use, counted down by SliceBlock.
    /// </summary>
    int swordTilesLeft;

    public void Start() {
        SaveData.Helmets = SaveData.Helmets;
        SaveData.Swords = SaveData.Swords;
        SaveData.Blasts = SaveData.Blasts;
    }

    /// <summary>
    /// Opens the refill panel for a boost and fills one row per purchase option. Row i writes to UI
    /// fields whose enum names end in i + 1, resolved with Enum.Parse, so the field enums need a
    /// member for every option or Enum.Parse throws.
    /// </summary>
    public void BoostUnavialable(Type type){
        BoostStoreOpen = true;
        MonoSingleton<PanelManager>.Inst.Transition (PanelID.RefillBoosts, "On");
        CurrentStoreBoost = type;

        for (int i = 0; i < refillImages.Length;i++){
            refillImages[i].SetActive(i == (int)type);
        }

        for (int i=0; i<Store.BoostPurchaseCosts[(int)type].items.Length; i++) {
            UiHookup<ImageField.DataField, Image, Sprite>.UpdateUiElement((ImageField.DataField)Enum.Parse (typeof (ImageField.DataField), "BoostCurrency" + (i + 1)),
                MonoSingleton<UI>.Inst.currencyIcons [(int)Store.BoostPurchaseCosts [(int)type].items[i].currency]);
            // For Swords the localisation key is "Buy [X] Swords", and any [X] in the result is
            // replaced with that option's amountPurchased.
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement ((TextField.DataField)Enum.Parse (typeof (TextField.DataField), "BoostRefillLabel" + (i + 1)),
                Localisation.Inst.GetLocalisedString ("Buy [X] " + type, name).Replace ("[X]", Store.BoostPurchaseCosts [(int)type].items [i].amountPurchased + ""));
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement ((TextField.DataField)Enum.Parse (typeof (TextField.DataField), "BoostRefillcost" + (i + 1)),
                Store.BoostPurchaseCosts [(int)type].items [i].cost + "");
        }
    }

    /// <summary>
    /// Int overload, so 0, 1 and 2 open the Helmets, Swords and Armor panels.
    /// </summary>
    public void BuyBoost (int type){
        BoostUnavialable ((Type)type);
    }

    public void CandleTrigger(){
        // Busy-board guard. A locked selection blocks only when the game has started and either
        // the tutorial is finished or the helm tutorial isn't playing, so the helm tutorial can
        // get past it with selection locked.
        if ((Game.SelectionLocked && ((NUF.Inst.TutorialFinished || !NUF.Inst.HelmTutPlaying) && Game.GameStarted)) ||
            Controls.BombPowerUp || Controls.SwordPowerUp || Board.Inst.BonusesSpawned || Game.Inst.EndOfRound || HelmActive || AttackQueue.AttackInProgress)
            return;

        // When the game hasn't started, the lock check above is skipped, so execution reaches this
        // point and the refill panel opens.
        if (SaveData.StoryLevel < NUF.Inst.helmetStoryLevel || SaveData.Helmets <= 0 || !Game.GameStarted){
            BoostUnavialable(Type.Helmets);
            return;
        }

        Effects.Inst.SpawnSpiritCandle();
        SaveData.Helmets--;
        NUF.Inst.HelmSelected = true;
        // Stays true until CandleBonus completes, and it blocks all three boost triggers until
        // then.
        HelmActive = true;
    }
    
    /// <summary>
    /// Applies the helm reward according to segment type: animated extra time, animated turns back,
    /// or an instant heal.
    /// </summary>
    public void CandleBonus(){
        if (Levels.Inst.CurrentSegment is TimeAttackSegment) {
            // With under a second left, the darkening stage is switched off before time is added.
            if (Board.Inst.TimeLeft < 1){
                Board.Inst.darkenatorStage.SetTrigger ("Off");
            }

            float prevTime = Board.Inst.TimeLeft;
            // For example, timeLimit 60, extraTimePct 0.25 and 10 s left give newTime 25.
            float newTime = prevTime + extraTimePct * ((TimeAttackSegment)Levels.Inst.CurrentSegment).timeLimit;

            StartCoroutine (ZennoNix.TimerLoop (ZennoNix.Duration (bonusAddCurve), f => {
                // f is multiplied by the curve's duration so the curve is sampled along its whole
                // length.
                float currentTime = Mathf.Lerp (prevTime, newTime, bonusAddCurve.Evaluate (f * ZennoNix.Duration (bonusAddCurve)));
                // Formats the time as m:ss; 65.7 s gives sec 5 and shows "1:05".
                float sec = (int)(currentTime % 60);
                string zSec = sec < 10 ? "0" + sec : "" + sec;
                UiHookup<TextField.DataField, Text, string>.UpdateUiElement (TextField.DataField.LimitLeft, (int)(currentTime / 60) + ":" + zSec);
                if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Exploration) {
                    ((ExplorationSegment)Levels.Inst.CurrentSegment).ExpEnv.ScrollAtObstacle (1 - f);
                }
            }, () => {
                // The game timer restarts only here, at newTime, once the count-up has finished.
                Game.Inst.StartTimer (newTime);
                if(!Game.OrbInactive)
                    UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement (AnimationField.DataField.TurnCounter, "Bump");
                if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Exploration) {
                    // Restarts the exploration scroll over the new remaining time and stores it as
                    // MovementCoroutine.
                    IEnumerator scroll = ZennoNix.TimerLoop (Board.Inst.TimeLeft, ((ExplorationSegment)Levels.Inst.CurrentSegment).ExpEnv.ScrollAtObstacle, false);
                    ((ExplorationSegment)Levels.Inst.CurrentSegment).ExpEnv.MovementCoroutine = scroll;
                    StartCoroutine (scroll);
                }
                HelmActive = false;
            }, false));
        } else if (Levels.Inst.CurrentSegment is TurnAttackSegment) {
            int prevTurn = Game.Turn;
            // Game.Turn is lowered by extraMoves; turn 7 with extraMoves 3 animates down to 4, and
            // each step is truncated to an int.
            int newTurn = prevTurn - extraMoves;
            StartCoroutine (ZennoNix.TimerLoop (ZennoNix.Duration (bonusAddCurve), f => {
                int currentTurn = (int)Mathf.Lerp (prevTurn, newTurn, bonusAddCurve.Evaluate (f * ZennoNix.Duration (bonusAddCurve)));
                Game.Turn = currentTurn;
                UiHookup<TextField.DataField, Text, string>.UpdateUiElement (TextField.DataField.LimitLeft, Board.Inst.TurnsLeft + "");
            }, () => {
                Game.Turn = newTurn;
                UiHookup<TextField.DataField, Text, string>.UpdateUiElement (TextField.DataField.LimitLeft, Board.Inst.TurnsLeft + "");
                HelmActive = false;
            }, false));
        } else if (Levels.Inst.CurrentSegment is CombatSegment) {
            // Heals immediately with no animation, rounding up: a 0.3 fraction of 95 max health is
            // 28.5, which heals 29.
            Player.Inst.HealAmount (Mathf.CeilToInt (extraHealthPct * Player.MaxHealth));
            HelmActive = false;
        }
        // Runs as soon as the coroutines above are started rather than when they finish, and it
        // runs for every segment type.
        Game.Turn++;
        UpsightJalrovex.LevelPowerUpUsed (Game.CurrentMapNode.LevelNumber, UpsightJalrovex.PowerUpType.Extension);
    }
    #endregion

    #region Bomb
    public void BombBonus(){
        // Same busy-board guard as CandleTrigger, with the blast tutorial in place of the helm
        // one.
        if((Game.SelectionLocked && ((NUF.Inst.TutorialFinished || !NUF.Inst.BlastTutPlaying) && Game.GameStarted)) ||
            Controls.BombPowerUp || Controls.SwordPowerUp || Board.Inst.BonusesSpawned || Game.Inst.EndOfRound || HelmActive || AttackQueue.AttackInProgress)
            return;

        if (SaveData.StoryLevel < NUF.Inst.blastStoryLevel || SaveData.Blasts <= 0 || !Game.GameStarted){
            // Bomb stock is SaveData.Blasts, but the panel opened is the Armor one.
            BoostUnavialable(Type.Armor);
            return;
        }

        SaveData.Blasts--;
        NUF.Inst.BlastSelected = true;
        Controls.BombPowerUp = true;

        UI.Inst.tapPromptBomb.SetActive (false);
        UI.Inst.tapPromptArmour.SetActive (true);

        BombBoost = true;

        // The tap-screen animator is activated the first time and retriggered with "On" after
        // that.
        if (!UI.Inst.tapScreenAnim.gameObject.activeSelf)
            UI.Inst.tapScreenAnim.gameObject.SetActive (true);
        else
            UI.Inst.tapScreenAnim.SetTrigger ("On");

        UI.Inst.borderAnim.SetTrigger("EdgePulse_On");
        
        Board.Inst.SetDarken (DarkenatorType.Board, false, false);
	}

    /// <summary>
    /// Undoes BombBonus by refunding the blast and clearing the power-up flag at once; BombBoost
    /// stays true until the cooldown ends.
    /// </summary>
    public void BombBack(){
        Game.SelectionLocked = true;
        Controls.BombPowerUp = false;

        SaveData.Blasts++;
        
        UI.Inst.tapScreenAnim.SetTrigger ("Off");

        StartCoroutine (ZennoNix.Delay(backButtonInteractionCooldown, () => {
            Game.SelectionLocked = false;
            BombBoost = false;
        }));
    }
    #endregion

    #region Sword
    public void SwordBonus() {
        // Same guard, plus SwordUsedThisTurn, so no new sword use starts while that flag is set.
        if((Game.SelectionLocked && ((NUF.Inst.TutorialFinished || !NUF.Inst.SwordTutPlaying) && Game.GameStarted)) ||
            SwordUsedThisTurn || Controls.BombPowerUp || Controls.SwordPowerUp || Board.Inst.BonusesSpawned || Game.Inst.EndOfRound || HelmActive || AttackQueue.AttackInProgress)
            return;

        if(TurnAfterSwordBoost)
        return;

        if(SaveData.StoryLevel < NUF.Inst.swordStoryLevel || SaveData.Swords <= 0 || !Game.GameStarted) {
            BoostUnavialable(Type.Swords);

            return;
        }

        SaveData.Swords--;
        NUF.Inst.SwordSelected = true;

        Controls.SwordPowerUp = true;
        if (!UI.Inst.swordBonusAnim.gameObject.activeSelf)
            UI.Inst.swordBonusAnim.gameObject.SetActive (true);
        else
            UI.Inst.swordBonusAnim.SetTrigger ("On");
        swordBackButton.SetActive (true);

		UI.Inst.borderAnim.SetTrigger("EdgePulse_On");

        Board.Inst.SetDarken (DarkenatorType.Board, false, false);

        // Starts the slice count; with tilesToDestroy 3, the third SliceBlock call ends the use.
        swordTilesLeft = tilesToDestroy;
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement (TextField.DataField.SlicesLeft, swordTilesLeft+"");
    }

    /// <summary>
    /// Refunds the sword and, unlike the last-slice path in SliceBlock, leaves TurnAfterSwordBoost
    /// and SwordUsedThisTurn unset.
    /// </summary>
    public void SwordBack() {
        Game.SelectionLocked = true;
        Controls.SwordPowerUp = false;

        SaveData.Swords++;

        UI.Inst.swordBonusAnim.SetTrigger ("Off");

        StartCoroutine(ZennoNix.Delay(backButtonInteractionCooldown, () => {
            Game.SelectionLocked = false;
        }));
    }

    /// <summary>
    /// Cuts one tile during a sword use, and is ignored until blocks have settled from the previous
    /// cut.
    /// </summary>
    public void SliceBlock(Tile tile){
        if (!Game.BlocksSettled)
            return;

        swordBackButton.SetActive (false);

        Game.Inst.LastFromTile = null;
        Game.Inst.LastToTile = null;

        AudioController.Play ("Boost_Sword");

        // Matching the tile's own block removes it; DropBlocks then waits for Game.BlocksSettled
        // with no timeout.
        tile.CurrentBlock.Match (tile);

        StartCoroutine (ZennoNix.WaitForCondition (() => Game.BlocksSettled, () => {
            Board.Inst.DropBlocks ();
        }, Mathf.Infinity));

        Pooling.Instantiate(slicePrefab, UI.Inst.effectsHolder, tile.RT.position);
        // Decrements before displaying, so the label shows the slices left after this cut.
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement (TextField.DataField.SlicesLeft, (--swordTilesLeft) + "");
        // The last slice ends the power-up and sets both sword-turn flags.
        if(swordTilesLeft == 0) {
            UI.Inst.swordBonusAnim.SetTrigger ("Off");
            Controls.SwordPowerUp = false;
            TurnAfterSwordBoost = true;
            SwordUsedThisTurn = true;
            // Swords was already decreased in SwordBonus, so this writes the same count back.
            SaveData.Swords = SaveData.Swords;
        }

        Game.SelectionLocked = true; // prevents destroying blocks until the user interacts with a block again

        UpsightJalrovex.LevelPowerUpUsed (Game.CurrentMapNode.LevelNumber, UpsightJalrovex.PowerUpType.Slice);
    }
    #endregion
}
