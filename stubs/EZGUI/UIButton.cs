// Replacement for the UI kit: a push button.

public class UIButton : AutoSpriteControlBase
{
    /// <summary>
    /// Sets the button's look (0 normal); nothing is drawn in this stand-in.
    /// </summary>
    public void SetState(int stateNum)
    {
    }
}
