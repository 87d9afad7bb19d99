/*
 * Starts the "Music_Time" audio through AudioController as soon as this object wakes.
 */
using UnityEngine;


public class MusicOnStart : MonoBehaviour {

	
    void Awake()
    {
        AudioController.Play("Music_Time");
    }
}
