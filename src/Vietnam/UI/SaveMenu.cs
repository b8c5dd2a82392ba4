using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using Vietnam.GameSystems;
using Vietnam.Helpers;
using Vietnam.Audio;

namespace Vietnam.UI
{
    /// <summary>
    /// Control to manage loading and saving of games
    /// </summary>
    public class SaveMenu : MonoBehaviour
    {
        public UIScrollList ScrollList;
        public SaveMenuItem ItemPrefab;
        public UISlider Slider;
        public int ItemsToDisplay = 7;
        public UIButton[] ActionButtons;
        public UIButton DeleteButton;

        public GameObject SaveGroup;
        public GameObject LoadGroup;
        public UITextField NameEntry;

        private List<SaveMenuItem> MenuItems = new List<SaveMenuItem>();

        public SaveMenuItem SelectedItem { get; private set; }
        public bool SaveMode { get; private set; }

        /// <summary>
        /// Orders paths newest first by last write time, comparing B against A to reverse the
        /// order. Files with equal times keep no guaranteed order, because Array.Sort is not
        /// stable.
        /// </summary>
        private class FileSorter : IComparer<string>
        {
            public int Compare(string FileA, string FileB)
            {
                // File.GetLastWriteTime does not throw for a missing file, so a save deleted
                // during the sort still compares and ends up last.
                return File.GetLastWriteTime(FileB).CompareTo(File.GetLastWriteTime(FileA));
            }
        }

        /// <summary>
        /// Shows the save menu for the first time
        /// </summary>
        /// <param name="SaveMode">Whether to show as a save menu (true) or load menu (false)</param>
        public void Show(bool SaveMode)
        {
            gameObject.SetActive(true);

            // Selection is cleared and every action button is disabled until an item is tapped, so
            // ActionClick has no stale item to act on.
            SelectedItem = null;

            if (ActionButtons != null)
            {
                for (int i = 0; i < ActionButtons.Length; i++)
                {
                    ActionButtons[i].controlIsEnabled = false;
                }
            }

            if (DeleteButton != null) DeleteButton.controlIsEnabled = false;

            // Clear current items list
            for (int i = 0; i < MenuItems.Count; i++)
            {
                SaveMenuItem OldItem = MenuItems[i];
                OldItem.ItemButton.RemoveInputDelegate(ItemClick);
                // The items are also removed from the list below. ClearList(false) is passed false
                // to leave destruction to this loop.
                Destroy(OldItem.gameObject);
            }
            MenuItems.Clear();
            ScrollList.ClearList(false);

            string SavePath = Path.Combine(Application.persistentDataPath, "saves");
            if (!Directory.Exists(SavePath)) Directory.CreateDirectory(SavePath);

            string[] Files = Directory.GetFiles(SavePath, "*.sav");

            // Sort by date modified so most recent saves are shown first
            Array.Sort(Files, new FileSorter());

            // One instance is reused across failed attempts. It is set to null only after the list
            // takes ownership, so a rejected file never leaks a new prefab copy.
            SaveMenuItem Item = null;

            // In save mode, add a "New Save" item at the start of the list
            if (SaveMode)
            {
                Item = Instantiate(ItemPrefab);
                if (Item.ShowForNewSave())
                {
                    MenuItems.Add(Item);
                    ScrollList.AddItem(Item);
                    Item.AddInputDelegate(ItemClick);
                    Item = null;
                }

                // With no GameController the default name uses turn 0. For example, 5 Mar 24 at
                // turn 12 gives "5 Mar 24 - Turn 12".
                int CurrentTurn = GameController.InstanceExists ? GameController.Instance.TurnNumber : 0;
                NameEntry.Text = String.Format("{0:d MMM yy} - Turn {1}", DateTime.Now, CurrentTurn);
                // The sprite text is written as well so the field shows the default name at once.
                NameEntry.spriteText.Text = NameEntry.Text;
            }

            SaveGroup.SetActive(SaveMode);
            LoadGroup.SetActive(!SaveMode);

            // Create an item for each existing save file
            for (int i = 0; i < Files.Length; i++)
            {
                string File = Files[i];
                // The autosave is listed only in load mode, so it cannot be overwritten from the
                // save list.
                if (SaveMode && Path.GetFileName(File) == "auto.sav") continue;
                if (Item == null) Item = Instantiate(ItemPrefab);
                // A file whose name cannot be read is skipped, and the same instance is tried for
                // the next file.
                if (Item.ShowForSaveFile(File))
                {
                    MenuItems.Add(Item);
                    ScrollList.AddItem(Item);
                    Item.AddInputDelegate(ItemClick);
                    Item = null;
                }
            }

            // Remove inactive button if necessary
            if (Item != null) DestroyImmediate(Item.gameObject);

            // If we have more items than we can display, show the slider
            if (Slider != null)
            {
                // The slider is shown only when the items exceed ItemsToDisplay. In save mode the
                // "New Save" entry counts toward this.
                if (MenuItems.Count > ItemsToDisplay) Slider.gameObject.SetActive(true);
                else Slider.gameObject.SetActive(false);
            }

            // The mode is stored last, and ActionClick and DeleteClick read it.
            this.SaveMode = SaveMode;
        }

