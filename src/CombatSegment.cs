/*
 * Sets up a combat level segment and chooses the enemy's moves. Init starts the music, builds the
 * environment, spawns the enemy and shows the fullscreen ability object. It also checks that the
 * four match chances sum to 1. GetEnemyMatch asks the Simulator to refresh its possible matches
 * and shuffles them. It then rolls weighted block categories until some match's first tile holds a
 * block of the rolled category.
 */
using System.Collections.Generic;
using UnityEngine;
using CustomUtils;

public class CombatSegment : LevelSegment
{
    public int numAllies = 2;
    public string enemyCode;
    public string[] enemyCodes;
    public bool showAbilityBars;
    public float elementMatchChance;
    public float attackMatchChance;
    public float abilityMatchChance;
    public float healMatchChance;

    public override void Init()
    {
        PlayMusic();
        SpawnEnvironment();
        MonoSingleton<Enemy>.Inst.SpawnEnemy(false, true);
        // The chances act as cumulative thresholds in GetEnemyMatch, and the final else catches
        // every roll past the first three. If they sum to 0.8, for example, Heal gets 0.2 more
        // share than its own chance.
        if (!UnityEngine.Mathf.Approximately(elementMatchChance + attackMatchChance + abilityMatchChance + healMatchChance, 1))
            UnityEngine.Debug.LogError("Enemy match chances for [" + name + "] do not sum to 1 (Currently " + (elementMatchChance + attackMatchChance + abilityMatchChance + healMatchChance) + ") and will not work properly");
        MonoSingleton<UI>.Inst.fullscreenAbilityObject.SetActive(true);
    }

    public PossibleMatch GetEnemyMatch()
    {
        MonoSingleton<Simulator>.Inst.UpdatePossibleMatches();
        float rand;
        Element e;
        List<PossibleMatch> possibleMatches = MonoSingleton<Simulator>.Inst.possibleMatches.Shuffled<PossibleMatch>();
        for (int tries = 0; tries < MonoSingleton<Simulator>.Inst.maxRandomAttempts; ++tries)
        {
            rand = Random.Range(0f, 1f);
            // Example: chances 0.4, 0.3, 0.2 and 0.1 with rand 0.65 give Attack, since 0.4 <= 0.65
            // < 0.7.
            if (rand < elementMatchChance)
                e = Element.Any;
            else if (rand < elementMatchChance + attackMatchChance)
                e = Element.Attack;
            else if (rand < elementMatchChance + attackMatchChance + abilityMatchChance)
                e = Element.Ability;
            else
                e = Element.Heal;
            for (int i = possibleMatches.Count - 1; i >= 0; --i)
            {
                try
                {
                    if (possibleMatches[i].fromTileMatchPositions.Count > 0)
                    {
                        Element e2 = MonoSingleton<Board>.Inst.Tiles.GetItem(possibleMatches[i].fromTileMatchPositions[0])
                                .CurrentBlock.element;
                        // Any accepts every block except Attack, Ability and Heal.
                        if (e2 == e || (e == Element.Any && e2 != Element.Attack && e2 != Element.Ability && e2 != Element.Heal))
                            return possibleMatches[i];
                    }
                    if (possibleMatches[i].toTileMatchPositions.Count > 0)
                    {
                        Element e2 = MonoSingleton<Board>.Inst.Tiles.GetItem(possibleMatches[i].toTileMatchPositions[0])
                                .CurrentBlock.element;
                        if (e2 == e || (e == Element.Any && e2 != Element.Attack && e2 != Element.Ability && e2 != Element.Heal))
                            return possibleMatches[i];
                    }
                }
                catch(System.Exception exc)
                {
                    Debug.LogError("Error selecting enemy match: " + exc.Message);
                }
            }
        }
        // When no roll finds a fitting block within maxRandomAttempts, the first shuffled match is
        // used, and null is returned only when the board has none.
        if (possibleMatches.Count > 0)
            return possibleMatches[0];
        return null;
    }

    public override void PlayMusic()
    {
        AudioController.Play("Music_Time");
    }
}
