using UnityEngine;

/// <summary>
/// One playable mode of a level, kept on a prefab in the design bundle.
/// </summary>
public abstract class LevelSegment : MonoBehaviour
{
	/// <summary>
	/// The values index per-type arrays (map node colours and icons, limit counters), so the order
	/// matters.
	/// </summary>
	public enum Type
	{
		Combat,
		Exploration,
		Origami,
		TimeAttack,
		Crowd,
		None,
		ScoreAttackTime,
		TargetBlockTime,
		ScoreAttackMoves,
		TargetBlockMoves,
		Story
	}

	public Type type;
	public ElementChance[] elementChances;
	public GameObject blockerTile;
	public BoardTheme theme;
	public int environmentLighting;
	public string environmentPrefabName;
	public Story.Backdrop storyBackdrop;

	public Transform EnvT { get; set; }

	public virtual void Init()
	{
	}

	public virtual void PlayMusic()
	{
		AudioController.Play("Music_Main");
	}

	/// <summary>
	/// Replaces the environment of an earlier run, so a restart shows a single one.
	/// </summary>
	public void SpawnEnvironment()
	{
		if (EnvT) Pooling.Destroy(EnvT.gameObject);
		EnvT = Pooling.Instantiate(RemoteOTA.GetEnvironment(environmentPrefabName), MonoSingleton<UI>.Inst.environmentHolder);
	}
}
