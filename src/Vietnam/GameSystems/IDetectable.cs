/*
 * Describes a map object that detectors can reveal: its tile, its visibility and detection status,
 * and callbacks for when it is detected or vanishes.
 */
using UnityEngine;
using Vietnam.Terrain;
using Vietnam.Units;

namespace Vietnam.GameSystems
{
	public interface IDetectable
	{
		MapTile ContainingTile { get; }
		bool Visible { get; }
		bool PermanentlyDetected { get; }
		bool DetectedForTurn { get; }
		TileObjectClass ObjectClass { get; }
		void OnVanish();
		void OnDetect(bool IntelDetection);
	}

}
