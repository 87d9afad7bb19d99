/*
 * Serializable data: a definition pairs an unlock time with a list of boxes, each holding a
 * frequency and queued integer rewards.
 */
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class RewardBoxDefinition {
    public float unlockTime;
  
    public List<RewardBox> boxes;
}

[System.Serializable]
public class RewardBox
{
    public float frequency;

    /// <summary>
    /// Being a queue, rewards are taken out in the order they were added.
    /// </summary>
    public Queue<int> rewards;
}
