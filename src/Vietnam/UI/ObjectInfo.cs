using Vietnam.Terrain;
using Vietnam.Units;

namespace Vietnam.UI
{

    /// <summary>
    /// Updates information displayed on top of a map object in the game, most notably the MHQ, and the logistic depot.
    /// </summary>
    public class ObjectInfo : CIAToken
    {

        public UIPortrait Portrait;


        /// <summary>
        /// Called when the information about the object changes.
        /// </summary>
        /// <param name="Object">Map object to use information from.</param>
        public virtual void UpdateInfo(TileObject Object)
        {

            // Portraits show only in CIA map mode, and only when a GameUI instance exists.
            bool VisiblityCheck = Singleton<GameUI>.InstanceExists && Singleton<GameUI>.Instance.CIAMapMode;
            if (Portrait != null)
            {

                // non player units not visible
                bool ShowPortrait = VisiblityCheck && Object.Visible;
                Unit Unit = Object as Unit;

                if (Unit != null)
                {
                    // For units, an inactive unit also hides the portrait, on top of the map mode
                    // and visibility check.
                    ShowPortrait &= Unit.Active;
                }

                if (ShowPortrait)
                {
                    Portrait.ShowForTileObject(Object);
                }
                else
                {
                    Portrait.Hide();
                }

            }

            // update floating objects
            foreach (var i in ContainedFloatingPopups)
            {
                // Every contained popup is cast to UnitInfo and gets the same object. A popup of
                // another type yields null here.
                UnitInfo Obj = i as UnitInfo;
                Obj.UpdateInfo(Object);
            }

        }

    }

}