        /// <summary>
        /// EZ GUI input delegate shared by all items. The sender is found by comparing
        /// ptr.targetObj with each item's button.
        /// </summary>
        private void ItemClick(ref POINTER_INFO ptr)
        {
            // Only allow the delegate to work on a "Tap"
            if (GameUI.IsValidPointerEventForButton(ptr.evt))
            {
                SoundBank.PlaySound("UIImportantClick", Vector3.zero);

                // Find the item we clicked
                SaveMenuItem ClickedItem = null;
                for (int i = 0; i < MenuItems.Count; i++)
                {
                    if (ptr.targetObj == MenuItems[i].ItemButton)
                    {
                        ClickedItem = MenuItems[i];
                        break;
                    }
                }

                if (ClickedItem != null)
                {
                    // The new item is toggled on before the old one is toggled off. The guard
                    // stops a re-tap on the same item from turning it off.
                    ClickedItem.SetActive(true);

                    // Deactivate the previously selected item
                    if (SelectedItem != null && SelectedItem != ClickedItem)
                    {
                        SelectedItem.SetActive(false);
                    }

                    SelectedItem = ClickedItem;

                    // Enable action buttons
                    if (ActionButtons != null)
                    {
                        for (int i = 0; i < ActionButtons.Length; i++)
                        {
                            ActionButtons[i].controlIsEnabled = true;
                        }
                    }

                    // Allow this item to be deleted (not the "New Save" item)
                    if (DeleteButton != null) DeleteButton.controlIsEnabled = (SelectedItem.Filename != null);

                    // A null Filename marks the "New Save" item, so a fresh default name is
                    // generated. An existing save instead offers its stored name for the
                    // overwrite.
                    if (SelectedItem.Filename == null)
                    {
                        int CurrentTurn = GameController.InstanceExists ? GameController.Instance.TurnNumber : 0;
                        NameEntry.Text = String.Format("{0:d MMM yy} - Turn {1}", DateTime.Now, CurrentTurn);
                    }
                    else
                    {
                        NameEntry.Text = SelectedItem.CustomName;
                    }
                }
                else
                {
                    Debug.LogError("Received a click event but couldn't find the item that called it");
                }
            }
        }

        /// <summary>
        /// Called when the background is tapped to escape the menu
        /// </summary>
        public void BackgroundTap()
        {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            Hide();
        }

        /// <summary>
        /// Hides the menu
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            SelectedItem = null;
        }

        /// <summary>
        /// Called by the action buttons
        /// </summary>
        public void ActionClick()
        {
            if (SelectedItem != null)
            {
                if (SaveMode)
                {
                    if (GameController.InstanceExists)
                    {
                        // Get path of selected file, or generate new one if "New Save" is selected
                        string SaveFile = SelectedItem.Filename ?? GameController.GetNewSaveFileName();

                        GameController.Instance.SaveGame(SaveFile, false, NameEntry.Text);
                    }
                }
                else
                {
                    GameController.LoadNewGame(SelectedItem.Filename);
                }
            }

            // The menu closes after any action click, even with nothing selected.
            Hide();
        }

        /// <summary>
        /// Called by the delete button
        /// </summary>
        public void DeleteClick()
        {
            // The "New Save" item has no file and cannot be deleted.
            if (SelectedItem != null && SelectedItem.Filename != null)
            {
                // Remove item visually
                ScrollList.RemoveItem(SelectedItem, true, true);
                // The item is removed from both lists before the file is deleted. If File.Delete
                // throws, the entry is already gone from the view.
                MenuItems.Remove(SelectedItem);

                // Delete save game file
                File.Delete(SelectedItem.Filename);
                SelectedItem = null;

                if (ActionButtons != null)
                {
                    for (int i = 0; i < ActionButtons.Length; i++)
                    {
                        ActionButtons[i].controlIsEnabled = false;
                    }
                }

                if (DeleteButton != null)
                {
                    // State 0 resets the button's visual state before it is disabled.
                    DeleteButton.SetState(0);
                    DeleteButton.controlIsEnabled = false;
                }
            }
        }
        
        public void Awake()
        {
            // The list is re-created here, which drops any references left from serialization
            // before Hide runs.
            MenuItems = new List<SaveMenuItem>();

            Hide();
        }
    }
}
