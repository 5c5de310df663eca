/*
 * Turns touch and mouse input into camera control and taps on an isometric island. Each frame,
 * Update runs ProcessTouches and ProcessMouse to fill a two-slot Finger array, then
 * ProcessFingers, then EndFingers. ProcessFingers moves a small state machine: Idle becomes
 * Panning, Panning becomes Pinching, and a drag that starts on the tile being placed becomes
 * BuildingPanning. A finger that lifts without moving goes to HandleTapAt. After the input step,
 * Update advances an optional camera animation, either an eased move toward a target or a flick
 * that slows down. The camera is kept inside the island by a zoom range in pixels per inch and by
 * its world bounds.
 */
using UnityEngine;
using IXBERO.Core;

namespace LanvoRix {
public class IslandInput : MonoBehaviour {

	/// <summary>
	/// Set by OnHandleIslandLoaded. Almost every method reads its camera, grid, builder and bounds
	/// without checking for null.
	/// </summary>
	public IsometricIsland island;


	// event triggered when clicked on nothing touchable
	public event System.Action ClickedNothingEvent;
	/// <summary>
	/// Raised at most once per frame, from ProcessFingers. It fires only when a tap found no target
	/// and no pan, pinch or build drag is active after the finger loop.
	/// </summary>
	protected virtual void FireClickedNothingEvent(){ if (ClickedNothingEvent != null) ClickedNothingEvent(); }


	// related to multitouch support
	[SerializeField] private float _maxOrthographicSizeFactorTablet = 0.65f;
	[SerializeField] private float _maxOrthographicSizeFactorPhone = 0.6f;
	[SerializeField] private float _maxOrthographicSizeFactorOSX = 0.8f;
	/// <summary>
	/// Both touch flags are cleared at the start of each ProcessTouches. New-touch is set by any
	/// Began touch. Active-touches is set by any touch that has not ended, even one ignored because
	/// both slots are full.
	/// </summary>
	private bool _newTouchDetected;
	private bool _activeTouches;
	private bool _hasTouch;
	private const int InvalidFingerID = -1;
	/// <summary>
	/// Id of the fake finger made from the left mouse button. PostTouchProcess never ends it for
	/// being missing from the touch list.
	/// </summary>
	private const int MouseFingerID = int.MaxValue;
	/// <summary>
	/// Number of slots in use. Live fingers are always packed into slots 0 to fingerCount-1,
	/// because EndFingers shifts later fingers down.
	/// </summary>
	private int fingerCount;
	private Finger[] fingers;
	private State state;
	/// <summary>
	/// Touch ids, not array indexes. The owning finger is found again each frame with
	/// IndexOfFingerID, because slots shift when fingers end.
	/// </summary>
	private int panningFingerID;
	private int pinchingFingerID;
	/// <summary>
	/// World-space vector from the dragged tile's anchor point to the point first touched. It keeps
	/// the grab point under the finger while a building is dragged.
	/// </summary>
	private Vector2 buildingPanningOffset;
	/// <summary>
	/// Converted to pixels by multiplying by island.dpi. At 326 dpi a touch must move more than
	/// 48.9 pixels from its start to count as moved.
	/// </summary>
	private const float MinMovementDistance = 0.15f; // inch
	/// <summary>
	/// Size of each finger's ring buffer of per-frame velocity samples. Up to this many recent
	/// samples are averaged for a flick.
	/// </summary>
	private const int VelocityBufferSize = 5;
	/// <summary>
	/// Incremented once per Update. PostTouchProcess compares it with each finger's
	/// lastSeenFrameIndex to detect touches that vanished.
	/// </summary>
	private int currentFrameIndex;
	private float _maxOrthographicSizeFactor;
	private float _minPixelsPerInch;
	private float _maxPixelsPerInch;
	/// <summary>
	/// Mouse presses that started a fake finger, minus releases that found it. If no button is held
	/// and this is not zero, the mouse finger is forced to end.
	/// </summary>
	private int _mouseSkewGauge;
	/// <summary>
	/// Applied to a scroll delta in units of half the island height per second, scaled by the frame
	/// time.
	/// </summary>
	private const float MouseScrollSensitivity = 1.5f;


	// camera animation
	private CameraAnimation cameraAnimation; // animation type
	private Vector2 cameraAnimationSource; // for TargetxxName types
	private Vector2 cameraAnimationDestination; // for TargetxxName types
	private float cameraAnimationStart; // for TargetxxName type and Decelaration
	private float cameraAnimationDuration; // for TargetxxName types
	private AnimationCurve cameraAnimationCurve; // for TargetxxName types
	private Vector2 cameraAnimationVelocity; // for Decelaration
	private enum CameraAnimation
	{
		None = 0,
		Target,			// go to that destination
		Deceleration,	// from acceleration speed to a complete stop
	}


	// members about multitouch supports
	private struct Finger
	{
		/// <summary>
		/// Unity touch fingerId, MouseFingerID for the mouse, or InvalidFingerID when the slot is
		/// free.
		/// </summary>
		public int id;
		public FingerPhase phase;
		public Vector2 startPosition;
		public float startPositionTime;
		public Vector2 previousPosition;
		public float previousPositionTime;
		public Vector2 currentPosition;
		public float currentPositionTime;
		public Vector2[] velocities;
		/// <summary>
		/// Slot of the newest sample. It starts at InvalidFingerID (-1), so the first sample goes
		/// to (−1+1)%5 = 0.
		/// </summary>
		public int velocityIndex;
		public int velocityCount;
		public float distance;
		public bool hasMoved;
		/// <summary>
		/// Only touches record this. Mouse fingers are exempt from the missing-touch check.
		/// </summary>
		public int lastSeenFrameIndex;
	}
	private enum FingerPhase
	{
		Began = 0,
		Moved = 1,
		Ended = 2,
	};
	private enum State
    {
    	Idle = 0,
    	Panning = 1,
    	Pinching,
    	BuildingPanning,
    };


