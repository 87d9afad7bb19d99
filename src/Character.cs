/*
 * A Unity component that sets up one character for a level segment and provides parameterless
 * handlers for moments in its attacks, abilities, jumps and exits. Init has to run first, because
 * it caches the transform, records the variant and the side the character fights on, and applies
 * scale, lighting, render layers and shader. The handlers then hand each moment to the game
 * singletons. A player-side attack strikes the enemy and an enemy-side attack strikes the player.
 * In exploration segments, events go to the current ExplorationSegment instead. An active gacha
 * game or a crowd segment skips several effects.
 */
using CustomUtils;
using static CustomUtils.EdUtils;
using UnityEngine;

public class Character : MonoBehaviour
{
    public bool mainCharacter;
    public Element element;
    public TrapBlocker.Type trapType;
    public string abilityCode;
    public GameObject summonEffect;
    public GameObject weaponHitEffect;
    public GameObject weaponHitEffectLarge;
    public float scaleNormal = 1;
    public float scaleEnemy = 1.5f;
    public float scaleCharSelect;
    public float scaleAllyScreen;
    public float scaleCaptureWin;
    public float scaleCaptureFail;
    public bool enemyAltAttack;
    public Vector3 offsetAllyScreen;
    public Vector3 offsetGatchaScreen;
    public float scaleFullscreenAbility;
    public Vector3 fullscreenAbilityOffset;
    public bool rightFacing;

    public CharacterSide characterSide;
    public StageSide stageSide;
    public Animator lightingAnim;
    public Animator characterAnim;
    public Puppet2D_GlobalControl puppetControl;
    public SwitchSpriteLayer layerSwitch;
    public Transform locatorHitNum;
    public Transform locatorHitEffect;
    public Transform locatorStunEffect;
    public Transform locatorBarChargeEffect;
    public Transform locatorFocus;
    public Transform locatorAbilityCast;
    public Transform locatorAttackCast;
    public GameObject deathEffect;
    public GameObject evilEye;
    public GameObject evilFog;
    public float zoomFocusSize = 1;
    public GameObject attackEffectPrefab;
    public GameObject attackImpactEffectPrefab;
    public int elementPower;
    public string abilityAudioTrigger;

    public Transform T { get; private set; }
    public CharacterVariant Variant { get; set; }
    public AbilityEffect GuardEffectInstance { get; set; }
    /// <summary>
    /// The ability is looked up again on every read rather than cached, so the ability handlers
    /// always follow the current abilityCode.
    /// </summary>
    public Ability Ability => Abilities.AbilityLookup[abilityCode];

    /// <summary>
    /// Returns this so the call can be chained. The player side takes scaleNormal (default 1) and
    /// any other side takes scaleEnemy (default 1.5); either value goes through Vec3.
    /// </summary>
    public Character Init(CharacterVariant variant, CharacterSide characterSide, StageSide stageSide)
    {
        T = transform;
        Variant = variant;
        this.characterSide = characterSide;
        this.stageSide = stageSide;
        T.localScale = characterSide == CharacterSide.Player ? Vec3(scaleNormal) : Vec3(scaleEnemy);

        // In story segments the main character takes its element from the player's character,
        // overriding the serialized value.
        if (mainCharacter && Levels.Inst.CurrentSegment.type == LevelSegment.Type.Story)
            element = Player.Character.element;

        // Both objects are optional and appear only on the enemy side, so the same prefab can
        // serve either side.
        if (evilEye != null)
            evilEye.SetActive(characterSide == CharacterSide.Enemy);
        if (evilFog != null)
            evilFog.SetActive(characterSide == CharacterSide.Enemy);

        lightingAnim.SetFloat("Environment", Levels.Inst.CurrentSegment.environmentLighting);
        if (layerSwitch)
        {
            // The sorting layer is named after the StageSide enum value, so each enum name must
            // match an existing layer name.
            layerSwitch.SetLayer(stageSide.ToString());
            layerSwitch.SetRenderLayer("Char");
        }

        // Only player-side variants whose name lacks "Jalrovex" get the event shader; a missing
        // ShareMaterial component on such a character throws here.
        if (!variant.name.Contains("Jalrovex") && characterSide == CharacterSide.Player)
            GetComponent<ShareMaterial>().SetShader(variant.eventShaderProptery1, variant.eventShaderProptery2);

        return this;
    }

    public void AttackConnect()
    {
        // A player-side connection hurts the enemy except in exploration, where there is no enemy
        // to hit. An enemy-side connection always hurts the player. Other sides do nothing.
        switch (characterSide)
        {
            case CharacterSide.Player:
                if (Levels.Inst.CurrentSegment.type != LevelSegment.Type.Exploration)
                    Enemy.Inst.Hit();
                break;
            case CharacterSide.Enemy:
                Player.Inst.Hit();
                break;
        }
    }

