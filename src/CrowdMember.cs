/*
 * Serializable pair of the Element to match and the count of matches required.
 */
using System;

[Serializable]
public struct CrowdMember
{
    public Element matchElement;
    public int matchesRequired;
}
