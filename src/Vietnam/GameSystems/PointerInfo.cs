/*
 * Data holders for pointer input. PointerInfo keeps position and movement delta, PointerActionInfo
 * adds gesture state such as start, flick, drag and hold, and subclasses add mouse or touch
 * identifiers.
 */
using UnityEngine;

namespace Vietnam.GameSystems
{
	public class PointerInfo
	{
		public Vector2 CurrentPosition;
		public Vector2 PreviousPosition;
		public Vector2 Delta;
	}

	public class PointerActionInfo : PointerInfo
	{
		public Vector2 StartPosition;
		public Vector2 FlickVelocity;
		public float TotalMovement;
		public float StartTime;
		public bool IsDrag;
		public bool IsHold;
		public bool WasHold;
	}

	public class MouseInfo : PointerActionInfo
	{
		public int MouseButtonID;
		public bool IsDown;
	}

	public class TouchInfo : PointerActionInfo
	{
		public int TouchID;
	}
}