	#region MonoBehaviour

	protected virtual void Awake()
	{
		_newTouchDetected = false;
		_activeTouches = false;
		fingerCount = 0;
		// Every slot gets its own velocity array here. EndFingers swaps arrays instead of copying,
		// so each slot keeps one buffer.
		fingers = new Finger[2];	// 2-finger supports
		for (int i = 0, count = fingers.Length; i < count; i++)
		{
			fingers[i].id = InvalidFingerID;
			fingers[i].velocities = new Vector2[VelocityBufferSize];
		}
		state = State.Idle;
		panningFingerID = InvalidFingerID;
		pinchingFingerID = InvalidFingerID;
		_mouseSkewGauge = 0;

		cameraAnimation = CameraAnimation.None;
	}


	protected virtual void Start()
	{
		// Phone uses 0.6, macOS desktop 0.8, and any other form factor uses the tablet value 0.65,
		// unless these are changed in the inspector.
		if (MultiplatformManager.Instance.NativeBindings.DeviceFormFactor == DeviceFormFactor.Phone)
			_maxOrthographicSizeFactor = _maxOrthographicSizeFactorPhone;
		else if (MultiplatformManager.Instance.NativeBindings.DeviceFormFactor == DeviceFormFactor.MacOSDesktop)
			_maxOrthographicSizeFactor = _maxOrthographicSizeFactorOSX;
		else
			_maxOrthographicSizeFactor = _maxOrthographicSizeFactorTablet;

		_hasTouch = true;

		// The event is accessed through the type, so it is static. OnDestroy removes this handler
		// so a destroyed component is not called later.
		IsometricIsland.IslandLoadedEvent += OnHandleIslandLoaded;

		// Handles an island that loaded before this component started, which would otherwise be
		// missed.
		if (IsometricIsland.Current != null)
			OnHandleIslandLoaded(IsometricIsland.Current);
	}


	protected virtual void OnDestroy()
	{
		IsometricIsland.IslandLoadedEvent -= OnHandleIslandLoaded;
	}


	protected void OnHandleIslandLoaded(IsometricIsland loadedIsland)
    {
		island = loadedIsland;

		// The zoom range must be computed before the clamp, because RestrictCameraToBounds clamps
		// to _minPixelsPerInch and _maxPixelsPerInch.
		UpdateMinMaxPerInch();
		RestrictCameraToBounds();
	}


	protected virtual void Update()
	{
		// Advanced before input is read, so touches seen this frame get the new index.
		currentFrameIndex++;

		if (ShouldProcessInput())
			ProcessInput();

		if (cameraAnimation == CameraAnimation.Target)
		{
			Camera camera = island.islandCamera;
			Vector3 position = camera.transform.position;
			// The curve is keyed on real time from the start time to the start plus the duration,
			// with values 0 to 1. ClampForever holds it at 1 after the end, so t reaches 1 and the
			// move stops.
			float t = cameraAnimationCurve.Evaluate(Time.realtimeSinceStartup);
			// On arrival the camera snaps exactly to the destination, and the FPS request pushed
			// in CenterViewOn is popped.
			if (t >= 1f)
			{
				// reached to the target
				position.x = cameraAnimationDestination.x;
				position.y = cameraAnimationDestination.y;
				cameraAnimation = CameraAnimation.None;
				FPSLimiter.Instance.PopUnlimitedFPSRequest(this);
			}
			else
			{
				position.x = cameraAnimationSource.x + (cameraAnimationDestination.x - cameraAnimationSource.x) * t;
				position.y = cameraAnimationSource.y + (cameraAnimationDestination.y - cameraAnimationSource.y) * t;
			}
			camera.transform.position = position;
		}
		// The flick runs only while no finger is down. passedTime is the time since the previous
		// step, because cameraAnimationStart is reset every frame below.
		if (!_activeTouches && cameraAnimation == CameraAnimation.Deceleration)
		{
			Camera camera = island.islandCamera;
			float passedTime = Time.realtimeSinceStartup - cameraAnimationStart;
			// Decay per step is 0.05 raised to the elapsed seconds. At 60 fps that is about 0.951
			// a frame, so speed drops to 5% after one second whatever the frame rate.
			float friction = Mathf.Pow(0.05f, passedTime);
			// Velocity is in screen pixels per second. Dividing by the screen pixels per world
			// unit gives world units.
			float pixelsInUnit = camera.pixelRect.height / (2f * camera.orthographicSize);
			cameraAnimationVelocity *= friction;
			float magnitude = Mathf.Sqrt(cameraAnimationVelocity.x * cameraAnimationVelocity.x + cameraAnimationVelocity.y * cameraAnimationVelocity.y);
			Vector3 position = camera.transform.position;
			position.x += cameraAnimationVelocity.x / pixelsInUnit * passedTime;
			position.y += cameraAnimationVelocity.y / pixelsInUnit * passedTime;
			camera.transform.position = position;
			RestrictCameraToBounds();
			// Stops once the speed falls below 10 screen pixels per second.
			if (magnitude < 10f)
			{
				// received to the target
				cameraAnimation = CameraAnimation.None;
				FPSLimiter.Instance.PopUnlimitedFPSRequest(this);
			}
			else
			{
				cameraAnimationStart = Time.realtimeSinceStartup;
			}
		}
		else if (_newTouchDetected)
		{
			// Reached when no flick is running or a finger is down. A new touch stops any camera
			// animation, including a Target move.
			CancelCameraAnimation();
		}
	}

