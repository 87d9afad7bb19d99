/*
 * Serializable gacha segment made up of an ordered list of gacha parts.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct GachaSegment
{
	public List<GachaPart> parts;
}
