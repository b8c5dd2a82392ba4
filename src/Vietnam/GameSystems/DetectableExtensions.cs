/*
 * Decides whether an IDetectable should be shown or hidden by scanning the GameController's
 * detectors for one that is active, able to detect it, not a dying USAUnit, and within its
 * detection range. CheckDetected reveals the object through OnDetect when such a detector exists,
 * and otherwise hides it. ConfirmDetection only re-checks an object that is already visible, and
 * hides it if no detector qualifies. Both log an error and do nothing when no GameController
 * instance exists. Objects marked PermanentlyDetected or DetectedForTurn are never hidden by
 * either method.
 */
using UnityEngine;
using System.Collections.Generic;
using Vietnam.Units;
using Vietnam.GameSystems;

namespace Vietnam.GameSystems
{
	/// <summary>
	/// The IDetectable extension class for detection utilities
	/// </summary>
	public static class DetectableExtensions 
	{
		/// <summary>
		/// Checks for detection of a Detectable
		/// </summary>
		/// <param name="Detectable">Detectable object that is currently visible</param>
		public static void CheckDetected(this IDetectable Detectable)
		{
			if (!Singleton<GameController>.InstanceExists)
			{
				Debug.LogError("Can't check for detection without game controller");
				return;
			}
			IEnumerable<IDetector> Detectors = Singleton<GameController>.Instance.Detectors;
			foreach (IDetector Detector in Detectors)
			{
				// Null for detectors that are not USAUnits, so the dying check below only skips
				// USA units.
				USAUnit USAUnitDectector = Detector as USAUnit;

				if (Detector.Active == false)
				{
					continue;
				}
				if (Detector.CanDetectEnemy(Detectable) != true)
				{
					continue;
				}
				if (USAUnitDectector != null && USAUnitDectector.State == UnitState.Dying) continue;

				int DetectionRange = Detector.GetDetectionRange(Detectable);
				// A distance equal to the range still counts as in range; only a strictly larger
				// distance skips the detector.
				if ((Detectable.ContainingTile.Position - Detector.ContainingTile.Position).Magnitude() > DetectionRange)
				{
					continue;
				}
				if (!Detectable.Visible)
				{
					Detectable.OnDetect(false);
				}
				// The first qualifying detector ends the scan, so the hide step below runs only
				// when none qualified.
				return;
			}
			if (Detectable.Visible && !Detectable.PermanentlyDetected && !Detectable.DetectedForTurn)
			{
				Detectable.OnVanish();
			}
		}

		/// <summary>
		/// Confirms detection of a Detectable
		/// </summary>
		/// <param name="Detectable">Detectable object that is currently visible</param>
		public static void ConfirmDetection(this IDetectable Detectable)
		{
			if (!Singleton<GameController>.InstanceExists)
			{
				Debug.LogError("Can't check for detection without game controller");
				return;
			}

			if(Detectable.Visible && !Detectable.PermanentlyDetected && !Detectable.DetectedForTurn)
			{
				IEnumerable<IDetector> Detectors = Singleton<GameController>.Instance.Detectors;
				foreach (IDetector Detector in Detectors)
				{
					USAUnit USAUnitDectector = Detector as USAUnit;

					if (Detector.Active == false)
					{
						continue;
					}
					if (Detector.CanDetectEnemy(Detectable) != true)
					{
						continue;
					}
					if(USAUnitDectector != null && USAUnitDectector.State == UnitState.Dying) continue;

					int DetectionRange = Detector.GetDetectionRange(Detectable);
					if ((Detectable.ContainingTile.Position - Detector.ContainingTile.Position).Magnitude() > DetectionRange)
					{
						continue;
					}				
					return;
				}
				Detectable.OnVanish();
			}
		}
	}
}
