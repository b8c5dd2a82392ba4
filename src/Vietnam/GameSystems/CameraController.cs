/*
 * Drives the strategy camera as a target-plus-smoothing rig: input and calls only move the target
 * LookPosition and CameraPosition, and Update eases the real transform toward them with
 * SmoothDamp. The camera sits ZoomDist from the look point, along a direction that turns from the
 * starting angle at the furthest zoom to ZoomedCamAngle at the nearest. Pans go through PanCamera
 * or PanTo, which clamp the look point to LookBounds, a rectangle rebuilt from the map size and
 * the screen's ground footprint. Input arrives through InputController events, registered in Start
 * and removed in OnDestroy, plus per-frame edge, arrow-key and unit-tracking checks.
 */
using UnityEngine;
using Vietnam.Units;

namespace Vietnam.GameSystems
{
  public class CameraController : Singleton<CameraController>
  {
    /// <summary>
    /// The amount of pixels in from the edge of the screen which triggers a consistent pan
    /// </summary>
    public float ScreenPanThreshold = 40f;
    
    /// <summary>
    /// Pan speed, in wolrd units per second
    /// </summary>
    public float MouseEdgePanSpeed = 30f;
    /// <summary>
    /// Pan speed when the user is RMB dragging, in world units per second per 1000 screen pixels
    /// </summary>
    public float MouseRMBPanSpeed = 15f;
    /// <summary>
    /// Modifier for pan speed at high zoom (near)
    /// </summary>
    public float NearZoomPanSpeedModifier = 0.2f;
    /// <summary>
    /// Scalar applied additively to the mouse distance before applying a log10 function.
    /// </summary>
    public float ZoomLogFactor = 10f;
   
    /// <summary>
    /// Amount of time it takes for the camera to catch up to where it should be. 
    /// The higher this is, the more sluggish it is. Must be positive
    /// </summary>
    public float LookDampFactor;
    /// <summary>
    /// Smoothing time for the camera position, used the same way LookDampFactor is used for the
    /// look point.
    /// </summary>
    public float MovementDampFactor;
    public float CIAZoomThreshold = 20f;
    /// <summary>
    /// Clamp range for ZoomDist and the two ends of the zoom percentage that sets the angle and the
    /// pan speed, so FurthestZoom must be larger than NearestZoom.
    /// </summary>
    public float NearestZoom;
    public float FurthestZoom;
    public float MaxZoom;
    public float ZoomRecoverSpeed = 20f;
    
    /// <summary>
    /// Only its forward direction is read, in Start, to set the viewing angle at the nearest zoom.
    /// </summary>
    public Transform ZoomedCamAngle;
    
    /// <summary>
    /// Layers that are always rendered; HexLayer is ORed in while ShowingHexes is set.
    /// </summary>
    public LayerMask DefaultLayers;
    public LayerMask HexLayer;
    
    // The focus target of the camera, where the camera is looking at
    public Vector3 LookPosition { get; private set; }

    /// <summary>
    /// Smoothed look point that Update moves toward LookPosition each frame; the transform faces
    /// this point, not the target.
    /// </summary>
    public Vector3 CurrentLookPosition { get; private set; }
    
    // The actual position of the camera, used to derive the straight down position we project to
    public Vector3 CameraPosition { get; private set; }   

    /// <summary>
    /// Allowed area for the look point on the ground plane, where Rect x maps to world x and Rect y
    /// maps to world z.
    /// </summary>
    public Rect LookBounds { get; private set; }
    
    /// <summary>
    /// Distance to look position
    /// </summary>
    public float ZoomDist { get; private set; }

    public float FlickDecayFactor = 0.2f;
    /// <summary>
    /// Velocity state owned by SmoothDamp for the look point; CurrentCamVelocity plays the same
    /// role for the camera position.
    /// </summary>
    private Vector3 CurrentLookVelocity;       
    /// <summary>
    /// Orientation at the furthest zoom, taken from the starting transform; MaxZoomRotation is the
    /// orientation at the nearest zoom.
    /// </summary>
    private Quaternion MinZoomRotation;
    private Quaternion MaxZoomRotation;
    /// <summary>
    /// Momentum pan in world units per second, applied and decayed in Update and cleared by PanTo.
    /// </summary>
    private Vector3 FlickDirection;

