/*
 * Describes an object that can spot detectables. The detection check and the range both take the
 * target, so they can differ from one target to another.
 */
using UnityEngine;
using Vietnam.Terrain;

namespace Vietnam.GameSystems
{
	public interface IDetector
	{
		MapTile ContainingTile { get; }
		bool Active { get; }
		bool HasDetection { get; }
		bool CanDetectEnemy(IDetectable Detectable);
		int GetDetectionRange(IDetectable Detectable);
	}

}
