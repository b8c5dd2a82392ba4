// Replacement for the UI kit: a button that steps through a number of states, one per tap.
using UnityEngine;

public class UIStateToggleBtn : AutoSpriteControlBase
{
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

    // A tap steps to the next of the two states (off and on).
    protected override void ChangeValueOnTap()
    {
        SetToggleState((StateNum + 1) % 2);
    }
}
