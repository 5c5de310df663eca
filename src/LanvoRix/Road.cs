using UnityEngine;

namespace LanvoRix {
    /// <summary>
    /// A road tile. Road types are bit flags: a bridge carries the bits of both roads it joins.
    /// </summary>
    [RequireComponent(typeof(GridTile))]
    public class Road : MonoBehaviour {
        public int type = 1;

        /// <summary>
        /// The sprite for each set of matching neighbours, by bits: 1 at v-1, 2 at u+1, 4 at v+1
        /// and 8 at u-1.
        /// </summary>
        public Sprite[] sprites = new Sprite[0];

        /// <summary>
        /// The road types this road can cross, each with its bridge prefab.
        /// </summary>
        public int[] bridgeableTypes = new int[0];
        public GameObject[] bridgePrefabs = new GameObject[0];

        /// <summary>
        /// Whether two road types join: partly, when they share a bit; else only when equal.
        /// </summary>
        public static bool RoadsMatch(int a, int b, bool partly) {
            return partly ? (a & b) != 0 : a == b;
        }

        public bool canBuildBridgeOver(int type) {
            return System.Array.IndexOf(bridgeableTypes, type) >= 0;
        }

        public GameObject getBridgePrefab(int type) {
            int i = System.Array.IndexOf(bridgeableTypes, type);
            return i < 0 || i >= bridgePrefabs.Length ? null : bridgePrefabs[i];
        }

        /// <summary>
        /// Shows the sprite that joins this road to its matching neighbours.
        /// </summary>
        public void UpdateSprite() {
            GridTile tile = GetComponent<GridTile>();
            IsometricGrid grid = tile.grid;
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (grid == null || sr == null || sprites.Length < 16) return;

            GridIndex index = tile.index;
            int mask = 0;
            if (Joins(grid[index.u, index.v - 1])) mask |= 1;
            if (Joins(grid[index.u + 1, index.v])) mask |= 2;
            if (Joins(grid[index.u, index.v + 1])) mask |= 4;
            if (Joins(grid[index.u - 1, index.v])) mask |= 8;
            sr.sprite = sprites[mask];
        }

        private bool Joins(GridElement element) {
            if (element == null || element.Tile == null) return false;
            Road road = element.Tile.GetComponent<Road>();
            return road != null && RoadsMatch(type, road.type, true);
        }
    }
}
