/*
 * Data shapes for character variants: allies, whose per-level stats are selected by a current
 * level and duplicate progress stored in SaveData under their code, and enemies with fixed stats.
 * Prefabs and icons come from RemoteOTA, with icons taken from the main bundle or from a chapter
 * bundle chosen by chapter index.
 */
using System;
using System.Collections.Generic;
using UnityObject = UnityEngine.Object;
using UnityEngine;

#region Character Variant Data Structure
public class CharacterVariant{
	public string code;
	public string name;
	public Element element;
	public float eventShaderProptery1, eventShaderProptery2;
}

#region Allies
public class AllyVariant : CharacterVariant{
	public bool mainCharacter;
	public List<AllyVariantLevel> levels;
	public int rarity;
	public bool origamiUnlockOnly;
	public int unlockStoryLevel;
	public bool mainBundleOverride;
	public int CurrentLevelIndex {
		get=>SaveData.GetAllyLevel(code);
		set{
			// Setting wraps with modulo, so 5 with five levels gives 0, and then refreshes the
			// ally stats.
			int wrappedLevel = value % levels.Count;
			SaveData.SetAllyLevel(code, wrappedLevel);
			CharacterManager.Inst.RefreshAllAllyStats ();
			CharacterManager.Inst.RefreshSelectedAllyStats ();
		}
	}

	public int CurrentLevelNum=>SaveData.GetAllyLevel(code) + 1;

	/// <summary>
	/// For example, level index 2 with rarity 1 gives tier 4.
	/// </summary>
	public int CurrentTierNum=>SaveData.GetAllyLevel(code) + 1 + rarity;

	public int MaxLevelNum=>levels.Count;

	/// <summary>
	/// Clamped to the last level; NextLevel likewise returns the last level when already at the
	/// top.
	/// </summary>
	public AllyVariantLevel CurrentLevel=>levels[Mathf.Min(CurrentLevelIndex, levels.Count - 1)];

	public AllyVariantLevel NextLevel=>levels[Mathf.Min(CurrentLevelIndex+1, levels.Count - 1)];

	public bool IsReadyForEvo=>SaveData.GetAllyLevelProgress(code) >= CurrentLevel.dupesForLevel && !IsFullyEvolved;

	public bool IsFullyEvolved=>CurrentLevelNum == MaxLevelNum;

	/// <summary>
	/// For example, 3 of 5 duplicates gives 0.6; a fully evolved ally always reads 1.
	/// </summary>
	public float LevelProgress=>IsFullyEvolved ? 1 : Mathf.Clamp01((float)SaveData.GetAllyLevelProgress(code) / (float)CurrentLevel.dupesForLevel);

	public bool IsFullyCollected{
		get{
			// Dupes of 2, 3 and 5 at index 1, with progress 1 and 4 pending, give 2 + 1 + 4 = 7 of
			// 10, so the ally is not fully collected.
			int total = 0, totalGot = 0;
			for(int i = 0; i < levels.Count; i++) {
				total += levels[i].dupesForLevel;
				if(i < CurrentLevelIndex)
					totalGot += levels[i].dupesForLevel;
				else if(i == CurrentLevelIndex)
					totalGot += SaveData.GetAllyLevelProgress(code);
			}
			totalGot += SaveData.GetPendingCharacterDuplicates(code);
			return totalGot >= total;
		}
	}
}

public struct AllyVariantLevel {
	public string prefabName;
	public string iconName;
	public int matchesTilAbility;
	public int health;
	public int attackPower;
	public int abilityPower;
	public int evoCost;
	public int dupesForLevel;
	public bool eventUnlocked;

	public bool CanEvolve=> SaveData.Coins >= evoCost;

	public GameObject Prefab { get; private set; }

	public GameObject LoadPrefab(){
		GameObject prefab = RemoteOTA.GetCharacter(prefabName, eventUnlocked);
		Prefab = prefab;
		return prefab;
	}

	public void UnloadPrefab(){
		Resources.UnloadAsset(Prefab);
		Resources.UnloadUnusedAssets();
	}

	public Sprite Icon{
		get{
			Sprite icon = null;
			// Chapters from firstOtaChapterIndex up map to CharacterBundles offset by that index,
			// and lower chapters use the main bundle. Load failures are logged and return null,
			// but the chapter lookup sits outside the try.
			int chapter = RemoteOTA.CharacterIconChapterLookup[iconName];
			try {
				icon = (chapter >= RemoteOTA.Inst.firstOtaChapterIndex ? RemoteOTA.CharacterBundles[chapter - RemoteOTA.Inst.firstOtaChapterIndex] : RemoteOTA.MainCharacterBundle).LoadAsset<Sprite>(iconName);
			} catch(Exception e) {
				Debug.LogError("Could not load character icon [" + iconName + "] from " + (chapter >= RemoteOTA.Inst.firstOtaChapterIndex ? "chapter bundle (index " + chapter + ")" : "main bundle") + "\n" + e.Message);
			}
			return icon;
		}
	}
}
#endregion

#region Enemies
public class EnemyVariant : CharacterVariant{
	public string prefabName;
	public string iconName;
	public int health, attackPower, trapTurnInterval;
	public int trapPower, matchesTilAbility, abilityPower, healCap, tier;

	public Sprite Icon{
		get{
			int chapter = RemoteOTA.CharacterIconChapterLookup[iconName];
			// Uses the same bundle choice as the ally icon but has no try, so load errors
			// propagate to the caller.
			return (chapter >= RemoteOTA.Inst.firstOtaChapterIndex ? RemoteOTA.CharacterBundles[chapter - RemoteOTA.Inst.firstOtaChapterIndex] : RemoteOTA.MainCharacterBundle).LoadAsset<Sprite>(iconName);
		}
	}
}
#endregion

#endregion