	#endregion


	#region New Public

	public void SetInitialCameraBounds()
	{
		Camera camera = island.islandCamera;

		float pixelsPerInchInitial = GetInitialCameraPPI();
		// Inverse of the pixels-per-inch formula in RestrictCameraToBounds. It gives the
		// orthographic size that yields the chosen zoom on this screen.
		camera.orthographicSize = pixelsPerInchInitial * camera.pixelRect.height / (2f * island.pixelsPerUnit * island.dpi);

		Vector3 initialPosition = GetInitialCameraPosition();
		initialPosition.z = camera.transform.position.z;
		camera.transform.position = initialPosition;

		// Clamps the chosen starting position so the view stays inside the island's world bounds.
		RestrictCameraToBounds();
	}


	// present the camera within the island bounds.
	public void RestrictCameraToBounds()
	{
		Camera camera = island.islandCamera;

		// restrict orthographicSize
		float pixelsPerInch = camera.orthographicSize * 2f * island.pixelsPerUnit / camera.pixelRect.height * island.dpi;
		// This value is sprite pixels shown per physical inch. A larger value means the view is
		// zoomed out. With size 5, 100 pixels per unit, a 1000-pixel screen and 300 dpi, it is
		// 300.
		if (pixelsPerInch < _minPixelsPerInch)
			camera.orthographicSize = _minPixelsPerInch * camera.pixelRect.height / (2f * island.pixelsPerUnit * island.dpi);
		else if (pixelsPerInch > _maxPixelsPerInch)
			camera.orthographicSize = _maxPixelsPerInch * camera.pixelRect.height / (2f * island.pixelsPerUnit * island.dpi);

		Bounds islandSafeBounds = island.islandWorldBounds;
		Vector3 position = camera.transform.position;

		// Half the view width is orthographicSize times aspect. The left and bottom edges are
		// pushed in first, and the right and top checks below can override them.
		if (position.x - camera.orthographicSize * camera.aspect < islandSafeBounds.min.x)
		{
			position.x = islandSafeBounds.min.x + camera.orthographicSize * camera.aspect;
		}
		if (position.y - camera.orthographicSize < islandSafeBounds.min.y)
		{
			position.y = islandSafeBounds.min.y + camera.orthographicSize;
		}
		if (position.x + camera.orthographicSize * camera.aspect > islandSafeBounds.max.x)
		{
			if (camera.orthographicSize * camera.aspect > islandSafeBounds.extents.x)
			{
				// will not occur since we restricted orthographicSize
				position.x = islandSafeBounds.center.x;
			}
			else
			{
				position.x = islandSafeBounds.max.x - camera.orthographicSize * camera.aspect;
			}
		}
		if (position.y + camera.orthographicSize > islandSafeBounds.max.y)
		{
			if (camera.orthographicSize > islandSafeBounds.extents.y)
			{
				// will not occur since we restricted orthographicSize
				position.y = islandSafeBounds.center.y;
			}
			else
			{
				position.y = islandSafeBounds.max.y - camera.orthographicSize;
			}
		}

		camera.transform.position = position;
	}


	// move the camera to view the grid index.
	// animated : animate or not.
	public void CenterViewOn(GridIndex index, bool animated)
	{
		GridPoint point = new GridPoint(index);
		point.u += 0.5f;
		point.v += 0.5f;

		CenterViewOn(point, animated);
	}

	// move the camera to view the grid point.
	// animated : animate or not.
	public void CenterViewOn(GridPoint point, bool animated)
	{
		// Adds the grid's world offset to the grid-local position of the point.
		Vector2 targetPosition = (Vector2)island.grid.transform.position + island.grid.GetPositionForGridPoint(point);

		CenterViewOn(targetPosition, animated);
	}

	// move the camera to view the center of specified game object (requires spriterenderer)
	// animated : animate or not.
	public void CenterViewOn(GameObject gameObject, bool animated)
	{
		// Uses the sprite's visual center when there is one. Otherwise it uses the transform
		// position, and the Vector3 to Vector2 conversion drops z.
		SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();
		if (renderer == null)
		{
			CenterViewOn(gameObject.transform.position, animated);
		}
		else
		{
			CenterViewOn(renderer.bounds.center, animated);
		}
	}

