/*
 * Draws a vehicle's shadow: each frame it offsets itself opposite the vehicle's flying height,
 * copies a sorting order from the vehicle's grid location, and picks the direction sprite that
 * best matches the vehicle's movement since the previous frame.
 */
using LanvoRix;
using UnityEngine;

public class UnlockVehicleShadowController : MonoBehaviour
{
	#region Inspector

	[SerializeField]
	private int spriteSheetSize = 1;

	[SerializeField]
	private int _sizeInTilesU = 0;

	[SerializeField]
	private int _sizeInTilesV = 0;

	[SerializeField]
	private float spriteAnimationIndex;

	[SerializeField]
	private Sprite[] sprites;

	[SerializeField]
	private Vector2[] spriteDirections = {
		new Vector2(0, 1),
		new Vector2(1, 0),
		new Vector2(0, -1),
		new Vector2(-1, 0)
	};

	[SerializeField]
	private UnlockBuildingVehicle _vehicle;

	#endregion

	#region private variables

	private GridPoint _lastLocation;
	private SpriteRenderer _spriteRenderer;
	private Vector3 _flyingHeightUnit = new Vector3(0, 1).normalized;

	#endregion

	protected virtual void Awake()
	{
		_spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		if (_vehicle != null)
			_lastLocation = _vehicle.Location;
	}

	protected virtual void Update()
	{
		if (_vehicle != null)
		{
			// Negating the flying height moves the shadow the opposite way along the same unit
			// vector, e.g. height 2 gives (0, -2, 0).
			transform.localPosition = _flyingHeightUnit * -1 * _vehicle.FlyingHeight;

			//sorting order - wee don't want to update it in manager because the changes are too minuscule
			_spriteRenderer.sortingOrder = GridTile.GetSortingOrder(new GridIndex(_vehicle.Location), new GridSize(_sizeInTilesU, _sizeInTilesV));

			var deltaLocation = _vehicle.Location - _lastLocation;
			_lastLocation = _vehicle.Location;
			var directionToTarget = new Vector2(deltaLocation.u, deltaLocation.v);
			// Starting at 0 means only a positive dot product can win, so a vehicle that did not
			// move keeps direction index 0.
			float maxDirectionDot = 0;
			int dirIdx = 0;

			for (int i = 0; i < spriteDirections.Length && i < sprites.Length; i++)
			{
				var dir = spriteDirections[i];
				var dot = Vector2.Dot(directionToTarget, dir);
				if (dot > maxDirectionDot)
				{
					maxDirectionDot = dot;
					dirIdx = i;
				}
			}
			// Sprites are grouped spriteSheetSize per direction, e.g. direction 2, sheet size 3
			// and animation index 1 read sprites[7].
			_spriteRenderer.sprite = sprites[dirIdx * spriteSheetSize + (int)spriteAnimationIndex];
		}
	}
}
