// Replacement for the UI kit: the input manager; it reports whether the last pointer event hit a control and whether input is locked.
using UnityEngine;

public class UIManager : MonoBehaviour
{
    public static UIManager instance { get; private set; }

    /// <summary>
    /// True while input is locked (LockInput .. UnlockInput).
    /// </summary>
    public bool blockInput;

    /// <summary>
    /// The control that has the keyboard focus; none in this stand-in.
    /// </summary>
    public IUIObject FocusObject { get; }

    // The last pointer event was a tap on a control; a move of the pointer after it is one that hit none.
    private bool pointerHitUI;
    private Vector3 hitPosition;

    public bool DidAnyPointerHitUI()
    {
        // A mouse button going down or up through Input is a pointer event that hit no control.
        return pointerHitUI && !MouseButtonChanged() && Input.mousePosition.Equals(hitPosition);
    }

    public void LockInput()
    {
        blockInput = true;
    }

    public void UnlockInput()
    {
        blockInput = false;
    }

    // Called by a control on a tap.
    internal static void RecordPointerHit()
    {
        if (instance == null) return;
        instance.pointerHitUI = true;
        instance.hitPosition = Input.mousePosition;
    }

    private static bool MouseButtonChanged()
    {
        return Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0) ||
            Input.GetMouseButtonDown(1) || Input.GetMouseButtonUp(1);
    }

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        if (MouseButtonChanged() || !Input.mousePosition.Equals(hitPosition)) pointerHitUI = false;
    }
}
