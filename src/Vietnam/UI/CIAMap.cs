/*
 * Drives the CIA table view. Show swaps the main camera for a table camera and renders the game
 * map offscreen into a texture on the table. It then fills the stat labels, hearts-and-minds
 * graph, flags, intel pins and weather stamps from GameController, and Hide reverses the camera
 * swap and releases the pins. The toggle buttons and the hex switch only change which layers the
 * two cameras draw, through UpdateCamCullmask. WorldPointToCIAMap and CIAMapToWorldPoint convert
 * between the world and the table surface through the offscreen camera and MapObject, and OnInput
 * uses the latter to turn a tap on the map into a world tap.
 */
using System;
using System.Collections.Generic;
using Gamelogic.Grids;
using UnityEngine;
using Vietnam;
using Vietnam.Terrain;
using Vietnam.Units;
using Vietnam.GameSystems;
using Vietnam.AI;
using Vietnam.Audio;

namespace Vietnam.UI
{
	public class CIAMap : MonoBehaviour
	{
		public UIStateToggleBtn AlliesButton = null;
		public UIStateToggleBtn ContactsButtonVC = null;
		public UIStateToggleBtn ContactsButtonNVA = null;
		public UIStateToggleBtn EnemiesButton = null;
		
		public LayerMask CIAMapCamLayers;
		public LayerMask AlliesMapCamLayers;
		public LayerMask ContactsMapCamLayersVC;
		public LayerMask ContactsMapCamLayersNVA;
		public LayerMask EnemiesMapCamLayers;
		public LayerMask VillageNameCamLayers;
		public LayerMask OffscreenCamLayers;
		public LayerMask HexMapCamLayers;
		
		public LineRenderer HeartsAndMindsLine = null;
		public Transform HeartsAndMindsGraphBounds = null;
		public int HeartsAndMindsGraphSteps = 21;
		public int HeartsAndMindsGraphMin = 40;
		public int HeartsAndMindsGraphMax = 60;
		
		public SpriteText VCUnits = null;
		public SpriteText NVAUnits = null;
		public SpriteText NVABases = null;
		public SpriteText NVABaseCost = null;
		public SpriteText USKills = null;
		public SpriteText VCKills = null;
		public SpriteText NVAKills = null;
		public SpriteText TurnNumber = null;
		public SpriteText HMScore = null;
		public SpriteText GameMode = null;
		public SpriteText NegativePPWarning = null;

		public GameObject USFlag = null;
		public GameObject SVFlag = null;
		public GameObject VCFlag = null;
		public GameObject NVAFlag = null;

		public Camera CIATableCam = null;
		public Camera CIAOffscreenCam = null;
		public Material MapRenderMaterial = null;
		
		public Transform MapObject = null;
		public BoxCollider MapCollider = null;
		
		public int OffscreenMapHeight = 768;
		public int OffscreenMapWidth = 1024;
		public RenderTextureFormat OffscreenMapFormat = RenderTextureFormat.ARGB32;

		public GameObject SunStampPrefab;
		public GameObject CloudStampPrefab;
		public GameObject RainStampPrefab;
		public Transform[] StampRoots;

		public float RandomStampRotation = 10f;
		public float RandomStampPositionOffset = 0.05f;
		
		/// <summary>
		/// Read by both cameras: true adds village names to the table camera and hex layers to the
		/// offscreen camera; starts true.
		/// </summary>
		private bool ShowingHexes = true;
		
		/// <summary>
		/// Weather stamps spawned by the last Show; the next Show destroys and replaces them.
		/// </summary>
		private List<GameObject> VisibleStamps = null;

		/// <summary>
		/// Pin handles returned by GameUI.ShowIntelPins, kept so Hide can pass each one back to
		/// HideIntelPins and then clear the list.
		/// </summary>
		private List<IntelPins> IntelPins = null;
		private RenderTexture OffscreeenMapRT = null;

