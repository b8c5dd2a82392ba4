// Replacement for the UI kit: a text entry field that holds its text and reports a commit.
using UnityEngine;

public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
    /// <summary>
    /// The label that shows the field's text.
    /// </summary>
    public SpriteText spriteText;

    [SerializeField]
    private string text = "";

    private EZKeyboardCommitDelegate commitDelegate;

    public string Text
    {
        get { return text; }
        set
        {
            text = value;
            if (spriteText != null) spriteText.Text = value;
        }
    }

    public void SetCommitDelegate(EZKeyboardCommitDelegate del)
    {
        commitDelegate = del;
    }

    /// <summary>
    /// Ends the entry: the commit delegate hears of it.
    /// </summary>
    public void Commit()
    {
        if (commitDelegate != null) commitDelegate(this);
    }
}
