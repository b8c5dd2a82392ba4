using UnityEngine;
using System;
using System.IO;
using Vietnam.UI;
using Vietnam.GameSystems;
using Vietnam.Helpers;

namespace Vietnam.UI
{
    /// <summary>
    /// Controller for a save/load menu item
    /// </summary>
    public class SaveMenuItem : UIListItemContainer
    {
        public UIStateToggleBtn ItemButton;
        public SpriteText Label;

        /// <summary>
        /// Full path of save file (null if this is a "New Save" instance)
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// The "custom" part of the name, not including turn count etc
        /// </summary>
        public string CustomName { get; private set; }

        /// <summary>
        /// Sets the displays to show the file specified (to avoid loading team data etc for every file)
        /// </summary>
        /// <param name="Filename">File name of save</param>
        public bool ShowForSaveFile(string Filename)
        {
            try
            {
                // Load the included name from the savefile (this would be more efficient if it was always first in the output archive but unfortunately it's not)
                string Name = GetSaveFileName(Filename);
                // The file path is stored only after the name is read, so a failed read leaves
                // Filename unchanged and the item is rejected.
                Label.Text = Name;
                CustomName = Name;

                this.Filename = Filename;

                return true;
            }
            catch (Exception e)
            {
                Debug.Log(e);

                return false;
            }
        }

        /// <summary>
        /// Finds the save name from the save file
        /// </summary>
        /// <param name="Filename">Save file to look for</param>
        /// <returns>Name of save game, or 'Save File' if it could not be found</returns>
        private string GetSaveFileName(string Filename)
        {
            // Only the first 150 characters are read, so a name past that point falls back to
            // "Save File" and a name that crosses it comes back cut short.
            using (var File = new StreamReader(Filename))
            {
                char[] Buffer = new char[150];
                int BufferLength = File.ReadBlock(Buffer, 0, 150);
                string s = new string(Buffer, 0, BufferLength);

                // Format is {"Name":"Savefilename","PlayTime":datetimehere}
                int Idx = s.IndexOf("\"Name\"");
                // The test is > 0, not >= 0, so a key at index 0 is treated as missing. The format
                // always starts with '{', so the key is never at index 0.
                if (Idx > 0)
                {
                    // The 6 skips the length of "Name" with its quotes. The search then finds the
                    // colon's following quote, and +1 moves past it.
                    int StartQuote = s.IndexOf("\"", Idx + 6) + 1;
                    int EndQuote = s.IndexOf("\"", StartQuote);
                    // If the closing quote is missing, IndexOf returns -1, which is less than
                    // StartQuote, so the rest of the buffer is used as the name.
                    if (EndQuote < StartQuote)
                    {
                        // We hit the end of the buffer
                        return s.Substring(StartQuote);
                    }
                    else
                    {
                        // Complete name
                        return s.Substring(StartQuote, EndQuote - StartQuote);
                    }
                }
            }

            // This is very old file without name included
            return "Save File";
        }

        /// <summary>
        /// Shows the display for a new save
        /// </summary>
        public bool ShowForNewSave()
        {
            // A null Filename is the marker that SaveMenu uses for the "New Save" item.
            Filename = null;
            Label.Text = "NEW SAVE";

            return true;
        }

        /// <summary>
        /// Sets the active state of this save item
        /// </summary>
        /// <param name="Active">True if this is selected, false if not</param>
        public void SetActive(bool Active)
        {
            // Toggle state 1 means selected and 0 means unselected.
            ItemButton.SetToggleState(Active ? 1 : 0);
        }
    }
}
