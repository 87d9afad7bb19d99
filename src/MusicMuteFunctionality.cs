using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class MusicMuteFunctionality : MonoSingleton<MusicMuteFunctionality> {


	public AudioMixer masterMixer;


	/// <summary>
	/// Used to change mixer paramter to mute music
	/// </summary>
    public void muteMusic()
    {
        PlayerPrefs.SetInt("MusicMuted", 1);
		// -100 is the muted level and 0 the normal level for the exposed "Music" parameter, whose
		// name must match the mixer.
		masterMixer.SetFloat("Music", -100);
    }

    /// <summary>
    /// Used to change mixer paramter to unmute music
    /// </summary>
    public void unmuteMusic()
    {
        PlayerPrefs.SetInt("MusicMuted", 0);
		masterMixer.SetFloat("Music", 0);
    }

    /// <summary>
    /// Used to change mixer paramter to mute sfx
    /// </summary>
    public void muteSFX()
    {
        PlayerPrefs.SetInt("SoundMuted", 1);
        masterMixer.SetFloat("Sfx", -100);
    }

   
    /// <summary>
    /// Used to change mixer paramter to unmute sfx
    /// </summary>
    public void unmuteSFX()
    {
        PlayerPrefs.SetInt("SoundMuted", 0);
		masterMixer.SetFloat("Sfx", 0);
    }



    //When scene loaded check if mute PlayerPrefs, which are changed from settingswindow are true, and mute accordingly
	void Awake(){
        StartCoroutine(MuteChecker());
    }

    public IEnumerator MuteChecker(){
        // The mixer is set 0.2 s after Awake, not within it; until then it keeps its current
        // values.
        yield return new WaitForSeconds(0.2f);

        //If SoundMuted is 1, mute sounds
        if (PlayerPrefs.GetInt("SoundMuted", 0) == 1)
        {
            muteSFX();
        }
        else
        {
            unmuteSFX();
        }

        //If MusicMuted is 1, mute music
        if (PlayerPrefs.GetInt("MusicMuted", 0) == 1)
        {
            muteMusic();
        }
        else
        {
            unmuteMusic();
        }
    }
	
}