	// move the camera center to the position
	// animated : animate or not.
	public void CenterViewOn(Vector2 target, bool animated)
	{
		// Silently ignored while any pan, pinch or build drag is in progress.
		if (state != State.Idle)
		{
			return;
		}
		Camera camera = island.islandCamera;
		Bounds islandSafeBounds = island.islandWorldBounds;
		Vector2 viewSize;
		// Half the view size in world units. The target is clamped so this half-size around it
		// stays inside the bounds, or centered on an axis where the view is larger than the
		// island.
		viewSize.x = camera.orthographicSize * camera.aspect;
		viewSize.y = camera.orthographicSize;
		// restrict target within the island bounds
		if (viewSize.x > islandSafeBounds.extents.x)
		{
			target.x = islandSafeBounds.center.x;
		}
		else if (target.x - viewSize.x < islandSafeBounds.min.x)
		{
			target.x = islandSafeBounds.min.x + viewSize.x;
		}
		else if (target.x + viewSize.x > islandSafeBounds.max.x)
		{
			target.x = islandSafeBounds.max.x - viewSize.x;
		}
		if (viewSize.y > islandSafeBounds.extents.y)
		{
			target.y = islandSafeBounds.center.y;
		}
		else if (target.y - viewSize.y < islandSafeBounds.min.y)
		{
			target.y = islandSafeBounds.min.y + viewSize.y;
		}
		else if (target.y + viewSize.y > islandSafeBounds.max.y)
		{
			target.y = islandSafeBounds.max.y - viewSize.y;
		}
		if (animated)
		{
			cameraAnimationSource = camera.transform.position;
			cameraAnimationDestination = target;	// target was fixed already
			cameraAnimationStart = Time.realtimeSinceStartup;
			cameraAnimationDuration = 0.5f;	// 0.5sec
			// Eases from 0 to 1 over 0.5 seconds of real time, so Update can evaluate it directly
			// with Time.realtimeSinceStartup.
			cameraAnimationCurve = AnimationCurve.EaseInOut(cameraAnimationStart, 0f, cameraAnimationStart + cameraAnimationDuration, 1f);
			// DO NOT use WrapMode.Loop since it does not stop at dest
			cameraAnimationCurve.preWrapMode = WrapMode.ClampForever;
			cameraAnimationCurve.postWrapMode = WrapMode.ClampForever;
			cameraAnimation = CameraAnimation.Target;
			// Popped by Update on arrival or by CancelCameraAnimation.
			FPSLimiter.Instance.PushUnlimitedFPSRequest(this);
		}
		else
		{
			Vector3 position = camera.transform.position;
			position.x = target.x;
			position.y = target.y;
			camera.transform.position = position;
		}
	}


	public void CancelCameraAnimation()
	{
		// Pops even when no animation was running.
		FPSLimiter.Instance.PopUnlimitedFPSRequest(this);
		cameraAnimation = CameraAnimation.None;
	}


	#endregion


	#region Controls

	protected virtual bool ShouldProcessInput()
	{
		return true;
	}


	protected void ProcessInput()
	{
		// Order matters. Both sources fill finger slots, ProcessFingers reads previous against
		// current positions, and EndFingers then drops ended fingers and moves current into
		// previous for the next frame.
		ProcessTouches();

		ProcessMouse();

		ProcessFingers();

		EndFingers();
	}


	/// <summary>
	/// Returns true when something handled the tap. Priority order: road building; the destroyer
	/// selecting a building or road; a Clickable or OverlayController on the topmost collider; then
	/// the same components on the grid tile under the point.
	/// </summary>
	protected virtual bool HandleTapAt(Vector2 position)
	{
		if (island == null || island.islandCamera == null)
		{
			return false;
		}


		Vector2 touchPosition = island.islandCamera.ScreenToWorldPoint(position);

		if (island.builder != null)
		{
			// While placing a building, taps are not consumed. While building a road, a tap on a
			// valid cell extends the road.
			if (island.builder.isBuilding || island.builder.isBuildingRoad)
			{
				if (island.builder.isBuildingRoad)
				{
					if (island.grid == null)
					{
						return false;
					}
					GridIndex gridIndex = island.grid.ConvertIslandCoordinateToGridIndex(touchPosition);
					if (gridIndex.isInvalid)
					{
						return false;
					}
					island.builder.UpdateRoad(gridIndex);
					return true;
				}
				return false;
			}
		}

		// Found before the destroyer check because both the destroyer branch and the click branch
		// use it.
		GameObject clickedGameObject = GetClosestGameObjectAt(touchPosition);

		// The destroyer looks at the collider hit first, then at the grid tile under the point for
		// a road or building.
		if (island.destroyer != null && island.destroyer.isSelecting && island.grid != null)
		{
			Building clickedBuilding = null;
			if (clickedGameObject != null)
			{
				clickedBuilding = clickedGameObject.GetComponent<Building>();
			}
			if (clickedBuilding != null)
			{
				island.destroyer.ClickedBuilding(clickedBuilding);
				return true;
			}

			// detects road
			GridIndex gridIndex = island.grid.ConvertIslandCoordinateToGridIndex(touchPosition);
			if (!gridIndex.isInvalid)
			{
				GridElement gridElement = island.grid[gridIndex];
				if (gridElement != null)
				{
					if (gridElement.Tile != null)
					{
						Road road = gridElement.Tile.GetComponent<Road>();
						if (road != null)
						{
							island.destroyer.ClickedRoad(road);
							return true;
						}
						clickedBuilding = gridElement.Tile.GetComponent<Building>();
						if (clickedBuilding != null)
						{
							island.destroyer.ClickedBuilding(clickedBuilding);
							return true;
						}
					}
				}
			}
		}
		else if (clickedGameObject != null)
		{
			// A Clickable takes precedence over an overlay on the same object. The overlay is used
			// only if the manager reports it is available.
			Clickable clickable = clickedGameObject.GetComponent<Clickable>();
			if (clickable != null)
			{
				clickable.OnClick(clickable.gameObject);
				return true;
			}
			OverlayController overlay = clickedGameObject.GetComponent<OverlayController>();
			if (overlay != null && UnusEtSemiClickManager.IsAvailable)
			{
				UnusEtSemiClickManager.Instance.OnClick(overlay);
				return true;
			}
		}
		else
		{
			// Reached only when no collider was hit. The tile under the point then gets the same
			// Clickable and overlay handling.
			if (island.builder != null && island.grid != null)
			{
				GridIndex gridIndex = island.grid.ConvertIslandCoordinateToGridIndex(touchPosition);
				if (!gridIndex.isInvalid)
				{
					GridElement gridElement = island.grid[gridIndex];
					if (gridElement != null)
					{
						GridTile gridTile = gridElement.Tile;
						if (gridTile != null)
						{
							Clickable clickable = gridTile.GetComponent<Clickable>();
							if (clickable != null)
							{
								clickable.OnClick(clickable.gameObject);
								return true;
							}
							OverlayController overlay = gridTile.GetComponent<OverlayController>();
							if (overlay != null && UnusEtSemiClickManager.IsAvailable)
							{
								UnusEtSemiClickManager.Instance.OnClick(overlay);
								return true;
							}
						}
					}
				}
			}
		}

		// Any tap that falls through to here, including an unhandled destroyer tap, also notifies
		// boids at that grid cell.
		Boid.RunAwayFrom(island.grid.ConvertIslandCoordinateToGridIndex(touchPosition));

		return false;
	}

