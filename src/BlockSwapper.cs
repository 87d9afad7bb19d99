/*
 * Shows one element's sprite from the currently selected block set on a UI Image, using either the
 * white or the normal variant. It subscribes to BlockSwapManager's swapBlocks event while enabled,
 * unsubscribes when disabled, and refreshes right away on enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlockSwapper : MonoBehaviour
{
    public Element type;
    public bool white;
    private Image image;

    /// <summary>
    /// Tracks the subscription so that repeated OnEnable calls never add SwapSprite twice, and
    /// OnDisable only removes a handler that was added.
    /// </summary>
    private bool registered;

    private void OnEnable()
    {
        if (!image)
        {
            image = GetComponent<Image>();
        }

        if (!registered)
        {
            BlockSwapManager.Inst.swapBlocks += SwapSprite;
            registered = true;
        }

        // Refresh now so the image matches the current index, even if the index changed while this
        // object was disabled.
        SwapSprite();
    }

    private void OnDisable()
    {
        if (registered)
        {
            BlockSwapManager.Inst.swapBlocks -= SwapSprite;
            registered = false;
        }
    }

    public void SwapSprite()
    {
        // Without an Image there is nothing to update, which also covers OnEnable running on an
        // object that has no Image.
        if (!image)
        {
            return;
        }

        if (white)
        {
            // Element.Nature maps to the earth sprites; an element value outside these five cases
            // leaves the sprite unchanged.
            switch (type)
            {
                case Element.Nature:
                    image.sprite = BlockSwapManager.Inst.blockSets[Settings.Inst.blockIndex].earthSpriteWhite;
                    break;
                case Element.Fire:
                    image.sprite = BlockSwapManager.Inst.blockSets[Settings.Inst.blockIndex].fireSpriteWhite;
                    break;
                case Element.Moon:
                    image.sprite = BlockSwapManager.Inst.blockSets[Settings.Inst.blockIndex].moonSpriteWhite;
                    break;
                case Element.Sun:
                    image.sprite = BlockSwapManager.Inst.blockSets[Settings.Inst.blockIndex].sunSpriteWhite;
                    break;
                case Element.Water:
                    image.sprite = BlockSwapManager.Inst.blockSets[Settings.Inst.blockIndex].waterSpriteWhite;
                    break;
            }
        }
        else
        {
            // Same mapping as above, using the non-white sprites.
            switch (type)
            {
                case Element.Nature:
                    image.sprite = BlockSwapManager.Inst.blockSets[Settings.Inst.blockIndex].earthSprite;
                    break;
                case Element.Fire:
                    image.sprite = BlockSwapManager.Inst.blockSets[Settings.Inst.blockIndex].fireSprite;
                    break;
                case Element.Moon:
                    image.sprite = BlockSwapManager.Inst.blockSets[Settings.Inst.blockIndex].moonSprite;
                    break;
                case Element.Sun:
                    image.sprite = BlockSwapManager.Inst.blockSets[Settings.Inst.blockIndex].sunSprite;
                    break;
                case Element.Water:
                    image.sprite = BlockSwapManager.Inst.blockSets[Settings.Inst.blockIndex].waterSprite;
                    break;
            }
        }
    }
}
