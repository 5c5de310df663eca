using UnityEngine;

namespace LanvoRix {
    /// <summary>
    /// A building tile. One that checks for roads knows whether a road runs along it.
    /// </summary>
    [RequireComponent(typeof(GridTile))]
    public class Building : MonoBehaviour {
        public bool checkForRoad;

        public bool hasRoad { get; private set; }

        public void OnAdjacentRoadsChanged(GridTile roadTile) {
            GridTile tile = GetComponent<GridTile>();
            hasRoad = false;
            if (tile.grid == null) return;
            foreach (GridTile neighbour in tile.grid.GetNeighbourTiles(tile)) {
                if (neighbour.GetComponent<Road>() != null) {
                    hasRoad = true;
                }
            }
        }
    }

    /// <summary>
    /// Marks a tile of the island's scenery: a forced build never removes it.
    /// </summary>
    public class Scenery : MonoBehaviour {
    }
}
