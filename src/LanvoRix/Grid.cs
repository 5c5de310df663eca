using System;
using UnityEngine;

namespace LanvoRix {
    /// <summary>
    /// A cell of an isometric grid. Negative values mark an invalid index.
    /// </summary>
    [Serializable]
    public struct GridIndex {
        public int u;
        public int v;

        public GridIndex(int u, int v) {
            this.u = u;
            this.v = v;
        }

        /// <summary>
        /// The cell that holds the point.
        /// </summary>
        public GridIndex(GridPoint point) : this(Mathf.FloorToInt(point.u), Mathf.FloorToInt(point.v)) { }

        public static GridIndex invalid { get { return new GridIndex(-1, -1); } }

        public bool isInvalid { get { return u < 0 || v < 0; } }

        public override string ToString() {
            return string.Format("({0},{1})", u, v);
        }
    }

    /// <summary>
    /// The number of cells a tile takes along u and v.
    /// </summary>
    [Serializable]
    public struct GridSize {
        public int u;
        public int v;

        public GridSize(int u, int v) {
            this.u = u;
            this.v = v;
        }
    }

    /// <summary>
    /// A point in grid space: cell (u, v) covers the points from (u, v) to (u + 1, v + 1).
    /// </summary>
    [Serializable]
    public struct GridPoint {
        public float u;
        public float v;

        public GridPoint(float u, float v) {
            this.u = u;
            this.v = v;
        }

        public GridPoint(GridIndex index) : this(index.u, index.v) { }

        public static GridPoint operator +(GridPoint a, GridPoint b) {
            return new GridPoint(a.u + b.u, a.v + b.v);
        }

        public static GridPoint operator -(GridPoint a, GridPoint b) {
            return new GridPoint(a.u - b.u, a.v - b.v);
        }
    }

    /// <summary>
    /// One cell of an IsometricGrid: its terrain type and the tile that stands on it.
    /// </summary>
    public class GridElement {
        public GridElement(IsometricGrid grid, GridIndex index, int type) {
            Grid = grid;
            Index = index;
            Type = type;
        }

        public GridTile Tile { get; set; }
        public IsometricGrid Grid { get; private set; }
        public GridIndex Index { get; private set; }
        public int Type { get; private set; }

        /// <summary>
        /// The cell's lowest corner, relative to the grid.
        /// </summary>
        public Vector2 Origin { get { return Grid.GetPositionForGridPoint(new GridPoint(Index)); } }
    }

    /// <summary>
    /// An isometric grid of cells. A cell's u runs up and to the right on screen, its v up and to
    /// the left; a tile's index is its far (highest) cell and its footprint extends toward lower
    /// u and v.
    /// </summary>
    public class IsometricGrid : MonoBehaviour {
        [SerializeField]
        private GridSize _size = new GridSize(16, 16);

        /// <summary>
        /// The terrain type of each cell, row by row: types[v * size.u + u]. Cells past its end are
        /// of type 0.
        /// </summary>
        [SerializeField]
        private int[] _types = new int[0];

        /// <summary>
        /// The width and height of one cell's diamond, in island units.
        /// </summary>
        public Vector2 elementSize = new Vector2(1f, 0.5f);

        /// <summary>
        /// A depth in front of every placed tile.
        /// </summary>
        public float zNear = -1f;

        private GridElement[] _elements;

        public GridSize Size { get { return _size; } }

        public GridElement this[int u, int v] {
            get {
                if (u < 0 || v < 0 || u >= _size.u || v >= _size.v) {
                    return null;
                }
                if (_elements == null) {
                    _elements = new GridElement[_size.u * _size.v];
                    for (int i = 0; i < _elements.Length; i++) {
                        _elements[i] = new GridElement(this, new GridIndex(i % _size.u, i / _size.u), i < _types.Length ? _types[i] : 0);
                    }
                }
                return _elements[v * _size.u + u];
            }
        }

        public GridElement this[GridIndex index] { get { return this[index.u, index.v]; } }

        /// <summary>
        /// Puts the tile on the cells of its footprint. Forced, it takes them whatever stands
        /// there; else only the free ones.
        /// </summary>
        public void AddTileAt(GridTile tile, GridIndex index, bool forced) {
            foreach (GridElement element in Footprint(index, tile.currentSize)) {
                if (forced || element.Tile == null) {
                    element.Tile = tile;
                }
            }
        }

        /// <summary>
        /// Frees the cells of a footprint. Forced, it frees them all; else only those that hold
        /// the tile found at index.
        /// </summary>
        public void RemoveAtIndex(GridIndex index, GridSize size, bool forced) {
            GridElement first = this[index];
            GridTile tile = first == null ? null : first.Tile;
            foreach (GridElement element in Footprint(index, size)) {
                if (forced || element.Tile == tile) {
                    element.Tile = null;
                }
            }
        }

        /// <summary>
        /// Moves a tile from the footprint at oldIndex, in either orientation, to its own index.
        /// </summary>
        public void MoveTileFrom(GridTile tile, GridIndex oldIndex, bool forced) {
            int reach = Mathf.Max(tile.size.u, tile.size.v);
            foreach (GridElement element in Footprint(oldIndex, new GridSize(reach, reach))) {
                if (element.Tile == tile) {
                    element.Tile = null;
                }
            }
            AddTileAt(tile, tile.index, forced);
        }

        /// <summary>
        /// The cells of a footprint within the grid: from index back toward lower u and v.
        /// </summary>
        private System.Collections.Generic.IEnumerable<GridElement> Footprint(GridIndex index, GridSize size) {
            for (int v = index.v; v > index.v - size.v; v--) {
                for (int u = index.u; u > index.u - size.u; u--) {
                    GridElement element = this[u, v];
                    if (element != null) {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// The tiles on the cells that share an edge with the tile's footprint.
        /// </summary>
        public System.Collections.Generic.List<GridTile> GetNeighbourTiles(GridTile tile) {
            var neighbours = new System.Collections.Generic.List<GridTile>();
            GridIndex index = tile.index;
            GridSize size = tile.currentSize;
            for (int v = index.v - size.v; v <= index.v + 1; v++) {
                for (int u = index.u - size.u; u <= index.u + 1; u++) {
                    bool insideU = u > index.u - size.u && u <= index.u;
                    bool insideV = v > index.v - size.v && v <= index.v;
                    // Edge neighbours lie inside the footprint's span on exactly one axis.
                    if (insideU == insideV) {
                        continue;
                    }
                    GridElement element = this[u, v];
                    if (element != null && element.Tile != null && element.Tile != tile && !neighbours.Contains(element.Tile)) {
                        neighbours.Add(element.Tile);
                    }
                }
            }
            return neighbours;
        }

        /// <summary>
        /// The island position of a grid point, relative to the grid.
        /// </summary>
        public Vector2 GetPositionForGridPoint(GridPoint point) {
            return new Vector2((point.u - point.v) * elementSize.x * 0.5f, (point.u + point.v) * elementSize.y * 0.5f);
        }

        /// <summary>
        /// The cell under an island position, or GridIndex.invalid outside the grid.
        /// </summary>
        public GridIndex ConvertIslandCoordinateToGridIndex(Vector2 position) {
            Vector2 local = position - (Vector2)transform.position;
            float a = local.x / (elementSize.x * 0.5f);
            float b = local.y / (elementSize.y * 0.5f);
            GridIndex index = new GridIndex(new GridPoint((a + b) * 0.5f, (b - a) * 0.5f));
            if (index.isInvalid || index.u >= _size.u || index.v >= _size.v) {
                return GridIndex.invalid;
            }
            return index;
        }
    }
}
