using LanvoRix;
using UnityEngine;

/// <summary>
/// Moves along _path. _currentSegment is the waypoint a segment starts from, and _currentT is the
/// 0..1 progress from _path[seg] to _path[seg + 1].
/// </summary>
public class UnlockBuildingVehicle : MonoBehaviour
{
	#region events
	
	public delegate void OnTargetReachedEventHandler(UnlockBuildingVehicle vehicle);
	public event OnTargetReachedEventHandler OnTargetReachedEvent;

	#endregion

	#region Inspector

	public float spriteAnimationIndex;
	public float speed;
	public float dockedTime;
	public float awayTime;
	public int spriteSheetSize = 1;
	public int sizeInTilesU = 1;
	public int sizeInTilesV = 1;
	public Sprite[] sprites;
	public Vector2[] spriteDirections = {
		new Vector2(0, 1),
		new Vector2(1, 0),
		new Vector2(0, -1),
		new Vector2(-1, 0)
    };

	#endregion

	#region protected variables

	protected bool _isTravelling;
	protected bool _isLeavingMap;
	// +1 for forward facws, -1 for backward facing
	protected int _travelDirection = 1;
	protected int _currentSegment;
	protected float _currentT;
	protected CIGUnlockBuilding _unlockBuilding;
	protected GridPoint _location;
	protected Vector3 _flyingHeightOffset;
	/// <summary>
	/// Flying height is applied as a straight-up offset in world space, not in grid space.
	/// </summary>
	private Vector3 _flyingHeightUnit = new Vector3(0, 1).normalized;

	protected IsometricGrid _grid;
	protected SpriteRenderer _spriteRenderer;

	protected float[] _pathSpeedMods;
	protected float[] _flyingHeight;
	protected GridPoint[] _path;
	protected TELLETOR.Direction _idleDirection;

	#endregion

	public bool IsLeavingMap
	{
		get { return _isLeavingMap; }
		set { _isLeavingMap = value; }
	}
	public int TravelDirection { get { return _travelDirection; } set { _travelDirection = value; } }

	/// <summary>
	/// Note: We only store the flying height on the boat along nodes, so we need
	/// to lerp from one node to the next to calculate the actual height within edges.
	/// </summary>
	public float FlyingHeight
	{
		get
		{
			// Needs both ends of the segment in the height array; otherwise 0.
			if (_currentSegment >= 0 && _currentSegment < _flyingHeight.Length - 1)
			{
				var startHeight = _flyingHeight[_currentSegment];
				var targetHeight = _flyingHeight[_currentSegment + 1];
				return Mathf.Lerp(startHeight, targetHeight, _currentT);
			}

			return 0;
		}
	}
	public GridPoint Location { get { return _location; } }
	public CIGUnlockBuilding UnlockBuilding { get { return _unlockBuilding; } }

	public virtual void Awake()
	{
		_spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
	}

	public virtual void Update()
	{
		if (_isTravelling && SegmentWithinPath(_currentSegment))
		{
			// Distance is measured in t units. The modifier is 1 / segment length, so speed is in
			// world units per second. Example: speed 1, dt 0.5, segment length 2 advances t by
			// 0.25.
			float distanceToTravel = speed * Time.deltaTime * _pathSpeedMods[_currentSegment];
			if (TravelDirection > 0)
			{
				// A loop rather than an if, so one long frame can cross several segments.
				while (_currentT + distanceToTravel > 1)
				{
					//jump to the next segment
					_currentSegment++;

					if (!SegmentWithinPath(_currentSegment))
					{
						//we are going past the end of the path - we will fix the following of next iteration
						break;
					}

					//adjust how far we went out of the previous segment
					distanceToTravel = (_currentT + distanceToTravel) - 1f;
					// The leftover t is rescaled so the world distance carries over. Example: 0.2
					// of a length-2 segment (0.4 units) becomes 0.1 of a length-4 segment.
					distanceToTravel *= (_pathSpeedMods[_currentSegment] / _pathSpeedMods[_currentSegment - 1]);

					//get ready to reach next t
					_currentT = 0f;
				}
			}
			else if (TravelDirection < 0)
			{
				while (_currentT - distanceToTravel < 0)
				{
					//jump to the next segment
					_currentSegment--;
					if (!SegmentWithinPath(_currentSegment))
					{
						break;
					}
					//adjust how far we went out of the previous segment
					distanceToTravel = (_currentT - distanceToTravel) * -1f;
					distanceToTravel *= (_pathSpeedMods[_currentSegment] / _pathSpeedMods[_currentSegment + 1]);

					//get ready to reach next t
					_currentT = 1;
				}
			}

			if (SegmentWithinPath(_currentSegment))
			{
				//interpolate within the segment
				GridPoint p1 = _path[_currentSegment];
				GridPoint p2 = _path[_currentSegment + 1];
				GridPoint p2minP1 = p2 - p1;
				if (TravelDirection > 0)
				{
					_currentT += distanceToTravel;
				}
				else if (TravelDirection < 0)
				{
					_currentT -= distanceToTravel;
				}

				_location = p1 + new GridPoint(p2minP1.u * _currentT, p2minP1.v * _currentT);

				if (_currentSegment >= 0 && _currentSegment < _flyingHeight.Length - 1)
				{
					float startHeight = _flyingHeight[_currentSegment];
					float targetHeight = _flyingHeight[_currentSegment + 1];
					_flyingHeightOffset = _flyingHeightUnit * Mathf.Lerp(startHeight, targetHeight, _currentT);
					spriteAnimationIndex = 1;
				}
				else
				{
					_flyingHeightOffset = Vector3.zero;
				}
				// choose the direction that we are facing

				var directionToTarget = new Vector2(p2minP1.u, p2minP1.v);
				float maxDirectionDot = 0;
				int dirIdx = 0;

				// Picks the direction with the largest positive dot product against the travel
				// vector. If none is positive, index 0 is used.
				for (int i = 0; i < spriteDirections.Length && i < sprites.Length; ++i)
				{
					var dir = spriteDirections[i];
					var dot = Vector2.Dot(directionToTarget * TravelDirection, dir);
					if (dot > maxDirectionDot)
					{
						maxDirectionDot = dot;
						dirIdx = i;
					}
				}

				// With four or fewer sprites there is one frame per direction, so only frame 0
				// exists.
				if (sprites.Length <= 4)
				{
					spriteAnimationIndex = 0;
				}

				// Sprites are laid out in blocks of spriteSheetSize frames per direction.
				_spriteRenderer.sprite = sprites[dirIdx * spriteSheetSize + (int)spriteAnimationIndex];
			}
			else
			{
				//we reached the end of the path
				_currentSegment = TravelDirection > 0 ? _path.Length - 1 : 0;
				_location = _path[_currentSegment];
				_currentT = 0;
				if (_currentSegment >= 0 && _currentSegment < _flyingHeight.Length)
				{
					_flyingHeightOffset = _flyingHeightUnit * _flyingHeight[_currentSegment];
				}
				else
				{
					_flyingHeightOffset = Vector3.zero;
				}
				FireOnTargetReachedEvent();
			}
		}
		else
		{
			spriteAnimationIndex = 0;
			// Idle uses _idleDirection, cast to int, as the direction block.
			_spriteRenderer.sprite = sprites[(int)_idleDirection * spriteSheetSize + (int)spriteAnimationIndex];

		}

		UpdateTransform();
	}

