// Replacement for the UI kit: the base of every sprite control; a tap runs its delegates and its named method.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class AutoSpriteControlBase : SpriteRoot, IUIObject
{
    /// <summary>
    /// Object whose method named by methodToInvoke is called (with no arguments) on a tap.
    /// </summary>
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";

    [SerializeField]
    private bool isEnabled = true;

    private EZInputDelegate inputDelegate;
    private EZValueChangedDelegate changeDelegate;

    /// <summary>
    /// A disabled control ignores taps.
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

    public void SetInputDelegate(EZInputDelegate del)
    {
        inputDelegate = del;
    }

    public void RemoveInputDelegate(EZInputDelegate del)
    {
        inputDelegate -= del;
    }

    public void AddValueChangedDelegate(EZValueChangedDelegate del)
    {
        changeDelegate += del;
    }

    /// <summary>
    /// A tap on the control, as the host's "press" gives it. In order: the hit is recorded on
    /// UIManager; a disabled control stops there; the control changes its value (a toggle button
    /// moves to its next state); its input delegates run with TAP, and then those of the list
    /// item that holds it; its value-changed delegates run; the method named by methodToInvoke
    /// is called on scriptWithMethodToInvoke.
    /// </summary>
    public void Tap()
    {
        UIManager.RecordPointerHit();
        if (!controlIsEnabled) return;

        ChangeValueOnTap();

        POINTER_INFO ptr = new POINTER_INFO();
        ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
        ptr.targetObj = this;
        if (inputDelegate != null) inputDelegate(ref ptr);

        UIListItemContainer container = FindContainer();
        if (container != null && container.controlIsEnabled) container.RelayInput(ref ptr);

        if (changeDelegate != null) changeDelegate(this);

        InvokeNamedMethod();
    }

    /// <summary>
    /// What a tap does to the control's value before its delegates run; nothing for a plain button.
    /// </summary>
    protected virtual void ChangeValueOnTap()
    {
    }

    // The list item (if any) on this object or one of its parents, which hears its controls' input.
    private UIListItemContainer FindContainer()
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            UIListItemContainer container = t.GetComponent<UIListItemContainer>();
            if (container != null) return container;
        }
        return null;
    }

    private void InvokeNamedMethod()
    {
        if (scriptWithMethodToInvoke == null || string.IsNullOrEmpty(methodToInvoke)) return;

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type type = scriptWithMethodToInvoke.GetType(); type != null; type = type.BaseType)
        {
            MethodInfo method = type.GetMethod(methodToInvoke, Flags, null, Type.EmptyTypes, null);
            if (method == null) continue;

            try
            {
                method.Invoke(scriptWithMethodToInvoke, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return;
        }

        Debug.LogWarning(name + ": no method " + methodToInvoke + " on " + scriptWithMethodToInvoke.GetType().Name);
    }
}