		public void Show()
		{
			gameObject.SetActive(true);
			
			if (CIATableCam != null)
			{
				CIATableCam.gameObject.SetActive(true);
				CIATableCam.transparencySortMode = TransparencySortMode.Orthographic;
			}
			if (CIAOffscreenCam != null)
			{
				CIAOffscreenCam.gameObject.SetActive(true);
				// Only the first Show allocates the texture; later calls reuse it, so changing the
				// size fields afterwards does not resize it.
				if (OffscreeenMapRT == null)
				{
					OffscreeenMapRT = new RenderTexture(OffscreenMapWidth, OffscreenMapHeight, 0, OffscreenMapFormat);
					CIAOffscreenCam.targetTexture = OffscreeenMapRT;
				}
				// Aspect follows the configured size, e.g. 1024 by 768 gives 1.333, so the map
				// keeps its proportions in the texture.
				CIAOffscreenCam.aspect = (float)OffscreenMapWidth / OffscreenMapHeight;
				
				OffscreeenMapRT.anisoLevel = 0;
				OffscreeenMapRT.hideFlags = HideFlags.DontSave;
				
				if (MapRenderMaterial != null)
				{
					MapRenderMaterial.mainTexture = OffscreeenMapRT;
				}
			}
			
			if (CameraController.InstanceExists)
			{
				// The main game camera stops rendering while the table is up; Hide turns it back
				// on.
				CameraController.Instance.CachedCamera.enabled = false;
			}
			if (MapManager.InstanceExists)
			{
				MapManager.Instance.SwapToCIAMap(true);
			}
			
			UpdateCamCullmask();
			
			//Update units
			//Update map widget
			//Update clouds
			if (GameController.InstanceExists)
			{
				GameController GC = GameController.Instance;
				
				// A unit counts in at most one bucket: the base type is checked before the
				// sub-faction, so an NVA base counts as a base, not as an NVA unit.
				int NVAUnitCount = 0, NVABaseCount = 0, VCUnitCount = 0;
				for (int i = 0; i < GC.EnemyUnits.Count; i++)
				{
					EnemyUnit ThisUnit = GC.EnemyUnits[i];
					if (ThisUnit is NVABase)
					{
						NVABaseCount++;
					}
					else if (ThisUnit.SubFaction == SubFaction.NVA)
					{
						NVAUnitCount++;
					}
					else if (ThisUnit.SubFaction == SubFaction.Vietcong)
					{
						VCUnitCount++;
					}
				}

				if (USKills != null)
					USKills.Text = GC.USCasualties.ToString();
				
				if (VCKills != null)
					VCKills.Text = GC.VietcongKills.ToString();

				if (NVAKills != null)
					NVAKills.Text = GC.NVAKills.ToString();
				
				if (VCUnits != null)
					VCUnits.Text = VCUnitCount.ToString();

				if (NVAUnits != null)
					NVAUnits.Text = NVAUnitCount.ToString();

				if (NVABases != null)
					NVABases.Text = NVABaseCount.ToString();
				
				if (NVABaseCost != null)
				{
					// The cost line shows only when at least one base exists; the figure is
					// per-base cost times base count, e.g. cost 5 with 2 bases shows 10.
					NVABaseCost.gameObject.SetActive(NVABaseCount > 0);
					if (NVABaseCount > 0)
					{
						NVABaseCost.Text = String.Format("(\u00ad \u00a0 {0} per turn)", GC.NVABaseCost * NVABaseCount);
					}
				}
				
				if (TurnNumber != null)
				{
					// At end game the label drops the game length; otherwise it reads current turn
					// and total turns, e.g. 12 (20).
					if (GC.State == GameState.EndGame)
					{
						TurnNumber.Text = String.Format("END ({0})", GC.TurnNumber);
					}
					else
					{
						TurnNumber.Text = String.Format("{0} ({1})", GC.TurnNumber, GC.GameDuration);
					}
				}
				
				if (GameMode != null)
				{
					switch (GC.GameMode)
					{
						case GameSettings.GameMode.Custom:
							// Custom games show the difficulty score computed from their settings;
							// the named modes show only their name.
							GameMode.Text = String.Format("Custom ({0})", GameController.ScoreDifficulty(GC.GameSettings));
							break;
						case GameSettings.GameMode.Normal:
							GameMode.Text = "Normal";
							break;
						case GameSettings.GameMode.Veteran:
							GameMode.Text = "Veteran";
							break;
						case GameSettings.GameMode.Elite:
							GameMode.Text = "Elite";
							break;
					}
				}
				
				if (NegativePPWarning != null)
				{
					if (GC.NegativePPTurns > 0)
					{
						NegativePPWarning.gameObject.SetActive(true);
						// Chooses the wording by count: 1 gives "turn", 2 or more gives "turns".
						if (GC.NegativePPTurns > 1)
						{
							NegativePPWarning.Text = String.Format("{0} turns of negative \u00a0", GC.NegativePPTurns);
						} else
						{
							NegativePPWarning.Text = String.Format("{0} turn of negative \u00a0", GC.NegativePPTurns);
						}
					}
					else
					{
						NegativePPWarning.gameObject.SetActive(false);
					}
				}

				if (HeartsAndMindsLine != null)
				{
					int TurnNumber = GC.TurnNumber;

					// The graph shows at most HeartsAndMindsGraphSteps points: history for the
					// earlier turns plus the current value as the last vertex. At turn 30 with 21
					// steps, First is 10, the loop writes vertices 0 to 19 and the current value
					// vertex 20.
					int First = Mathf.Max(0, TurnNumber+1-HeartsAndMindsGraphSteps);
					int Count = Mathf.Min(TurnNumber+1, HeartsAndMindsGraphSteps);

					HeartsAndMindsLine.SetVertexCount(Count);
					
					// Only indices below the current turn are read from the history list, and the
					// live score fills the last vertex; at turn 0 Count is 1, the loop is skipped
					// and only that vertex is written.
					for (int i = First; i < TurnNumber; i++)
					{
						HeartsAndMindsLine.SetPosition(i-First, GetCIAMapLinePoint(GC.HistoricalHeartsAndMinds[i], i - First));
					}
					
					HeartsAndMindsLine.SetPosition(Count - 1, GetCIAMapLinePoint(GC.HeartsAndMinds, Count-1));
				}
				
				if (HMScore != null)
					HMScore.Text = String.Format("{0:0}", Mathf.FloorToInt(GC.HeartsAndMinds));

				// The four flags split the score into bands that do not overlap (60 and up, 50 to
				// below 60, 40 to below 50, below 40), so exactly one flag shows for any score.
				if (USFlag != null)
					USFlag.SetActive(GC.HeartsAndMinds >= 60f);
				if (SVFlag != null)
					SVFlag.SetActive(GC.HeartsAndMinds >= 50f && GC.HeartsAndMinds < 60f);
				if (VCFlag != null)
					VCFlag.SetActive(GC.HeartsAndMinds >= 40f && GC.HeartsAndMinds < 50f);
				if (NVAFlag != null)
					NVAFlag.SetActive(GC.HeartsAndMinds < 40f);
				
				if (GameUI.InstanceExists)
				{
					GameUI GUI = GameUI.Instance;
					
					// Each Show adds one pin set per intel event, and they stay until Hide
					// releases them.
					for (int i = 0; i < GC.IntelEvents.Count; i++)
					{
						IntelEvent Event = GC.IntelEvents[i];
						IntelPins.Add(GUI.ShowIntelPins(Event.EventType, Event.Position));
					}
				}
				
				if (RainController.InstanceExists)
				{
					RainController RC = RainController.Instance;

					// The first Show sizes the list to the number of roots; later calls destroy
					// the previous stamps first so forecasts do not pile up.
					if (VisibleStamps == null)
					{
						VisibleStamps = new List<GameObject>(StampRoots.Length);
					}
					else
					{
						foreach (GameObject Stamp in VisibleStamps)
						{
							Destroy(Stamp);
						}
						VisibleStamps.Clear();
					}

					// Stamps forecast the turns after the current one, one per root, and stop at
					// the last turn: at turn 18 of 20 with 5 roots, only turns 19 and 20 get
					// stamps.
					int turnIdx = GC.TurnNumber+1;
					for (int i = 0; i < StampRoots.Length && turnIdx <= GC.GameDuration; i++, turnIdx++)
					{
						GameObject CreatedPrefab;

						// Any weather type not listed gets the sun stamp, since default shares the
						// Clear case.
						switch (RC.GetWeatherForTurn(turnIdx))
						{
							case WeatherType.Clear:
							default:
								CreatedPrefab = GameObject.Instantiate(SunStampPrefab);
								break;
							case WeatherType.Raining:
								CreatedPrefab = GameObject.Instantiate(RainStampPrefab);
								break;
							case WeatherType.Cloudy:
								CreatedPrefab = GameObject.Instantiate(CloudStampPrefab);
								break;
						}

						CreatedPrefab.transform.position = StampRoots[i].position;
						// The jitter is flattened to the horizontal plane, so a stamp moves at
						// most RandomStampPositionOffset sideways and keeps its root's height; it
						// then turns up to RandomStampRotation degrees either way about world up.
						Vector3 Offset = UnityEngine.Random.insideUnitSphere;
						Offset *= RandomStampPositionOffset;
						Offset.y = 0f;
						CreatedPrefab.transform.Translate(Offset, Space.World);
						CreatedPrefab.transform.Rotate(Vector3.up, UnityEngine.Random.Range(-RandomStampRotation, RandomStampRotation), Space.World);

						VisibleStamps.Add(CreatedPrefab);
					}
				}
			}
		}
		
