/*
 * Drives one level's node on the map: Init picks its look and state from the saved story progress
 * or from Game.Inst.availableMapNodes, and Selected opens the pre-play screen for it. A newly
 * unlocked node first shows itself disabled. It animates in only after a delay matched to the star
 * sequence that ShowStars plays on the node before it. While that runs, every scene button is
 * disabled and BackButtonDelay is true. Selected stores this node in the static
 * PreviouslySelectedNode, which PanelManager uses to reopen level select. Star holders appear
 * through a coroutine hosted on Game.Inst rather than on this node.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using CustomUtils;

public class MapNode : MonoBehaviour
{
    /// <summary>
    /// Unavailable nodes ignore Selected. Available is only the node being unlocked right now.
    /// Complete covers every other reached node, including the current story level when it is not
    /// animating in.
    /// </summary>
    public enum State
    {
        Unavailable,
        Available,
        Complete
    }

    public string levelCode;
    public Animator anim;
    public Text textLevelNum;
    public Animator[] starAnims;
    public Image iconImage;
    public Image nodeImage;
    State state;
    /// <summary>
    /// Zero-based index read from Levels.LevelLookup by levelCode. If the lookup throws, the code
    /// is printed and 0 is returned, so the node acts as the first level.
    /// </summary>
    public int LevelNumber
    {
        get {
            try {
                return Levels.LevelLookup[levelCode].number;
            } catch {
                print(levelCode);
            }
            return 0;
        }
    }
    public bool PreviousLevel { get; private set; }
    /// <summary>
    /// Written only in Selected. PanelManager calls Selected on it again when reopening level
    /// select after returning to the map.
    /// </summary>
    public static MapNode PreviouslySelectedNode { get; private set; }
    /// <summary>
    /// True from the start of an unlock sequence until the nested delays re-enable the scene
    /// buttons.
    /// </summary>
    public static bool BackButtonDelay { get; private set; }

    public void Selected()
    {
        // Locked nodes and a pending gacha prompt both make a tap do nothing.
        if (state != State.Unavailable && !NUF.PromptGatchaOnReturnToMap) {
            Levels.LevelSelected = true;
            Game.CurrentMapNode = PreviouslySelectedNode = this;
            Map.Inst.anim.SetTrigger("ScrollOut");
            Map.Inst.HideBottomUi();
            Map.Inst.HideBoxesUi();
            Map.Inst.ShowBackUi();
            UI.Inst.PrePlayScreen();
            AudioController.Play("UI_LevelPress");
#region PrePlay Set Text

            // Shows "0" energy when Game.PaperDisabled is set, otherwise the current level's
            // energyRequired.
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.EnergyForLevel, 
                !Game.PaperDisabled ? Levels.Inst.CurrentLevel.energyRequired.ToString() : "0");     

            // The enemy name is only filled for combat segments. A failed enemy lookup is logged
            // instead of thrown, so the tutorial checks below still run.
            try {               
                if (Levels.Inst.CurrentSegment.type == (LevelSegment.Type.Combat)) { 
                    UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.EnemyName, CharacterManager.EnemyLookup[((CombatSegment)Levels.Inst.CurrentSegment).enemyCode].name);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Can't find enemy [" + ((CombatSegment)Levels.Inst.CurrentSegment).enemyCode + "]: " + e.Message);
            }

#endregion

            // These tutorial checks run in this fixed order on every successful selection.
            NUF.Inst.CheckAllyAssignTut();
            NUF.Inst.CheckElementalTut();
            NUF.Inst.CheckAllySelect1Tut();
            NUF.Inst.CheckAllySelect2Tut();
            NUF.Inst.CheckAllySelect3Tut();
            NUF.Inst.Check2ndAllyTut();
            NUF.Inst.CheckBossTut();
        }
    }

    /// <summary>
    /// Sets the current node, then finishes the story on the next frame through a coroutine on
    /// Game.Inst. PanelManager uses it for the SkipToFirstLevel debug start.
    /// </summary>
    public void StartImmediately ()
    {
        Game.CurrentMapNode = this;

        Game.Inst.StartCoroutine (EdUtils.NextFrame (() => {
            Story.Inst.FinishStory ();
        }));
    }

    public void Init()
    {
        PreviousLevel = false;
        textLevelNum.text = (LevelNumber + 1).ToString();

        // Unlock case: no availableMapNodes override, this node is the story level, and the story
        // level differs from the recorded PrevStoryLevel. Example: PrevStoryLevel 4 and StoryLevel
        // 5 make node 5 animate in, while node 4 replays its stars.
        if (Game.Inst.availableMapNodes == 0 && SaveData.StoryLevel == LevelNumber && (SaveData.PrevStoryLevel != SaveData.StoryLevel)) {
            state = State.Available;
            anim.enabled = true;
            // The node waits in the "Off" state with its disabled icon until the delay below runs
            // out.
            anim.Play("Off", 0, 0f);
            HideStarHolders();
            SetDisabledButton();

            // The delay waits out the previous node's star sequence in ShowStars. For example,
            // with 2 stars it is bump + first star + one interval + the 3-star wait + next-node
            // delay. With 0 stars, (prevLevelStars - 1) is negative and takes one interval off.
            var prevLevelStars = SaveData.GetLevelStars(LevelNumber - 1);
            var delay = UI.Inst.mapBumpDelay + UI.Inst.mapStarDelay + UI.Inst.mapStarInterval * (prevLevelStars - 1) + UI.Inst.map3StarDelay + UI.Inst.mapNextNodeDelay;

            // FindObjectsOfType returns only active objects. The array is kept so that exactly
            // these buttons are re-enabled later.
            var sceneButtons = FindObjectsOfType(typeof(Button)) as Button[];

            foreach (var button in sceneButtons) {
                button.enabled = false;
            }
            BackButtonDelay = true;

            // After the delay the node turns on and the map pointer moves here. A new pointer is
            // only created while StoryLevel is below mapPointerNodes.
            Game.Inst.StartCoroutine(EdUtils.Delay(delay, () => {
                anim.SetTrigger("On");
                AudioController.Play("UI_NewLevelBump");
                if (Map.Inst.currentPointer) {
                    Pooling.Destroy(Map.Inst.currentPointer);
                }
                if (SaveData.StoryLevel < UI.Inst.mapPointerNodes) {
                    Map.Inst.currentPointer = Pooling.Instantiate(UI.Inst.pointerPrefab, this.transform).gameObject;
                }

                // true makes the node colour fade from the disabled colour to its type colour.
                SetEnabledIcon(true);
                ShowStarHolders();
                // A pending gacha prompt opens the PopupMusicGame panel and hides the map UI
                // instead of leaving the map usable.
                if (NUF.PromptGatchaOnReturnToMap) {
                    PanelManager.Inst.Transition(PanelID.PopupMusicGame);
                    Map.Inst.HideBackUi();
                    Map.Inst.HideBottomUi();
                    Map.Inst.HideMapCurrencyUi();
                }

                Game.Inst.StartCoroutine(EdUtils.Delay(1, () => {
                    // The non-short-circuit | makes every popup check run even after one returns
                    // true. Auto-selection then happens only for StoryLevel 0 to 9, with no popup
                    // shown and no level already selected.
                    var popupShown = NUF.Inst.CheckOrigamiTut() | NUF.Inst.CheckStoreTut(true) | UI.Inst.CheckRatingPopup() | UI.Inst.CheckFppPopup();
                    if (SaveData.StoryLevel <= 9 && !popupShown && !Levels.LevelSelected) {
                        Selected();
                    }

                    Game.Inst.StartCoroutine(EdUtils.Delay(1, () => {
                        // Re-enables the same buttons captured above, one further delay later.
                        foreach (var button in sceneButtons) {
                            button.enabled = true;
                        }
                        BackButtonDelay = false;
                    }));
                    // Runs before the inner delay finishes. It makes both the unlock test and the
                    // ShowStars test false on later Init calls.
                    SaveData.PrevStoryLevel = SaveData.StoryLevel;
                }));
            }));
            // Returning skips the star setup at the end, because ShowStarHolders has already been
            // scheduled in the delay.
            return;
        } else if (Game.Inst.availableMapNodes == 0 && SaveData.StoryLevel >= LevelNumber || 
                   Game.Inst.availableMapNodes >= LevelNumber) {
            // Reached when (availableMapNodes is 0 and StoryLevel is at least LevelNumber) or
            // availableMapNodes is at least LevelNumber, because && binds tighter than ||.
            // PreviousLevel marks the node one before the story level.
            if (SaveData.StoryLevel - 1 == LevelNumber) {
                PreviousLevel = true;
            }    
            // The current story level pulsates and the other reached nodes idle.
            if (SaveData.StoryLevel == LevelNumber) {
                anim.enabled = true;
                anim.Play("Pulsate", 0, 0f);
            } else {
                anim.Play("Idle", 0, 0f);
            }
            state = State.Complete;
            SetEnabledIcon(false);
        } else {
            // Locked nodes hide their star objects completely instead of showing empty holders.
            state = State.Unavailable;
            SetDisabledButton();

            for (int i = 0; i < starAnims.Length; i++) {
                starAnims[i].gameObject.SetActive(false);
            }
            return;
        }


        // The just-completed level replays its star sequence once. Every other case sets stars
        // directly: with 2 stars and 3 animators, child 1 is active for i = 0 and 1 and inactive
        // for i = 2.
        if (PreviousLevel && SaveData.PrevStoryLevel != SaveData.StoryLevel) {
            Game.Inst.StartCoroutine(ShowStars());
        } else {
            int stars = SaveData.GetLevelStars(LevelNumber);
            // When PreviousLevel is set, the spawn animation is skipped and the star animators are
            // disabled, so only the child objects set here decide what shows.
            if (!PreviousLevel) {
                ShowStarHolders();
            }
            for (int i = 0; i < starAnims.Length; i++) {
                if (PreviousLevel) {
                    starAnims[i].enabled = false;
                }
                // Child 0 is the holder that ShowStarAnimsCoroutine activates. Child 1 is the
                // earned-star image that ShowStars turns on.
                starAnims[i].transform.GetChild(0).gameObject.SetActive(true);
                starAnims[i].transform.GetChild(1).gameObject.SetActive(stars > i);
            }
        }
    }

    /// <summary>
    /// Sets the icon and colour for an unlocked node. Boss levels always use the first type colour.
    /// Other levels index the icon and colour arrays by the type of their first segment, so those
    /// arrays must cover every LevelSegment.Type.
    /// </summary>
    void SetEnabledIcon(bool lerpColour)
    {
        var lv = Levels.LevelLookup[levelCode];        
        if (lv.hasBoss) {
            iconImage.sprite = Map.Inst.bossIcon;

            if (lerpColour) {
                // Fades over colourLerpTime, and the final callback sets the exact boss colour.
                StartCoroutine(EdUtils.TimerLoop(Map.Inst.colourLerpTime, f => {
                    nodeImage.color = Color.Lerp(Map.Inst.levelNodeColorDisabled, Map.Inst.levelTypeColours[0], f);
                }, () => {
                    nodeImage.color = Map.Inst.levelTypeColours[0];
                }, false
                ));
            } else {
                nodeImage.color = Map.Inst.levelTypeColours[0];
            }
        } else {
            var seg = lv.segmentPrefabs[0].GetComponent<LevelSegment>();
            // Origami segments use their own sprite, but their colour is still indexed by segment
            // type.
            if (seg is OrigamiSegment) {
                iconImage.sprite = ((OrigamiSegment)seg).origamiSprite;
            } else {
                iconImage.sprite = Map.Inst.levelTypeIcons[(int)lv.segmentPrefabs[0].GetComponent<LevelSegment>().type];
            }

            var colour = Map.Inst.levelTypeColours[(int)lv.segmentPrefabs[0].GetComponent<LevelSegment>().type];
            nodeImage.color = colour;
            var targetColour = colour;

            if (lerpColour) {
                StartCoroutine(EdUtils.TimerLoop(Map.Inst.colourLerpTime, f => {
                    nodeImage.color = Color.Lerp(Map.Inst.levelNodeColorDisabled, targetColour, f);
                }, () => {
                    nodeImage.color = targetColour;
                }, false
                ));
            } else {
                nodeImage.color = targetColour;
            }
        }
    }

    /// <summary>
    /// Boss levels get the disabled boss icon, origami segments their own disabled sprite, and
    /// other levels a type-indexed disabled icon. The colour is always levelNodeColorDisabled.
    /// </summary>
    void SetDisabledButton()
    {
        if (Levels.LevelLookup[levelCode].hasBoss) {
            iconImage.sprite = Map.Inst.bossIconDisabled;
        } else {
            var prefab = Levels.LevelLookup[levelCode].segmentPrefabs[0].GetComponent<LevelSegment>();
            if (prefab is OrigamiSegment) {
                iconImage.sprite = ((OrigamiSegment)prefab).mapNodeDisabledSprite;
            } else {
                iconImage.sprite = Map.Inst.levelTypeIconsDisabled[(int)prefab.type];
            }
        }

        nodeImage.color = Map.Inst.levelNodeColorDisabled;
    }

    /// <summary>
    /// Re-enables the star animators and spawns the holders, then waits mapBumpDelay and bumps the
    /// node. The timings here are the ones summed into the delay in Init.
    /// </summary>
    IEnumerator ShowStars()
    {        

        foreach (Animator starAnim in starAnims) {
            starAnim.enabled = true;
        }
        int stars = SaveData.GetLevelStars(LevelNumber);
        ShowStarHolders();
        yield return new WaitForSeconds(UI.Inst.mapBumpDelay);
        anim.Play("Bump", 0, 0f);
        AudioController.Play("UI_IconBump");       

        for (int i = 0; i < starAnims.Length; i++) {
            if (stars > i) {
                AudioController.Play("Star_Map");
                // The first earned star waits mapStarDelay and each later one waits
                // mapStarInterval. For 3 stars that is one mapStarDelay plus two mapStarInterval
                // waits.
                yield return new WaitForSeconds(i == 0 ? UI.Inst.mapStarDelay : UI.Inst.mapStarInterval);                
                starAnims[i].transform.GetChild(1).gameObject.SetActive(true);
                starAnims[i].SetTrigger("Complete");
            }
        }
        // The 3Stars animation needs exactly 3 stars, but the blast sound plays for any count.
        yield return new WaitForSeconds(UI.Inst.map3StarDelay);        
        if (stars == 3) {
            anim.Play("3Stars", 0, 0f);
        }        
        AudioController.Play("UI_3StarBlast");        
    }

    void ShowStarHolders ()
    {
        // Hosted on Game.Inst, so the coroutine runs independently of this node's own enabled
        // state.
        Game.Inst.StartCoroutine (ShowStarAnimsCoroutine ());
    }

    /// <summary>
    /// Waits four frames, then handles the stars in order. Each star's holder is activated and the
    /// coroutine waits until that animator is active and enabled before triggering Spawn, so a star
    /// that never activates holds back the rest.
    /// </summary>
    IEnumerator ShowStarAnimsCoroutine ()
    {
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        foreach (Animator starAnim in starAnims) {
            starAnim.transform.GetChild (0).gameObject.SetActive (true);
            while (!starAnim.isActiveAndEnabled) {
                yield return null;
            }
            starAnim.SetTrigger ("Spawn");
        }
    }


    void HideStarHolders()
    {

    }
}
