/// <summary>
/// Target block kinds with None last as value 16, plus a segment callback interface.
/// </summary>
public enum TargetBlock
{
	Earth,
	Fire,
	Moon,
	Sun,
	Water,
	Bomb,
	Frozen,
    Chain,
    Urn,
    Bramble,
    Lantern,
    Cloud,
    Grass,
    Navigation,
    Teal,
    Orange,

    None,
}

/// <summary>
/// Supplies a wisp target for each element and receives match and trap-removal notices.
/// </summary>
public interface TargetBlockSegment
{
    UnityEngine.Transform GetWispTarget(Element element);
    void BlockMatched(Element element);
    void TrapRemoved(TrapBlocker.Type type);
}
