/*
 * Drives the side-scrolling chase of an exploration segment each frame: it moves the scroller, the
 * parallax layers, the player character and the fog toward the current obstacle. Near an obstacle
 * it starts a skid, fires traps and fills in the obstacle UI. On reaching the obstacle it stops
 * scrolling, readies matching, and starts the timer and the fog's timed approach. Four flags carry
 * the phase from frame to frame and are reset at each obstacle. Segment must be assigned before
 * Update gets past its guards, and Reset puts positions back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CustomUtils;

public class ExplorationEnvironment : MonoBehaviour
{
    public Transform charHolder;
    public Transform scroller;
    public ParalaxLayer[] otherLayers;
    public Transform obstacles;

    public ExplorationSegment Segment { get; set; }
    public float ObstacleDist { get; set; }
    public float FogStartPos { get; set; }
    public IEnumerator MovementCoroutine { get; set; }

    /// <summary>
    /// Phase flags read and written only by Update and Start, so their values carry from one frame
    /// to the next.
    /// </summary>
    private bool catchingUp;
    private bool fallingBehind;
    private bool skidding;
    private bool fogCatchUp;
    private Vector3 originalCharPos;
    private Vector3 originalEnvPos;
    private Vector3 targetEnvPos;
    private bool correctGameMode;

    /// <summary>
    /// catchingUp starts true so the first jump moves the character forward before the scroller
    /// moves. The game mode is checked only once, here.
    /// </summary>
    void Start()
    {
        catchingUp = true;
        skidding = false;
        fogCatchUp = false;
        AudioController.Play("Sister_Jalrovex");
        correctGameMode = Levels.Inst.CurrentSegment is ExplorationSegment;
    }

    void Update()
    {
        // Because && binds tighter than ||, the tutorial clause halts updates only when the
        // tutorial is unfinished and is not set to continue on an obstacle.
        if (!correctGameMode || Game.Paused || Game.Inst.EndOfRound || !NUF.Inst.TutorialFinished && !NUF.Inst.ContinueNufOnObstacle || !Game.GameStarted) return;
        Segment.WashiT.position = Segment.WashiLoc.position;
        Segment.KarasuT.position = Segment.KarasuLoc.position;
        if (Board.Inst.TimeLeft > 0)
        {
            // Intensity rises as time runs out: with intenseMusicTime 10 and 4 seconds left, 1 -
            // 0.4 gives 0.6. When time is up the volumes keep their last value.
            float breathFade = 1 - Mathf.Clamp01(Board.Inst.TimeLeft / Segment.intenseMusicTime);
            AudioController.SetCategoryVolume("Chase_Intensity", breathFade);
            AudioController.SetCategoryVolume("Chase_Storm", breathFade);
        }
        // The gap between player and sister, less the end distance, is divided by the start
        // distance, clamped and inverted. A gap of 5 with end 1 and start 8 gives 1 - 0.5 = 0.5,
        // and any gap at or below the end distance gives 1.
        Segment.WashiAnim.SetFloat("Health", 1-Mathf.Clamp01((Player.Character.T.position.x - UI.Inst.sisterCaptureAnimEndDist - Segment.WashiT.position.x) / UI.Inst.sisterCaptureAnimStartDist));
        Segment.KarasuAnim.SetFloat("Health", 1-Mathf.Clamp01((Player.Character.T.position.x - UI.Inst.sisterCaptureAnimEndDist - Segment.KarasuT.position.x) / UI.Inst.sisterCaptureAnimStartDist));
        if(Segment.State == ActionType.Walk || Segment.State == ActionType.Jump)
        {
            switch(Segment.State)
            {
                case ActionType.Jump:
                    // The character first runs forward to characterPosX and snaps there; only then
                    // does the scroller move.
                    if (catchingUp)
                    {
                        Vector3 catchUp = Vector3.right * Segment.jumpScrollSpeed * Time.deltaTime;
                        Player.Character.T.position += catchUp;
                        if (Player.Character.T.localPosition.x >= UI.Inst.characterPosX)
                        {
                            catchingUp = false;
                            Player.Character.T.localPosition = Player.Character.T.localPosition.SetX(UI.Inst.characterPosX);
                        }
                    }
                    else
                    {
                        scroller.position += Vector3.left * Segment.jumpScrollSpeed * Time.deltaTime;
                    }
                    break;
                case ActionType.Walk:
                    // After an obstacle the character drifts back to the run position before
                    // normal walking resumes.
                    if(fallingBehind)
                    {
                        Vector3 fallBack = Vector3.left * Segment.fallBackSpeed * Time.deltaTime;
                        Player.Character.T.position += fallBack;
                        if(Player.Character.T.localPosition.x <= UI.Inst.characterRunPosX)
                        {
                            fallingBehind = false;
                            Player.Character.T.localPosition = Player.Character.T.localPosition.SetX(UI.Inst.characterRunPosX);
                        }
                    }
                    // While skidding the character moves right until it reaches characterPosX, and
                    // after that the scroller moves instead.
                    if (skidding)
                    {
                        if (Player.Character.T.localPosition.x < UI.Inst.characterPosX)
                        {
                            Player.Character.T.position += Vector3.right * Segment.walkScrollSpeed * Time.deltaTime;
                        }
                        else
                        {
                            scroller.position += Vector3.left * Segment.walkScrollSpeed * Time.deltaTime;
                        }
                    }
                    else
                    {
                        scroller.position += Vector3.left * Segment.walkScrollSpeed * Time.deltaTime;
                    }
                    break;
            }
            // The fog slides left at walk speed until fogLeftDist, then one timed lerp carries it
            // to fogCatchupDist; the flag keeps that coroutine from being started again each
            // frame.
            if (!fogCatchUp)
            {
                if (Segment.FogT.localPosition.x > UI.Inst.fogLeftDist)
                {
                    Segment.FogT.position += Vector3.left * Segment.walkScrollSpeed * Time.deltaTime;
                }
                else
                {
                    fogCatchUp = true;
                    Game.Inst.StartCoroutine(EdUtils.TimerLoop(UI.Inst.fogCatchupTime, f =>
                    {
                        Segment.FogT.localPosition = Vector3.Lerp(Segment.FogT.localPosition.SetX(UI.Inst.fogLeftDist), Segment.FogT.localPosition.SetX(UI.Inst.fogCatchupDist), UI.Inst.fogCatchupCurve.Evaluate(f));
                    }));
                }
            }
            if (Segment.CurrentObstacle != null)
            {
                // The skid starts once per obstacle, guarded by the skidding flag. With offset 1
                // and skidDist 3 it starts when the obstacle is 4 units ahead, and the stop below
                // happens at 1 unit.
                if (Segment.CurrentObstacle.instance.position.x - (Player.Character.T.position.x + UI.Inst.skidDist) <= Segment.CurrentObstacle.offset
                    && !skidding)
                {
                    skidding = true;
                    AudioController.Play("Sister_Laugh");
                    Player.Character.characterAnim.SetTrigger("Skid");
                    var look = Segment.CurrentObstacle.instance.GetComponent<FunctionalityLookup>();
                    if (look && look.anim)
                    {
                        look.anim.SetTrigger("In");
                    }
                    Game.Inst.StartCoroutine(EdUtils.Delay(0.75f, () => Player.Character.characterAnim.SetTrigger("Charge")));
                    if(Segment.CurrentObstacle.trapType != TrapBlocker.Type.None)
                    {
                        // Fires the obstacle's trap type numTraps times.
                        for(int i = 0; i < Segment.CurrentObstacle.numTraps; i++)
                        {
                            Traps.Inst.TriggerTrap(Segment.CurrentObstacle.trapType);
                        }
                        AudioController.Play("Sister_Laugh");
                    }
                    UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockA, "In");
                    UiHookup<ColourField.DataField, UnityEngine.UI.Graphic, Color?>.UpdateUiElement(ColourField.DataField.ObstacleCounter, JalrovexUtils.Properties(Segment.CurrentObstacle.element).effectColour);
                    UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.MatchesForAction, Segment.CurrentObstacle.matchesRequired.ToString());
                    UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.MatchRequiredA, JalrovexUtils.Properties(Segment.CurrentObstacle.element).icon);
                    UI.Inst.limitLeftAnims[(int)Segment.type].SetTrigger("Bump");
                }
                if (Segment.CurrentObstacle.instance.position.x - Player.Character.T.position.x <= Segment.CurrentObstacle.offset)
                {
                    Segment.State = ActionType.None;
                    AudioController.Play("Explore_Prompt");
                    AudioController.Play("UI_Timer_Start");
                    Segment.ReadyForMatch = true;
                    Game.Inst.StartCoroutine(EdUtils.WaitForCondition(() => Game.BlocksSettled, () => Game.Inst.UpdateHint()));
                    // On the first obstacle with a buffed retry, the timer gets
                    // additionalRetryTime on top of the usual time.
                    Game.Inst.StartTimer(Segment.CurrentObstacleNum == 0 && Game.BuffedRetry ? Segment.additionalRetryTime + Segment.TimeLeftAtNextObstacle : Segment.TimeLeftAtNextObstacle, Segment.timerFlashTime);
                    if(NUF.Inst.ContinueNufOnObstacle)
                    {
                        NUF.Inst.ContinueTutorial();
                    }

                    originalCharPos = Player.Character.T.localPosition;
                    originalEnvPos = scroller.localPosition;
                    targetEnvPos = originalEnvPos.SetX(originalEnvPos.x + -Player.Character.T.localPosition.x/Player.Character.T.lossyScale.x*scroller.lossyScale.x);
                    StartFogMovement();

                    // The flags are set for the next run, so the character first falls back to run
                    // position and the fog slides again.
                    catchingUp = true;
                    fallingBehind = true;
                    skidding = false;
                    fogCatchUp = false;
                }
            }
            else if (scroller.position.x < -Segment.environmentEndDistance)
            {
                // With no obstacle left, scrolling stops once the scroller passes the segment's
                // end distance, and the character exits.
                Segment.State = ActionType.None;
                Player.Character.characterAnim.SetTrigger("Out");
            }
        }
        // Each layer follows the scroller at its own rate: with the scroller at -10 and speedPct
        // 0.5, the layer sits at -5.
        foreach(ParalaxLayer layer in otherLayers)
        {
            layer.t.localPosition = layer.t.localPosition.SetX(scroller.localPosition.x * layer.speedPct);
        }
    }

    /// <summary>
    /// The coroutine is kept so StopMovement can end it, and it pauses while the game is paused;
    /// StartFogMovement must run before StopMovement.
    /// </summary>
    public void StartFogMovement()
    {
        MovementCoroutine = EdUtils.PausableTimerLoop(Segment.TimeLeftAtNextObstacle, ScrollAtObstacle, isPaused: () => Game.Paused);
        StartCoroutine(MovementCoroutine);
    }

    public void ScrollAtObstacle(float f)
    {
        // Over the obstacle's time the fog moves from fogCatchupDist to characterPosX along the
        // curve, with its local y and z set to zero.
        Segment.FogT.localPosition = Vector3.Lerp(Vector3.right * UI.Inst.fogCatchupDist, Vector3.right * UI.Inst.characterPosX, UI.Inst.fogCatchupCurve.Evaluate(f));
    }

    public void StopMovement()
    {
        StopCoroutine(MovementCoroutine);
    }

    /// <summary>
    /// Restores chase volume and the character, scroller and layer x positions; layers are set to 0
    /// directly instead of waiting for the next Update.
    /// </summary>
    public void Reset()
    {
        AudioController.SetCategoryVolume("Chase_Intensity", 0f);
        Player.Character.T.localPosition = Player.Character.T.localPosition.SetX(UI.Inst.characterPosX);
        scroller.position = scroller.position.SetX(0);
        foreach (ParalaxLayer layer in otherLayers)
        {
            layer.t.localPosition = layer.t.localPosition.SetX(0);
        }
    }
}
