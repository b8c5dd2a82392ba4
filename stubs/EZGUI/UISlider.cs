// Replacement for the UI kit: a slider that holds a value from 0 to 1.
using UnityEngine;

public class UISlider : AutoSpriteControlBase
{
    /// <summary>
    /// The value until one is set.
    /// </summary>
    public float defaultValue;

    [SerializeField]
    private float heldValue;
    [SerializeField]
    private bool valueSet;

    public float Value
    {
        get { return valueSet ? heldValue : defaultValue; }
        set
        {
            heldValue = Mathf.Clamp01(value);
            valueSet = true;
        }
    }
}
