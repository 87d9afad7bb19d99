/*
 * Serializable set of sprites for earth, fire, moon, sun and water blocks in main and white forms,
 * plus board, background and border sprites and a fill colour.
 */
using System;
using UnityEngine;

[Serializable]
public struct BlockSet
{
    [Header ("Main Sprites")]
    public Sprite earthSprite;
    public Sprite fireSprite;
    public Sprite moonSprite;
    public Sprite sunSprite;
    public Sprite waterSprite;

    [Header ("White Sprites")]
    public Sprite earthSpriteWhite;
    public Sprite fireSpriteWhite;
    public Sprite moonSpriteWhite;
    public Sprite sunSpriteWhite;
    public Sprite waterSpriteWhite;

    [Header ("Other")]
    public Sprite boardSprite;
    public Sprite backgroundSprite;
    public Color fillColour;
    public Sprite borderSprite;
}
