using UnityEngine;
using System.Collections.Generic;
using TELLETOR;

namespace LanvoRix {
    /// <summary>
    /// Builders allow its given island to build, move, and destroy 
    /// buildings on its isometric grid.
    /// 
    /// Usage:
    ///
    ///   Builder builder = island.builder;
    ///   builder.BeginBuild(prefab);
    ///   builder.FinishBuild();
    ///   builder.DestroyTile(tile);
    /// </summary>
    public class Builder : MonoBehaviour {
        /// <summary>
        /// Delegate for custom Builder event TileBuilt.
        /// </summary>
        public delegate void TileBuilt(GridTile tile);

        /// <summary>
        /// Delegate for custom Builder event TileDestroyed.
        /// </summary>
        public delegate void TileDestroyed(GridTile tile, GridTile.Status priorStatus);

        #region OnBuild

        /// <summary>
        /// Reference to the island containing this Builder.
        /// </summary>
        [SelfReference]
        public IsometricIsland island;

        /// <summary>
        /// Optional reference to the IsometricGrid associated with this 
        /// builder, typically the island's active grid.
        /// </summary>
        [ChildReference]
        public IsometricGrid grid;

        private bool _isBuilding;
        private GridTile _currentTile;

        protected virtual void Awake() {
            _isBuilding = false;
            _currentTile = null;

            _isBuildingRoad = false;
            _currentRoadPrefab = null;
            _currentRoadType = -1;
            _currentRoadTiles = new List<GridTile>();
            _removedRoadTiles = new List<KeyValuePair<GridTile, GridIndex>>();
            _originalIndex = GridIndex.invalid;

            _tilesHidden = false;
            _roadsHidden = false;
        }

        protected virtual void OnGridDeserialized() {
            // Optional: inheriting classes can override this to do something
            // when island grids are deserialized.
        }

        /// <summary>
        /// Returns true if we're actively building.
        /// </summary>
        /// <value><c>true</c> if this instance is building; otherwise, <c>false</c>.</value>
        public bool isBuilding { get { return _isBuilding; } }

        /// <summary>
        /// Returns the GridTile we're currently building.
        /// </summary>
        /// <value>The current tile.</value>
        public GridTile currentTile { get { return _currentTile; } }

        /// <summary>
        /// Called when a GridTile is built and added to the grid.
        /// </summary>
        public event TileBuilt OnTileBuild;

        /// <summary>
        /// Called when a Gridtile is destroyed.
        /// </summary>
        public event TileDestroyed OnTileDestroyed;

        /// <summary>
        /// Begins building a tile. Both the CancelBuild and FinishBuild 
        /// functions must be called after this. Calling BeginBuild 
        /// before finishing with the last call to BeginBuild will
        /// result in a warning.
        /// </summary>
        /// <param name="prefab">The prefab object to begin building with.</param>
        public void BeginBuild(GameObject prefab) => BeginBuild(prefab, GridIndex.invalid, false);

        /// <summary>
        /// Begins building a tile. Both the CancelBuild and FinishBuild 
        /// functions must be called after this. Calling BeginBuild 
        /// before finishing with the last call to BeginBuild will
        /// result in a warning.
        /// </summary>
        /// <param name="prefab">The prefab object to begin building with.</param>
        public void BeginBuild(GameObject prefab, bool mirrored) => BeginBuild(prefab, GridIndex.invalid, mirrored);

        /// <summary>
        /// Begins building a tile. Both the CancelBuild and FinishBuild 
        /// functions must be called after this. Calling BeginBuild 
        /// before finishing with the last call to BeginBuild will
        /// result in a warning.
        /// </summary>
        /// <param name="prefab">The prefab object to begin building with.</param>
        /// <param name="indexHint">Suggested placement index.</param>
        public void BeginBuild(GameObject prefab, GridIndex indexHint) => BeginBuild(prefab, indexHint, false);

