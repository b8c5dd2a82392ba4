/*
 * Keeps a token on the CIA table map above a point in the world. Each Show overload sets either a
 * fixed world position or an object to follow. Update reprojects that position through GameUI's
 * CIAMap every frame and raises it by TableHeight. Child FloatingPopups are disabled in Awake so
 * Unity does not update them itself; the token calls their Update after moving and passes Show and
 * Hide on to them.
 */
using UnityEngine;
using Vietnam.Terrain;
using Vietnam.Units;
using Vietnam.GameSystems;
using Gamelogic.Grids;

namespace Vietnam.UI
{
	public class CIAToken : MonoBehaviour
	{
		public Vector3 WorldOffset;
		
		//
		// Properties
		//
		public TileObject AttachObject { get; private set; }
		public Vector3 WorldPosition { get; private set; }

		//
		// Methods
		//
		public virtual void Show(Vector3 WorldPosition)
		{
			gameObject.SetActive(true);
			AttachObject = null;
			// The token stores the position plus WorldOffset, while the popups below receive the
			// bare argument.
			this.WorldPosition = WorldPosition + WorldOffset;
			
			// Called at once so the token is placed before the next frame.
			Update();
			
			for (int i = 0; i < ContainedFloatingPopups.Length; i++)
			{
				ContainedFloatingPopups[i].Show(WorldPosition);
			}
		}

		public virtual void Show(PointyHexPoint MapPosition)
		{
			if (MapManager.InstanceExists)
			{
				Vector3 WorldPoint = MapManager.Instance.Map[MapPosition];
				Show(WorldPoint);
			}
		}
		
		public virtual void Show(TileObject AttachObject)
		{
			gameObject.SetActive(true);
			this.AttachObject = AttachObject;
			
			// Uses the object's UI attach point if set, else its transform; Update repeats this
			// each frame so the token follows the object.
			Transform Attach = (AttachObject.UIAttachPoint != null) ? AttachObject.UIAttachPoint : AttachObject.transform;
			WorldPosition = Attach.position + WorldOffset;
			
			Update();
			
			for (int i = 0; i < ContainedFloatingPopups.Length; i++)
			{
				ContainedFloatingPopups[i].Show(AttachObject);
			}
		}

		public virtual void Hide()
		{
			gameObject.SetActive(false);
			
			for (int i = 0; i < ContainedFloatingPopups.Length; i++)
			{
				ContainedFloatingPopups[i].Hide();
			}
		}

		protected virtual void Awake()
		{
			ContainedFloatingPopups = GetComponentsInChildren<FloatingPopup>();
			for (int i = 0; i < ContainedFloatingPopups.Length; i++)
			{
				ContainedFloatingPopups[i].enabled = false;
			}
		}

		protected virtual void Update()
		{
			if (!GameUI.InstanceExists ||
				!MapManager.InstanceExists ||
				GameUI.Instance.CIAMap == null)
			{
				return;
			}
			
			CIAMap CIAMap = GameUI.Instance.CIAMap;
			
			if (AttachObject != null)
			{
				Transform Attach = (AttachObject.UIAttachPoint != null) ? AttachObject.UIAttachPoint : AttachObject.transform;
				WorldPosition = Attach.position + WorldOffset;
			}
			Vector3 Pos = CIAMap.WorldPointToCIAMap(WorldPosition);
			
			// TableHeight lifts the token off the map surface, by 0.1 by default.
			Pos.y += TableHeight;
			transform.position = Pos;
			
			for (int i = 0; i < ContainedFloatingPopups.Length; i++)
			{
				ContainedFloatingPopups[i].Update();
			}
		}
		
		//
		// Fields
		//
		public float TableHeight = 0.1f;
		
		protected FloatingPopup[] ContainedFloatingPopups;
	}
}
