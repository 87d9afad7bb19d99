/*
 * Sets up a turn-based score-chasing segment. After the base setup it plays music and spawns the
 * environment. It then swaps the target blocks for the score display, with the third star score as
 * the target, and resets the score to zero. MinScoreAchieved reports whether the score has reached
 * the first star threshold.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScoreAttackMovesSegment : TurnAttackSegment {
	/// <summary>
	/// The score has reached the first star.
	/// </summary>
	public bool MinScoreAchieved => Game.Score >= MonoSingleton<Levels>.Inst.CurrentLevel.starScores[0];

	public override void Init() {
		base.Init();
		PlayMusic();
		SpawnEnvironment();

		// The three target blocks are turned off while the score holder and the target filler are
		// shown.
		MonoSingleton<UI>.Inst.scoreHolder.SetActive(true);
		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockA, "Off");
		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockB, "Off");
		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockC, "Off");
		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockHolder, "3");
		MonoSingleton<UI>.Inst.fillerTargetScore.SetActive(true);
		// Shows the third star threshold as the target, as the time mode does.
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TargetMaxScore, MonoSingleton<Levels>.Inst.CurrentLevel.starScores[2].ToString());
		// The score is zeroed after the target display is set up.
		Game.SetScore(0, false);
	}

	public override void PlayMusic() {
		AudioController.Play("Music_HighScore");
	}
}
