using UnityEngine;

[System.Serializable]
public struct StoryCharacterMovement
{
    public string characterPrefabName; // Might not be an accurate name to describe that this is a dialogue node ID
    /// <summary>
    /// Both fields default to value 0, which is stageSide Left and animation Shake.
    /// </summary>
    public StoryStageSide stageSide;
    public StoryCharacterAnimation animation;

    public bool speaking;

    public bool shakeSpeechBubble;
}
