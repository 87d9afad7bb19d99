/*
 * Runs the game's tutorials: in-level panel sequences taken from tutorialSets by story level, and
 * menu tutorials built from lists of MenuTutorialPanel. ContinueTutorial is the shared entry
 * point. In a started game, with no out-of-paper, rare or epic menu tutorial on, it starts
 * ContinueInGameTutorial, which hides the shown panel, shows the next and advances the static
 * TutorialProgress; otherwise it calls ContinueMenuTutorial, which shows
 * currentMenuPanels[tutorialMenuProgress]. The Check methods load a panel list, reset the menu
 * index and record the tutorial in SaveData, while other code sets public flags that release
 * coroutines waiting in loops. Forced-button steps disable every scene button but one and place a
 * pointer that Update keeps on it.
 */
using CustomUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UIHandlers;
using UIHandlers.UiCoolDownElements;
using UIHandlers.UiDataField;
using UIHandlers.UiEnableSwitch;
using UIHandlers.UiEventHandlers;
using UnityEngine;
using UnityEngine.UI;

public class NUF : MonoSingleton<NUF>
{
    /// <summary>
    /// When true and running in the editor, ContinueTutorial, both in-game and menu continuation
    /// paths and ShowMenuTutorial return at once, so no tutorial advances.
    /// </summary>
    public bool disableInEditor = false;
    /// <summary>
    /// Set true when ContinueInGameTutorial starts a set at progress 0, and false once it passes
    /// the last panel.
    /// </summary>
    public bool TutorialPlaying { get; private set; }
    public int energyStoryLevel;
    public int combatStoryLevel;
    public int captureStoryLevel;
    public int origamiStoryLevel;
    public int match4StoryLevel;
    public int match5StoryLevel;
    public int matchTStoryLevel;
    public int matchLStoryLevel;
    public int helmetStoryLevel;
    /// <summary>
    /// When story level and map node level both equal this value, the player has no swords and this
    /// level's tutorial is not recorded, ContinueTutorial grants one sword.
    /// </summary>
    public int swordStoryLevel;
    public Button swordButton;
    public GameObject swordButtonNuf;
    public int blastStoryLevel;
    public Button blastButton;
    public GameObject blastButtonNuf;
    public bool OutOfPaperTutOn { get; set; }
    public bool OrigamiTutOn { get; set; }
    public bool StoreTutOn { get; set; }
    public bool AllyAssignTutOn { get; set; }
    public int helmStoryLevel;
    public Button helmButton;
    public GameObject helmButtonNuf;
    public int selectAllyStoryLevel;
    public int autoSelectAlly1StoryLevel;
    /// <summary>
    /// Ally codes written into the pregame ally slots by the CheckAllySelect methods.
    /// </summary>
    public string autoSelectAlly1Code;
    public int autoSelectAlly2StoryLevel;
    public string autoSelectAlly2Code;
    public int autoSelectAlly3StoryLevel;
    public string autoSelectAlly3Code;
    /// <summary>
    /// Indexed by story level and by map node level number; ContinueInGameTutorial shows each set's
    /// panels in list order.
    /// </summary>
    public List<TutorialSet> tutorialSets;
    public int origamiUnlockStoryLevel;
    public string origamiUnlockCode1;
    public List<MenuTutorialPanel> origamiUnlockPanels;
    public int allyAssignStoryLevel;
    public List<MenuTutorialPanel> allyAssignPanels;
    public int ally2TutStoryLevel;
    public List<MenuTutorialPanel> ally2TutPanels;
    public List<MenuTutorialPanel> bossTutPanels;
    public int storeTutStoryLevel;
    public List<MenuTutorialPanel> storeTutUnlockPanels;
    public int elementTutStoryLevel;
    public List<MenuTutorialPanel> allyStatPanels;
    public List<MenuTutorialPanel> elementalPanels;
    public List<MenuTutorialPanel> outOfPaperPanels;
    public List<MenuTutorialPanel> gatchaTimerEndedPanels;
    public List<MenuTutorialPanel> xpUpPanels;
    public List<MenuTutorialPanel> levelUpPanels;
    public List<MenuTutorialPanel> ornatePanels;
    public List<MenuTutorialPanel> epicPanels;
    public List<MenuTutorialPanel> effortChestPanels;
    public static bool WaitingForMenuTut { get; set; }
    public GameObject pointerPrefab;
    public Transform pointerHolder;
    /// <summary>
    /// Index of the next panel to show in the current set, so panels[TutorialProgress - 1] is the
    /// one last shown; static, so Start resets it for each new instance.
    /// </summary>
    public static int TutorialProgress { get; set; }
    /// <summary>
    /// These wait flags are cleared at the start of every ContinueInGameTutorial call, so each one
    /// holds only until the next step.
    /// </summary>
    public bool ContinueTutorialOnPlayerHit { get; set; }
    public bool ContinueTutorialOnMoveReady { get; set; }
    public bool ContinueWithSamePanel { get; set; }
    public bool ContinueExploration { get; set; }
    /// <summary>
    /// At progress 0 a set flag makes ContinueInGameTutorial stop without starting; a
    /// ContinueOnObstacle panel sets it before holding, and the next call then passes that panel.
    /// </summary>
    public bool ContinueNufOnObstacle { get; set; }
    public bool WaitForOrigamiUnlock { get; set; }
    /// <summary>
    /// Set when the panel about to be shown carries the WaitForAttackWarning action.
    /// </summary>
    public bool ContinueNufBeforeAttack { get; set; }
    /// <summary>
    /// One-shot: the next ContinueInGameTutorial call clears it and stops after hiding the shown
    /// panel, without advancing progress.
    /// </summary>
    public bool WaitForAttackWarning { get; set; }
    /// <summary>
    /// One-shot: keeps the next panel from calling SetDarken on a darkened board, and is cleared
    /// right after that check.
    /// </summary>
    public bool DontUndarkenOnContinue { get; set; }
    /// <summary>
    /// Copied from a panel that waits for a match of a given element; Start sets it to
    /// Element.Empty.
    /// </summary>
    public Element WaitForElementMatch { get; set; }
    public Button Ally1SelectButton;
    public Button freeBoxButton;
    public GameObject CurrentDarkenMask { get; set; }
    /// <summary>
    /// True once SaveData records the tutorial of the current story level.
    /// </summary>
    public bool CurrentTutorialSetPlayed
    {
        get
        {
            return SaveData.HasTutorialShown(SaveData.StoryLevel);
        }
    }
    /// <summary>
    /// True when the story level is at or past the set count or past the current level's number.
    /// Otherwise, if the map node's set has a first panel, it is true only when progress equals the
    /// panel count of the story level's set. Example: 4 panels and progress 2 gives false; progress
    /// 4 gives true. With no such panel the result is true.
    /// </summary>
    public bool TutorialFinished
    {
        get
        {
            if ((SaveData.StoryLevel >= tutorialSets.Count) ||
                (SaveData.StoryLevel > Levels.Inst.CurrentLevel.number))
                return true;

            if ((tutorialSets.Count > Game.CurrentMapNode.LevelNumber) && 
                (tutorialSets[Game.CurrentMapNode.LevelNumber].panels != null) && 
                (tutorialSets[Game.CurrentMapNode.LevelNumber].panels.Count > 0) && 
                (tutorialSets[Game.CurrentMapNode.LevelNumber].panels[0] != null))
                return TutorialProgress == tutorialSets[SaveData.StoryLevel].panels.Count;

            return true;
        }
    }
    /// <summary>
    /// False with no map node or when the map node's set is missing, empty or has a null first
    /// panel. Otherwise it reports whether the last shown panel is active: progress 3 checks
    /// panels[2], and progress 0 checks panels[0].
    /// </summary>
    public bool TutorialPanelActive
    {
        get
        {
            if (!Game.CurrentMapNode ||
                tutorialSets.Count <= Game.CurrentMapNode.LevelNumber ||
                tutorialSets[Game.CurrentMapNode.LevelNumber].panels == null ||
                tutorialSets[Game.CurrentMapNode.LevelNumber].panels.Count ==0 ||
                tutorialSets[Game.CurrentMapNode.LevelNumber].panels[0] == null)
                return false;

            return 
                TutorialProgress == 0 ?
                tutorialSets[Game.CurrentMapNode.LevelNumber].panels[0].panel.activeInHierarchy :
                tutorialSets[Game.CurrentMapNode.LevelNumber].panels[TutorialProgress - 1].panel.activeInHierarchy;
        }
    }
    /// <summary>
    /// Saved in PlayerPrefs as 1 or 0 with a default of 0, so it reads false until set; the two
    /// flags below use the same scheme under their own keys.
    /// </summary>
    public bool CharSelectNotificationShown
    {
        get
        {
            return PlayerPrefs.GetInt("CharSelectNotificationShown", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("CharSelectNotificationShown", value ? 1 : 0);
        }
    }
    public bool StoreNotificationShown
    {
        get
        {
            return PlayerPrefs.GetInt("StoreNotificationShown", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("StoreNotificationShown", value ? 1 : 0);
        }
    }
    public bool MoreJalrovexNotificationShown
    {
        get
        {
            return PlayerPrefs.GetInt("MoreJalrovexNotificationShown", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("MoreJalrovexNotificationShown", value ? 1 : 0);
        }
    }
    /// <summary>
    /// Set by other code; OrigamiUnlock, StoreOpen, GatchaTimerTut and LevelUpTut each wait for it
    /// and clear it again.
    /// </summary>
    public bool OrigamiUnlocked { get; set; }
    public bool AllySelectOpened { get; set; }
    public bool AllyIconSelected { get; set; }
    public bool AllySelected { get; set; }
    public bool StoreOpened { get; set; }
    /// <summary>
    /// OutOfPaperTut clears it after its wait; the WaitForPaperPurchase step in
    /// ShowMenuTutorialCoroutine only reads it.
    /// </summary>
    public bool PaperPackBought { get; set; }
    public bool AllyEvolved { get; set; }
    public bool GatchaTimerTutOn { get; set; }
    [Tooltip("Order:\n0: Combat,\n1: Exploration,\n2: Origami,\n3: TimeAttack (Depracated, you can leave it blank),\n4: Crowd,\n5: None,\n6: Score Attack (Time),\n7: Target Block (Time),\n8: Score Attack (Moves),\n9: Target Block (Moves)")]
    public float[] tutorialDelays;
    /// <summary>
    /// Extra wait before a combat panel that follows no visible panel: the start delay applies on
    /// turn 1, the attack delay when an enemy attack is ready.
    /// </summary>
    public float combatExtraStartDelay;
    public float combatExtraAttackDelay;
    public bool SwordSelected { get; set; }
    public bool SwordTutPlaying { get; private set; }
    public bool BlastSelected { get; set; }
    public bool BlastTutPlaying { get; private set; }
    public bool HelmSelected { get; set; }
    public bool HelmTutPlaying { get; private set; }
    /// <summary>
    /// True while a level-up, epic or rare menu tutorial is flagged as playing.
    /// </summary>
    public bool PostOrigamiTutOn { get { return levelUpTutPlaying || epicTutPlaying || rareTutPlaying; } }
    /// <summary>
    /// When set, ContinueInGameTutorial goes on for a level that does not match the story level,
    /// for an empty set or with debugSkipNuf, and it skips the wait-for-match hold.
    /// </summary>
    public static bool PromptGatchaOnReturnToMap { get; set; }
    public bool ContinueTutorialOnNextTurn { get; set; }
    public GameObject nufPaperDisplay;
    public int forceMatch4PosStoryLevel = 0;
    public int forceMatch5PosStoryLevel = 0;
    public int forceMatchTPosStoryLevel = 0;
    public int forceMatchLPosStoryLevel = 0;
    /// <summary>
    /// Buttons found by the last FindObjectsOfType call; EnableButtons and DestroyPointer act only
    /// on this snapshot, so buttons created after it are not touched.
    /// </summary>
    public Button[] SceneButtons { get; set; }
    #region Debug Variables
    /// <summary>
    /// When set, ContinueInGameTutorial stops before showing any panel unless
    /// PromptGatchaOnReturnToMap is on.
    /// </summary>
    [Header("Debug Variables")]
    public bool debugSkipNuf;
    #endregion
    /// <summary>
    /// Index in currentMenuPanels of the next menu panel; ShowMenuTutorialCoroutine increments it
    /// after showing a panel.
    /// </summary>
    private int tutorialMenuProgress;
    /// <summary>
    /// A copy of one panel list made by the method that starts a menu tutorial;
    /// ContinueMenuTutorial sets it to null at the end outside the out-of-paper case.
    /// </summary>
    private List<MenuTutorialPanel> currentMenuPanels;
    private bool paperTutPlaying;
    private bool xpTutPlaying;
    private bool levelUpTutPlaying;
    private bool rareTutPlaying;
    private bool epicTutPlaying;
    /// <summary>
    /// Run once and then cleared at the start of the next ContinueTutorial call.
    /// </summary>
    private Action pendingAction;
    /// <summary>
    /// The panel passed to ContinueTutorial(GameObject); ContinueMenuTutorial hides it when the
    /// out-of-paper tutorial ends.
    /// </summary>
    private GameObject currentPanelCache;
    public Transform pointerInst { get; set; }
    private Transform curButtonTransform;
    /// <summary>
    /// Only Check2ndAllyTut and CheckBossTut store their coroutine here, and CloseAllNuf stops it.
    /// </summary>
    private IEnumerator curTutCr;

    public void Start()
    {
        TutorialProgress = 0;
        WaitForElementMatch = Element.Empty;
    }

    /// <summary>
    /// Each frame the pointer is moved onto the forced button, so it follows the button wherever it
    /// moves.
    /// </summary>
    private void Update()
    {
        if (pointerInst && curButtonTransform)
            pointerInst.position = curButtonTransform.position;
    }

    /// <summary>
    /// Advances whichever tutorial is current. pendingAction runs first, then either the in-game
    /// step or the next menu panel.
    /// </summary>
    public void ContinueTutorial()
    {
        if (Application.isEditor && disableInEditor)
            return;

        if (pendingAction != null)
        {
            pendingAction();
            pendingAction = null;
        }
        // The in-game path is taken only in a started game with no out-of-paper, rare or epic menu
        // tutorial flagged; every other case goes to the menu path.
        if (Game.GameStarted && !OutOfPaperTutOn && !rareTutPlaying && !epicTutPlaying)
        {
            // While a sword, blast or helm tutorial plays, the call stops here, after any pending
            // action has run.
            if (SwordTutPlaying || BlastTutPlaying || HelmTutPlaying)
                return;
            // The else-if chain grants at most one item per call. Example: with swordStoryLevel 5,
            // story level 5, map node 5, no swords and the level not recorded, Swords becomes 1.
            if ((SaveData.StoryLevel == swordStoryLevel) && (Game.CurrentMapNode.LevelNumber == swordStoryLevel) && !SwordTutPlaying && SaveData.Swords == 0 && !SaveData.HasTutorialShown(swordStoryLevel))
                SaveData.Swords = 1;
            else if ((SaveData.StoryLevel == blastStoryLevel) && (Game.CurrentMapNode.LevelNumber == blastStoryLevel) && !BlastTutPlaying && SaveData.Blasts == 0 && !SaveData.HasTutorialShown(blastStoryLevel))
                SaveData.Blasts = 1;
            else if ((SaveData.StoryLevel == helmetStoryLevel) && (Game.CurrentMapNode.LevelNumber == helmetStoryLevel) && !HelmTutPlaying && SaveData.Helmets == 0 && !SaveData.HasTutorialShown(helmetStoryLevel))
                SaveData.Helmets = 1;
            // Started on the Game instance because ContinueInGameTutorial deactivates this
            // GameObject, and Unity stops coroutines running on an inactive object.
            Game.Inst.StartCoroutine(ContinueInGameTutorial());
        }
        else
            ContinueMenuTutorial();
    }

    /// <summary>
    /// Continues the tutorial, then hides the given panel on menu steps and during the special
    /// tutorials. ContinueWithSamePanel is set by ShowMenuTutorialCoroutine's same-panel branch,
    /// and since a coroutine runs synchronously up to its first yield, a next step that reuses this
    /// panel and does not wait keeps it visible.
    /// </summary>
    public void ContinueTutorial(GameObject currentPanel)
    {
        if (Application.isEditor && disableInEditor) return;
        currentPanelCache = currentPanel;
        ContinueTutorial();
        if (!ContinueWithSamePanel)
        {
            if (!Game.GameStarted || SwordTutPlaying || BlastTutPlaying || paperTutPlaying || HelmTutPlaying || xpTutPlaying || rareTutPlaying || epicTutPlaying)
            {
                currentPanel.SetActive(false);
            }
        }
        // Cleared every call so a keep-panel request never carries over to a later step.
        ContinueWithSamePanel = false;
    }

    /// <summary>
    /// One in-game step: waits for the board to settle, holds on panels that need a match or
    /// obstacle, otherwise hides the shown panel and shows the next after its delay, and after the
    /// last panel marks the set shown and restarts the hint.
    /// </summary>
    public IEnumerator ContinueInGameTutorial()
    {
        if (Application.isEditor && disableInEditor) yield break;

        ContinueTutorialOnNextTurn = ContinueTutorialOnPlayerHit = ContinueTutorialOnMoveReady = false;
        // Stops when the story level has no set or while the enemy takes its turn.
        if (SaveData.StoryLevel >= tutorialSets.Count || AttackQueue.EnemyTurn) yield break;
        while (!Game.BlocksSettled)
            yield return null;
        // A level other than the story level, an empty set or the debug skip stops the step,
        // unless the gacha prompt flag is set.
        if (Game.CurrentMapNode.LevelNumber != SaveData.StoryLevel || tutorialSets[Game.CurrentMapNode.LevelNumber].panels.Count == 0 || debugSkipNuf)
        {
            if (!PromptGatchaOnReturnToMap)
                yield break;
        }
        // At progress 0 nothing is shown yet, so this call starts the set.
        if (TutorialProgress == 0)
        {
            if (ContinueNufOnObstacle)
                yield break;
            TutorialPlaying = true;
        }
        if (TutorialProgress > 0)
        {
            // The panel now on screen; the hold check below works on it.
            var prevPanel = tutorialSets[Game.CurrentMapNode.LevelNumber].panels[TutorialProgress - 1];
            // A panel that waits for a match, or for an obstacle, is not followed at once. On the
            // first call the panel is hidden, its darken mask (if it has one) is shown once, the
            // panel is marked as having shown it and the call stops. A later call, made once the
            // mask is marked shown or the obstacle flag is set, moves on.
            if ((prevPanel.waitForMatchToContinue && !prevPanel.MaskShown && !PromptGatchaOnReturnToMap) ||
                (prevPanel.action == TutorialPanel.SpecialAction.ContinueOnObstacle && !ContinueNufOnObstacle))
            {
                prevPanel.panel.SetActive(false);
                // Deactivating this object hides every tutorial panel under it; the later showing
                // step reactivates it.
                gameObject.SetActive(false);
                CurrentDarkenMask = prevPanel.darkenMask;
                if (CurrentDarkenMask && !prevPanel.MaskShown)
                {
                    CurrentDarkenMask.SetActive(true);
                }
                prevPanel.MaskShown = true;
                if (prevPanel.action == TutorialPanel.SpecialAction.ContinueOnObstacle && !ContinueNufOnObstacle)
                {
                    ContinueNufOnObstacle = true;
                    Player.Character.characterAnim.SetTrigger("Go");
                    yield break;
                }
                yield break;
            }
        }
        // From here the set is taken by story level, not by map node level.
        var ts = tutorialSets[SaveData.StoryLevel];
        if (TutorialProgress < tutorialSets[SaveData.StoryLevel].panels.Count)
        {
            var lastPanelWasActive = false;
            if (TutorialProgress > 0)
            {
                // Records whether the previous panel was visible before hiding it; only a step
                // after a hidden panel gets the combat wait below.
                lastPanelWasActive = ts.panels[TutorialProgress - 1].panel.activeSelf;
                ts.panels[TutorialProgress - 1].panel.SetActive(false);
            }
            if (ts.panels[TutorialProgress].action == TutorialPanel.SpecialAction.WaitForAttackWarning)
            {
                ContinueNufBeforeAttack = true;
            }
            if (WaitForAttackWarning)
            {
                WaitForAttackWarning = false;
                yield break;
            }
            if (TutorialProgress < tutorialSets[SaveData.StoryLevel].panels.Count)
            {
                // Selection stays locked during the panel's displayDelay so the player cannot
                // start a move before the panel appears.
                Game.SelectionLocked = true;
                yield return new WaitForSeconds(ts.panels[TutorialProgress].displayDelay);
                Game.SelectionLocked = false;
            }
            gameObject.SetActive(true);

            // In combat, when no panel was on screen and an enemy attack is ready or it is turn 1,
            // the step waits until blocks settle and no wisps remain, then adds the start delay on
            // turn 1 or the attack delay otherwise.
            if (!lastPanelWasActive && Levels.Inst.CurrentSegment.type == LevelSegment.Type.Combat)
            {
                if (UI.Inst.enemyAbilityBar.ReadyAttack || Game.Turn == 1)
                {
                    while (!Game.BlocksSettled || Effects.Inst.AllActiveWisps.Count > 0)
                        yield return null;

                    yield return new WaitForSeconds(Game.Turn == 1 ? combatExtraStartDelay : combatExtraAttackDelay);
                }
            }

            // A darkened board gets SetDarken(Board) before the panel shows, unless the one-shot
            // flag asks to keep it.
            if (Board.DarkOn && !DontUndarkenOnContinue)
                Board.Inst.SetDarken(DarkenatorType.Board);
            DontUndarkenOnContinue = false;
            ts.panels[TutorialProgress].panel.SetActive(true);
            // Only panels with custom text write it into the NufCustomText field; others keep
            // their own text.
            if(ts.panels[TutorialProgress].customText != string.Empty)
                UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.NufCustomText,
                    ts.panels[TutorialProgress].customText);
            // Only a panel that waits for a match and names an element changes
            // WaitForElementMatch.
            if(ts.panels[TutorialProgress].waitForMatchToContinue && ts.panels[TutorialProgress].waitForElementMatch != Element.Empty)
                WaitForElementMatch = ts.panels[TutorialProgress].waitForElementMatch;
            // Cleared so the hold branch shows this panel's darken mask once on the next call.
            ts.panels[TutorialProgress].MaskShown = false;
            // Example: a 3-panel set at progress 0 shows panels[0] and leaves progress 1; the call
            // at progress 3 takes the else branch.
            TutorialProgress++;
        }
        else
        {
            // With the player ability bar full, an InstantAbilityCharge set not yet recorded gets
            // a pointer on the bar's first child, unless a pointer already exists.
            if (UI.Inst.playerAbilityBar.NormalisedValue == 1)
            {
                if (tutorialSets[SaveData.StoryLevel].action == TutorialSet.SpecialAction.InstantAbilityCharge)
                {
                    if (!CurrentTutorialSetPlayed)
                    {
                        if (!pointerInst)
                        {
                            pointerInst = Pooling.Instantiate(pointerPrefab, pointerHolder);
                            pointerInst.position = UI.Inst.playerAbilityBar.transform.GetChild(0).position;
                        }
                    }
                }
            }
            // A set with no panels, reached through the gacha prompt, has none to close.
            if (TutorialProgress > 0)
                ts.panels[TutorialProgress - 1].panel.SetActive(false);
            // The set is recorded as shown in SaveData, so CurrentTutorialSetPlayed turns true and
            // the set is not replayed.
            TutorialPlaying = false;
            SaveData.TutorialShown(SaveData.StoryLevel);
            // Next frame the hint is hidden, updated and restarted on a delay; the coroutine is
            // stored in Game.HintCoroutine.
            Game.Inst.StartCoroutine(EdUtils.NextFrame (() =>
            {
                Game.Inst.HideHint();
                Game.Inst.UpdateHint();
                Game.Inst.StartCoroutine(Game.HintCoroutine = EdUtils.Delay(Game.Inst.hintDelay, Game.Inst.ShowHint));
            }));
        }
    }

    /// <summary>
    /// Shows the panel at tutorialMenuProgress, passing the previous panel so it can be hidden.
    /// Example: with 3 panels, progress 0 shows [0] with no previous and progress 2 shows [2] after
    /// [1]; at progress 3 the tutorial ends.
    /// </summary>
    public void ContinueMenuTutorial()
    {
        if (Application.isEditor && disableInEditor) return;

        if (currentMenuPanels != null && tutorialMenuProgress < currentMenuPanels.Count)
            ShowMenuTutorial(currentMenuPanels[tutorialMenuProgress], tutorialMenuProgress > 0 ? currentMenuPanels[tutorialMenuProgress - 1] : null);
        else
        {
            // Ending the out-of-paper tutorial hides the cached panel and plays Off on the paper
            // display instead of clearing the panel list.
            if (OutOfPaperTutOn)
            {
                OutOfPaperTutOn = false;
                currentPanelCache.SetActive(false);
                nufPaperDisplay.GetComponentInChildren<Animator>().SetTrigger("Off");
            }
            else
            {
                currentMenuPanels = null;
                // The menu tutorial flags are cleared half a second later, not at once.
                Game.Inst.StartCoroutine(EdUtils.Delay(.5f, () => { xpTutPlaying = levelUpTutPlaying = epicTutPlaying = rareTutPlaying = false; }));
            }
        }
    }

    /// <summary>
    /// Runs the panel step as a coroutine on the Game instance, since a step can wait for a
    /// purchase.
    /// </summary>
    public void ShowMenuTutorial(MenuTutorialPanel menuPanel, MenuTutorialPanel lastMenuPanel, bool force = false, bool ignoreButton = false)
    {
        if (Application.isEditor && disableInEditor) return;
        Game.Inst.StartCoroutine(ShowMenuTutorialCoroutine(menuPanel, lastMenuPanel, force, ignoreButton));
    }
    private IEnumerator ShowMenuTutorialCoroutine(MenuTutorialPanel menuPanel, MenuTutorialPanel lastMenuPanel, bool force = false, bool ignoreButton = false)
    {
        if (Application.isEditor && disableInEditor) yield break;
        // Removes any earlier pointer and re-enables the snapshot buttons before this step sets
        // its own.
        DestroyPointer();
        switch (menuPanel.action)
        {
            case MenuTutorialPanel.SpecialAction.LevelSelectToAllySelect:
                Ally1SelectButton.enabled = true;
                Ally1SelectButton.onClick.Invoke();
                break;
            case MenuTutorialPanel.SpecialAction.AllySelectToLevelSelect:
                CharacterManager.Inst.CharSelectBack();
                break;
            case MenuTutorialPanel.SpecialAction.WaitForOrigamiUnlock:
                // Toggles, so one WaitForOrigamiUnlock panel turns the wait on and the next such
                // panel turns it off.
                WaitForOrigamiUnlock = !WaitForOrigamiUnlock;
                break;
        }
        // Only a change of panel GameObject hides the previous one; while the origami wait is on,
        // the step ends here without showing the new panel or advancing progress.
        if (lastMenuPanel != null && lastMenuPanel.panel != menuPanel.panel)
        {
            lastMenuPanel.panel.SetActive(false);
            if (WaitForOrigamiUnlock)
                yield break;
            if (lastMenuPanel.action == MenuTutorialPanel.SpecialAction.ShowNufPaper)
                nufPaperDisplay.GetComponentInChildren<Animator>().SetTrigger("Off");
        }
        if (menuPanel != null)
        {
            // ignoreButton lets a caller show the panel without forcing its button.
            if (menuPanel.buttonToPress && !ignoreButton)
                ForceButton(menuPanel.buttonToPress, menuPanel.alternatePointerHolder);
            if (menuPanel.action == MenuTutorialPanel.SpecialAction.WaitForPaperPurchase)
                while (!PaperPackBought)
                    yield return null;
            if (menuPanel.action == MenuTutorialPanel.SpecialAction.ShowNufPaper)
            {
                nufPaperDisplay.SetActive(true);
                nufPaperDisplay.GetComponentInChildren<Animator>().SetTrigger("On");
            }
            // The notification end action is queued for the next ContinueTutorial call only the
            // first time, since NotificationRequested stays set in SaveData.
            if (menuPanel.action == MenuTutorialPanel.SpecialAction.ShowNotification)
            {
                if (!SaveData.NotificationRequested)
                {
                    pendingAction = GatchaTimerTutEnd;
                    SaveData.NotificationRequested = true;
                }
            }
            // A new panel, the first panel or a forced step is simply shown; when the same
            // GameObject carries on, ContinueWithSamePanel keeps ContinueTutorial(GameObject) from
            // hiding it.
            if (lastMenuPanel == null || lastMenuPanel.panel != menuPanel.panel || force)
                menuPanel.panel.SetActive(true);
            else
            {
                ContinueWithSamePanel = true;
                if (!menuPanel.panel.activeSelf)
                    menuPanel.panel.SetActive(true);
            }
            if(menuPanel.customText != string.Empty)
                UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.NufCustomText,
                    menuPanel.customText);
            tutorialMenuProgress++;
        }
    }

    /// <summary>
    /// Clears the flags that send ContinueTutorial to the menu path.
    /// </summary>
    internal void ResetFlags()
    {
        OutOfPaperTutOn = rareTutPlaying = epicTutPlaying = false;
    }

    /// <summary>
    /// Disables every other button now and places the pointer on the next frame; Update then keeps
    /// it on the button.
    /// </summary>
    private void ForceButton(Button button, Transform alternatePointerHolder = null)
    {
        DisableButtons(button);
        Game.Inst.StartCoroutine(EdUtils.NextFrame(() =>
        {
            pointerInst = Pooling.Instantiate(pointerPrefab, alternatePointerHolder ? alternatePointerHolder : pointerHolder);
            curButtonTransform = button.transform;
            pointerInst.position = curButtonTransform.position;
        }));
    }

    /// <summary>
    /// Takes a fresh snapshot of all buttons and leaves enabled only the forced button and those
    /// tagged NufButton; with no forced button only the tagged ones stay on.
    /// </summary>
    public void DisableButtons(Button forcedButton = null)
    {
        SceneButtons = FindObjectsOfType(typeof(Button)) as Button[];
        foreach (var b in SceneButtons)
            b.enabled = ((forcedButton && b == forcedButton) || b.tag == "NufButton");
    }

    /// <summary>
    /// Re-enables the snapshot except buttons tagged DisableButton.
    /// </summary>
    public void EnableButtons()
    {
        if (SceneButtons != null)
        {
            foreach (var b in SceneButtons)
                b.enabled = b.tag != "DisableButton";
        }
    }

    /// <summary>
    /// Unlike EnableButtons, this re-enables every snapshot button, tags aside, and only when a
    /// pointer exists.
    /// </summary>
    public void DestroyPointer()
    {
        if (pointerInst)
        {
            if (SceneButtons != null)
            {
                foreach (var b in SceneButtons)
                    b.enabled = true;
            }
            Pooling.Destroy(pointerInst.gameObject);
            pointerInst = null;
            // A later pointer is not moved onto this one's button.
            curButtonTransform = null;
        }
    }

    /// <summary>
    /// Shows two panels from the current progress. Example: at progress 2 it shows panels[2],
    /// restricts buttons to the sword button, grants a sword and locks selection until
    /// SwordSelected is set, then restores buttons and shows panels[3], leaving progress 4.
    /// </summary>
    private IEnumerator SwordTut()
    {
        while (!Game.BlocksSettled)
            yield return null;
        if (Board.DarkOn)
            Board.Inst.SetDarken(DarkenatorType.Board);
        tutorialSets[SaveData.StoryLevel].panels[TutorialProgress].panel.SetActive(true);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.NufCustomText, tutorialSets[SaveData.StoryLevel].panels[TutorialProgress++].customText);
        SceneButtons = FindObjectsOfType(typeof(Button)) as Button[];
        foreach (var b in SceneButtons)
            b.enabled = (b == swordButton || b.tag == "NufButton");
        swordButtonNuf.SetActive(true);
        SaveData.Swords++;
        Game.SelectionLocked = true;
        while (!SwordSelected)
            yield return null;
        SwordSelected = false;
        Game.SelectionLocked = false;
        foreach (var b in SceneButtons)
            b.enabled = true;
        swordButtonNuf.SetActive(false);
        if (Board.DarkOn)
            Board.Inst.SetDarken(DarkenatorType.Board);
        tutorialSets[SaveData.StoryLevel].panels[TutorialProgress].panel.SetActive(true);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.NufCustomText, tutorialSets[SaveData.StoryLevel].panels[TutorialProgress++].customText);
    }

    /// <summary>
    /// Same sequence as SwordTut with the blast button, BlastSelected and one extra blast.
    /// </summary>
    private IEnumerator BlastTut()
    {
        while (!Game.BlocksSettled)
            yield return null;
        if (Board.DarkOn)
            Board.Inst.SetDarken(DarkenatorType.Board);
        tutorialSets[SaveData.StoryLevel].panels[TutorialProgress].panel.SetActive(true);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.NufCustomText, tutorialSets[SaveData.StoryLevel].panels[TutorialProgress++].customText);
        SceneButtons = FindObjectsOfType(typeof(Button)) as Button[];
        foreach (var b in SceneButtons)
            b.enabled = (b == blastButton || b.tag == "NufButton");
        blastButtonNuf.SetActive(true);
        SaveData.Blasts++;
        Game.SelectionLocked = true;
        while (!BlastSelected)
            yield return null;
        BlastSelected = false;
        Game.SelectionLocked = false;
        foreach (var b in SceneButtons)
            b.enabled = true;
        blastButtonNuf.SetActive(false);
        if (Board.DarkOn)
            Board.Inst.SetDarken(DarkenatorType.Board);
        tutorialSets[SaveData.StoryLevel].panels[TutorialProgress].panel.SetActive(true);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.NufCustomText, tutorialSets[SaveData.StoryLevel].panels[TutorialProgress++].customText);
    }

    /// <summary>
    /// Like SwordTut for helmets, but selection is not locked; the last step waits the displayDelay
    /// of the panel at the current progress, then shows panels[1] without advancing progress again.
    /// </summary>
    private IEnumerator HelmTut()
    {
        while (!Game.BlocksSettled)
            yield return null;
        if (Board.DarkOn)
            Board.Inst.SetDarken(DarkenatorType.Board);
        tutorialSets[SaveData.StoryLevel].panels[TutorialProgress].panel.SetActive(true);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.NufCustomText, tutorialSets[SaveData.StoryLevel].panels[TutorialProgress++].customText);
        SceneButtons = FindObjectsOfType(typeof(Button)) as Button[];
        foreach (var b in SceneButtons)
            b.enabled = (b == helmButton || b.tag == "NufButton");
        helmButtonNuf.SetActive(true);
        SaveData.Helmets++;
        while (!HelmSelected)
            yield return null;
        HelmSelected = false;
        foreach (var b in SceneButtons)
            b.enabled = true;
        helmButtonNuf.SetActive(false);
        if (Board.DarkOn)
            Board.Inst.SetDarken(DarkenatorType.Board);
        yield return new WaitForSeconds(tutorialSets[SaveData.StoryLevel].panels[TutorialProgress].displayDelay);
        tutorialSets[SaveData.StoryLevel].panels[1].panel.SetActive(true);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.NufCustomText, tutorialSets[SaveData.StoryLevel].panels[1].customText);
    }

    /// <summary>
    /// In a combat segment with one ally and story level 9 or below, slot 0 gets the first
    /// auto-select ally and the pregame display is refreshed.
    /// </summary>
    public void CheckAllySelect1Tut()
    {
        if (Levels.Inst.CurrentSegment is CombatSegment cs)
        {
            if (cs && cs.numAllies == 1 && SaveData.StoryLevel <= 9)
            {
                SaveData.SetSelectedAlly(0, autoSelectAlly1Code);
                UI.Inst.DisplayPregameAlly();
            }
        }
    }

    /// <summary>
    /// Two allies: slot 0 gets the second code and slot 1 the first.
    /// </summary>
    public void CheckAllySelect2Tut()
    {
        if (Levels.Inst.CurrentSegment is CombatSegment cs)
        {
            if (cs && cs.numAllies == 2 && SaveData.StoryLevel <= 9)
            {
                SaveData.SetSelectedAlly(0, autoSelectAlly2Code);
                SaveData.SetSelectedAlly(1, autoSelectAlly1Code);
                UI.Inst.DisplayPregameAlly();
            }
        }
    }

    /// <summary>
    /// Three allies: slots 0, 1 and 2 get the second, first and third codes.
    /// </summary>
    public void CheckAllySelect3Tut()
    {
        if (Levels.Inst.CurrentSegment is CombatSegment cs)
        {
            if (cs && cs.numAllies == 3 && SaveData.StoryLevel <= 9)
            {
                SaveData.SetSelectedAlly(0, autoSelectAlly2Code);
                SaveData.SetSelectedAlly(1, autoSelectAlly1Code);
                SaveData.SetSelectedAlly(2, autoSelectAlly3Code);
                UI.Inst.DisplayPregameAlly();
            }
        }
    }

    /// <summary>
    /// At the unlock story level, the first time only, grants 5 gems, starts the origami unlock
    /// panels from index 0 and returns true; otherwise it returns false.
    /// </summary>
    public bool CheckOrigamiTut()
    {
        if (SaveData.StoryLevel == origamiUnlockStoryLevel && !SaveData.HasMenuTutorialShown("OrigUnlock"))
        {
            OrigamiTutOn = true;
            SaveData.Gems += 5;
            tutorialMenuProgress = 0;
            currentMenuPanels = new List<MenuTutorialPanel>(origamiUnlockPanels);
            ContinueMenuTutorial();
            SaveData.MenuTutorialShown("OrigUnlock");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the first box's state as an int minus one and waits while that gives -1. It then shows
    /// panels from that index up to 2, granting the box cost in gems at step 1, and each step waits
    /// until the state leaves i + 1. Example: state 2 starts at i = 1, showing panel 1 after panel
    /// 0. After the unlock flag it continues the list from index 3.
    /// </summary>
    private IEnumerator OrigamiUnlock()
    {
        while ((tutorialMenuProgress = (int)Gatcha.Inst.boxButtons[0].State - 1) == -1)
            yield return null;
        for (int i = tutorialMenuProgress; i < 3 && i >= 0; i++)
        {
            ShowMenuTutorial(origamiUnlockPanels[i], i > 0 ? origamiUnlockPanels[i - 1] : null, true);
            if (i == 1)
                SaveData.Gems += Gatcha.Inst.boxButtons[0].cost;
            while ((int)Gatcha.Inst.boxButtons[0].State == i + 1)
                yield return null;
        }
        while (!OrigamiUnlocked)
            yield return null;
        OrigamiUnlocked = false;
        tutorialMenuProgress = 3;
        currentMenuPanels = new List<MenuTutorialPanel>(origamiUnlockPanels);
        ContinueMenuTutorial();
        SaveData.MenuTutorialShown(origamiUnlockStoryLevel);
    }

    public void CheckAllyAssignTut()
    {
    }

    /// <summary>
    /// Each step shows its panel with no previous panel and waits for the flag set by the ally
    /// screens; the icon step limits buttons to the found ally button and points at it next frame.
    /// </summary>
    private IEnumerator AllyAssignTut()
    {
        ShowMenuTutorial(allyAssignPanels[0], null);
        while (!AllySelectOpened)
            yield return null;
        AllySelectOpened = false;
        ShowMenuTutorial(allyAssignPanels[1], null);
        var allyButton = FindObjectOfType<UIAllyButton>();
        SceneButtons = FindObjectsOfType(typeof(Button)) as Button[];
        foreach (var b in SceneButtons)
            b.enabled = (b == allyButton.button || b.tag == "NufButton");
        Game.Inst.StartCoroutine(EdUtils.NextFrame(() =>
        {
            pointerInst = Pooling.Instantiate(pointerPrefab, pointerHolder);
            pointerInst.position = allyButton.button.transform.position;
        }));
        while (!AllyIconSelected)
            yield return null;
        AllyIconSelected = false;
        DestroyPointer();
        ShowMenuTutorial(allyAssignPanels[2], null);
        while (!AllySelected)
            yield return null;
        AllySelected = false;
        ShowMenuTutorial(allyAssignPanels[3], null);
        SaveData.MenuTutorialShown("AllyAssign");
    }

    /// <summary>
    /// Runs once, at the matching story and map level, through a delayed coroutine that CloseAllNuf
    /// can stop.
    /// </summary>
    public void Check2ndAllyTut()
    {
        if (SaveData.StoryLevel == ally2TutStoryLevel && Game.CurrentMapNode.LevelNumber == ally2TutStoryLevel && !SaveData.HasMenuTutorialShown("Ally2"))
        {
            StartCoroutine(curTutCr = WaitForPopup());
        }
    }

    /// <summary>
    /// AllyAssignTutOn stays true for the 0.99 second wait, then the second-ally panels start from
    /// index 0.
    /// </summary>
    public IEnumerator WaitForPopup()
    {
        AllyAssignTutOn = true;
        yield return new WaitForSeconds(.99f);
        AllyAssignTutOn = false;
        tutorialMenuProgress = 0;
        currentMenuPanels = new List<MenuTutorialPanel>(ally2TutPanels);
        ContinueMenuTutorial();
        SaveData.MenuTutorialShown("Ally2");
    }

    public void CheckBossTut()
    {
        // The cast follows the Combat type check, and && stops evaluation before it when the type
        // differs.
        if (CharacterManager.Inst.AlliesUnlocked > 3 && Levels.Inst.CurrentSegment.type == LevelSegment.Type.Combat && ((CombatSegment)Levels.Inst.CurrentSegment).numAllies == 3 && !SaveData.HasMenuTutorialShown("BossTut") && SaveData.StoryLevel > 9)
        {
            StartCoroutine(curTutCr = BossTutDelay());
        }
    }

    public IEnumerator BossTutDelay()
    {
        yield return new WaitForSeconds(1.3f);
        tutorialMenuProgress = 0;
        currentMenuPanels = new List<MenuTutorialPanel>(bossTutPanels);
        ContinueMenuTutorial();
        SaveData.MenuTutorialShown("BossTut");
    }

    public void CheckElementalTut()
    {
        if (SaveData.StoryLevel == elementTutStoryLevel && Game.CurrentMapNode.LevelNumber == elementTutStoryLevel && !SaveData.HasMenuTutorialShown("Elemental"))
        {
            StartCoroutine(ElementalTutDelay());
        }
    }

    /// <summary>
    /// Starts the elemental panels after a 1.1 second wait and records them as shown.
    /// </summary>
    public IEnumerator ElementalTutDelay()
    {
        yield return new WaitForSeconds(1.1f);
        tutorialMenuProgress = 0;
        currentMenuPanels = new List<MenuTutorialPanel>(elementalPanels);
        ContinueMenuTutorial();
        SaveData.MenuTutorialShown("Elemental");
    }

    public bool CheckStoreTut(bool launch = true)
    {
        return false;
    }

    /// <summary>
    /// Starts the effort chest panels the first time only.
    /// </summary>
    public void CheckEffortChestTut()
    {
        if (!SaveData.HasMenuTutorialShown("EffortChest"))
        {
            tutorialMenuProgress = 0;
            currentMenuPanels = new List<MenuTutorialPanel>(effortChestPanels);
            ContinueMenuTutorial();
            SaveData.MenuTutorialShown("EffortChest");
        }
    }

    /// <summary>
    /// Collects the free box, waits for the store to open, then shows the second panel with the
    /// free common box switched on. When that panel closes it forces the free box button, waits for
    /// the unlock and shows the last panel, then switches the box off.
    /// </summary>
    private IEnumerator StoreOpen()
    {
        StoreTutOn = true;
        tutorialMenuProgress = 0;
        StoreFreeOrigamiBoxTimer.Inst.OnBoxCollected();
        ShowMenuTutorial(storeTutUnlockPanels[0], null);
        while (!StoreOpened)
            yield return null;
        StoreOpened = false;
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FreeCommonBox, true);
        ShowMenuTutorial(storeTutUnlockPanels[1], storeTutUnlockPanels[0]);
        while (storeTutUnlockPanels[1].panel.activeSelf)
            yield return null;
        ForceButton(freeBoxButton);
        while (!OrigamiUnlocked)
            yield return null;
        OrigamiUnlocked = false;
        ShowMenuTutorial(storeTutUnlockPanels[2], storeTutUnlockPanels[1]);
        SaveData.MenuTutorialShown("Store");
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FreeCommonBox, false);
    }

    /// <summary>
    /// The first time, plays the need-paper voice and sets OutOfPaperTutOn so ContinueTutorial
    /// takes the menu path. The gem grant, equal to the energy refill cost, has its own key so it
    /// is given once.
    /// </summary>
    public void CheckOutOfPaperTut()
    {
        if (!SaveData.HasMenuTutorialShown("OutOfPaper"))
        {
            VOHandler.Inst.NeedPaper();
            OutOfPaperTutOn = true;
            if (!SaveData.HasMenuTutorialShown("OutOfPaperGems"))
            {
                SaveData.Gems += Store.Inst.EnergyRefillCost.cost;
                SaveData.MenuTutorialShown("OutOfPaperGems");
            }
            tutorialMenuProgress = 0;
            currentMenuPanels = new List<MenuTutorialPanel>(outOfPaperPanels);
            ContinueMenuTutorial();
            SaveData.MenuTutorialShown("OutOfPaper");
        }
    }

    /// <summary>
    /// Shows the first panel without forcing its button, forces the button after the panel closes,
    /// waits for a paper pack purchase, then shows the result panel and queues the notification
    /// panel once.
    /// </summary>
    private IEnumerator OutOfPaperTut()
    {
        paperTutPlaying = true;
        ShowMenuTutorial(outOfPaperPanels[0], null, false, true);
        if (!SaveData.HasMenuTutorialShown("OutOfPaperGems"))
        {
            SaveData.Gems += 15;
            SaveData.MenuTutorialShown("OutOfPaperGems");
        }
        while (outOfPaperPanels[0].panel.activeSelf)
            yield return null;
        ForceButton(outOfPaperPanels[0].buttonToPress);
        while (!PaperPackBought)
            yield return null;
        PaperPackBought = false;
        ShowMenuTutorial(outOfPaperPanels[1], null);
        SaveData.MenuTutorialShown("OutOfPaper");
        if (!SaveData.NotificationRequested)
        {
            ShowMenuTutorial(outOfPaperPanels[2], null);
            pendingAction = GatchaTimerTutEnd;
            SaveData.NotificationRequested = true;
        }
    }

    public void CheckGatchaTimerTut(Button button)
    {
    }

    /// <summary>
    /// Limits buttons to the given one and points at it, waits for an unlock, then shows the
    /// notification panel and queues its end action once.
    /// </summary>
    private IEnumerator GatchaTimerTut(Button button)
    {
        GatchaTimerTutOn = true;
        OrigamiUnlocked = false;
        ShowMenuTutorial(gatchaTimerEndedPanels[0], null);
        SceneButtons = FindObjectsOfType(typeof(Button)) as Button[];
        foreach (var b in SceneButtons)
            b.enabled = (b == button || b.tag == "NufButton");
        Game.Inst.StartCoroutine(EdUtils.NextFrame(() =>
        {
            pointerInst = Pooling.Instantiate(pointerPrefab, pointerHolder);
            pointerInst.position = button.transform.position;
        }));
        while (!OrigamiUnlocked)
            yield return null;
        OrigamiUnlocked = false;
        if (!SaveData.NotificationRequested)
        {
            ShowMenuTutorial(gatchaTimerEndedPanels[1], null);
            pendingAction = GatchaTimerTutEnd;
            SaveData.NotificationRequested = true;
        }
        SaveData.MenuTutorialShown("GatchaTimer");
        GatchaTimerTutOn = false;
    }

    /// <summary>
    /// The queued notification end action; it only writes a log line.
    /// </summary>
    private void GatchaTimerTutEnd()
    {
        Debug.Log("NotificationRequestOnDevice");
    }

    /// <summary>
    /// Skipped while the level-up tutorial plays.
    /// </summary>
    public void CheckAllyStatsTut()
    {
        if (!SaveData.HasMenuTutorialShown("AllyStats") && !levelUpTutPlaying)
        {
            StartCoroutine(AllyStatsDelay());
        }
    }

    /// <summary>
    /// Buttons are disabled for one second before the ally stat panels start.
    /// </summary>
    public IEnumerator AllyStatsDelay()
    {
        DisableButtons();
        yield return new WaitForSeconds(1);
        EnableButtons();
        tutorialMenuProgress = 0;
        currentMenuPanels = new List<MenuTutorialPanel>(allyStatPanels);
        ContinueMenuTutorial();
        SaveData.MenuTutorialShown("AllyStats");
    }

    #region Fusion Tuts
    /// <summary>
    /// Sets xpTutPlaying after starting, so ContinueTutorial(GameObject) hides each finished panel;
    /// ContinueMenuTutorial clears it at the end.
    /// </summary>
    public void CheckXpUpTut()
    {
        if (!SaveData.HasMenuTutorialShown("XpUp"))
        {
            tutorialMenuProgress = 0;
            currentMenuPanels = new List<MenuTutorialPanel>(xpUpPanels);
            ContinueMenuTutorial();
            SaveData.MenuTutorialShown("XpUp");
            xpTutPlaying = true;
        }
    }

    public void CheckLevelUpTut()
    {
        if (!SaveData.HasMenuTutorialShown("LevelUpTut"))
        {
            Game.Inst.StartCoroutine(LevelUpTut());
        }
    }

    /// <summary>
    /// Recorded as shown at the start, so a second check does not start another copy. After an
    /// unlock it shows panel 0 and grants 100 coins, then waits for an evolve and three seconds
    /// before going on from index 1.
    /// </summary>
    private IEnumerator LevelUpTut()
    {
        levelUpTutPlaying = true;
        SaveData.MenuTutorialShown("LevelUpTut");
        while (!OrigamiUnlocked)
            yield return null;
        OrigamiUnlocked = false;
        ShowMenuTutorial(levelUpPanels[0], null);
        SaveData.Coins += 100;
        while (!AllyEvolved)
            yield return null;
        AllyEvolved = false;
        yield return new WaitForSeconds(3);
        tutorialMenuProgress = 1;
        currentMenuPanels = new List<MenuTutorialPanel>(levelUpPanels);
        ContinueMenuTutorial();
        levelUpTutPlaying = false;
    }

    public void CheckOrnateTut()
    {
    }

    /// <summary>
    /// rareTutPlaying sends ContinueTutorial to the menu path until ContinueMenuTutorial's delayed
    /// clear or ResetFlags.
    /// </summary>
    public IEnumerator OrnateTutDelay()
    {
        rareTutPlaying = true;
        DisableButtons();
        yield return new WaitForSeconds(1);
        EnableButtons();
        tutorialMenuProgress = 0;
        currentMenuPanels = new List<MenuTutorialPanel>(ornatePanels);
        ContinueMenuTutorial();
        SaveData.MenuTutorialShown("Ornate");
    }

    public void CheckEpicTut()
    {
    }

    /// <summary>
    /// Same as OrnateTutDelay with the epic panels and flag.
    /// </summary>
    public IEnumerator EpicTutDelay()
    {
        epicTutPlaying = true;
        DisableButtons();
        yield return new WaitForSeconds(1);
        EnableButtons();
        tutorialMenuProgress = 0;
        currentMenuPanels = new List<MenuTutorialPanel>(epicPanels);
        ContinueMenuTutorial();
        SaveData.MenuTutorialShown("Epic");
    }
    #endregion

    public void SetGachaPrompt(bool on) => PromptGatchaOnReturnToMap = on;

    /// <summary>
    /// Collects the custom text of every in-level panel, then of each panel from
    /// GetAllMenuTutPanels, keeping duplicates and empty texts in that order.
    /// </summary>
    public List<string> GetLocStrings()
    {
        var list = new List<string>();
        foreach(var panSet in tutorialSets)
        {
            foreach(var pan in panSet.panels)
            {
                list.Add(pan.customText);
            }
        }
        foreach(var panel in GetAllMenuTutPanels())
        {
            list.Add(panel.customText);
        }

        return list;
    }

    /// <summary>
    /// Joins thirteen menu panel lists in a fixed order.
    /// </summary>
    public List<MenuTutorialPanel> GetAllMenuTutPanels()
    {
        var allPanels = new List<MenuTutorialPanel>();
        allPanels.AddRange(origamiUnlockPanels);
        allPanels.AddRange(allyAssignPanels);
        allPanels.AddRange(ally2TutPanels);
        allPanels.AddRange(bossTutPanels);
        allPanels.AddRange(storeTutUnlockPanels);
        allPanels.AddRange(allyStatPanels);
        allPanels.AddRange(elementalPanels);
        allPanels.AddRange(outOfPaperPanels);
        allPanels.AddRange(gatchaTimerEndedPanels);
        allPanels.AddRange(xpUpPanels);
        allPanels.AddRange(levelUpPanels);
        allPanels.AddRange(ornatePanels);
        allPanels.AddRange(epicPanels);
        return allPanels;
    }

    /// <summary>
    /// Stops the stored delayed tutorial coroutine and sends Off to the Animator of each active
    /// child, except the first out-of-paper panel while that tutorial is on.
    /// </summary>
    public void CloseAllNuf()
    {
        if (curTutCr != null)
            StopCoroutine(curTutCr);

        foreach(Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                if (!OutOfPaperTutOn || child != outOfPaperPanels[0].panel.transform)
                    child.GetComponent<Animator>().SetTrigger("Off");
            }
        }
    }
}
