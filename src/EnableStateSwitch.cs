using UnityEngine;

/// <summary>
/// Shows the one object of stateObjects that belongs to the current state (indexed by State) and
/// hides the others.
/// </summary>
public class EnableStateSwitch : UiHookup<EnableStateSwitch.DataField, GameObject, EnableStateSwitch.State>
{
    public enum DataField
    {
        AllyEvolvable,
    }
    public enum State
    {
        Enabled,
        Disabled,
        Maxed,
    }
    public DataField type;
    public GameObject[] stateObjects;

    bool registered;

    void OnEnable()
    {
        if (!registered)
        {
            registered = true;
            RegisterDisplayField(this, gameObject, type);
        }
    }

    public override void UpdateField(State state)
    {
        for (int i = 0; i < stateObjects.Length; i++)
        {
            stateObjects[i].SetActive(i == (int)state);
        }
    }

    public override void HideField()
    {
        gameObject.SetActive(false);
    }

    public override void ShowField()
    {
        gameObject.SetActive(true);
    }
}