    public Vietnam.Units.Unit TrackingUnit { get; private set; }

    private Vector3 CurrentCamVelocity;
    
    private float RawZoomDist { get; set; }
    
    /// <summary>
    /// While this is set, Update leaves the camera untouched, and only PanTo clears it.
    /// </summary>
    public bool CIAMapMode { get; private set; }
    public bool ShowingHexes { get; private set; }

    public Camera CachedCamera { get; private set; }
    
    /// <summary>
    /// Ignored while touches are active outside map mode, unless the tutorial panel is showing.
    /// Otherwise the target is flattened to y = 0 and clamped to LookBounds, the camera target is
    /// placed ZoomDist along the current angle, and any flick momentum is cancelled.
    /// </summary>
    public void PanTo(Vector3 Position)
    {
      if(!CIAMapMode && Singleton<InputController>.Instance.ActiveTouchCount > 0)
      {
        if(!Singleton<Vietnam.UI.GameUI>.InstanceExists || !Singleton<Vietnam.UI.GameUI>.Instance.TutorialPanel.Showing)
        {
          return;
        }
      }
      
      CIAMapMode = false;
      Vector3 newLookPos = Position;
      newLookPos.y = 0f;
      newLookPos.x = Mathf.Clamp(newLookPos.x, LookBounds.xMin, LookBounds.xMax);
      newLookPos.z = Mathf.Clamp(newLookPos.z, LookBounds.yMin, LookBounds.yMax);
      LookPosition = newLookPos;
      CameraPosition = LookPosition + GetToCamVector() * ZoomDist;
      FlickDirection = Vector3.zero;
    }
    
    /// <summary>
    /// Only records the unit and jumps to it once; Update does the continuous following.
    /// </summary>
    public void TrackUnit(Vietnam.Units.Unit UnitToTrack)
    {
      TrackingUnit = UnitToTrack;
      PanTo(TrackingUnit.transform.position);
    }
    
    public void StopTracking()
    {
      TrackingUnit = null;
    }
    
    /// <summary>
    /// Shifts the look target by a world delta and reclamps it, so a zero delta simply reapplies
    /// the current bounds and zoom.
    /// </summary>
    public void PanCamera(Vector3 PanDelta)
    {
      Vector3 newLookPos = LookPosition;
      newLookPos += PanDelta;
      newLookPos.x = Mathf.Clamp(newLookPos.x, LookBounds.xMin, LookBounds.xMax);
      newLookPos.z = Mathf.Clamp(newLookPos.z, LookBounds.yMin, LookBounds.yMax);
      LookPosition = newLookPos;
      CameraPosition = LookPosition + GetToCamVector() * ZoomDist;
    }
    
    public void ZoomCameraRelative(float ZoomDelta)
    {
      SetZoom(RawZoomDist + ZoomDelta);
    }
    
    /// <summary>
    /// The zoom is clamped first. The bounds are then rebuilt because the screen footprint changes
    /// with distance, and the zero pan reclamps the look point and moves the camera target to the
    /// new distance.
    /// </summary>
    public void SetZoom(float NewZoom)
    {
      ZoomDist = RawZoomDist = Mathf.Clamp(NewZoom, NearestZoom, FurthestZoom);
      RecalculateBoundingRect();
      PanCamera(Vector3.zero);
    }
    
    public Ray GetRayForPointer(PointerInfo pointer)
    {
      return CachedCamera.ScreenPointToRay(pointer.CurrentPosition);
    }
    
    public Vector3 GetScreenPos(Vector3 WorldPos)
    {
      return CachedCamera.WorldToScreenPoint(WorldPos);
    }
    
