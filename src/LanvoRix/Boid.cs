using System.Collections.Generic;
using UnityEngine;

namespace LanvoRix {
    /// <summary>
    /// A bird on the island. Birds near a tap fly away from it.
    /// </summary>
    public class Boid : MonoBehaviour {
        private static readonly List<Boid> _boids = new List<Boid>();

        public IsometricGrid grid;

        /// <summary>
        /// How near a tap scares the bird, in cells.
        /// </summary>
        public float scareDistance = 3f;

        /// <summary>
        /// How fast it flies away, in world units per second.
        /// </summary>
        public float speed = 2f;

        private Vector2 _velocity;

        private void Awake() {
            _boids.Add(this);
        }

        private void OnDestroy() {
            _boids.Remove(this);
        }

        private void Update() {
            transform.position += (Vector3)(_velocity * Time.deltaTime);
        }

        public static void RunAwayFrom(GridIndex index) {
            if (index.isInvalid) return;

            foreach (Boid boid in _boids) {
                Vector2 tap = (Vector2)boid.grid.transform.position + boid.grid.GetPositionForGridPoint(new GridPoint(index.u + 0.5f, index.v + 0.5f));
                Vector2 away = (Vector2)boid.transform.position - tap;
                if (away.magnitude <= boid.scareDistance * boid.grid.elementSize.x) {
                    boid._velocity = away.normalized * boid.speed;
                }
            }
        }
    }
}
