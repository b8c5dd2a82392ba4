/*
 * Catmull-Rom spline interpolation. It returns Start at Elapsed 0 and End at Elapsed 1, while
 * Previous and Next shape the curve between them.
 */
using UnityEngine;

namespace Vietnam
{
	public static class MathHelpers {

		public static Vector3 CatmullRom(Vector3 Previous, Vector3 Start, Vector3 End, Vector3 Next, float Elapsed)
		{
			float sq = Elapsed * Elapsed;
			float cu = sq * Elapsed;

			return 	Previous * (-0.5f*cu +        sq - 0.5f*Elapsed) +
					Start * ( 1.5f*cu - 2.5f*sq +              1.0f) +
					End * (-1.5f*cu + 2f*sq + 0.5f*Elapsed) +
					Next * ( 0.5f*cu - 0.5f*sq);
		}
	}
}
