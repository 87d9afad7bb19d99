/*
 * Serializable story step holding an array of character movements and a dialogue text string.
 */
using System;

[Serializable]
public struct StoryNode
{
    public StoryCharacterMovement[] characterMovements;
    public string dialogueText;
}
