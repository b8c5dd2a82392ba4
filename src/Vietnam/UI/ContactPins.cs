/*
 * UpdateInfo reads one map tile's contact events to show and size the NVA and VC markers, and
 * shows the tunnel marker, while the CIAToken base places the pins on the table.
 */
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.Units;

namespace Vietnam.UI
{
	public class ContactPins : CIAToken
	{
		//
		// Methods
		//
		public virtual void UpdateInfo(MapTile Tile)
		{
			if (ContactNVA != null)
			{
				int NVAContacts = Tile.HasContactEvent(IntelligenceEventType.NVAArmour) + Tile.HasContactEvent(IntelligenceEventType.NVAUnit);
				ContactNVA.SetActive(NVAContacts > 0);
				
				// Size grows linearly with contact count between MinEvents and MaxEvents: 3
				// contacts give (3-1)/4 = 0.5, so scale is 0.4 + 0.5 × 0.25 = 0.525, and 5 or more
				// give 0.65.
				float ScaleNVA = Mathf.Lerp(MinScale, MaxScale, (float)(Mathf.Clamp(NVAContacts, MinEvents, MaxEvents) - MinEvents) / (MaxEvents - MinEvents));
				ContactNVA.transform.localScale = Vector3.one * ScaleNVA;
			}
			
			if (ContactVC != null)
			{
				int VCContacts = Tile.HasContactEvent(IntelligenceEventType.VCRPGUnit) + Tile.HasContactEvent(IntelligenceEventType.VCUnit);
				ContactVC.SetActive(VCContacts > 0);
				
				float ScaleVC = Mathf.Lerp(MinScale, MaxScale, (float)(Mathf.Clamp(VCContacts, MinEvents, MaxEvents) - MinEvents) / (MaxEvents - MinEvents));
				ContactVC.transform.localScale = Vector3.one * ScaleVC;
			}
			
			if (TunnelPoint != null)
			{
				var CanShowTunnel = false;
				if (GameController.InstanceExists && AI.AIController.InstanceExists)
				{
					GameController GC = GameController.Instance;
					AI.AIController AIC = AI.AIController.Instance;
					
					// The tunnel marker appears only once the game has ended and the AI reports a
					// tunnel on this tile.
					if (GC.State == GameState.EndGame && AIC.TileHasTunnel(Tile))
					{
						CanShowTunnel = true;
					}
				}
				TunnelPoint.SetActive(CanShowTunnel);
			}
		}
		
		//
		// Fields
		//
		public GameObject ContactNVA = null;
		public GameObject ContactVC = null;

		public GameObject TunnelPoint = null;
		
		public float MinScale = 0.4f;
		public float MaxScale = 0.65f;

		private int MinEvents = 1;
		private int MaxEvents = 5;
	}
}