	public virtual void SpawnAt(IsometricGrid grid, CIGUnlockBuilding.SVehicleSpawnInfo spawnInfo)
	{
		transform.parent = grid.transform;

		_grid = grid;
		_unlockBuilding = spawnInfo.unlockBuilding;
		_path = spawnInfo.path;
		_isTravelling = true;
		// One modifier per waypoint. With fewer than two waypoints they stay 0, so Update advances
		// by 0.
		_pathSpeedMods = new float[_path.Length];
		_flyingHeight = spawnInfo.flyingHeight;
		_idleDirection = spawnInfo.idleDirection;
		if (spawnInfo.path.Length > 0)
		{
			_location = spawnInfo.path[0];

			// Cache speed modifiers for each segment so we can equalize travel speed (the distance
			// will change based on terrain dimensions, which is why we precompute now).
			if (spawnInfo.path.Length > 1)
			{
				for (int i = 0; i < _path.Length - 1; ++i)
				{
					var gp = grid.GetPositionForGridPoint(_path[i]);
					Vector3 startingPoint = new Vector3(gp.x, gp.y);
					gp = grid.GetPositionForGridPoint(_path[i + 1]);
					Vector3 endingPoint = new Vector3(gp.x, gp.y);

					// Height is included in segment length, so rising segments take longer in t.
					if (i < _flyingHeight.Length)
					{
						startingPoint += _flyingHeightUnit * _flyingHeight[i];
					}
					if ((i + 1) < _flyingHeight.Length)
					{
						endingPoint += _flyingHeightUnit * _flyingHeight[i + 1];
					}

					_pathSpeedMods[i] = 1.0f / (endingPoint - startingPoint).magnitude;
					startingPoint = endingPoint;
				}

				//for the last waypoint we don't have an end point, just use the mod that came from the prev segment
				_pathSpeedMods[_pathSpeedMods.Length - 1] = _pathSpeedMods[_pathSpeedMods.Length - 2];
			}
		}


		UpdateTransform();
		SetVisibility(true);
	}

	public virtual void StartTravelling()
	{
		_isTravelling = true;
	}

	public virtual void StopTravelling()
	{
		_isTravelling = false;
	}

	public void SetVisibility(bool visible)
	{
		_spriteRenderer.enabled = visible;
	}

	public void ReverseTravelDirection()
	{
		// At the last waypoint no segment starts there, so step back to the final segment.
		_currentSegment = (_currentSegment == _path.Length - 1) ? _path.Length - 2 : _currentSegment == 0 ? 0 : _currentSegment;
		TravelDirection *= -1;
		if (TravelDirection < 0)
		{
			_currentT = 1f - _currentT;
		}
	}

	public Vector3 GetPositionForGridPoint(GridPoint location)
	{
		var pos = _grid.GetPositionForGridPoint(location);
		return new Vector3(pos.x, pos.y);
	}
	protected virtual void UpdateTransform()
	{
		var vehiclePos = GetPositionForGridPoint(_location);
		vehiclePos.z = 0;
		transform.localPosition = vehiclePos + _flyingHeightOffset;

		_spriteRenderer.sortingOrder = GridTile.GetSortingOrder(new GridIndex(_location), new GridSize(sizeInTilesU, sizeInTilesV));
	}

	#region internal functions

	private void FireOnTargetReachedEvent()
	{
		if (OnTargetReachedEvent != null)
		{
			OnTargetReachedEvent(this);
		}
	}

	/// <summary>
	/// True only when startWp and startWp + travelDirection are both valid waypoint indices.
	/// </summary>
	bool SegmentWithinPath(int startWp, int travelDirection = 1)
	{
		return startWp >= 0 && startWp < _path.Length && (startWp + travelDirection) >= 0 && (startWp + travelDirection) < _path.Length;
	}

	#endregion
}