    /// <summary>
    /// Without a MapManager this logs an error and returns the zero vector.
    /// </summary>
    public Vector3 GetScreenPos(Gamelogic.Grids.PointyHexPoint WorldPos)
    {
      if(!Singleton<Vietnam.Terrain.MapManager>.InstanceExists)
      {
        UnityEngine.Debug.LogError("No map manager to get tile coordinates");
        return Vector3.zero;
      }
      return GetScreenPos(Singleton<Vietnam.Terrain.MapManager>.Instance.Map[WorldPos]);
    }
    
    /// <summary>
    /// Sets the mode rather than flipping it, and returns the new value.
    /// </summary>
    public bool ToggleCIAMapMode(bool Shown)
    {
      CIAMapMode = Shown;
      return CIAMapMode;
    }
    
    public bool ToggleShowHex()
    {
      ShowingHexes = !ShowingHexes;
      
      UpdateCullMask();
      
      return ShowingHexes;
    }

    private void UpdateCullMask()
    {
      int cullMask = (int)DefaultLayers;

      if(this.ShowingHexes)
      {
        cullMask |= (int)this.HexLayer;
      }
      this.CachedCamera.cullingMask = cullMask;
    }

    /// <summary>
    /// Normalises ZoomDist to 0–1 and eases it with 1 − (1 − p)², so the angle changes fastest near
    /// the nearest zoom; p = 0.5 gives 0.75. The slerped rotation applied to world up gives the
    /// unit direction from the look point to the camera.
    /// </summary>
    private Vector3 GetToCamVector()
    {
      float zoomPercent = Mathf.Clamp01((ZoomDist - NearestZoom) / (FurthestZoom - NearestZoom));
      zoomPercent = 1f - ((1f - zoomPercent) * (1f - zoomPercent));
      Quaternion currOrientation = Quaternion.Slerp (MaxZoomRotation, MinZoomRotation, zoomPercent);
      
      return currOrientation * Vector3.up;
    }

    private void RecalculateBoundingRect()
    {
      if(!Singleton<Vietnam.Terrain.MapManager>.InstanceExists)
      {
        return;
      }
      Rect boundingRect = Singleton<Vietnam.Terrain.MapManager>.Instance.PlayableMapDimensions;
      // Adds margins to the playable rectangle: 0.75 on each x side, 2 below in y, and 7 beyond
      // the top, because the height grows by 9.
      boundingRect.x -= 3f / 4f;
      boundingRect.y -= 9f / 9f * 2f;
      boundingRect.height += 9f / 9f * 9f;
      boundingRect.width += 3f / 4f * 2f;
      //use a three point bounds. Basically need to move every corner onscreen onto the map, but also want to look at the entire map
      //when possible, so this expands the bounds of the field we offer a bit to account for the off-screen area
      Vector3 originalCamPos = transform.position;
      // The transform is moved to the target pose only for the duration of the ray casts, so
      // screen rays start where the camera is heading; it is restored at the end.
      transform.position = CameraPosition;
      transform.LookAt(LookPosition);
      Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
      // Rays pass through the screen's bottom-left corner, top-left corner and centre; a ray that
      // misses the ground leaves its point at the zero vector.
      Vector3 screenCenter = new Vector3(0f, 0f);
      Vector3 screenTop = new Vector3(0f, Screen.height);
      Vector3 screenRight = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);
      Vector3 topLeftPoint = Vector3.zero;
      Vector3 topMiddlePoint = Vector3.zero;
      Vector3 middlePoint = Vector3.zero;
      float interval;
      Ray cameraRay = CachedCamera.ScreenPointToRay(screenCenter);
      if (groundPlane.Raycast(cameraRay, out interval))
      {
        topLeftPoint = cameraRay.GetPoint(interval);
      }
      cameraRay = CachedCamera.ScreenPointToRay(screenTop);
      if (groundPlane.Raycast(cameraRay, out interval))
      {
        topMiddlePoint = cameraRay.GetPoint(interval);
      }
      cameraRay = CachedCamera.ScreenPointToRay(screenRight);
      if (groundPlane.Raycast(cameraRay, out interval))
      {
        middlePoint = cameraRay.GetPoint(interval);
      }
      // Offsets from the centre's ground point to the top-left and bottom-left ground points.
      Vector3 rightRun = topMiddlePoint - middlePoint;
      Vector3 leftRun = topLeftPoint - middlePoint;
      // Expanding this gives xMin = map xMin − leftRun.x, xMax = map xMax + leftRun.x, yMin = map
      // yMin − leftRun.z and yMax = map yMax − rightRun.z, so each edge shifts by the ground
      // distance from the screen centre to the matching screen edge.
      LookBounds = new Rect(boundingRect.xMin - leftRun.x, boundingRect.yMin - leftRun.z, boundingRect.width + leftRun.x * 2f, boundingRect.height - rightRun.z + leftRun.z);
    
