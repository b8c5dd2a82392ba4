// Replacement for the UI kit: a button that steps through a number of states, one per tap.
using UnityEngine;

public class UIStateToggleBtn : AutoSpriteControlBase
{
    /// <summary>
    /// The state names; their count is the number of states a tap steps through.
    /// </summary>
    public string[] states = { "Off", "On" };

    /// <summary>
    /// The state until one is set.
    /// </summary>
    public int defaultState;

    [SerializeField]
    private int stateNum;
    [SerializeField]
    private bool stateSet;

    public int StateNum
    {
        get { return stateSet ? stateNum : defaultState; }
    }

    public void SetToggleState(int s)
    {
        stateNum = s;
        stateSet = true;
    }

    public void SetState(int s)
    {
        SetToggleState(s);
    }

    protected override void ChangeValueOnTap()
    {
        int count = states != null && states.Length > 0 ? states.Length : 1;
        SetToggleState((StateNum + 1) % count);
    }
}
