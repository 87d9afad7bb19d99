/*
 * Advances the shared block-set index with wraparound and plays a darken animation. BlockSwapper
 * components subscribe to its swapBlocks event and read blockSets at that index.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class BlockSwapManager : MonoSingleton<BlockSwapManager>
{
    [Header("Component References")]
    public SpriteRenderer background;
    public Image border;

    public Animator darkenator;

    [Header("Block Sets")]
    public BlockSet[] blockSets;

    public event Action swapBlocks;

    public void SwapBlocks()
    {
        darkenator.Play("IdleOff");
        darkenator.SetTrigger("DarkOn");
        darkenator.SetTrigger("DarkOff");

        // Wraps past the last set: with 3 sets, index 2 becomes 3, then resets to 0.
        Settings.Inst.blockIndex++;

        if (Settings.Inst.blockIndex >= blockSets.Length)
        {
            Settings.Inst.blockIndex = 0;
        }

        StartCoroutine(SetBlocks(0.2f));
    }

    public IEnumerator SetBlocks(float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
    }
}
