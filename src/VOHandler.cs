/*
 * Plays voice-over clips through AudioController, spaced out by one shared timestamp. Most methods
 * play their clip only when more than AudioParameters.Inst.voResetTime seconds have passed since
 * the last voice-over, then restart that timer. LevelVictory and the two gacha unlock methods skip
 * the check and always play, but still restart the timer, so the throttled lines after them wait.
 * LevelVictory also stops any VO-category audio first.
 */
using UnityEngine;

public class VOHandler : MonoSingleton<VOHandler> {


	/// <summary>
	/// Time.time of the last voice-over played; it starts at 0, so the throttled lines stay silent
	/// until voResetTime seconds into the run.
	/// </summary>
	float lastVoTriggerTime;


	public void Awesome(){

        // Strict check: with voResetTime 3 and the last line at 10 s, a call at 13 s is skipped
        // and one at 13.1 s plays.
        if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_Awesome");
			lastVoTriggerTime = Time.time;
		}
    }

	public void LevelLose(){
		
        if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_LevelLose");
			lastVoTriggerTime = Time.time;
		}
    }

	public void LevelVictory(){
		// Cuts any voice-over already playing with a fade time of zero, so the victory line is
		// heard at once.
		AudioController.StopCategory ("VO", 0.0f);
        AudioController.Play("VO_LevelVictory");
		// Restarting the timer here keeps the throttled lines, such as the star ratings, silent
		// for voResetTime seconds after victory.
		lastVoTriggerTime = Time.time;
    }

	public void OneStar(){
		 
		if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_OneStar");
			lastVoTriggerTime = Time.time;
		}
    }

	public void TwoStar(){
		  
		if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_TwoStar");
			lastVoTriggerTime = Time.time;
		}
    }

	public void ThreeStar(){
		
        if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_ThreeStar");
			lastVoTriggerTime = Time.time;
		}
    }

	public void Bomb(){
		
		if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_Bomb");
			lastVoTriggerTime = Time.time;
		}
    }

	public void CombatKill(){
		
		if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_CombatKill");
			lastVoTriggerTime = Time.time;
		}
    }

	public void EnemySpecialAttack(){
		 
		if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_EnemySpecialAttack");
			lastVoTriggerTime = Time.time;
		}
    }

	public void GatchaEvolve(){
		
        if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_GatchaEvolve");
			lastVoTriggerTime = Time.time;
		}
    }

	public void GatchaPreveal(){
		  
		if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_GatchaPreveal");
			lastVoTriggerTime = Time.time;
		}
    }

	/// <summary>
	/// Plays without the throttle check, but still restarts the timer, so throttled lines right
	/// after it are skipped.
	/// </summary>
	public void GatchaUnlockCommon(){
		
        AudioController.Play("VO_GatchaUnlockCommon");
		lastVoTriggerTime = Time.time;
    }

    /// <summary>
    /// Same unthrottled pattern as GatchaUnlockCommon.
    /// </summary>
    public void GatchaUnlockRare(){
		
        AudioController.Play("VO_GatchaUnlockRare");
		lastVoTriggerTime = Time.time;
    }

	public void LoseCombat(){
		
		if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_LoseCombat");
			lastVoTriggerTime = Time.time;
		}
    }

	public void NeedCoins(){
		  
		if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_NeedCoins");
			lastVoTriggerTime = Time.time;
		}
    }

	public void NeedGems(){
		  
		if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_NeedGems");
			lastVoTriggerTime = Time.time;
		}
    }

	public void NeedPaper(){
		 
		if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_NeedPaper");
			lastVoTriggerTime = Time.time;
		}
    }

	public void PlayerGoodMove(){
		  
		if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_PlayerGoodMove");
			lastVoTriggerTime = Time.time;
		}
    }

	public void PlayerGoodAttack(){
		
        if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_PlayerGoodAttack");
			lastVoTriggerTime = Time.time;
		}
    }

	public void PreVictory(){
		
        if (AudioParameters.Inst.voResetTime < Time.time - lastVoTriggerTime)
        {
			AudioController.Play("VO_PreVictory");
			lastVoTriggerTime = Time.time;
		}
    }

}
