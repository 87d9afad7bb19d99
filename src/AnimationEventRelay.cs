using UnityEngine;

/// <summary>
/// Lets an animation on a spawned object call methods on another object: an animation event
/// calling Relay with a method name sends that method to reciever.
/// </summary>
public class AnimationEventRelay : MonoBehaviour
{
    public GameObject reciever;

    public void Relay(string methodName)
    {
        reciever.SendMessage(methodName);
    }
}