	#endregion

	/// <summary>
	/// Returns the first collider found that has no SpriteRenderer in its children. Otherwise it
	/// returns the one whose renderer has the highest sortingOrder, and the earlier collider wins a
	/// tie.
	/// </summary>
	protected GameObject GetClosestGameObjectAt(Vector2 position)
	{
		SpriteRenderer closestRenderer = null;
		GameObject closestGameObject = null;
		var colliders = Physics2D.OverlapPointAll(position);
		foreach (Collider2D collider in colliders)
		{
			SpriteRenderer renderer = collider.GetComponentInChildren<SpriteRenderer>();
			if (renderer == null)
			{
				// if the object doesn't have a sprite renderer, it is most likely
				// not an actual object given by world and needs to be used.
				return collider.gameObject;
			}
			else if (closestRenderer == null || renderer.sortingOrder > closestRenderer.sortingOrder)
			{
				closestGameObject = collider.gameObject;
				closestRenderer = renderer;
			}
		}
		return closestGameObject;
	}


	protected virtual float GetInitialCameraPPI()
	{
		// Starts halfway between the zoom limits. With limits 150 and 300 that is 225.
		return (_minPixelsPerInch + _maxPixelsPerInch) * 0.5f;
	}


	protected virtual Vector2 GetInitialCameraPosition()
	{
		return island.islandWorldBounds.center;
	}

	#region multitouch supports

	private void ProcessTouches()
	{
		// Both flags are rebuilt from scratch each frame.
		_newTouchDetected = false;
		_activeTouches = false;

		if (Input.touchCount > 0)
		{
			foreach (Touch touch in Input.touches)
			{
				// find the finger corresponds to the touch
				int fingerIndex = InvalidFingerID;
				// A new touch takes the next free slot only if a slot is free and the touch is
				// inside the camera's pixel rect. A third finger, or one outside the view, is
				// never tracked.
				if (touch.phase == TouchPhase.Began)
				{
					_newTouchDetected = true;
					_activeTouches = true;
					if (fingerCount < fingers.Length && island.islandCamera.pixelRect.Contains(touch.position))
					{
						fingerIndex = fingerCount;
						fingers[fingerIndex].id = touch.fingerId;
						fingers[fingerIndex].phase = FingerPhase.Began;
						fingers[fingerIndex].startPosition = touch.position;
						fingers[fingerIndex].startPositionTime = Time.realtimeSinceStartup;
						fingers[fingerIndex].previousPosition = touch.position;
						fingers[fingerIndex].previousPositionTime = Time.realtimeSinceStartup;
						fingers[fingerIndex].hasMoved = false;
						// Makes the first velocity sample land in slot 0, as noted at the field.
						fingers[fingerIndex].velocityIndex = InvalidFingerID;
						fingers[fingerIndex].velocityCount = 0;
						fingerCount++;
					}
				}
				else if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
				{
					// Only marks the finger ended. The slot is freed later by EndFingers, after
					// ProcessFingers has seen the end.
					fingerIndex = IndexOfFingerID(touch.fingerId);
					if (fingerIndex >= 0)
					{
						fingers[fingerIndex].phase = FingerPhase.Ended;
					}
				}
				else
				{
					// Moved and Stationary touches update an existing finger if one matches the
					// id.
					_activeTouches = true;
					fingerIndex = IndexOfFingerID(touch.fingerId);
				}
				// This also runs for the Began frame. There, previous and current times are equal,
				// so duration is 0 and no velocity sample is taken.
				if (fingerIndex >= 0)
				{
					// update
					fingers[fingerIndex].lastSeenFrameIndex = currentFrameIndex;
					fingers[fingerIndex].currentPosition = touch.position;
					fingers[fingerIndex].currentPositionTime = Time.realtimeSinceStartup;
					fingers[fingerIndex].distance = (fingers[fingerIndex].currentPosition - fingers[fingerIndex].startPosition).magnitude;
					// Once set, hasMoved stays true, so a tap is no longer possible for that
					// finger.
					if (!fingers[fingerIndex].hasMoved && fingers[fingerIndex].distance > MinMovementDistance * island.dpi)
					{
						fingers[fingerIndex].hasMoved = true;
						if (fingers[fingerIndex].phase == FingerPhase.Began)
						{
							fingers[fingerIndex].phase = FingerPhase.Moved;
						}
					}
					// Velocity per sample is pixels moved since last frame divided by the real
					// time elapsed. previousPosition is advanced by EndFingers.
					float duration = fingers[fingerIndex].currentPositionTime - fingers[fingerIndex].previousPositionTime;
					if (duration > 0f)
					{
						Vector2 velocity;
						velocity.x = (fingers[fingerIndex].currentPosition.x - fingers[fingerIndex].previousPosition.x) / duration;
						velocity.y = (fingers[fingerIndex].currentPosition.y - fingers[fingerIndex].previousPosition.y) / duration;
						fingers[fingerIndex].velocityIndex = (fingers[fingerIndex].velocityIndex + 1) % VelocityBufferSize;
						fingers[fingerIndex].velocities[fingers[fingerIndex].velocityIndex] = velocity;
						if (fingers[fingerIndex].velocityCount < VelocityBufferSize)
						{
							fingers[fingerIndex].velocityCount++;
						}
					}
				}
			}
		}

		PostTouchProcess();
	}


