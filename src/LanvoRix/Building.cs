using UnityEngine;

namespace LanvoRix {
    /// <summary>
    /// A building tile. One that checks for roads knows whether a road runs along it.
    /// </summary>
    [RequireComponent(typeof(GridTile))]
    public class Building : MonoBehaviour {
        public bool checkForRoad;

        /// <summary>
        /// Whether a road runs along the tile where it stands now: read from its neighbours, so a
        /// road that was there before the building was built or moved counts too.
        /// </summary>
        public bool hasRoad {
            get {
                GridTile tile = GetComponent<GridTile>();
                if (!checkForRoad || tile.grid == null) return false;
                foreach (GridTile neighbour in tile.grid.GetNeighbourTiles(tile)) {
                    if (neighbour.GetComponent<Road>() != null) {
                        return true;
                    }
                }
                return false;
            }
        }

        public void OnAdjacentRoadsChanged(GridTile roadTile) {
            // Nothing to keep: hasRoad reads the neighbours each time.
        }
    }

    /// <summary>
    /// Marks a tile of the island's scenery: a forced build never removes it.
    /// </summary>
    public class Scenery : MonoBehaviour {
    }
}
