/*
 * Shows a scrollable list of tile objects and keeps the row widgets it creates for reuse on later
 * calls. Show turns the menu on, empties the scroll list and refills it with at least
 * ItemsToDisplay rows. Awake hides the menu at start, and a background tap cancels the current
 * interaction before hiding it.
 */
using System.Collections.Generic;
using UnityEngine;
using Vietnam.Terrain;
using Vietnam.Units;

namespace Vietnam.UI
{
    public class SelectionMenu : MonoBehaviour
    {
        public UIScrollList ScrollList;
        public SelectionMenuItem OddItemPrefab;
        public SelectionMenuItem EvenItemPrefab;
        public int ItemsToDisplay = 4;

        public UISlider Slider;

        private List<SelectionMenuItem> MenuItems = new List<SelectionMenuItem>();

        public void Show(List<TileObject> Items)
        {
            gameObject.SetActive(true);

            ScrollList.ClearList(false);

            // The list always gets at least ItemsToDisplay rows: with 2 items and 4 to display,
            // rows 0–1 show items and rows 2–3 are shown for null.
            for (int i = 0; i < Mathf.Max(Items.Count, ItemsToDisplay); i++)
            {
                TileObject Item = i < Items.Count ? Items[i] : null;
                SelectionMenuItem MenuItem;
                // Rows built on earlier calls are reused, and new ones pick a prefab by index
                // parity, so row i always keeps the same style.
                if (i < MenuItems.Count)
                {
                    MenuItem = MenuItems[i];
                }
                else
                {
                    MenuItem = Instantiate(i % 2 == 0 ? EvenItemPrefab : OddItemPrefab);
                    MenuItems.Add(MenuItem);
                }

                MenuItem.ShowForObject(Item);
                ScrollList.AddItem(MenuItem);
            }

            if (Slider != null)
            {
                // The slider is shown only when there are more items than visible rows.
                if(Items.Count > ItemsToDisplay)
                {
                    Slider.gameObject.SetActive(true);
                }
                else
                {
                    Slider.gameObject.SetActive(false);
                }
            }
        }

        public void BackgroundTap()
        {
            Singleton<GameUI>.Instance.OnInteractionCancelled();
            Hide();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Awake()
        {
            Hide();
        }
    }
}
