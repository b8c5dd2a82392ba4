// Replacement for the UI kit: a scroll list that keeps its entries as children and scrolls nothing.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour
{
    private readonly List<UIListItemContainer> items = new List<UIListItemContainer>();

    /// <summary>
    /// Adds an entry at the end: it is shown and placed under the list.
    /// </summary>
    public void AddItem(UIListItemContainer item)
    {
        if (!items.Contains(item)) items.Add(item);
        item.transform.parent = transform;
        item.gameObject.SetActive(true);
    }

    /// <summary>
    /// Takes an entry out of the list: destroyed if destroy is set, else hidden.
    /// </summary>
    public void RemoveItem(UIListItemContainer item, bool destroy, bool doEasing)
    {
        items.Remove(item);
        TakeOut(item, destroy);
    }

    /// <summary>
    /// Takes every entry out of the list: destroyed if destroy is set, else hidden (and kept
    /// for whoever holds them).
    /// </summary>
    public void ClearList(bool destroy)
    {
        foreach (UIListItemContainer item in items)
        {
            TakeOut(item, destroy);
        }
        items.Clear();
    }

    private static void TakeOut(UIListItemContainer item, bool destroy)
    {
        if (item == null) return;

        if (destroy) Destroy(item.gameObject);
        else item.gameObject.SetActive(false);
    }
}
