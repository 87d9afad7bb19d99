/*
 * Sets up the timed score-chasing segment with the same UI steps as the moves variant: music,
 * environment, a score display targeting the third star score, and a zeroed score.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScoreAttackTimeSegment : TimeAttackSegment {
	/// <summary>
	/// No base Init call is made here, so only the steps below run.
	/// </summary>
	public override void Init() {
		PlayMusic();
		SpawnEnvironment();

		MonoSingleton<UI>.Inst.scoreHolder.SetActive(true);
		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockA, "Off");
		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockB, "Off");
		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockC, "Off");
		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockHolder, "3");
		MonoSingleton<UI>.Inst.fillerTargetScore.SetActive(true);
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TargetMaxScore, MonoSingleton<Levels>.Inst.CurrentLevel.starScores[2].ToString());
		Game.SetScore(0, false);
	}

	public override void PlayMusic() {
		AudioController.Play("Music_HighScore");
	}
}
