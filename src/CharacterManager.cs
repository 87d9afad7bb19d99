/*
 * Spawns the player's and enemy's battle characters and drives the ally selection screen, where
 * the player picks, equips, swaps and evolves allies for three slots. Init must run first, because
 * it fills the static ally and enemy lookups that nearly every other method reads. In a level,
 * Reset rewinds the slot counter, and each SpawnPlayerCharacter call then takes the next equipped
 * slot. On the selection screen, OpenCharSelect leads to DisplayAllyButtons, which builds the
 * buttons; a selected button feeds RefreshSelectedAllyStats, and EquipAlly or LevelCharacter
 * followed by EvolveSelectedAlly change save data and redraw the screen.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;
using System;
using CustomUtils;

public class CharacterManager : MonoSingleton<CharacterManager>
{
    /// <summary>
    /// Player characters spawn under element 0 in combat; the other elements are not read here.
    /// </summary>
    public Transform[] playerSpawnLocators;
    /// <summary>
    /// Indexed by the integer value of StageSide, so it needs an entry for each StageSide value
    /// used when spawning.
    /// </summary>
    public Transform[] enemySpawnLocators;
    public Transform centerSpawnLocator;
    public Transform leftAbilityLocator;
    public Transform rightAbilityLocator;
    public Transform centerAbilityLocator;
    public Transform[] abilityBarContainers;
    public Transform enemyAbilityBarContainer;
    public Animator charactersAnim;
    public RectTransform buttonHolder;
    public GameObject allyButtonPrefab;
    public Animator evoAnim;
    /// <summary>
    /// Level number at which an ally's ability counts as unlocked; RefreshSelectedAllyStats plays
    /// the unlock animation at exactly this level and shows the unlocked toggle above it.
    /// </summary>
    public int abilityLevelUpLevel;
    /// <summary>
    /// Init marks each of these codes as captured, so they are always available.
    /// </summary>
    public string[] startingCharacterCodes;
    public Transform selectedCharHolder;
    public Shader defaultShader;
    /// <summary>
    /// Set true when an evolution starts in LevelCharacter and false again in EvolveSelectedAlly.
    /// </summary>
    public bool isEvolving;
    /// <summary>
    /// Debug counter that keeps growing across calls, so each debug spawn moves the enemy one
    /// evolution further through a cycle of five.
    /// </summary>
    private int d_DebugCharEvoCounter;
    /// <summary>
    /// Buttons disabled by LevelCharacter and re-enabled by EvolveSelectedAlly. The second call
    /// depends on the first having filled this array.
    /// </summary>
    private Button[] sceneButtons;
    /// <summary>
    /// Holds the most recently spawned character, player or enemy, and is overwritten by each
    /// spawn.
    /// </summary>
    private Character character;
    private AbilityBar abilityBar;


    public AllyVariantLevel[] SelectedAllies { get; private set; }
    public List<UIAllyButton> AllyButtons { get; private set; }
    /// <summary>
    /// When true, DisplayAllyButtons reorders the button transforms so captured allies come first.
    /// The AllyButtons list keeps its tier order.
    /// </summary>
    public bool sortCapturedAlliesToFront = true;
    public AllyVariant SelectedAlly
    {
        get
        {
            // Reads through the selected button, so it needs DisplayAllyButtons or ButtonSelected
            // to have set SelectedButton, and the code must exist in AllyLookup.
            return CharacterManager.AllyLookup[SelectedButton.AllyVariant.code];
        }
    }
    public Character EquippedAllyCharacter { get; set; }
    public GameObject EquippedAllyPrefab { get; set; }
    public Character SelectedAllyCharacter { get; set; }
    public GameObject SelectedAllyPrefab { get; set; }
    public UIAllyButton EquippedButton { get; private set; }
    public UIAllyButton SelectedButton { get; private set; }
    /// <summary>
    /// Index of the equipped slot the next SpawnPlayerCharacter call will use. Reset and Init set
    /// it to 0, and each spawn advances it by one.
    /// </summary>
    public int AllyNum { get; set; }
    public int NumAllies { get; private set; }
    /// <summary>
    /// A one-shot request: DisplayAllyButtons selects the button with this code in place of the
    /// default choice, then clears it to null.
    /// </summary>
    public string ShowSpecificAllyCode { get; set; }
    public int AlliesUnlocked
    {
        get
        {
            int numUnlocked = 0;
            foreach(var a in CharacterManager.AllyLookup.Values)
            {
                // "Jalrovex" is never counted, matching the button list, which never shows it.
                if (a.name != "Jalrovex" && SaveData.IsCaptured(a.code)) numUnlocked++;
            }
            return numUnlocked;
        }
    }
    public bool DeathTransition { get; set; }
    public bool ShowTicks { get; set; }

    public static Dictionary<string, AllyVariant> AllyLookup { get; private set; }
    public static Dictionary<string, EnemyVariant> EnemyLookup { get; private set; }
    public static Dictionary<string, int> PrefabChapterLookup { get; private set; }
    /// <summary>
    /// Slot index (0 to 2) that the open selection screen edits. DisplayAllyButtons sets it, and
    /// EquipAlly and the equipped-tick logic read it.
    /// </summary>
    public static int AllySelection { get; private set; }
 
    public void Init()
    {
        // Both lookups are replaced wholesale, so any code looked up later must be present in the
        // data RemoteOTA returns.
        AllyLookup = RemoteOTA.Inst.GetAllies();
        EnemyLookup = RemoteOTA.Inst.GetEnemies();
        AllyNum = 0;
        foreach(string code in startingCharacterCodes)
        {
            // Only uncaptured codes are written, so calling Init again leaves saved data
            // unchanged.
            if (!SaveData.IsCaptured(code)) SaveData.SetCaptured(code, true);
        }
        UpsightJalrovex.UpdateCharactersUnlocked();
    }

    public void Reset()
    {
        AllyNum = 0;
        // Both ability bars are reset before the character animators are rewound.
        UI.Inst.playerAbilityBar.Reset(false, true);
        UI.Inst.enemyAbilityBar.Reset(false, true);
        // Crowd segments are left out of the idle restart; the lighting and health parameters are
        // reset for every segment type.
        if (Levels.Inst.CurrentSegment.type != LevelSegment.Type.Crowd)
        {
            Player.Character.characterAnim.Play("Idle", 0, 0f);
        }
        Player.Character.lightingAnim.Play("Normal", 0, 0f);
        Player.Character.characterAnim.SetFloat("Health", 1f);
        // An enemy character is touched only in combat segments.
        if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Combat)
        {
            Enemy.Character.characterAnim.Play("Idle", 0, 0f);
            Enemy.Character.lightingAnim.Play("Normal", 0, 0f);
            Enemy.Character.characterAnim.SetFloat("Health", 1f);
        }
        // Pips are switched on only when the maximum health fits in the pip array. For example, 4
        // health with 5 pips turns on pips 0 to 3, but 7 health with 5 pips turns on none.
        if (Player.MaxHealth <= UI.Inst.playerHealthPips.Length)
        {
            for (int i = 0; i < Player.MaxHealth; i++)
            {
                UI.Inst.playerHealthPips[i].SetTrigger("On");
            }
        }
        if (Enemy.MaxHealth <= UI.Inst.enemyHealthPips.Length)
        {
            for (int i = 0; i < Enemy.MaxHealth; i++)
            {
                UI.Inst.enemyHealthPips[i].SetTrigger("On");
            }
        }
    }

    /// <summary>
    /// Builds the enemy from the variant's prefab name, parents it to the locator for the given
    /// stage side, spawns fog at the same spot if asked, and schedules the enemy frame colours.
    /// Returns the new Character, which is also left in the character field.
    /// </summary>
    public Character SpawnEnemyCharacter(
        EnemyVariant variant, 
        StageSide stageSide, 
        CharacterSide characterSide,
        bool debugIncrementEvo = false,
        bool spawnFog = true
        )
    {
        Enemy.CharacterPrefab = RemoteOTA.GetCharacter(variant.prefabName, false);
        // A debug character replaces the fetched prefab and forces the middleground locator,
        // whatever stageSide was passed.
        if (Enemy.Inst.debugCharacter)
        {
            Enemy.CharacterPrefab = Enemy.Inst.debugCharacter;
            stageSide = StageSide.Char_Middleground;
        }
        if(debugIncrementEvo)
        {
            // The last character of the prefab name must be a digit, or int.Parse throws.
            string numEvoString = Enemy.CharacterPrefab.name.Substring(Enemy.CharacterPrefab.name.Length - 1);
            int numEvo = int.Parse(numEvoString);
            // The counter is increased before use, so the result cycles through 1 to 5. For
            // example, with a name ending in "3": the first call gives (3-1+1)%5+1 = 4, and the
            // third call gives (2+3)%5+1 = 1.
            string newEvoName = Enemy.CharacterPrefab.name.Remove(Enemy.CharacterPrefab.name.Length - 1) 
                + ((numEvo - 1 + (d_DebugCharEvoCounter += 1)) % 5 + 1);
            Enemy.CharacterPrefab = RemoteOTA.GetCharacter(newEvoName, false);
        }
        character = Pooling.Instantiate(Enemy.CharacterPrefab, enemySpawnLocators[(int)stageSide])
            .GetComponent<Character>();
        character.Init(variant, characterSide, stageSide);
        if (character.lightingAnim) character.lightingAnim.Play("Normal", 0, 0f);
        if (spawnFog) Enemy.FogAnim = Pooling.Instantiate(Enemy.Inst.enemyFogPrefab, enemySpawnLocators[(int)stageSide])
            .GetComponent<Animator>();
        UpdateEnemyFrame(variant);
        // An enemy is flipped when its prefab faces right, which is the opposite of the player
        // rule in SpawnPlayerCharacter.
        character.puppetControl.flip = character.rightFacing ? true : false;
        return character;
    }

    /// <summary>
    /// Sets the enemy's tier text, element icon, frame colours, ability glows and particle colours
    /// from the variant's element properties.
    /// </summary>
    public void UpdateEnemyFrame(EnemyVariant variant)
    {
        Action toCall = () =>
        {
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.EnemyLevel,
                variant.tier.ToString());
            UiHookup<ImageField.DataField, Image, Sprite>.UpdateUiElement(ImageField.DataField.EnemyElementIcon,
                JalrovexUtils.Properties(variant.element).characterIcon);
            UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(ColourField.DataField.EnemyAbilityFrame,
                JalrovexUtils.Properties(variant.element).allyFrameColour);
            UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(ColourField.DataField.EnemyAbilityFrameDark,
                JalrovexUtils.Properties(variant.element).uiColour);
            UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(ColourField.DataField.EnemyAbilityFrameStroke,
                JalrovexUtils.Properties(variant.element).allyFrameOutlineColour);
            foreach (var image in UI.Inst.enemyAbilityGlows)
            {
                image.color = JalrovexUtils.Properties(variant.element).effectColour;
            }
            foreach (var pfx in UI.Inst.enemyAbilityPfx)
            {
                pfx.startColor = JalrovexUtils.Properties(variant.element).effectColour;
            }
        };
        // The updates are handed to a coroutine started on Game.Inst rather than run at once. The
        // lambda holds the variant, so the values are taken from the variant passed in.
        Game.Inst.StartCoroutine(EdUtils.NextFrame(toCall));
    }

    /// <summary>
    /// Replaces any current player character with a new one chosen by segment type, sets health in
    /// combat, and colours the player's UI from the variant's element. AllyNum is advanced on every
    /// call, even when a fixed ally was used.
    /// </summary>
    public void SpawnPlayerCharacter()
    {
        if (Player.Character) Pooling.Destroy(Player.Character.gameObject);
        AllyVariant variant;
        Transform charHolder;
        switch (Levels.Inst.CurrentSegment.type)
        {
            case LevelSegment.Type.Combat:
                // Combat uses the equipped slot AllyNum, so calls made after Reset walk slots 0, 1
                // and 2 in order.
                variant = SaveData.GetSelectedAlly(AllyNum);
                charHolder = playerSpawnLocators[0];
                break;
            case LevelSegment.Type.Exploration:
                // Exploration always uses the fixed code "A00E" and the segment's own holder.
                // Other segment types use "A00N" at the centre locator.
                variant = AllyLookup["A00E"];
                charHolder = ((ExplorationSegment)Levels.Inst.CurrentSegment).ExpEnv.charHolder;
                break;
            default:
                variant = AllyLookup["A00N"];
                charHolder = centerSpawnLocator;
                break;
        }
        var level = variant.CurrentLevel;
        Player.CharacterPrefab = level.LoadPrefab();

        character = Pooling.Instantiate(Player.CharacterPrefab, charHolder)
            .GetComponent<Character>();
        character.Init(variant, CharacterSide.Player, StageSide.Char_Middleground);
        if (character.lightingAnim) character.lightingAnim.Play("Normal", 0, 0f);
        character.puppetControl.flip = character.rightFacing ? false : true;
        Player.Character = character;
        // The player ability bar is initialised for every segment type, not only combat.
        UI.Inst.playerAbilityBar.Init(Player.Character);
        // Health is read from the same slot as the variant, since AllyNum has not been advanced
        // yet. Setting both MaxHealth and Health starts the ally at full health.
        if (Levels.Inst.CurrentSegment is CombatSegment)
        {
            var health = SaveData.GetSelectedAlly(AllyNum).CurrentLevel.health;
            Player.MaxHealth = health;
            Player.Health = health;
            Player.Inst.ResetHealthBar();
        }
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.PlayerLevel,
            variant.CurrentTierNum.ToString());
        UiHookup<ImageField.DataField, Image, Sprite>.UpdateUiElement(ImageField.DataField.PlayerElementIcon,
            JalrovexUtils.Properties(variant.element).characterIcon);
        UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(ColourField.DataField.PlayerAbilityFrame,
            JalrovexUtils.Properties(variant.element).allyFrameColour);
        UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(ColourField.DataField.PlayerAbilityFrameDark,
            JalrovexUtils.Properties(variant.element).uiColour);
        UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(ColourField.DataField.PlayerAbilityFrameStroke,
            JalrovexUtils.Properties(variant.element).allyFrameOutlineColour);
        foreach (var image in UI.Inst.playerAbilityGlows)
        {
            image.color = JalrovexUtils.Properties(variant.element).effectColour;
        }
        foreach (var pfx in UI.Inst.playerAbilityPfx)
        {
            pfx.startColor = JalrovexUtils.Properties(variant.element).effectColour;
        }
        // These two fields use the spawned character's element rather than the variant's element
        // used above.
        UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(ColourField.DataField.PlayerAbilityGlow, 
            JalrovexUtils.Properties(character.element).effectColour);
        UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(ColourField.DataField.PlayerAbilityPfx,
            JalrovexUtils.Properties(character.element).uiColour);
        // The last step, so AllyNum still pointed at the slot just spawned during the health
        // lookup.
        AllyNum++;
    }

    /// <summary>
    /// Initialises the bar for the current segment: the combat bar or the exploration bar. Other
    /// segment types get neither.
    /// </summary>
    public void SpawnAbilityBar()
    {
        switch (Levels.Inst.CurrentSegment.type)
        {
            case LevelSegment.Type.Combat:
                UI.Inst.playerAbilityBar.Init(Player.Character);
                break;
            case LevelSegment.Type.Exploration:
                UI.Inst.explorationAbilityBar.Init(Player.Character);
                break;
        }
    }

    public void SpawnEnemyAbilityBar()
    {
        switch (Levels.Inst.CurrentSegment.type)
        {
            case LevelSegment.Type.Combat:
                UI.Inst.enemyAbilityBar.Init(Enemy.Character);
                break;
        }
    }

    /// <summary>
    /// Only the player's bar is destroyed; the enemy bar is left alone.
    /// </summary>
    public void RemoveAbilityBars()
    {
        if (UI.Inst.playerAbilityBar) Pooling.Destroy(UI.Inst.playerAbilityBar.gameObject);
    }

    public void DisplayAllyButtons(int allyNum)
    {
        DisplayAllyButtons(allyNum, false);
    }

    /// <summary>
    /// Rebuilds the selection grid for slot allyNum: destroys old buttons, creates one per ally
    /// except "Jalrovex", orders them, then chooses which button starts selected and which show the
    /// equipped tick.
    /// </summary>
    public void DisplayAllyButtons(int allyNum, bool showTicks)
    {
        ShowTicks = showTicks;
        AllySelection = allyNum;
        if (AllyButtons != null)
        {
            foreach (UIAllyButton button in AllyButtons)
            {
                Pooling.Destroy(button.gameObject);
            }
        }
        NumAllies = 0;
        AllyButtons = new List<UIAllyButton>();
        foreach(var ally in AllyLookup.Values)
        {
            if (ally.name != "Jalrovex")
            {
                var button = Pooling.Instantiate(allyButtonPrefab, buttonHolder)
                    .GetComponent<UIAllyButton>();
                bool captured = SaveData.IsCaptured(ally.code);
                // Uncaptured allies are initialised with the flags set from !captured; captured
                // ones get them cleared.
                button.Init(ally, !captured, false, !captured);
                AllyButtons.Add(button);
                NumAllies++;
            }
        }
        // The comparison puts higher tiers first: tier 3 comes before tier 1.
        AllyButtons.Sort((a, b) => b.AllyVariant.CurrentTierNum - a.AllyVariant.CurrentTierNum);
        if (sortCapturedAlliesToFront)
        {
            var capturedIndex = 0;
            // Walks from the end of the list. Each captured button is moved to the front, and each
            // uncaptured one is placed just after the captured buttons moved so far. For example,
            // [A captured, B not, C captured] gives C at 0, then B at 1, then A at 0, so the order
            // is A, C, B: captured first, with tier order kept inside each group.
            for (int i = AllyButtons.Count - 1; i >= 0; i--)
            {
                if (SaveData.IsCaptured(AllyButtons[i].AllyVariant.code))
                {
                    AllyButtons[i].transform.SetAsFirstSibling();
                    capturedIndex += 1;
                }
                else
                {
                    AllyButtons[i].transform.SetSiblingIndex(capturedIndex);
                }
            }
        }
        bool selected = false;
        foreach (UIAllyButton button in AllyButtons)
        {
            // Clears every highlight first, so only buttons chosen below show as selected.
            button.selectedState.SetActive(false);
            if (ShowSpecificAllyCode != null && button.AllyVariant.code == ShowSpecificAllyCode)
                button.Select();
            // Ticks appear only when the screen was opened with showTicks. The equipped button
            // that is remembered and selected is the one in the slot being edited, not any ally
            // that sits in one of the three slots.
            if (IsEquipped(button.AllyVariant.code) && ShowTicks)
            {
                button.equippedState.SetActive(true);
                if (SaveData.GetSelectedAllyCode(AllySelection) == button.AllyVariant.code)
                {
                    EquippedButton = button;
                    if (ShowSpecificAllyCode == null) ButtonSelected(EquippedButton);
                }
            }
            else
            {
                button.equippedState.SetActive(false);
            }
            if (ShowSpecificAllyCode == null)
            {
                // NumAllies already holds the full button count here. The first captured button in
                // list order, which is tier order and not screen order, is selected once; the
                // selected flag stops any later ones.
                if ((SaveData.HasMenuTutorialShown("AllyAssign") || NumAllies > 0)
                    && SaveData.IsCaptured(button.AllyVariant.code) && !selected)
                {
                    button.Select();
                    selected = true;
                }
            }
        }
        // The scroll snap counts every created button, captured or not.
        UI.Inst.allyScrollSnap.numElements = NumAllies;
        ShowSpecificAllyCode = null;
        NUF.Inst.CheckAllyStatsTut();
    }

    /// <summary>
    /// Makes the button the current selection: moves the highlight, loads the prefab for the ally's
    /// current level, refreshes the stats panel, and then unloads the prefab of the previously
    /// selected button.
    /// </summary>
    public void ButtonSelected(UIAllyButton button)
    {
        NUF.Inst.AllyIconSelected = true;
        UIAllyButton lastSelected = null;
        if (SelectedButton)
        {
            SelectedButton.selectedState.SetActive(false);
            lastSelected = SelectedButton;
        }
        SelectedButton = button;

        // The new prefab is loaded before the old one is unloaded, because
        // RefreshSelectedAllyStats reads SelectedAllyCharacter and SelectedAllyPrefab.
        SelectedAllyPrefab = SelectedButton.AllyVariant.CurrentLevel.LoadPrefab();
        SelectedAllyCharacter = SelectedAllyPrefab.GetComponent<Character>();

        SelectedButton.selectedState.SetActive(true);
        AudioController.Play("UI_LevelPress");
        RefreshSelectedAllyStats();
        if(lastSelected)
            lastSelected.AllyVariant.CurrentLevel.UnloadPrefab();
        // The equip control is enabled only for an ally that is not in any of the three slots.
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(
            EnableSwitch.DataField.AllySelected, !IsEquipped(button.AllyVariant.code));
    }

    /// <summary>
    /// Checks slots 0 to 2 only. Returns true if the code fills any of them.
    /// </summary>
    public bool IsEquipped(string allyCode)
    {
        for (int i = 0; i < 3; i++)
        {
            if (allyCode == SaveData.GetSelectedAllyCode(i)) return true;
        }
        return false;
    }

    public void EquipAlly()
    {
        // Stops an ally from being placed in two slots: an ally already in another slot is
        // refused. Re-equipping it in the current slot goes ahead.
        if (IsEquipped(SelectedButton.AllyVariant.code) &&
            SelectedButton.AllyVariant.code != SaveData.GetSelectedAllyCode(AllySelection))
            return;

        NUF.Inst.AllySelected = true;
        if (EquippedButton)
        {
            EquippedButton.equippedState.SetActive(false);
        }
        EquippedButton = SelectedButton;
        EquippedButton.equippedState.SetActive(true);
        // The save data is written before the slot icons are refreshed, since RefreshAllyStats
        // reads the code back from SaveData.
        SaveData.SetSelectedAlly(AllySelection, SelectedButton.AllyVariant.code);
        AudioController.Play("UI_IconBump");
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(
            EnableSwitch.DataField.AllySelected, false);
        RefreshAllyStats(AllySelection);
        BackToLevelSelect();
    }

    /// <summary>
    /// Swaps the ally codes of slot firstAlly and the next slot. With three slots, firstAlly must
    /// be 0 or 1.
    /// </summary>
    public void SwapAllies(int firstAlly)
    {
        // The first code is kept before the overwrite; otherwise both slots would end up with the
        // second code.
        var firstCode = SaveData.GetSelectedAllyCode(firstAlly);

        SaveData.SetSelectedAlly(firstAlly, SaveData.GetSelectedAllyCode(firstAlly + 1));
        SaveData.SetSelectedAlly(firstAlly + 1, firstCode);
        UI.Inst.DisplayPregameAlly();
    }

    public void BackToLevelSelect()
    {
        // Acts only when OpenCharSelect set OtherCharacterSelect, and clears the flag so a second
        // call does nothing.
        if (UI.Inst.OtherCharacterSelect)
        {
            PanelManager.Inst.Transition(PanelID.Allies, "Off");
            PanelManager.Inst.Transition(PanelID.LevelSelect, "On");
            UI.Inst.DisplayPregameAlly();
            UI.Inst.OtherCharacterSelect = false;
        }
    }

    public void RefreshAllAllyStats()
    {
        for (int i = 0; i < 3; i++)
        {
            // Skips slots that CheckSelectedAlly rejects. Other slots are redrawn, or cleared when
            // their code is empty.
            if (SaveData.CheckSelectedAlly(i))
            {
                RefreshAllyStats(i);
            }
        }
    }

    public void RefreshAllyStats(int allyNum)
    {
        var code = SaveData.GetSelectedAllyCode(allyNum);
        if (code != string.Empty)
        {
            // The field name comes from the slot number: slot 0 maps to "Ally1". Enum.Parse throws
            // if the enum has no member with that name.
            UiHookup<AllyIconField.DataField, UIAllyButton, CharacterVariant>.UpdateUiElement(
                (AllyIconField.DataField)Enum.Parse(typeof(AllyIconField.DataField), "Ally" + (allyNum + 1)),
                AllyLookup[code]);
            UiHookup<ImageField.DataField, Image, Sprite>.UpdateUiElement(
                (ImageField.DataField)Enum.Parse(typeof(ImageField.DataField), "Ally" + (allyNum + 1)),
                AllyLookup[code].CurrentLevel.Icon);

        }
        else
        {
            // An empty slot passes null to both fields, which clears the icon and the image.
            UiHookup<AllyIconField.DataField, UIAllyButton, CharacterVariant>.UpdateUiElement(
                (AllyIconField.DataField)Enum.Parse(typeof(AllyIconField.DataField), "Ally" + (allyNum + 1)),
                null);
            UiHookup<ImageField.DataField, Image, Sprite>.UpdateUiElement(
                (ImageField.DataField)Enum.Parse(typeof(ImageField.DataField), "Ally" + (allyNum + 1)),
                null);
        }

    }

    /// <summary>
    /// Fills the selected-ally panel with name, ability, tier, element colours, rarity, evolve
    /// state, attack and health pips, level progress and the ability-unlock state. It needs
    /// SelectedButton, and returns at once without one.
    /// </summary>
    public void RefreshSelectedAllyStats()
    {
        if (!SelectedButton) return;
        // Without a loaded prefab, falls back to the equipped ally in slot AllyNum, so the ability
        // and element fields can then come from a different ally than the button.
        if (!SelectedAllyPrefab)
        {
            SelectedAllyPrefab = SaveData.GetSelectedAlly(AllyNum).CurrentLevel.LoadPrefab();
            SelectedAllyCharacter = SelectedAllyPrefab.GetComponent<Character>();
        }

        Controls.Inst.allyVariant = SelectedButton.AllyVariant;
        Controls.Inst.curAllyIndex = SelectedButton.AllyVariant.CurrentLevelIndex;
        string code = SelectedButton.AllyVariant.code;

        CharacterField.CurrentAlly = SelectedButton.AllyVariant;
        UiHookup<CharacterField.DataField, Character, GameObject>.UpdateUiElement(
            CharacterField.DataField.SelectedAlly, SelectedAllyPrefab);
        UiHookup<AllyIconField.DataField, UIAllyButton, CharacterVariant>.UpdateUiElement(
            AllyIconField.DataField.SelectedAlly, SelectedButton.AllyVariant);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_EvoCost,
            AllyLookup[code].CurrentLevel.evoCost.ToString());
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_Name,
            AllyLookup[code].name);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_AbilityName,
            Abilities.AbilityLookup[SelectedAllyCharacter.abilityCode].name);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_Level,
            AllyLookup[code].CurrentTierNum.ToString());
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_Level_Numeral,
            AllyLookup[code].CurrentTierNum.ToString());
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_Level_NumeralAdded,
            (AllyLookup[code].CurrentTierNum + 1).ToString());
        var eleProps = JalrovexUtils.Properties(SelectedAllyCharacter.element);
        UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(
            ColourField.DataField.SelectedAlly_EleOutline,
            eleProps.outlineColour);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_AbilityDescription,
            Abilities.AbilityLookup[SelectedAllyCharacter.abilityCode].description);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_LevelCost,
            AllyLookup[code].CurrentLevel.evoCost.ToString());
        UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(
            ColourField.DataField.SelectedAlly,
            eleProps.effectColour);
        UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(
            ColourField.DataField.SelectedAlly_Banner,
                JalrovexUtils.Properties(SelectedButton.AllyVariant.element).uiColour);
        UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(
            ColourField.DataField.SelectedAlly_BannerHighlight,
            JalrovexUtils.Properties(SelectedButton.AllyVariant.element).highlightColour);
        UiHookup<ImageField.DataField, Image, Sprite>.UpdateUiElement(
            ImageField.DataField.SelectedAlly,
            JalrovexUtils.Properties(SelectedAllyCharacter.element).characterIcon);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_Rarity,
            ((Rarity)SelectedButton.AllyVariant.rarity).ToString());
        UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(
            ColourField.DataField.SelectedAlly_Rarity,
            Game.Inst.rarityColours[SelectedButton.AllyVariant.rarity]);
        UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(
            ColourField.DataField.SelectedAlly_RarityCharSelect,
            Game.Inst.rarityColoursCharSelect[SelectedButton.AllyVariant.rarity]);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_LevelCost,
            SelectedButton.AllyVariant.CurrentLevel.evoCost.ToString());

        // Fully evolved takes precedence over ready-to-evolve. The Disabled state covers every
        // other case.
        if (SelectedButton.AllyVariant.IsFullyEvolved)
        {
            UiHookup<EnableStateSwitch.DataField, GameObject, EnableStateSwitch.State>.UpdateUiElement(
                EnableStateSwitch.DataField.AllyEvolvable,
                EnableStateSwitch.State.Maxed
                );
        }
        else if (SelectedButton.AllyVariant.IsReadyForEvo)
        {
            UiHookup<EnableStateSwitch.DataField, GameObject, EnableStateSwitch.State>.UpdateUiElement(
                EnableStateSwitch.DataField.AllyEvolvable,
                EnableStateSwitch.State.Enabled
                );
        }
        else
        {
            UiHookup<EnableStateSwitch.DataField, GameObject, EnableStateSwitch.State>.UpdateUiElement(
                EnableStateSwitch.DataField.AllyEvolvable,
                EnableStateSwitch.State.Disabled
                );
        }

        // Pips are used only when the value fits in the pip array; otherwise the numeric field is
        // shown. For example, attack 4 with 5 pips turns on pips 0 to 3, and attack 7 shows the
        // number instead.
        bool showAttackPips = AllyLookup[code].CurrentLevel.attackPower <= UI.Inst.charSelectAttackPips.Length;
        // The first pip's grandparent is taken as the container for the whole pip row, so element
        // 0 must exist even when the number is shown.
        UI.Inst.charSelectAttackPips[0].transform.parent.parent.gameObject.SetActive(showAttackPips);
        UI.Inst.charSelectAttackNumeric.SetActive(!showAttackPips);
        if (showAttackPips)
        {
            for (int i = 0; i < UI.Inst.charSelectAttackPips.Length; i++)
            {
                UI.Inst.charSelectAttackPips[i].SetActive((i < AllyLookup[code].CurrentLevel.attackPower));
            }
        }
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_Attack,
            AllyLookup[code].CurrentLevel.attackPower.ToString());
        // Same pip-or-number rule as attack, applied to health.
        bool showHealthPips = AllyLookup[code].CurrentLevel.health <= UI.Inst.charSelectHealthPips.Length;
        UI.Inst.charSelectHealthPips[0].transform.parent.parent.gameObject.SetActive(showHealthPips);
        UI.Inst.charSelectHealthNumeric.SetActive(!showHealthPips);
        if (showHealthPips)
        {
            for (int i = 0; i < UI.Inst.charSelectHealthPips.Length; i++)
            {
                UI.Inst.charSelectHealthPips[i].SetActive((i < AllyLookup[code].CurrentLevel.health));
            }
        }
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
            TextField.DataField.SelectedAlly_Health,
            AllyLookup[code].CurrentLevel.health.ToString());
        // Below max level, shows progress as a count. For example, 3 of 5 dupes shows "3/5" and
        // fills the bar to 0.6.
        if (SelectedButton.AllyVariant.MaxLevelNum > SelectedButton.AllyVariant.CurrentLevelNum)
        {
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
                TextField.DataField.SelectedAlly_LevelProgress,
                SaveData.GetAllyLevelProgress(SelectedButton.AllyVariant.code) + "/" + SelectedButton.AllyVariant.CurrentLevel.dupesForLevel);
            // The bar update runs in a coroutine started on this component. Clamp01 keeps the fill
            // between 0 and 1 when progress goes past the requirement.
            Action toCall = () =>
            {
                UiHookup<BarField.DataField, RectTransform, float>.UpdateUiElement(
                    BarField.DataField.AllyXp,
                    Mathf.Clamp01((float)SaveData.GetAllyLevelProgress(SelectedButton.AllyVariant.code) / (float)SelectedButton.AllyVariant.CurrentLevel.dupesForLevel));
            };
            StartCoroutine(EdUtils.NextFrame(toCall));
                
        }
        else
        {
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(
                TextField.DataField.SelectedAlly_LevelProgress,
                "Level Maxed");
            UiHookup<BarField.DataField, RectTransform, float>.UpdateUiElement(
                BarField.DataField.AllyXp,
                1);
        }
        // Every button's level display is refreshed, not just the selected one.
        foreach (var ally in AllyButtons)
        {
            ally.RefreshLevel();
        }
        // Playing the unlock animation at the exact level and using the toggle otherwise means the
        // animation only appears on the level where the ability unlocks.
        if (SelectedButton.AllyVariant.CurrentLevelNum == abilityLevelUpLevel)
        {
            UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(
                AnimationField.DataField.AbilityUnlock,
                "On");
        }
        else
        {
            UiHookup<ToggleField.DataField, GameObject, bool>.UpdateUiElement(
                ToggleField.DataField.AbilityUnlocked,
                SelectedButton.AllyVariant.CurrentLevelNum > abilityLevelUpLevel);
        }
    }

    /// <summary>
    /// Starts an evolution when the player has enough coins: plays the animation, sets isEvolving,
    /// and disables every active Button until EvolveSelectedAlly re-enables them. Otherwise it
    /// opens the coin store and records that the attempt could not be afforded.
    /// </summary>
    public void LevelCharacter()
    {
        AllyVariant variant = SelectedButton.AllyVariant;

        // Coins are only checked here; nothing in this method changes the coin count.
        if (SaveData.Coins >= variant.CurrentLevel.evoCost)
        {
            evoAnim.SetTrigger("On");
            AudioController.Play("UI_Evolve");
            isEvolving = true;
            NUF.Inst.AllyEvolved = true;
            // FindObjectsOfType returns only active objects, so buttons that are inactive now are
            // not disabled and are not re-enabled later.
            sceneButtons = FindObjectsOfType(typeof(Button)) as Button[];
            foreach (var button in sceneButtons)
            {
                button.enabled = false;
            }
        }
        else
        {
            PanelManager.Inst.Transition(PanelID.StoreCoins, "On");
            VOHandler.Inst.NeedCoins();
            UpsightJalrovex.OrigamiEvolutionAttempt(UpsightJalrovex.OrigamiEvolutionResult.CantAfford, variant.code, variant.CurrentLevelIndex);
        }
    }

    /// <summary>
    /// Completes the evolution started by LevelCharacter, so it must follow that call. It levels
    /// the ally in save data, reselects the same button to redraw the panel with the new level, and
    /// re-enables the buttons disabled earlier.
    /// </summary>
    public void EvolveSelectedAlly()
    {
        SaveData.LevelUpAlly(SelectedButton.AllyVariant.code);
        VOHandler.Inst.GatchaEvolve();
        ButtonSelected(SelectedButton);
        SelectedButton.RefreshBar();
        isEvolving = false;
        foreach(var button in sceneButtons)
        {
            button.enabled = true;
        }
    }

    public void OpenCharSelect(int allyNum)
    {
        // Character select opens only when at least 3 non-Jalrovex allies are captured and the story
        // level is above 9. Otherwise the call does nothing.
        if(AlliesUnlocked >= 3 && SaveData.StoryLevel > 9)
        {
            PanelManager.Inst.Transition(PanelID.Allies, "On");
            PanelManager.Inst.Transition(PanelID.LevelSelect, "Off");
            Map.Inst.ShowMainCurrencyUi();
            Map.Inst.HideBoxesUi();
            Map.Inst.HideMapCurrencyUi();
            DisplayAllyButtons(allyNum, true);
            UI.Inst.OtherCharacterSelect = true;
            NUF.Inst.DestroyPointer();
            NUF.Inst.AllySelectOpened = true;
        }
    }

    /// <summary>
    /// Closes the ally panel. It goes back to level select when the pregame view is on; otherwise
    /// it restores the map UI and scroll.
    /// </summary>
    public void CharSelectBack()
    {
        PanelManager.Inst.Transition(PanelID.Allies, "Off");
        Map.Inst.ShowBackUi();
        if (Map.Inst.PreGameOn)
        {
            PanelManager.Inst.Transition(PanelID.LevelSelect, "On");
        }
        else
        {
            Map.Inst.ShowMapCurrencyUi();
            Map.Inst.ShowBottomUi();
            PanelManager.Inst.SetActiveScreen(PanelID.Map, false);
            PanelManager.Inst.Transition(PanelID.Map, "Scroll_Idle");
            Map.Inst.OpenScroll();
        }
    }
}
