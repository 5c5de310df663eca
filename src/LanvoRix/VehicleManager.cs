/*
 * Keeps two lookups by grid index, one of roads and one of tiles, which change only through its
 * Did and Will notifications. It also keeps the road type being built, with -1 for none.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanvoRix {
    /// <summary>
    /// Keeps what the island's vehicles need to know: where the roads are, which tiles stand on
    /// the grid, and whether roads are being built.
    /// </summary>
    public class VehicleManager : MonoBehaviour {
        private readonly Dictionary<GridIndex, Road> _roads = new Dictionary<GridIndex, Road>();
        private readonly Dictionary<GridIndex, GridTile> _tiles = new Dictionary<GridIndex, GridTile>();
        /// <summary>
        /// -1 means no road building, so a negative type given to WillBeginBuildingRoads also
        /// leaves isBuildingRoads false.
        /// </summary>
        private int _roadTypeBeingBuilt = -1;

        public bool isBuildingRoads { get { return _roadTypeBeingBuilt >= 0; } }

        /// <summary>
        /// Gives null for an index with no road recorded; GetTileAt does the same for tiles.
        /// </summary>
        public Road GetRoadAt(GridIndex index) {
            Road road;
            return _roads.TryGetValue(index, out road) ? road : null;
        }

        public GridTile GetTileAt(GridIndex index) {
            GridTile tile;
            return _tiles.TryGetValue(index, out tile) ? tile : null;
        }

        public void WillBeginBuildingRoads(int roadType) {
            _roadTypeBeingBuilt = roadType;
        }

        public void DidFinishBuildingRoads(int roadType) {
            _roadTypeBeingBuilt = -1;
        }

        /// <summary>
        /// A second build at the same index replaces the earlier road.
        /// </summary>
        public void DidBuildRoadAt(GridIndex index, Road road) {
            _roads[index] = road;
        }

        /// <summary>
        /// Removes by index alone; an index with no entry is left as it is.
        /// </summary>
        public void WillDestroyRoadAt(GridIndex index, Road road) {
            _roads.Remove(index);
        }

        public void DidBuildTileAt(GridIndex index, GridTile tile) {
            _tiles[index] = tile;
        }

        public void WillDestroyTileAt(GridIndex index, GridTile tile) {
            _tiles.Remove(index);
        }
    }
}
