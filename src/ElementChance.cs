/*
 * Pairs an element with a float chance; [Serializable] lets Unity save and edit it in the
 * inspector.
 */
using System;

[Serializable]
public class ElementChance
{
	public Element element;
	public float chance;
}
