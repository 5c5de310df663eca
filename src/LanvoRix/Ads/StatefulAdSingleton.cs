using System;

namespace LanvoRix.Ads
{
    public class StatefulAdSingleton<T> : StatefulSingleton<T> where T : StatefulAdSingleton<T>, new()
    {
        /// <summary>
        /// Also put all data into your GameState.cs object.
        /// </summary>
        protected override void OnNewGameState()
        {
        }

        /// <summary>
        /// Where you always read and write from.
        /// </summary>
        /// <returns>Storage key, the name of the concrete type.</returns>
        protected override string GetStorageKey()
        {
            // Each concrete subclass gets its own storage key from its type name.
            return GetType().Name;
        }

        /// <summary>
        /// Gets the life cycle to use when saving changes.
        /// </summary>
        /// <returns>Storage lifecycle.</returns>
        protected override IXBERO.Storage.StorageLifecycle GetLifecycle()
        {
            return IXBERO.Storage.StorageLifecycle.Forever;
        }

        protected static string KeyForType(InterstitialType type)
        {
            // Produces a per-type key such as "Index_" followed by the enum member name.
            return string.Format("Index_{0}", type);
        }

        /// <summary>
        /// Returns the next id after the stored index, wrapping around, and stores the new index.
        /// An empty array returns null and stores nothing.
        /// </summary>
        public TId CycleNext<TId>(string key, TId[] ids) where TId : class
        {
            if (ids.Length == 0)
                return null;

            var index = (int)GetValue(key, -1);
            // With no stored index, or a stale one after the array shrank, the rotation starts at
            // a random position so users do not all begin on the first id.
            if (index < 0 || index >= ids.Length)
            {
                index = UnityEngine.Random.Range(0, ids.Length);
            }
            else
            {
                // Example: with 3 ids and stored index 2, the next index is 0.
                index = (index + 1) % ids.Length;
            }

            SetValue(key, index);
            return ids[index];
        }

        /// <summary>
        /// Saves every value sharing this lifecycle, not just this object's.
        /// </summary>
        public void Save(bool background = false)
        {
            IXBERO.Storage.Storage.SaveLifecycle(GetLifecycle(), background);
        }
    }
}
