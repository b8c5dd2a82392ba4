/*
 * Places the active achievement items at fixed transforms. Start starts each IArrangeable item
 * itself, keeps the active ones and reverses their order. It then either hides this object, when
 * HideAllIfNoAwards is set and nothing is active, or moves item i to Positions[i]. NumItems stores
 * the active count and drives IsActive, so this arranger can itself be an item in another
 * arranger.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Vietnam.UI
{
    public class AchievementItemLinearArranger : MonoBehaviour, IArrangeable
    {
        public MonoBehaviour[] Items;
        public Transform[] Positions;
        public bool HideAllIfNoAwards;

        #region Properties

        /// <summary>
        /// Stays 0 when the object is hidden for having no awards, so IsActive is false.
        /// </summary>
        public int NumItems
        {
            get; private set;
        }

        public bool IsActive
        {
            get { return NumItems > 0; }
        }

        public GameObject go
        {
            get { return this.gameObject; }
        }
        #endregion

        #region Internal Methods

        // Use this for initialization
        public void Start()
        {
            List<IArrangeable> ItemList = new List<IArrangeable>();

            for (int i = 0; i < Items.Length; i++)
            {
                IArrangeable achievementItem = Items[i] as IArrangeable;

                if (achievementItem != null)
                {
                    achievementItem.Start();                //Start them manually cos the list won't be built at start time
                    if (achievementItem.IsActive == true)
                        ItemList.Add(achievementItem);
                }
            }

            ItemList.Reverse();

            // Items past the last position are still counted in NumItems but are not moved.
            if (ItemList.Count > Positions.Length)
                Debug.LogWarning("Not enough positions");

            if (HideAllIfNoAwards && ItemList.Count == 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                NumItems = ItemList.Count;

                for (int i = 0; i < NumItems && i < Positions.Length; i++)
                    ItemList[i].go.transform.position = Positions[i].position;
            }
        }

        #endregion
    }
}