        /// <summary>
        /// Begins building a tile. Both the CancelBuild and FinishBuild 
        /// functions must be called after this. Calling BeginBuild 
        /// before finishing with the last call to BeginBuild will
        /// result in a warning.
        /// </summary>
        /// <param name="prefab">The prefab object to begin building with.</param>
        /// <param name="indexHint">Suggested placement index.</param>
        public void BeginBuild(GameObject prefab, GridIndex indexHint, bool mirrored) {
            if (_isBuilding) {
                Debug.LogWarning("Can't begin building because this Builder is already building.");
                return;
            }

            if (grid == null) {
                Debug.LogError("Can't begin building because no grid could be found.");
                return;
            }

            GameObject cloned_object = GameObject.Instantiate(prefab);
            GridTile cloned_tile = cloned_object.GetComponent<GridTile>();

            if (cloned_tile == null) {
                Debug.LogError("Can't build " + prefab + " because it has no GridTile component.");
                GameObject.Destroy(cloned_object);
                return;
            }

            cloned_object.name = prefab.name;

            GridSize size = cloned_tile.size;
            if (mirrored) {
                // A mirrored tile swaps its u and v extents. The same swap is done in BuildAt and
                // CanBuildTile, and all three must stay in step.
                size = new GridSize(size.v, size.u);
            }

            if (indexHint.isInvalid) {
                indexHint = grid.ConvertIslandCoordinateToGridIndex(island.islandCamera.transform.position);
                if (indexHint.isInvalid) {
                    indexHint.u = grid.Size.u / 2;
                    indexHint.v = grid.Size.v / 2;
                }
            }

            // Shifts the hint by half the footprint so the tile, which extends back from its
            // index, ends up roughly centred on the hint. For a 4x2 tile at (10,10) the index
            // becomes (12,11). The shift is clamped to the last row and column.
            indexHint.u += size.u / 2;
            if (indexHint.u >= grid.Size.u) {
                indexHint.u = grid.Size.u - 1;
            }

            indexHint.v += size.v / 2;
            if (indexHint.v >= grid.Size.v) {
                indexHint.v = grid.Size.v - 1;
            }

            var final_index = indexHint;
            if (!CanBuildTile(cloned_tile, grid, final_index, mirrored, false)) {
                var test_index = GridIndex.invalid;
                // Starts the search bound at u+v, which is larger than any in-grid distance, so
                // the first fitting spot is always taken.
                float nearest_distance = grid.Size.u + grid.Size.v;
                bool found_suitable_tile = false;

                // Searches square rings of growing radius around the hint, stopping after the
                // first ring that holds any buildable spot. Inside that ring the closest Euclidean
                // spot wins. A spot in ring 2 at distance 2 can beat a ring-2 corner at about
                // 2.83, but a later ring is never checked once one fits. If nothing fits,
                // final_index stays the hint and the preview shows red.
                for (int ring_size = 1; ring_size < grid.Size.u + grid.Size.v; ring_size++) {
                    for (int i = -ring_size; i <= ring_size; i++) {
                        test_index.u = indexHint.u + i;
                        test_index.v = indexHint.v - ring_size;
                        float dist = Mathf.Sqrt((indexHint.u - test_index.u) * (indexHint.u - test_index.u) + (indexHint.v - test_index.v) * (indexHint.v - test_index.v));
                        if (dist < nearest_distance && CanBuildTile(cloned_tile, grid, test_index, mirrored, false)) {
                            nearest_distance = dist;
                            final_index = test_index;
                            found_suitable_tile = true;
                        }

                        test_index.v = indexHint.v + ring_size;
                        dist = Mathf.Sqrt((indexHint.u - test_index.u) * (indexHint.u - test_index.u) + (indexHint.v - test_index.v) * (indexHint.v - test_index.v));
                        if (dist < nearest_distance && CanBuildTile(cloned_tile, grid, test_index, mirrored, false)) {
                            nearest_distance = dist;
                            final_index = test_index;
                            found_suitable_tile = true;
                        }
                    }

                    // Covers the left and right edges of the ring. The ends are excluded because
                    // the top and bottom rows above already tested the corners.
                    for (int i = -ring_size + 1; i <= ring_size - 1; i++) {
                        test_index.v = indexHint.v + i;
                        test_index.u = indexHint.u - ring_size;
                        float dist = Mathf.Sqrt((indexHint.u - test_index.u) * (indexHint.u - test_index.u) + (indexHint.v - test_index.v) * (indexHint.v - test_index.v));
                        if (dist < nearest_distance && CanBuildTile(cloned_tile, grid, test_index, mirrored, false)) {
                            nearest_distance = dist;
                            final_index = test_index;
                            found_suitable_tile = true;
                        }

                        test_index.u = indexHint.u + ring_size;
                        dist = Mathf.Sqrt((indexHint.u - test_index.u) * (indexHint.u - test_index.u) + (indexHint.v - test_index.v) * (indexHint.v - test_index.v));
                        if (dist < nearest_distance && CanBuildTile(cloned_tile, grid, test_index, mirrored, false)) {
                            nearest_distance = dist;
                            final_index = test_index;
                            found_suitable_tile = true;
                        }
                    }

                    if (found_suitable_tile)
                        break;
                }
            }

            _isBuilding = true;
            _currentTile = cloned_tile;
            cloned_tile.status = GridTile.Status.Preview;

            UpdateCurrentTile(_currentTile, final_index, mirrored);

            if (island.input != null) island.input.CenterViewOn(_currentTile.gameObject, true);
        }