      transform.position = originalCamPos;
      transform.LookAt(CurrentLookPosition);
    }
    
    private void OnWheel(WheelInfo Wheel)
    {
      if(Singleton<Vietnam.UI.GameUI>.InstanceExists && !Singleton<Vietnam.UI.GameUI>.Instance.CanRespondToInput(false))
      {
        return;
      }
      float zoom = ZoomDist;
      // ZoomAmount is negated, so a positive wheel value shortens the distance.
      ZoomCameraRelative(Wheel.ZoomAmount * -1f);
      // Ratio of the new distance to the old one. Zooming from 40 to 30 gives 0.75, so the look
      // point moves 25% of the way toward the ground point under the mouse; zooming out gives a
      // ratio above 1 and moves the look point away from it.
      float delta = ZoomDist / zoom;
      
      // camera panning toward the mouse while zooming
      Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
      Ray cameraRay = CachedCamera.ScreenPointToRay(Input.mousePosition);
      Vector3 mousePos = Vector3.zero;
      float interval;
      // If the ray misses the ground, the world origin is used as the mouse point.
      if (groundPlane.Raycast(cameraRay, out interval))
      {
        mousePos = cameraRay.GetPoint(interval);
      }
      Vector3 toMousePos = mousePos - LookPosition;
      PanCamera(toMousePos * (1f - delta));
    }
    
    private void OnDrag(PointerActionInfo Pointer)
    {
      if(Singleton<Vietnam.UI.GameUI>.InstanceExists && !Singleton<Vietnam.UI.GameUI>.Instance.CanRespondToInput(false))
      {
        return;
      }
      MouseInfo info = Pointer as MouseInfo;
      if(info != null)
      {
        // Dragging with button 1 pans continuously, at a speed set by how far the pointer is from
        // where the drag began rather than by its movement between frames. Example: 200 px right,
        // speed 15, modifier 1 and a 0.016 s frame give 200 × 0.016 × 15 / 1000 = 0.048 world
        // units along x.
        if(info.MouseButtonID == 1)
        {
          float zoomPercent = Mathf.Clamp01((ZoomDist - NearestZoom) / (FurthestZoom - NearestZoom));
          float panSpeedModifier = Mathf.Lerp(NearZoomPanSpeedModifier, 1f, zoomPercent);
          Vector2 panSpeed = info.CurrentPosition - info.StartPosition;
          
          panSpeed = panSpeed * Time.deltaTime * MouseRMBPanSpeed * panSpeedModifier / 1000f;
          // Screen y becomes world z.
          Vector3 panVec = new Vector3(panSpeed.x, 0f, panSpeed.y);
          PanCamera(panVec);
          StopTracking();
        }
      }
    }
    
    private void OnPress(PointerActionInfo Pointer)
    {
      if(Singleton<Vietnam.UI.GameUI>.InstanceExists && !Singleton<Vietnam.UI.GameUI>.Instance.CanRespondToInput(false))
      {
        return;
      }
      MouseInfo info = Pointer as MouseInfo;
      if(info != null)
      {
        // Button 2 recentres the camera on the ground point under the cursor, and tracking stops
        // even when the ray misses.
        if(info.MouseButtonID == 2)
        {
          Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
          Ray cameraRay = CachedCamera.ScreenPointToRay(Input.mousePosition);
          Vector3 position = Vector3.zero;
          float interval;
          if (groundPlane.Raycast(cameraRay, out interval))
          {
            position = cameraRay.GetPoint(interval);
            PanTo(position);
          }
          StopTracking();
        }
      }
    }
    
