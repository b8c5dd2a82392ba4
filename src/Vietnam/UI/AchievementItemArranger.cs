using UnityEngine;
using System;
using System.Collections.Generic;

namespace Vietnam.UI
{
    [Serializable]
    public struct ArrangementRow
    {
        public int NumItems;         //How many items in this row
        public Transform EdgeElement1, EdgeElement2;   //2 elements: we calculate spacing from these
        public bool NoCenter;       //Start from the first edge instead of centering the items

        public void ArrangeItems( List<IArrangeable> Items )
        {
            Vector3 Diff = EdgeElement2.position - EdgeElement1.position;
            // A row of one item has no spacing, and the item sits at the centre.
            Vector3 Stepper = NumItems > 1 ? Diff/(NumItems-1) : Vector3.zero;
            Vector3 Center = EdgeElement1.position + Diff/2.0f;
            // NoCenter lays items out from the first edge using the full row spacing; otherwise a
            // partial row is centred. With 5 slots and 3 items, the row starts one step in from
            // the first edge.
            Vector3 Starter = NoCenter ? (Center - (Stepper/2.0f)*(NumItems-1)) : (Center - (Stepper/2.0f)*(Items.Count - 1));

            for( int i=0; i<Items.Count; i++ )
            {
                Items[i].go.transform.position = Starter + (Stepper*i);
            }
        }
    }

    public class AchievementItemArranger : MonoBehaviour
    {
        //Medals! Badges!
        public MonoBehaviour[] Items;
        public ArrangementRow[] Rows;
        
        protected virtual List<IArrangeable> GetArrangeItems()
        {
            List<IArrangeable> ItemList = new List<IArrangeable>();

            for (int i = 0; i < Items.Length; i++)
            {
                IArrangeable achievementItem = Items[i] as IArrangeable;

                if (achievementItem != null)
                {
                    // Start is called directly because the items' own Start may not have run yet;
                    // the item has to guard against running twice.
                    achievementItem.Start();                //Start them manually cos the list won't be built at start time
                    if (achievementItem.IsActive == true)
                        ItemList.Add(achievementItem);
                }
            }

            // Reversed so the last listed item is placed first.
            ItemList.Reverse();

            return ItemList;
        }

        // Use this for initialization
        public void Start()
        {
            List<IArrangeable> ItemList = GetArrangeItems();

            int CurrentItemIndex = 0;
            int CurrentRow = 0;

            while( CurrentItemIndex < ItemList.Count && CurrentRow < Rows.Length )
            {
                ArrangementRow row = Rows[CurrentRow];
                // The final row may be only partly filled.
                int NumInRow = Mathf.Min( row.NumItems, ItemList.Count - CurrentItemIndex );
                List<IArrangeable> Subset = ItemList.GetRange( CurrentItemIndex, NumInRow );

                row.ArrangeItems( Subset );

                CurrentRow ++;
                CurrentItemIndex += NumInRow;
            }

            // Any items left over once the rows run out stay where they were.
            if( CurrentRow >= Rows.Length && CurrentItemIndex < ItemList.Count )
                Debug.LogWarning("Couldn't fit all items");
        }
    }
}