		/// <summary>
		/// Sets each toggle button to 1 for on or 0 for off from the flags, then recomputes both
		/// culling masks from the button states.
		/// </summary>
		public void ShowPages(Boolean ContactsVC, Boolean ContactsNVA, Boolean Allies, Boolean Enemies)
		{
			if (AlliesButton != null)
				AlliesButton.SetToggleState(Allies ? 1 : 0);
				
			if (ContactsButtonVC != null)
				ContactsButtonVC.SetToggleState(ContactsVC ? 1 : 0);
				
			if (ContactsButtonNVA != null)
				ContactsButtonNVA.SetToggleState(ContactsNVA ? 1 : 0);

			if (EnemiesButton != null)
				EnemiesButton.SetToggleState(Enemies ? 1 : 0);
			
			UpdateCamCullmask();
		}

		/// <summary>
		/// Flips the hex overlay on both cameras at once.
		/// </summary>
		public void ToggleShowHex()
		{
			ShowingHexes = !ShowingHexes;
			
			UpdateCamCullmask();
		}
		
		/// <summary>
		/// Reverses Show: it re-enables the main camera, disables both table cameras, swaps the map
		/// back and releases the intel pins. Awake calls it, so IntelPins must exist before then.
		/// </summary>
		public void Hide()
		{
			if (CameraController.InstanceExists)
			{
				CameraController.Instance.CachedCamera.enabled = true;
			}
			if (CIATableCam != null)
			{
				CIATableCam.gameObject.SetActive(false);
			}
			if (CIAOffscreenCam != null)
			{
				CIAOffscreenCam.gameObject.SetActive(false);
			}
			if (MapManager.InstanceExists)
			{
				MapManager.Instance.SwapToCIAMap(false);
			}
			gameObject.SetActive(false);
			
			if (GameUI.InstanceExists)
			{
				GameUI GUI = GameUI.Instance;
				
				for (int i = 0; i < IntelPins.Count; i++)
				{
					IntelPins ThisPins = IntelPins[i];
					GUI.HideIntelPins(ThisPins);
				}
				IntelPins.Clear();
			}
		}
		
