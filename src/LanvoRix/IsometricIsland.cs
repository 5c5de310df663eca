using UnityEngine;

namespace LanvoRix {
    /// <summary>
    /// An island: its camera, input, builder, destroyer, grid and vehicles. The island that has
    /// loaded last is the current one.
    /// </summary>
    public class IsometricIsland : MonoBehaviour {
        public delegate void IslandLoadedEventHandler(IsometricIsland island);

        public static event IslandLoadedEventHandler IslandLoadedEvent;

        public static IsometricIsland Current { get; private set; }

        public Camera islandCamera;
        public IslandInput input;
        public Builder builder;
        public Destroyer destroyer;
        public IsometricGrid grid;
        public VehicleManager vehicleManager;

        public float pixelsPerUnit = 100f;

        /// <summary>
        /// The screen's pixels per inch.
        /// </summary>
        public float dpi = 160f;

        /// <summary>
        /// Where the camera may look, in world units.
        /// </summary>
        public Bounds islandWorldBounds;

        /// <summary>
        /// The island's own extent, which sets the zoom limits.
        /// </summary>
        public Bounds islandBounds;

        private void Start() {
            Current = this;
            FireIslandLoadedEvent();
        }

        private void OnDestroy() {
            if (Current == this) {
                Current = null;
            }
        }

        private void FireIslandLoadedEvent() {
            if (IslandLoadedEvent != null) IslandLoadedEvent(this);
        }
    }
}