        /// <summary>
        /// Begins moving a clone tile. Both the CancelBuild and FinishBuild 
        /// functions must be called after this. calling BeginMove 
        /// before finishing with the last call to BeginMove will
        /// result in a warning.
        /// </summary>
        /// <param name="clone">The object to begin moving.</param>
        public void BeginMove(GameObject clone) {
            if (_isBuilding) {
                Debug.LogWarning("Can't moving building because this Builder is already building.");
                return;
            }

            if (grid == null) {
                Debug.LogError("Can't begin moving because no grid could be found.");
                return;
            }

            GridTile cloned_tile = clone.GetComponent<GridTile>();
            if (cloned_tile == null) {
                Debug.LogError("Can't move " + clone + " because it has no GridTile component.");
                GameObject.Destroy(clone);
                return;
            }

            // Takes the tile out of the grid first, so its own cells count as free while it is
            // being moved. CancelBuild relies on _originalIndex to put it back.
            GridIndex moved_index = cloned_tile.index;
            WillDestroyTile(cloned_tile, moved_index, cloned_tile.currentSize);
            grid.RemoveAtIndex(moved_index, cloned_tile.currentSize, false);
            // A moved tile stays visible even while other buildings are hidden, so the player can
            // see what they are carrying.
            if (tilesHidden) {
                cloned_tile.hidden = false;
            }
            _originalIndex = moved_index;
            _isBuilding = true;
            _currentTile = cloned_tile;
            cloned_tile.status = GridTile.Status.Moving;

            UpdateCurrentTile(_currentTile, moved_index, cloned_tile.mirrored);
            DidDestroyTile(cloned_tile, moved_index, cloned_tile.currentSize);

            if (island.input != null) island.input.CenterViewOn(_currentTile.gameObject, true);
        }

        /// <summary>
        /// Updates the position of the GridTile we're currently building to 
        /// the specified grid index.
        /// </summary>
        /// <param name="newIndex">A valid index of grids.</param>
        public void UpdateBuild(GridIndex newIndex) {
            if (!_isBuilding) return;

            UpdateBuild(newIndex, _currentTile.mirrored);
        }

        public void UpdateBuild(bool mirrored) {
            if (!_isBuilding) return;

            UpdateBuild(_currentTile.index, mirrored);
        }

        /// <summary>
        /// Updates the position of the GridTile we're currently building to 
        /// the specified grid index.
        /// </summary>
        /// <param name="newIndex">A valid index of grids.</param>
        public void UpdateBuild(GridIndex newIndex, bool mirrored) {
            if (!_isBuilding) return;

            if (newIndex.isInvalid) {
                newIndex = _currentTile.index;
            }

            if (mirrored && !_currentTile.canMirror) {
                mirrored = false;
            }

            UpdateCurrentTile(_currentTile, newIndex, mirrored);
        }

        /// <summary>
        /// Cancels the current building. This call must be 
        /// made after <see cref="BeginBuild"/>.
        /// </summary>
        public void CancelBuild() {
            if (!_isBuilding) return;

            bool destroy = true;
            // A cancelled move tries to put the tile back where it was. Only if that fails is the
            // tile destroyed. A new preview is always destroyed.
            if (_currentTile.status == GridTile.Status.Moving && BuildAt(_currentTile, _originalIndex, _currentTile.mirrored, false)) {
                destroy = false;
            }

            if (destroy) {
                DestroyTile(_currentTile);
            }

            _currentTile = null;
            _isBuilding = false;
            _originalIndex = GridIndex.invalid;
        }