	private void PostTouchProcess()
	{
		// _hasTouch is set to true in Start.
		if (_hasTouch)
		{
			for (int i = 0; i < fingerCount; i++)
			{
				// Any touch finger not reported this frame is treated as ended, so fingers cannot
				// get stuck when a touch disappears without an Ended phase.
				if (fingers[i].id != MouseFingerID &&
					currentFrameIndex - fingers[i].lastSeenFrameIndex > 0)
				{
					fingers[i].phase = FingerPhase.Ended;
				}
			}
		}
	}


	private void ProcessMouse()
	{
		// When any touch was seen this frame, mouse handling, including scroll zoom, is skipped.
		if (_activeTouches || _newTouchDetected)
		{
			// skip mouse input when we have real touches
			return;
		}

		int fingerIndex = InvalidFingerID;

		// convert left button to fake finger
		if (Input.GetMouseButtonDown(0))
		{
			// The FPS request is pushed on any left press, even when no slot is free or the press
			// is outside the view.
			FPSLimiter.Instance.PushUnlimitedFPSRequest(this);
			if (fingerCount < fingers.Length && island.islandCamera.pixelRect.Contains(Input.mousePosition))
			{
                // Counted only when a fake finger was actually created.
                _mouseSkewGauge++;

                fingerIndex = fingerCount;
				fingers[fingerIndex].id = MouseFingerID;
				fingers[fingerIndex].phase = FingerPhase.Began;
				fingers[fingerIndex].startPosition = Input.mousePosition;
				fingers[fingerIndex].startPositionTime = Time.realtimeSinceStartup;
				fingers[fingerIndex].previousPosition = Input.mousePosition;
				fingers[fingerIndex].previousPositionTime = Time.realtimeSinceStartup;
				fingers[fingerIndex].hasMoved = false;
				fingers[fingerIndex].velocityIndex = InvalidFingerID;
				fingers[fingerIndex].velocityCount = 0;
				fingerCount ++;
			}
		}

        if (Input.GetMouseButtonUp(0))
        {
            fingerIndex = IndexOfFingerID(MouseFingerID);
            if (fingerIndex >= 0)
            {
                _mouseSkewGauge--;

                fingers[fingerIndex].phase = FingerPhase.Ended;
            }
        }
        else if (Input.GetMouseButton(0))
        {
            fingerIndex = IndexOfFingerID(MouseFingerID);
        }
        else
        {
            // No button is held but the gauge shows a finger that was never released, so that
            // finger is ended here.
            if (_mouseSkewGauge != 0)
            {
                _mouseSkewGauge = 0;
                fingerIndex = IndexOfFingerID(MouseFingerID);
                if (fingerIndex < 0)
                {
                    Debug.LogError("fingerIndex of MouseFingerID < 0");
                }
                else
                {
                    fingers[fingerIndex].phase = FingerPhase.Ended;
                }
            }
        }

		// Scroll zoom is applied directly to the camera, not through the finger states.
		float mouseScroll = Input.mouseScrollDelta.y;
		if (!Mathf.Approximately(0f, mouseScroll))
		{
			// Works in units of half the island's world height. With height 40 and size 10 the
			// normalized value is 0.5. A scroll of 1 over 0.016 s gives 0.5 − 0.024 = 0.476, so
			// the new size is 9.52 before clamping.
			float mouseScrollDeltaToOrthographicSize = island.islandWorldBounds.size.y * 0.5f;
			float orthographicSize = island.islandCamera.orthographicSize / mouseScrollDeltaToOrthographicSize;
			orthographicSize -= mouseScroll * MouseScrollSensitivity * Time.unscaledDeltaTime;

			island.islandCamera.orthographicSize = orthographicSize * mouseScrollDeltaToOrthographicSize;
			RestrictCameraToBounds();
		}

		// Mouse fingers never record velocity samples, so releasing a mouse drag never starts a
		// flick. The move threshold is 0.12 inch, checked with >=.
		if (fingerIndex >= 0)
		{
			fingers[fingerIndex].currentPosition = Input.mousePosition;
			fingers[fingerIndex].currentPositionTime = Time.realtimeSinceStartup;
			fingers[fingerIndex].distance = (fingers[fingerIndex].currentPosition - fingers[fingerIndex].startPosition).magnitude;
			if (!fingers[fingerIndex].hasMoved && fingers[fingerIndex].distance >= 0.12f * island.dpi)
			{
				fingers[fingerIndex].hasMoved = true;
				if (fingers[fingerIndex].phase == FingerPhase.Began)
				{
					fingers[fingerIndex].phase = FingerPhase.Moved;
				}
			}
		}
	}


