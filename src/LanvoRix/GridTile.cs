using UnityEngine;

namespace LanvoRix {
    /// <summary>
    /// Anything that stands on the cells of an IsometricGrid: its footprint, place and state.
    /// </summary>
    public class GridTile : MonoBehaviour {
        public enum Status {
            Preview,
            Moving,
            Created,
            Destroyed
        }

        // Each cell of depth puts a tile this much further back.
        private const float DepthPerCell = 0.01f;

        public GridSize size = new GridSize(1, 1);
        public bool canMirror;
        public int requiredGridType;
        public Status status;

        [SerializeField]
        private GridIndex _index = GridIndex.invalid;
        [SerializeField]
        private bool _mirrored;
        [SerializeField]
        private bool _hidden;

        public GridIndex index { get { return _index; } set { _index = value; } }

        public bool mirrored { get { return _mirrored; } set { _mirrored = value; } }

        public bool hidden {
            get { return _hidden; }
            set {
                _hidden = value;
                SpriteRenderer sr = GetComponent<SpriteRenderer>();
                if (sr != null) sr.enabled = !value;
            }
        }

        /// <summary>
        /// The footprint as placed: a mirrored tile swaps its u and v extents.
        /// </summary>
        public GridSize currentSize { get { return _mirrored ? new GridSize(size.v, size.u) : size; } }

        public IsometricGrid grid { get { return transform.parent == null ? null : transform.parent.GetComponent<IsometricGrid>(); } }

        /// <summary>
        /// The element at the tile's index, or null when it is not over its grid.
        /// </summary>
        public GridElement element { get { return grid == null ? null : grid[_index]; } }

        /// <summary>
        /// Places the tile over the middle of its footprint, and sorts it with the tiles around it.
        /// </summary>
        public void UpdateTransform() {
            IsometricGrid grid = this.grid;
            if (grid == null) return;

            GridSize current = currentSize;
            GridPoint middle = new GridPoint(_index.u + 1 - current.u * 0.5f, _index.v + 1 - current.v * 0.5f);
            Vector2 position = grid.GetPositionForGridPoint(middle);
            transform.localPosition = new Vector3(position.x, position.y, (middle.u + middle.v) * DepthPerCell);

            Vector3 scale = transform.localScale;
            scale.x = _mirrored ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x);
            transform.localScale = scale;

            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.sortingOrder = GetSortingOrder(_index, current);
        }

        /// <summary>
        /// The sorting order of a footprint: the nearer its middle is to the front (low u + v),
        /// the higher, so tiles in front draw over tiles behind.
        /// </summary>
        public static int GetSortingOrder(GridIndex index, GridSize size) {
            return -(2 * index.u - size.u + 1 + 2 * index.v - size.v + 1);
        }
    }
}