		/// <summary>
		/// Projects the world point through the offscreen camera to viewport coordinates (0 to 1)
		/// and shifts them to -0.5 to 0.5 in MapObject's local space, so the map object acts as a
		/// unit square centred on its origin. The viewport centre lands on MapObject's position and
		/// depth is dropped. Returns Vector3.zero if the offscreen camera or MapObject is unset.
		/// </summary>
		public Vector3 WorldPointToCIAMap(Vector3 WorldPoint)
		{
			if (CIAOffscreenCam != null && MapObject != null)
			{
				Vector3 ViewportPoint = CIAOffscreenCam.WorldToViewportPoint(WorldPoint);
				Vector3 Local = new Vector3(ViewportPoint.x-0.5f, ViewportPoint.y-0.5f, 0f);
				return MapObject.TransformPoint(Local);
			}
			return Vector3.zero;
		}
		
		/// <summary>
		/// Looks up the hex's world position in the map and projects it like any world point;
		/// returns Vector3.zero without a MapManager.
		/// </summary>
		public Vector3 MapPointToCIAMap(PointyHexPoint HexPoint)
		{
			if (MapManager.InstanceExists)
			{
				Vector3 WorldPoint = MapManager.Instance.Map[HexPoint];
				return WorldPointToCIAMap(WorldPoint);
			}
			return Vector3.zero;
		}
		