    public void HitEnd()
    {
        // The mapping is crossed: the player side reports that the enemy's attack finished, and
        // the enemy side reports the player's.
        switch (characterSide)
        {
            case CharacterSide.Player:
                Game.Inst.EnemyAttackFinished();
                break;
            case CharacterSide.Enemy:
                Game.Inst.PlayerAttackFinished();
                break;
        }
    }

    /// <summary>
    /// The last spawn argument is the reciprocal of this character's scale on each axis, for
    /// example about 0.667 on every axis for an enemy at 1.5. The effect always spawns under the
    /// right ability locator, whatever the side.
    /// </summary>
    public void AttackEffect()
    {
        if (GachaGame.Inst.Active)
            return;

        if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Crowd)
            return;

        if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Exploration)
            ((ExplorationSegment)Levels.Inst.CurrentSegment).AttackConnect();
        else
            Pooling.Instantiate(attackEffectPrefab, CharacterManager.Inst.rightAbilityLocator, locatorAttackCast.position, null, new Vector3(1f / transform.localScale.x, 1f / transform.localScale.y, 1f / transform.localScale.z)).GetComponent<AbilityEffect>().Init(characterSide, true);
    }

    /// <summary>
    /// AttackConnect runs after the impact in both branches, but the early returns skip it as well.
    /// In exploration it only does anything for the enemy side.
    /// </summary>
    public void AttackImpact()
    {
        if (GachaGame.Inst.Active)
            return;

        if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Crowd)
            return;

        if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Exploration)
            ((ExplorationSegment)Levels.Inst.CurrentSegment).AttackEnd();
        else
            Pooling.Instantiate(attackImpactEffectPrefab, characterSide == CharacterSide.Player ? CharacterManager.Inst.rightAbilityLocator : CharacterManager.Inst.leftAbilityLocator);

        AttackConnect();
    }

    public void Death()
    {
        Pooling.Instantiate(deathEffect, locatorHitEffect, null, null, Vector3.one);
    }

    /// <summary>
    /// Traps fire only for enemy-side characters, and not while the enemy is in a special attack.
    /// </summary>
    public void TrapSpawn()
    {
        if (characterSide == CharacterSide.Enemy && !Enemy.SpecialAttacking)
        {
            Traps.Inst.TriggerTrap(trapType);
            AudioController.Play("Trap_Spawn");
        }
    }

    /// <summary>
    /// Clears the animator bool whose name is this character's element, then switches the
    /// fullscreen overlay off.
    /// </summary>
    public void AbilityEffectEnd()
    {
        UI.Inst.fullscreenSphincterAnim.SetBool(element.ToString(), false);
        UI.Inst.fullscreenAnim.SetTrigger("Off");
    }

    public void AbilityUse()
    {
        Ability.Use();
    }

    public void AbilityContact()
    {
        Ability.Contact();
    }

    public void AbilityStart()
    {
        AudioController.Play(abilityAudioTrigger);
    }

    /// <summary>
    /// Only enemy abilities reset here. A multi-stage ability also hands control back: it undarkens
    /// the board, marks selection ready and clears the enemy-turn flag.
    /// </summary>
    public void AbilityEnd()
    {
        if (characterSide == CharacterSide.Enemy)
        {
            characterAnim.SetTrigger("Normal");
            if (Ability.multiStage)
            {
                Board.Inst.SetDarken(DarkenatorType.Board, false);
                Game.Inst.SelectionReady();
                AttackQueue.EnemyTurn = false;
            }
        }
    }

    public void LightningEffect()
    {
        Pooling.Instantiate(Effects.Inst.lightningEffectPrefab, locatorAbilityCast);
    }

    public void PaperSwirlEffect()
    {
        Pooling.Instantiate(Effects.Inst.paperSwirlEffectPrefab, locatorAbilityCast);
    }

    public void FailEffect()
    {
        Pooling.Instantiate(Effects.Inst.failEffectPrefab, locatorAbilityCast);
    }

    /// <summary>
    /// Arrival is not reported while the gacha game is active.
    /// </summary>
    public void OnArrive()
    {
        if (GachaGame.Inst.Active)
            return;

        Game.Inst.JalrovexArrived();
    }

    /// <summary>
    /// Jump and exit events matter only in exploration, where the current segment is cast to
    /// ExplorationSegment. Other segment types ignore them.
    /// </summary>
    public void JumpLanded()
    {
        if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Exploration)
            ((ExplorationSegment)Levels.Inst.CurrentSegment).JumpLanded();
    }

    public void JumpFinished()
    {
        if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Exploration)
            ((ExplorationSegment)Levels.Inst.CurrentSegment).JumpFinished();
    }

    public void Exit()
    {
        if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Exploration)
            ((ExplorationSegment)Levels.Inst.CurrentSegment).Exit();
    }
}