	/// <summary>
	/// Runs in two steps. First each finger's phase moves the state and can trigger a tap. Then the
	/// resulting state moves, zooms or drags the camera or the building.
	/// </summary>
	private void ProcessFingers()
	{
		Camera camera = island.islandCamera;
		bool clickedNothing = false;

		// handles state beginnings here
		for (int i = 0; i < fingerCount; i++)
		{
			// A Moved finger stays Moved on later frames. Each frame it is checked again, so
			// transitions depend only on state and finger id.
			if (fingers[i].phase == FingerPhase.Moved)
			{
				switch (state)
				{
				// The first moving finger starts a pan. Starting a pan cancels any camera
				// animation.
				case State.Idle:
					CancelCameraAnimation();
					state = State.Panning;
					FPSLimiter.Instance.PushUnlimitedFPSRequest(this);
					panningFingerID = fingers[i].id;
					if (island.grid != null && island.builder != null)
					{					
						// A drag that starts on the builder's current tile moves the building
						// instead of the camera.
						if (island.builder.isBuilding)
						{
							GameObject gameObject = GetClosestGameObjectAt(camera.ScreenToWorldPoint(fingers[i].startPosition));
							if (gameObject != null)
							{
								GridTile gridTile = gameObject.GetComponent<GridTile>();
								if (gridTile != null && gridTile == island.builder.currentTile)
								{
									state = State.BuildingPanning;
									// The anchor is the tile's element origin in world space,
									// raised by half an element height.
									buildingPanningOffset = (Vector2)camera.ScreenToWorldPoint(fingers[i].startPosition)
										- ((Vector2)gridTile.grid.transform.position + gridTile.element.Origin + new Vector2(0, island.grid.elementSize.y * 0.5f));
								}
							}
						}
					}
					break;
				case State.Panning:
					// A second, different finger that moves turns the pan into a pinch. Pinching
					// has no case here, so extra moves change nothing.
					if (fingers[i].id != panningFingerID)
					{
						// start pinching
						state = State.Pinching;
						FPSLimiter.Instance.PushUnlimitedFPSRequest(this);
						pinchingFingerID = fingers[i].id;
					}
					break;
				}
			}
			else if (fingers[i].phase == FingerPhase.Ended)
			{
				switch (state)
				{
				case State.Panning:
				case State.BuildingPanning:
					// Only the panning finger ending ends the pan. The other finger ending in
					// these states is ignored.
					if (fingers[i].id == panningFingerID)
					{
						state = State.Idle;
						panningFingerID = InvalidFingerID;
						// A finger with no samples returns to Idle without a flick.
						if (fingers[i].velocityCount > 0)
						{
							// inertial behaivor (flicking)
							Vector2 velocity = Vector2.zero;
							int start = 0;
							int end = fingers[i].velocityCount;
							// Walks backward from the newest sample, wrapping around the ring.
							// With index 1 and 5 samples it reads slots 1, 0, 4, 3, 2.
							for (int index = start; index < end; index++)
							{
								int vi = fingers[i].velocityIndex - index;
								if (vi < 0)
								{
									vi += VelocityBufferSize;
								}
								velocity += fingers[i].velocities[vi];
							}
							velocity /= (end - start);
							// Pixels per second divided by dpi gives inches per second. A flick
							// needs more than 0.2.
							if (velocity.magnitude / island.dpi > 0.2f)
							{
								cameraAnimation = CameraAnimation.Deceleration;
								cameraAnimationStart = Time.realtimeSinceStartup;
								// Negated because content follows the finger, so the camera moves
								// the opposite way. The FPS request is kept and is popped when the
								// deceleration stops.
								cameraAnimationVelocity = - velocity;
							}
							else
							{
								FPSLimiter.Instance.PopUnlimitedFPSRequest(this);
							}
						}
					}
					break;
				case State.Pinching:
					// If the panning finger lifts, the remaining pinching finger takes over the
					// pan.
					if (fingers[i].id == panningFingerID)
					{
						state = State.Panning;
						panningFingerID = pinchingFingerID;
						pinchingFingerID = InvalidFingerID;
					}
					else if (fingers[i].id == pinchingFingerID)
					{
						state = State.Panning;
						pinchingFingerID = InvalidFingerID;
					}
					break;
				}

				// clicked
				if (!fingers[i].hasMoved)
				{
					// A finger that ends without moving is a tap, whatever the state was.
					if (!HandleTapAt(fingers[i].currentPosition))
					{
						// Clicked Nothing!
						clickedNothing = true;
					}
				}
			}
		}

		// Panning follows one finger. Pinching follows the midpoint of both fingers.
		if (state == State.Panning || state == State.Pinching)
		{
			int panningIndex = IndexOfFingerID(panningFingerID);
			int pinchingIndex = (state != State.Pinching) ? InvalidFingerID : 	IndexOfFingerID(pinchingFingerID);
			Vector2 previousPosition;
			Vector2 currentPosition;
			if (state == State.Pinching)
			{
				previousPosition.x = (fingers[panningIndex].previousPosition.x + fingers[pinchingIndex].previousPosition.x) * 0.5f;
				previousPosition.y = (fingers[panningIndex].previousPosition.y + fingers[pinchingIndex].previousPosition.y) * 0.5f;
				currentPosition.x = (fingers[panningIndex].currentPosition.x + fingers[pinchingIndex].currentPosition.x) * 0.5f;
				currentPosition.y = (fingers[panningIndex].currentPosition.y + fingers[pinchingIndex].currentPosition.y) * 0.5f;
			}
			else
			{
				previousPosition = fingers[panningIndex].previousPosition;
				currentPosition = fingers[panningIndex].currentPosition;
			}

			Vector3 translate;
			// Converts the pixel delta to world units, using the view's world width and height
			// over its pixel size, and negates it so the content stays under the finger.
			translate.x = - (currentPosition.x - previousPosition.x) / camera.pixelRect.width * (camera.orthographicSize * 2f * camera.aspect);
			translate.y = - (currentPosition.y - previousPosition.y) / camera.pixelRect.height * (camera.orthographicSize * 2f);
			translate.z = 0f;
			camera.transform.position += translate;

			if (state == State.Pinching)
			{
				// The zoom factor is the ratio of finger spacing in the previous frame to the
				// spacing now. Spreading the fingers from 200 to 250 pixels gives 0.8, taking size
				// 10 to 8, which zooms in.
				float prevDistance = (fingers[panningIndex].previousPosition - fingers[pinchingIndex].previousPosition).magnitude;
				float distance = (fingers[panningIndex].currentPosition - fingers[pinchingIndex].currentPosition).magnitude;
				float newPixelsPerInch = camera.orthographicSize * (prevDistance / distance) * 2f * island.pixelsPerUnit / camera.pixelRect.height * island.dpi;
				// When the new zoom would leave the allowed range, distance is recomputed so the
				// resulting pixels per inch equals the limit exactly.
				if (newPixelsPerInch < _minPixelsPerInch)
					distance = camera.orthographicSize * 2f * prevDistance * island.pixelsPerUnit * island.dpi / (_minPixelsPerInch * camera.pixelRect.height);
				else if (newPixelsPerInch > _maxPixelsPerInch)
					distance = camera.orthographicSize * 2f * prevDistance * island.pixelsPerUnit * island.dpi / (_maxPixelsPerInch * camera.pixelRect.height);
				camera.orthographicSize *= prevDistance / distance;

				// Moves the camera toward the midpoint by the zoom's relative change, so the
				// content under the fingers stays roughly in place.
				translate.x = (currentPosition.x - camera.pixelRect.center.x) / camera.pixelRect.width * (camera.orthographicSize * 2f * camera.aspect) * ((distance - prevDistance) / prevDistance);
				translate.y = (currentPosition.y - camera.pixelRect.center.y) / camera.pixelRect.height * (camera.orthographicSize * 2f) * ((distance - prevDistance) / prevDistance);
				translate.z = 0f;
				camera.transform.position += translate;
			}

			// Clamps both the zoom and the position after every pan or pinch step.
			RestrictCameraToBounds();
		}
		else if (state == State.BuildingPanning)
		{
			// Converts the finger's world point, minus the grab offset, to a grid cell for the
			// builder.
			int fingerIndex = IndexOfFingerID(panningFingerID);
			GridIndex gridIndex = island.grid.ConvertIslandCoordinateToGridIndex((Vector2)camera.ScreenToWorldPoint(fingers[fingerIndex].currentPosition) - buildingPanningOffset);
			island.builder.UpdateBuild(gridIndex);
		}
		else if (clickedNothing)
		{
			// Skipped when a pan, pinch or build drag is active after the loop.
			FireClickedNothingEvent();
		}
	}


