// Replacement for the UI kit: the interfaces of controls that take input and of text fields.

/// <summary>
/// A control that reports pointer input to its input delegates.
/// </summary>
public interface IUIObject
{
    void AddInputDelegate(EZInputDelegate del);

    void RemoveInputDelegate(EZInputDelegate del);
}

/// <summary>
/// A control that takes typed text.
/// </summary>
public interface IKeyFocusable
{
}