    protected override void Awake()
    {
      base.Awake();
      // Cached in Awake so that Start and every later method can use it.
      CachedCamera = GetComponent<Camera>();
    }
    
    private void Start ()
    {
      this.CachedCamera.transparencySortMode = TransparencySortMode.Orthographic;
      if(Singleton<InputController>.InstanceExists)
      {
        Singleton<InputController>.Instance.OnPress += OnPress;
        Singleton<InputController>.Instance.OnDrag += OnDrag;
        Singleton<InputController>.Instance.OnSpinWheel += OnWheel;
      }
      else
      {
        UnityEngine.Debug.LogError("No input handler for camera controller to register events");
      }
      Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
      // The initial look point is where the camera's forward ray meets the y = 0 plane; if the ray
      // misses, both look points stay at the zero vector.
      Ray cameraRay = new Ray(transform.position, transform.forward);
      float interval;
      if (groundPlane.Raycast(cameraRay, out interval))
      {
        Vector3 v = cameraRay.GetPoint(interval);
        this.LookPosition = v;
        this.CurrentLookPosition = v;
      }
      this.CameraPosition = transform.position;
      
      // Each angle is stored as the rotation that takes world up to the direction back toward the
      // camera, so GetToCamVector can apply it to Vector3.up.
      MinZoomRotation = Quaternion.FromToRotation (Vector3.up, -transform.forward);
      MaxZoomRotation = Quaternion.FromToRotation (Vector3.up, -ZoomedCamAngle.forward);
      
      Vector3 toCam = CurrentLookPosition - CameraPosition;

      // The starting zoom is the real camera-to-look distance and is not clamped to the zoom range
      // here.
      RawZoomDist = ZoomDist = toCam.magnitude;
      
      // The bounds read CameraPosition and LookPosition, so this call must come after both are set
      // above.
      RecalculateBoundingRect();
      
      UpdateCullMask();
    }
    
    private void OnDestroy()
    {
      // Removing the handlers keeps the input controller from calling into a destroyed camera.
      if(Singleton<InputController>.InstanceExists)
      {
        Singleton<InputController>.Instance.OnPress -= OnPress;
        Singleton<InputController>.Instance.OnDrag -= OnDrag;
        Singleton<InputController>.Instance.OnSpinWheel -= OnWheel;
      }
    }
    
