using UnityEngine;


namespace Vietnam.UI
{

    /// <summary>
    /// Displays the type of an enemy IntelEvent marker over its hex.
    /// </summary>
    public class IntelPins : CIAToken
    {

        public GameObject IntelNVA;
        public GameObject IntelNVAArmour;
        public GameObject IntelVCRPG;
        public GameObject IntelVC;
        public GameObject IntelMine;



        /// <summary>
        /// Updates the internal information to the newest event.
        /// </summary>
        /// <param name="EventType">Type of the newest event.</param>
        /// <param name="Position">Position of the newest event.</param>
        public virtual void UpdateInfo(Terrain.IntelligenceEventType EventType, Gamelogic.Grids.PointyHexPoint Position)
        {

            // The marker is moved over the hex before its icon is chosen.
            Show(Position);

            // Every present icon is set on or off, so only the icon matching the newest event
            // stays visible and a previous event's icon never lingers. An event type with no icon
            // here shows the marker with none lit.
            if (IntelNVA != null)
            {
                IntelNVA.SetActive(EventType == Terrain.IntelligenceEventType.NVAUnit);
            }

            if (IntelNVAArmour != null)
            {
                IntelNVAArmour.SetActive(EventType == Terrain.IntelligenceEventType.NVAArmour);
            }

            if (IntelVCRPG != null)
            {
                IntelVCRPG.SetActive(EventType == Terrain.IntelligenceEventType.VCRPGUnit);
            }

            if (IntelVC != null)
            {
                IntelVC.SetActive(EventType == Terrain.IntelligenceEventType.VCUnit);
            }

            if (IntelMine != null)
            {
                IntelMine.SetActive(EventType == Terrain.IntelligenceEventType.VCMine);
            }

        }

    }

}
