using UnityEngine;

/// <summary>
/// One enemy of the level in the level preview; anim's second layer marks it killed ("On") or
/// not ("Off").
/// </summary>
public class UIEnemyIcon : MonoBehaviour
{
    public Animator anim;

    public int SegmentIndex { get; private set; }

    public void Init(int segmentIndex)
    {
        SegmentIndex = segmentIndex;
        anim.Play("Off", 1, 0);
    }
}
