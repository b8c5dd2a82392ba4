// Replacement for the UI kit: an entry of a scroll list; it hears the input of the controls it holds.
using UnityEngine;

public class UIListItemContainer : MonoBehaviour, IUIObject
{
    [SerializeField]
    private bool isEnabled = true;

    private EZInputDelegate inputDelegate;

    /// <summary>
    /// A disabled item ignores taps, and its delegates do not hear its controls.
    /// </summary>
    public bool controlIsEnabled
    {
        get { return isEnabled; }
        set { isEnabled = value; }
    }

    public void AddInputDelegate(EZInputDelegate del)
    {
        inputDelegate += del;
    }

    public void RemoveInputDelegate(EZInputDelegate del)
    {
        inputDelegate -= del;
    }

    /// <summary>
    /// A tap on the item itself, as the host's "press" gives it: the hit is recorded on
    /// UIManager, and an enabled item runs its input delegates with TAP and itself as target.
    /// </summary>
    public void Tap()
    {
        UIManager.RecordPointerHit();
        if (!controlIsEnabled) return;

        POINTER_INFO ptr = new POINTER_INFO();
        ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
        ptr.targetObj = this;
        RelayInput(ref ptr);
    }

    // Input of a control on this item (ptr.targetObj is that control), or of the item itself.
    internal void RelayInput(ref POINTER_INFO ptr)
    {
        if (inputDelegate != null) inputDelegate(ref ptr);
    }
}
