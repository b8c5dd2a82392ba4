// Replacement for the UI kit: the pointer event record and the delegate types that controls call.

/// <summary>
/// What happened to a control, handed to its input delegates.
/// </summary>
public struct POINTER_INFO
{
    public enum INPUT_EVENT
    {
        TAP,
        MOVE,
        MOVE_OFF
    }

    public INPUT_EVENT evt;
    public IUIObject targetObj;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public delegate void EZValueChangedDelegate(IUIObject obj);

public delegate void EZKeyboardCommitDelegate(IKeyFocusable control);