        /// <summary>
        /// Finishes the current building.
        /// </summary>
        /// <returns>The GridTile that was just built or null if we failed.</returns>
        public GridTile FinishBuild() {
            if (!_isBuilding)
                return null;

            if (BuildAt(_currentTile, _currentTile.index, _currentTile.mirrored, false)) {
                GridTile tile = _currentTile;

                _currentTile = null;
                _isBuilding = false;
                _originalIndex = GridIndex.invalid;
                return tile;
            }
            // On failure this runs CancelBuild, so a failed move returns to its original place
            // instead of being lost.
            CancelBuild();
            return null;
        }

        #endregion

        #region OnRoad

        private bool _isBuildingRoad;
        private GameObject _currentRoadPrefab;
        private int _currentRoadType;
        private List<GridTile> _currentRoadTiles;
        private List<KeyValuePair<GridTile, GridIndex>> _removedRoadTiles;
        private GridIndex _originalIndex;

        private bool _tilesHidden;
        private bool _roadsHidden;

        public bool isBuildingRoad { get {return _isBuildingRoad;} }
        public int currentRoadType { get { return _currentRoadType; } }

        public virtual bool tilesHidden {
            get { return _tilesHidden; }
            set {
                if (value != _tilesHidden) {
                    _tilesHidden = value;
                    if (grid != null) {
                        var grid_size = grid.Size;
                        for (int v = 0; v < grid_size.v; v++) {
                            for (int u = 0; u < grid_size.u; u++) {
                                // Roads and scenery are left out, so the road toggle controls
                                // roads on their own.
                                GridTile tile = grid[u, v].Tile;
                                if (tile != null
                                    && tile.GetComponent<Road>() == null
                                    && tile.GetComponent<Scenery>() == null) {
                                    tile.hidden = _tilesHidden;
                                }
                            }
                        }
                    }
                }
            }
        }

