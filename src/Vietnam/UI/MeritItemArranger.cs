namespace Vietnam.UI
{

    using System.Collections.Generic;
    using UnityEngine;


    /// <summary>
    /// Instell top-down vertical ordering of information gathered from underlying achievements pan.
    /// </summary>
    public class MeritItemArranger : AchievementItemArranger
    {

        public MonoBehaviour AirAssault;

        #region AchievementItemArranger Members

        /// <summary>
        /// The air assault item goes at the top of the list, but only when fewer than three items
        /// came from the base list and it reports itself active.
        /// </summary>
        protected override List<IArrangeable> GetArrangeItems()
        {
            List<IArrangeable> Res = base.GetArrangeItems();

            IArrangeable ArrangeAirAssault = AirAssault as IArrangeable;
            if (ArrangeAirAssault != null)
            {
                // only add if we need an extra item
                ArrangeAirAssault.Start();

                // there is space, and it is active - add
                if (Res.Count < 3 && ArrangeAirAssault.IsActive)
                {
                    Res.Insert(0, ArrangeAirAssault);
                }
            }

            return Res;
        }

        #endregion
    }

}