		/// <summary>
		/// Inverse of WorldPointToCIAMap: it turns a table point into the offscreen camera's
		/// viewport, casts a ray from there and intersects it with the game's floor plane. Returns
		/// Vector3.zero when a dependency is missing or the ray misses the plane.
		/// </summary>
		public Vector3 CIAMapToWorldPoint(Vector3 CIAWorldPoint)
		{
			if (MapManager.InstanceExists &&
				GameController.InstanceExists &&
				CIAOffscreenCam != null &&
				MapObject != null)
			{
				Vector3 Local = MapObject.InverseTransformPoint(CIAWorldPoint);
				Vector3 Viewport = new Vector3(Local.x+0.5f, Local.y+0.5f, CIAOffscreenCam.nearClipPlane);
				Ray ViewRay = CIAOffscreenCam.ViewportPointToRay(Viewport);
				
				float TileHitDistance = 0f;
				
				if (GameController.Instance.FloorPlane.Raycast(ViewRay, out TileHitDistance))
				{
					return ViewRay.GetPoint(TileHitDistance);
				}
			}
			return Vector3.zero;
		}
		
		/// <summary>
		/// x is the turn index over Steps-1, and y is the score clamped to Min..Max as a fraction.
		/// With 21 steps, index 10 and score 55 against 40..60 give x 0.5 and y 0.75. Both are then
		/// scaled by the bounds transform's local position, which marks the graph's far corner.
		/// </summary>
		private Vector3 GetCIAMapLinePoint(float HeartsAndMindsScore, int TurnIndex)
		{
			float x = (float)TurnIndex / (HeartsAndMindsGraphSteps - 1f);
			
			float Range = HeartsAndMindsGraphMax - HeartsAndMindsGraphMin;
			float y = (Mathf.Clamp(HeartsAndMindsScore - HeartsAndMindsGraphMin, 0f, Range)) / Range;
			
			return new Vector3(x*HeartsAndMindsGraphBounds.localPosition.x, y*HeartsAndMindsGraphBounds.localPosition.y, 0);
		}

		/// <summary>
		/// Handler for InputController.OnPress, added in Start. A press is dropped if it hit a UI
		/// control, the map is inactive, the tutorial is intercepting taps, or a mouse button other
		/// than the first was used.
		/// </summary>
		private void OnInput(PointerActionInfo Pointer)
		{
			if (UIManager.instance != null &&
				UIManager.instance.DidAnyPointerHitUI())
			{
				return;
			}

			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			
			if (GameController.InstanceExists &&
				GameController.Instance.TutorialTapIntercept)
			{
				return;
			}
			
			MouseInfo Mouse = Pointer as MouseInfo;
			if (Mouse != null && Mouse.MouseButtonID != 0)
			{
				//Allow things like tilting the device by tapping the map with a different button
				return;
			}
			
			Ray CIARay = CIATableCam.ScreenPointToRay(Pointer.CurrentPosition);
			RaycastHit Hit = new RaycastHit();

			// Only the map's own collider is tested, so presses off the map surface do nothing.
			if (MapCollider.Raycast(CIARay, out Hit, float.MaxValue))
			{
				//Find corresponding point in world map
				Vector3 WorldPoint = CIAMapToWorldPoint(Hit.point);

				GameUI.Instance.DoCIAMapTap(WorldPoint);
			}
		}

