/*
 * Small input payloads: the two touches of a pinch, and a wheel zoom amount.
 */
namespace Vietnam.GameSystems
{
	public struct PinchInfo
	{
		public TouchInfo Touch1;
		public TouchInfo Touch2;
	}

	public struct WheelInfo
	{
		public float ZoomAmount;
	}
}