	/// <summary>
	/// Must run after ProcessFingers, which needs to see the Ended phase and the previous
	/// positions.
	/// </summary>
	private void EndFingers()
	{
		// cleanup ended fingers
		int fingerIndex = 0;
		while (fingerIndex < fingerCount)
		{
			if (fingers[fingerIndex].phase == FingerPhase.Ended)
			{
				// move the following fingers; the ended finger's sample buffer goes to the freed
				// slot, so no two fingers share one
				for (int j = fingerIndex; j < fingerCount - 1; j++)
				{
					Vector2[] velocities = fingers[j].velocities;
					fingers[j] = fingers[j+1];
					fingers[j+1].velocities = velocities;
				}
				fingers[fingerCount-1].id = InvalidFingerID;
				fingerCount--;
			}
			else
			{
				// Surviving fingers start the next frame with previous equal to current, so later
				// deltas and velocities cover one frame.
				fingers[fingerIndex].previousPosition = fingers[fingerIndex].currentPosition;
				fingers[fingerIndex].previousPositionTime = fingers[fingerIndex].currentPositionTime;
				fingerIndex++;
			}
		}
	}


	/// <summary>
	/// Scans all slots, not only the used ones. Returns InvalidFingerID (-1) when no slot has the
	/// id.
	/// </summary>
	private int IndexOfFingerID(int id)
	{
		for (int i = 0; i < fingers.Length; i++)
		{
			if (fingers[i].id == id)
			{
				return i;
			}
		}
		return InvalidFingerID;
	}
	#endregion


	/// <summary>
	/// Widest zoom: take the orthographic size at which the island's bounds just fit the screen,
	/// then scale it by the form-factor fraction. The closest zoom allowed is twice as close, at
	/// half the pixels per inch.
	/// </summary>
	private void UpdateMinMaxPerInch()
	{
		Bounds bounds = island.islandBounds;
		Rect pixelRect = island.islandCamera.pixelRect;
		float boundsAspect = bounds.extents.x / bounds.extents.y;
		float screenAspect = pixelRect.width / pixelRect.height;
		// Fits the axis that limits the view. With extents (20, 10) on a 1920×1080 screen, 2 >
		// 1.78, so the height is 10.
		float desiredHeight = (boundsAspect > screenAspect) ? bounds.extents.y : bounds.extents.x / screenAspect;
		// On a phone that gives 10 × 0.6 = 6.
		float desiredOrthographicSize = desiredHeight * _maxOrthographicSizeFactor;
		_maxPixelsPerInch = desiredOrthographicSize * 2f * island.pixelsPerUnit / island.islandCamera.pixelRect.height * island.dpi;
		_minPixelsPerInch = _maxPixelsPerInch * 0.5f;
	}


	#region Platform Depending Code

	/// <summary>
	/// Clamps the camera again for the new screen size, only when an island and its camera exist.
	/// </summary>
	private void OnScreenResize(int width, int height)
	{
		if (island != null && island.islandCamera != null)
		{
			RestrictCameraToBounds();
		}
	}

	#endregion
}

} // namespace
