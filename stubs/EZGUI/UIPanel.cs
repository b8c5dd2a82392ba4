// Replacement for the UI kit: a panel that is shown and hidden at once, with no transition.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    /// <summary>
    /// Panels show and hide at once, so they are never part way through a transition.
    /// </summary>
    public bool IsTransitioning
    {
        get { return false; }
    }

    public void BringIn()
    {
        gameObject.SetActive(true);
    }

    public void Dismiss()
    {
        gameObject.SetActive(false);
    }
}
