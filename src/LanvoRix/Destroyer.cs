using UnityEngine;

namespace LanvoRix {
    /// <summary>
    /// While selecting, removes the buildings and roads that the player taps.
    /// </summary>
    public class Destroyer : MonoBehaviour {
        [SelfReference]
        public IsometricIsland island;

        public bool isSelecting { get; set; }

        public void ClickedBuilding(Building building) {
            Remove(building.GetComponent<GridTile>());
        }

        public void ClickedRoad(Road road) {
            Remove(road.GetComponent<GridTile>());
        }

        private void Remove(GridTile tile) {
            if (isSelecting) {
                island.builder.DestroyTile(tile);
            }
        }
    }
}