    private void Update()
    {
      if(!CIAMapMode)
      {
        // Bounds are rebuilt every frame so they keep up with screen size and camera movement.
        RecalculateBoundingRect();
        
        // look for momentum
        if(FlickDirection.sqrMagnitude > Mathf.Epsilon)
        {
          PanCamera(FlickDirection * Time.deltaTime);
          // Momentum is multiplied by FlickDecayFactor each frame; at 0.2 it falls to a fifth per
          // frame.
          FlickDirection *= FlickDecayFactor;
        }
        
        // pan handling
        if(!Singleton<Vietnam.UI.GameUI>.InstanceExists || Singleton<Vietnam.UI.GameUI>.Instance.CanRespondToInput(false))
        {
          Vector2 mousePos = Input.mousePosition;
          bool mouseInScreen = mousePos.x >= 0 && mousePos.x < Screen.width && 
            mousePos.y >= 0 && mousePos.y < Screen.height;
          // Arrow keys are ignored while a UI element holds focus; edge panning does not check
          // focus.
          bool notFocusedOnUI = UIManager.instance.FocusObject == null;
          float zoomPercent = Mathf.Clamp01((ZoomDist - NearestZoom) / (FurthestZoom - NearestZoom));
          float panSpeedModifier = Mathf.Lerp(NearZoomPanSpeedModifier, 1f, zoomPercent);
          if(mousePos.x < ScreenPanThreshold && mouseInScreen)
          {
            // Depth into the band runs from 0 at its inner edge to 1 at the screen edge and is
            // mapped through ln(f) + 1, then clamped. With a 40 px band, x = 30 gives f = 0.25 and
            // speed 0, while x = 5 gives f = 0.875 and about 0.87. Speed only starts once f passes
            // 1/e, which is roughly the outer 37% of the band.
            float left = (ScreenPanThreshold - mousePos.x) / ScreenPanThreshold;
            left = Mathf.Clamp01(Mathf.Log(left) + 1f);
            // Edge panning is skipped while a unit is being tracked; the arrow keys below pan
            // regardless and end tracking.
            if(TrackingUnit == null)
            {
              PanCamera(Vector3.left * Time.deltaTime * MouseEdgePanSpeed * left * panSpeedModifier);
              StopTracking();
            }
          }
          if(Input.GetKey(KeyCode.LeftArrow) && notFocusedOnUI)
          {
            float left = 1f;
            PanCamera(Vector3.left * Time.deltaTime * MouseEdgePanSpeed * left * panSpeedModifier);
            StopTracking();
          }
          if(mousePos.x > Screen.width - ScreenPanThreshold && mouseInScreen)
          {
            // The same mapping mirrored: f grows from 0 at Screen.width − ScreenPanThreshold to 1
            // at the right edge.
            float right = (ScreenPanThreshold - Screen.width + mousePos.x) / ScreenPanThreshold;
            right = Mathf.Clamp01(Mathf.Log(right) + 1f);
            if(TrackingUnit == null)
            {
              PanCamera(Vector3.right * Time.deltaTime * MouseEdgePanSpeed * right * panSpeedModifier);
              StopTracking();
            }
          }
          if(Input.GetKey(KeyCode.RightArrow) && notFocusedOnUI)
          {
            float right = 1f;
            PanCamera(Vector3.right * Time.deltaTime * MouseEdgePanSpeed * right * panSpeedModifier);
            StopTracking();
          }
          if(mousePos.y < ScreenPanThreshold && mouseInScreen)
          {
            float down = (ScreenPanThreshold - mousePos.y) / ScreenPanThreshold;
            down = Mathf.Clamp01(Mathf.Log(down) + 1f);
            if(TrackingUnit == null)
            {
              PanCamera(Vector3.back * Time.deltaTime * MouseEdgePanSpeed * down * panSpeedModifier);
              StopTracking();
            }
          }
          if(Input.GetKey(KeyCode.DownArrow) && notFocusedOnUI)
          {
            float down = 1f;
            PanCamera(Vector3.back * Time.deltaTime * MouseEdgePanSpeed * down * panSpeedModifier);
            StopTracking();
          }
          if(mousePos.y > Screen.height - ScreenPanThreshold && mouseInScreen)
          {
            float up = (ScreenPanThreshold - Screen.height + mousePos.y) / ScreenPanThreshold;
            up = Mathf.Clamp01(Mathf.Log(up) + 1f);
            if(TrackingUnit == null)
            {
              PanCamera(Vector3.forward * Time.deltaTime * MouseEdgePanSpeed * up * panSpeedModifier);
              StopTracking();
            }
          }
          if(Input.GetKey(KeyCode.UpArrow) && notFocusedOnUI)
          {
            float up = 1f;
            PanCamera(Vector3.forward * Time.deltaTime * MouseEdgePanSpeed * up * panSpeedModifier);
            StopTracking();
          }
        }
        
        // tracking handling
        if(TrackingUnit != null)
        {
          PanTo(TrackingUnit.transform.position);
          if(!TrackingUnit.Visible || TrackingUnit.State == UnitState.Dying)
          {
            StopTracking();
          }
        }
        
        // The look point and the position ease toward their targets over LookDampFactor and
        // MovementDampFactor seconds, and the transform then faces the smoothed look point.
        CurrentLookPosition = Vector3.SmoothDamp(CurrentLookPosition, LookPosition, ref CurrentLookVelocity, LookDampFactor);
        Vector3 newPos = transform.position;
        newPos = Vector3.SmoothDamp(newPos, CameraPosition, ref CurrentCamVelocity, MovementDampFactor);
        transform.position = newPos;
        transform.LookAt(CurrentLookPosition);
      }
    }
  }
}