		private void OnStateToggle()
		{
			SoundBank.PlaySound("UIClick", Vector3.zero);
			UpdateCamCullmask();
		}

		private void MenuButton()
		{
			SoundBank.PlaySound("UIClick", Vector3.zero);
			if (GameUI.Instance.PauseMenu != null)
			{
				GameUI.Instance.PauseMenu.Show();
			}
		}
		
		/// <summary>
		/// Builds each camera's mask by OR-ing optional layers onto a base set. The table camera
		/// adds the layers of each toggle button in state 1, plus village names when hexes show;
		/// the offscreen camera adds hex layers when hexes show.
		/// </summary>
		private void UpdateCamCullmask()
		{
			int CurMask = CIAMapCamLayers.value;
			
			if (AlliesButton != null && AlliesButton.StateNum == 1)
			{
				CurMask |= AlliesMapCamLayers;
			}
			if (ContactsButtonVC != null && ContactsButtonVC.StateNum == 1)
			{
				CurMask |= ContactsMapCamLayersVC;
			}
			if (ContactsButtonNVA != null && ContactsButtonNVA.StateNum == 1)
			{
				CurMask |= ContactsMapCamLayersNVA;
			}
			if (EnemiesButton != null && EnemiesButton.StateNum == 1)
			{
				CurMask |= EnemiesMapCamLayers;
			}
			if (ShowingHexes)
			{
				CurMask |= VillageNameCamLayers;
			}
			
			CIATableCam.cullingMask = CurMask;
			
			//Same thing for offscreen texture
			CurMask = OffscreenCamLayers;
			if (ShowingHexes)
			{
				CurMask |= HexMapCamLayers;
			}
			CIAOffscreenCam.cullingMask = CurMask;
		}
		
		/// <summary>
		/// Adds hover text for each assigned toggle button; does nothing without a
		/// TooltipController.
		/// </summary>
		private void PrepareTooltips()
		{
			if (TooltipController.InstanceExists)
			{
				TooltipController TC = TooltipController.Instance;
				
				if (AlliesButton != null)
				{
					TC.RegisterTooltip(AlliesButton, "Toggle allied units on map");
				}
				if (ContactsButtonVC != null)
				{
					TC.RegisterTooltip(ContactsButtonVC, "Toggle historical VC contacts on map");
				}
				if (ContactsButtonNVA != null)
				{
					TC.RegisterTooltip(ContactsButtonNVA, "Toggle historical NVA contacts on map");
				}
				if (EnemiesButton != null)
				{
					TC.RegisterTooltip(EnemiesButton, "Toggle active enemy units and last-known positions");
				}
			}
		}

		private void Awake()
		{
			IntelPins = new List<IntelPins>();
			
			// The view starts hidden, with its cameras off, until Show is called.
			Hide();
			
			//Initialising to state 1 cos for some reason initialising to 0 doesnt set the internal var at the right time and does an OnstateToggle evenm ore times
			if (AlliesButton != null)
				AlliesButton.SetState(1);
		}

		private void Start()
		{
			// Without an InputController, taps on the map are never handled and an error is logged
			// instead.
			if (InputController.InstanceExists)
			{
				InputController.Instance.OnPress += OnInput;
			}
			else
			{
				Debug.LogError("No input manager to register game controller events");
			}

			PrepareTooltips();
		}
	}
}
