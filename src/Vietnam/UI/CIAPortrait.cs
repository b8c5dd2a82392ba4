/*
 * Shows a tile object's CIA thumbnail over the full UV rectangle, or hides the portrait when the
 * object has none.
 */
using UnityEngine;
using Vietnam.Units;

namespace Vietnam.UI
{
	public class CIAPortrait : UIPortrait
	{
		protected override void SetPortrait(TileObject TileObject)
		{
			if (TileObject.CIAThumbnail != null)
			{
				Portrait.gameObject.SetActive(true);
				Portrait.GetComponent<Renderer>().material.mainTexture = TileObject.CIAThumbnail;
				Portrait.SetUVs(new Rect(0f, 0f, 1f, 1f));
			}
			else
			{
				Portrait.gameObject.SetActive(false);
			}
		}
	}
}
