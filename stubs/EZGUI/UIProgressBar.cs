// Replacement for the UI kit: a progress bar that holds a value from 0 to 1.
using UnityEngine;

public class UIProgressBar : AutoSpriteControlBase
{
    [SerializeField]
    private float heldValue;

    public float Value
    {
        get { return heldValue; }
        set { heldValue = Mathf.Clamp01(value); }
    }

    public void Start()
    {
        // Nothing to set up: the value is held as set, and nothing is drawn.
    }
}