        public virtual bool roadsHidden {
            get { return _roadsHidden; }
            set {
                if (value != _roadsHidden) {
                    _roadsHidden = value;
                    if (grid != null) {
                        var grid_size = grid.Size;
                        for (int v = 0; v < grid_size.v; v++) {
                            for (int u = 0; u < grid_size.u; u++) {
                                GridTile tile = grid[u, v].Tile;
                                if (tile != null && tile.GetComponent<Road>() != null) {
                                    tile.hidden = _roadsHidden;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Begins building roads. Both the CancelRoad and FinishRoad 
        /// functions must be called after this. Calling BeginRoad 
        /// before finishing with the last call to BeginRoad will
        /// result in a warning.
        /// </summary>
        /// <param name="prefab">The prefab object to begin building.</param>
        public void BeginRoad(GameObject prefab) {
            if (_isBuildingRoad) {
                Debug.LogWarning("Can't begin building roads because this Builder is already building roads.");
                return;
            }

            var clonedObject = GameObject.Instantiate(prefab);
            Road cloned_tile = clonedObject.GetComponent<Road>();
            if (cloned_tile == null) {
                GameObject.Destroy(clonedObject);
                Debug.LogWarning("Can't begin building road " + prefab + " because it has no Road component.");
                return;
            }

            _currentRoadType = cloned_tile.type;
            // The clone exists only to read the road type off the prefab. The prefab itself is
            // kept for every cell UpdateRoad places.
            GameObject.Destroy(clonedObject);

            _currentRoadPrefab = prefab;
            _currentRoadTiles.Clear();
            _isBuildingRoad = true;

            VehicleManager vehicleManager = island.vehicleManager;
            if (vehicleManager != null) {
                vehicleManager.WillBeginBuildingRoads(_currentRoadType);
            }
        }

        public void UpdateRoad(GridIndex index) {
            if (!_isBuildingRoad)
                return;

            if (grid == null) {
                return;
            }

            // isInvalid covers the lower bound, and the upper bound is checked here so the element
            // lookup below stays in range.
            if (index.isInvalid || index.u >= grid.Size.u || index.v >= grid.Size.v) {
                return;
            }

            GameObject new_road_object = createRoadObject(_currentRoadPrefab);
            if (new_road_object == null) {
                return;
            }
            GridTile new_road_tile = new_road_object.GetComponent<GridTile>();
            Road new_road = new_road_tile.GetComponent<Road>();

            GridElement element = grid[index.u, index.v];
            var existing_tile = element.Tile;
            if (existing_tile == null) {
                // Empty cell: a normal, unforced build, so the terrain type must match. A failed
                // build destroys the clone.
                if (!BuildAt(new_road_tile, index, false, false)) {
                    GameObject.Destroy(new_road_tile.gameObject);
                } else {
                    _currentRoadTiles.Add(new_road_tile);
                }
            } else if (existing_tile.GetComponent<Road>() != null) {
                Road replaced_road = existing_tile.GetComponent<Road>();
                // A road crossing an existing road becomes a bridge if the types allow it. The old
                // road is deactivated and kept in _removedRoadTiles rather than destroyed, so
                // CancelRoad can restore it. FinishRoad destroys it for good.
                if (new_road.canBuildBridgeOver(replaced_road.type)) {
                    GameObject bridgePrefab = new_road.getBridgePrefab(replaced_road.type);
                    GameObject bridgeObject = createRoadObject(bridgePrefab);
                    if (bridgeObject != null) {
                        grid.RemoveAtIndex(index, existing_tile.currentSize, false);
                        existing_tile.gameObject.SetActive(false);

                        _removedRoadTiles.Add(new KeyValuePair<GridTile, GridIndex>(existing_tile, index));

                        var bridge_tile = bridgeObject.GetComponent<GridTile>();
                        // Forced, so the bridge skips the terrain check. The cell was just
                        // cleared, so nothing else gets removed.
                        BuildAt(bridge_tile, index, false, true);
                        _currentRoadTiles.Add(bridge_tile);
                    }
                }
                // Past this point the plain road clone is never used, whether or not a bridge was
                // built. It is marked Destroyed before Destroy so its own code sees the state.
                new_road_tile.status = GridTile.Status.Destroyed;
                GameObject.Destroy(new_road_tile.gameObject);
            } else {
                new_road_tile.status = GridTile.Status.Destroyed;
                GameObject.Destroy(new_road_tile.gameObject);
            }
        }

        private GameObject createRoadObject(GameObject prefab) {
            var prefabObject = GameObject.Instantiate(prefab);
            var tile = prefabObject.GetComponent<GridTile>();
            if (tile == null) {
                Debug.LogError("Can't build " + prefab + " because it has no GridTile component.");
                GameObject.Destroy(prefabObject);
                return null;
            }

            Road road = tile.GetComponent<Road>();
            if (road == null) {
                Debug.LogError("Can't build " + prefab + " because it has no Road component.");
                tile.status = GridTile.Status.Destroyed;
                GameObject.Destroy(prefabObject);
                return null;
            }

            prefabObject.name = prefab.name;
            return prefabObject;
        }

        /// <summary>
        /// Cancels the current road building and restores the roads that were replaced.
        /// </summary>
        public void CancelRoad() {
            if (!_isBuildingRoad) {
                return;
            }

            // Roads placed this session are destroyed first, so their cells are free again before
            // the replaced roads are put back.
            foreach (GridTile tile in _currentRoadTiles) {
                DestroyTile(tile);
            }

            foreach (KeyValuePair<GridTile, GridIndex> tile in _removedRoadTiles) {
                // Returns without telling the vehicle manager and without resetting the road state
                // if the grid is gone.
                if (grid == null) {
                    return;
                }

                if (tile.Key != null) {
                    tile.Key.gameObject.SetActive(true);
                    // The elements are forced, since the replaced roads were removed from these
                    // exact cells.
                    grid.AddTileAt(tile.Key, tile.Value, true);
                    NotifyRoadsOfRoadChange(tile.Key);
                } else {
                    Debug.LogWarning("tile.Key == null");
                }
            }

            VehicleManager vehicleManager = island.vehicleManager;
            if (vehicleManager != null) {
                vehicleManager.DidFinishBuildingRoads(_currentRoadType);
            }

            _currentRoadPrefab = null;
            _currentRoadType = -1;
            _currentRoadTiles.Clear();
            _removedRoadTiles.Clear();
            _isBuildingRoad = false;
        }

        /// <summary>
        /// Finishes the current road building.
        /// </summary>
        public void FinishRoad() {
            if (!_isBuildingRoad) {
                return;
            }

            VehicleManager vehicleManager = island.vehicleManager;
            if (vehicleManager != null) {
                vehicleManager.DidFinishBuildingRoads(_currentRoadType);
            }

            // The replaced roads have been inactive and outside the grid since UpdateRoad, so
            // destroying them leaves the grid unchanged.
            foreach (KeyValuePair<GridTile, GridIndex> tile in _removedRoadTiles) {
                if (tile.Key != null) {
                    tile.Key.status = GridTile.Status.Destroyed;
                    Destroy(tile.Key.gameObject);
                } else {
                    Debug.LogWarning("tile.Key == null");
                }
            }

            _currentRoadPrefab = null;
            _currentRoadType = -1;
            _currentRoadTiles.Clear();
            _removedRoadTiles.Clear();
            _isBuildingRoad = false;
        }
        #endregion

        #region OnTile
        /// <summary>
        /// Builds a instance of the given tile on the current 
        /// island at the specified index.
        /// </summary>
        /// <param name="prefab">A prefab containing a GridTile component.</param>
        /// <param name="index">An index in the current island's grid.</param>
        /// <returns></returns>
        public bool BuildAt(GameObject prefab, GridIndex index, bool mirrored, bool forced) {
            GameObject cloned_object = GameObject.Instantiate(prefab);
            GridTile cloned_tile = cloned_object.GetComponent<GridTile>();

            if (cloned_tile == null) {
                Debug.LogError("Can't build " + prefab + " because it has no GridTile component.");
                GameObject.Destroy(cloned_object);
                return false;
            }

            cloned_object.name = prefab.name;

            var success = BuildAt(cloned_tile, index, mirrored, forced);
            // The tile here is freshly instantiated, so its status is whatever the prefab holds.
            // The fallback to _originalIndex applies only if the prefab's own status is Moving.
            if (!success && cloned_tile.status == GridTile.Status.Moving) {
                success = BuildAt(cloned_tile, _originalIndex, mirrored, forced);
            }
            if (!success) DestroyTile(cloned_tile);
            return success;
        }

        /// <summary>
        /// Builds an existing GridTile at the specified index.
        /// </summary>
        /// <returns>true if the building was a success</returns>
        /// <param name="tile">A gridtile that may or may not already belong to a grid.</param>
        /// <param name="index">An index in the current island's grid.</param>
        public bool BuildAt(GridTile tile, GridIndex index, bool mirrored, bool forced) {
            if (grid == null) {
                Debug.LogError("Can't build anything because no grid could be found.");
                return false;
            }

            if (!CanBuildTile(tile, grid, index, mirrored, forced)) {
                return false;
            }

            GridSize gridsize = tile.size;
            if (mirrored) {
                gridsize = new GridSize(gridsize.v, gridsize.u);
            }

            Road new_road = tile.GetComponent<Road>();
            var vehicleManager = island.vehicleManager;
            WillBuildTile(tile, index, gridsize, mirrored);

            tile.transform.parent = grid.transform;
            tile.index = index;
            if (new_road == null) {
                tile.hidden = _tilesHidden;
            } else {
                tile.hidden = _roadsHidden;
            }
            tile.mirrored = mirrored;

            // A tile being moved goes through MoveTileFrom using its old index, not AddTileAt.
            // This depends on status still being Moving, so the status changes to Created only
            // after this point.
            if (tile.status == GridTile.Status.Moving) {
                grid.MoveTileFrom(tile, _originalIndex, true);
            } else {
                grid.AddTileAt(tile, index, true);
            }

            if (new_road != null && vehicleManager != null) {
                vehicleManager.DidBuildRoadAt(index, new_road);
            }

            tile.UpdateTransform();
            if (new_road == null && vehicleManager != null) {
                vehicleManager.DidBuildTileAt(index, tile);
            }

            // make sure the tile isn't transparent
            SpriteRenderer sr = tile.GetComponent<SpriteRenderer>();
            if (sr != null) sr.color = Color.white;

            // Subscribers see the tile while its status is still Preview or Moving. Created is set
            // right after.
            if (OnTileBuild != null) OnTileBuild(tile);
            tile.status = GridTile.Status.Created;

            // Road sprites update only after the tile is in the grid, so the neighbours can see
            // the new road.
            NotifyRoadsOfRoadChange(tile);
            DidBuildTile(tile, index, gridsize, mirrored);
            return true;
        }

        public void DestroyTile(GridTile tile) {
            if (tile == null) {
                return;
            }

            GridIndex index = tile.index;
            GridSize size = tile.currentSize;

            WillDestroyTile(tile, index, size);

            // A preview was never added to the grid, so there are no cells to clear and vehicles
            // are not told.
            if (tile.status != GridTile.Status.Preview) {
                var element = tile.element;
                if (element != null) {
                    var grid = element.Grid;
                    if (grid != null) {
                        Road road = tile.GetComponent<Road>();
                        var vehicleManager = island.vehicleManager;
                        if (road == null && vehicleManager != null) {
                            vehicleManager.WillDestroyTileAt(element.Index, tile);
                        }
                        if (road != null && vehicleManager != null) {
                            vehicleManager.WillDestroyRoadAt(element.Index, road);
                        }

                        grid.RemoveAtIndex(element.Index, size, true);
                        if (road != null) {
                            NotifyRoadsOfRoadChange(tile);
                        }
                    } else {
                        // The element has no grid, so only its back reference is cleared.
                        element.Tile = null;
                    }
                }
            }

            // Captured before it is overwritten, so OnTileDestroyed listeners can tell a cancelled
            // preview from a removed building.
            GridTile.Status priorStatus = tile.status;
            tile.status = GridTile.Status.Destroyed;

            if (OnTileDestroyed != null) OnTileDestroyed(tile, priorStatus);
            // Unity's Destroy is deferred to the end of the frame, so DidDestroyTile can still
            // read the tile.
            Destroy(tile.gameObject);

            DidDestroyTile(tile, index, size);
        }

        public bool CanBuild() {
            // Checks the current preview unmirrored, whatever its mirrored flag is. This expects
            // an active build, since _currentTile is not null-checked.
            return CanBuildTile(_currentTile, _currentTile.grid, _currentTile.index, false, false);
        }

        protected virtual bool CanBuildTile(GridTile tile, IsometricGrid grid, GridIndex index, bool mirrored, bool forced) {
            if (index.isInvalid || index.u >= grid.Size.u || index.v >= grid.Size.v) {
                return false;
            }

            if (mirrored && !tile.canMirror) {
                return false;
            }

            GridSize gridsize = tile.size;
            if (mirrored) {
                gridsize = new GridSize(gridsize.v, gridsize.u);
            }

            // The footprint runs from index back toward zero, so a tile of size n needs index >=
            // n-1 on that axis. A 3-wide tile can't sit at u=1, since it would reach u=-1.
            if (gridsize.u > index.u + 1 || gridsize.v > index.v + 1) {
                return false;
            }

            // A tile's index is its far corner: the footprint extends toward lower u and v. A 2x3
            // tile at (5,7) covers u 4..5 and v 5..7.
            for (int v = index.v; v > index.v - gridsize.v; v--) {
                for (int u = index.u; u > index.u - gridsize.u; u--) {
                    var element = grid[u, v];

                    if (element.Tile != null) {
                        // A forced build removes any occupant that is not Scenery, which calls
                        // DestroyTile and fires its events while the check is still running.
                        // Scenery always blocks, even when forced. Tiles removed before a later
                        // cell fails stay destroyed, so a failed forced check can still clear part
                        // of the footprint.
                        if (forced && element.Tile.GetComponent<Scenery>() == null) {
                            Debug.LogWarning(string.Format("In order to build {0} at {1}, we need to remove {2} at ({3},{4})",
                                tile.name, index, element.Tile.name, u, v));
                            DestroyTile(element.Tile);
                        } else {
                            return false;
                        }
                    }

                    // Terrain type is checked only when not forced. Bridges go in through the
                    // forced path, so they skip the type match with the water or ground beneath
                    // them.
                    if (!forced && !CanBuildTileOnElement(tile, grid, element)) {
                        return false;
                    }
                }
            }

            return true;
        }

        protected virtual bool IsElementTypeCompatible(int type, int required) {
            return type == required;
        }

        protected virtual bool CanBuildTileOnElement(GridTile tile, IsometricGrid grid, GridElement element) {
            return IsElementTypeCompatible(element.Type, tile.requiredGridType);
        }

        protected void UpdateCurrentTile(GridTile tile, GridIndex index, bool mirrored) {
            if (grid == null) {
                return;
            }

            // Clamps so the whole footprint stays in the grid. This uses the unmirrored size even
            // when mirrored is set, so a mirrored preview may still overhang and show red.
            if (index.u < tile.size.u - 1) {
                index.u = tile.size.u - 1;
            }

            if (index.u >= grid.Size.u) {
                index.u = grid.Size.u - 1;
            }

            if (index.v < tile.size.v - 1) {
                index.v = tile.size.v - 1;
            }

            if (index.v >= grid.Size.v) {
                index.v = grid.Size.v - 1;
            }

            tile.transform.parent = grid.transform;
            tile.index = index;
            tile.mirrored = mirrored;
            tile.UpdateTransform();

            Vector3 localPos = tile.transform.localPosition;
            // Pushes the preview to the grid's near z so it draws in front of placed tiles.
            localPos.z = grid.zNear;
            tile.transform.localPosition = localPos;

            SpriteRenderer sr = tile.GetComponent<SpriteRenderer>();
            if (sr != null) {
                Color c;

                if (CanBuildTile(tile, grid, index, tile.mirrored, false)) {
                    c = Color.white;
                } else {
                    c = Color.red;
                }
                // Half alpha marks the preview. Red means the spot is not buildable. BuildAt later
                // sets the color back to opaque white.
                c.a *= 0.5f;

                sr.color = c;
            }
        }

        protected virtual void WillBuildTile(GridTile tile, GridIndex index, GridSize size, bool mirrored) {
            // Optional: inheriting classes can override this to do something
            // before buildings are built.
        }

        protected virtual void DidBuildTile(GridTile tile, GridIndex index, GridSize size, bool mirrored) {
            // Optional: inheriting classes can override this to do something
            // after buildings are built.
        }

        protected virtual void WillDestroyTile(GridTile tile, GridIndex index, GridSize size) {
            // Optional: inheriting classes can override this to do something
            // before buildings are destroyed.
        }

        protected virtual void DidDestroyTile(GridTile tile, GridIndex index, GridSize size) {
            // Optional: inheriting classes can override this to do something
            // after buildings are destroyed.
        }

        #endregion

        private static void TryUpdateRoadAt(Road original, IsometricGrid grid, GridIndex index) {
            if (index.isInvalid || index.u >= grid.Size.u || index.v >= grid.Size.v) {
                return;
            }

            GridElement element = grid[index];
            var tile = element.Tile;

            if (tile != null) {
                var road = tile.GetComponent<Road>();
                // Only roads that match the original's type redraw, so crossing road networks keep
                // their own sprites.
                if (road != null && Road.RoadsMatch(road.type, original.type, true)) {
                    road.UpdateSprite();
                }
            }
        }

        private void NotifyBuildingsOfRoadChange(GridTile roadTile) {
            if (roadTile != null && roadTile.grid != null) {
                List<GridTile> adjacentTiles = roadTile.grid.GetNeighbourTiles(roadTile);
                foreach (GridTile tile in adjacentTiles) {
                    Building building = tile.GetComponent<Building>();
                    // Only buildings that ask to be checked for road access are told about the
                    // change.
                    if (building != null && building.checkForRoad) {
                        building.OnAdjacentRoadsChanged(roadTile);
                    }
                }
            }
        }

        /// <summary>
        /// Finds and update the road sprites of existing adjacent roads.
        /// </summary>
        /// <param name="tile">The tile that is either created or removed.</param>
        private void NotifyRoadsOfRoadChange(GridTile tile) {
            if (grid == null) {
                return;
            }
            Road road = tile.GetComponent<Road>();

            if (road != null) {
                road.UpdateSprite();
                GridIndex index = tile.index;

                // Visits the four edge neighbours in turn: v-1, u+1, v+1, u-1. The final u++
                // returns the index to the tile itself. Only neighbours whose road type matches
                // get their sprite refreshed.
                index.v--;
                TryUpdateRoadAt(road, grid, index);

                index.v++;
                index.u++;
                TryUpdateRoadAt(road, grid, index);

                index.u--;
                index.v++;
                TryUpdateRoadAt(road, grid, index);

                index.v--;
                index.u--;
                TryUpdateRoadAt(road, grid, index);

                index.u++;
                NotifyBuildingsOfRoadChange(tile);
            }
        }
    }
}
