using UnityEngine;

namespace IXBERO.Core
{
    /// <summary>
    /// One component per type that the rest of the game reaches through Instance. A second
    /// instance is not valid and destroys itself.
    /// </summary>
    public abstract class SingletonMonobehaviour<T> : MonoBehaviour where T : SingletonMonobehaviour<T>
    {
        private static T _instance;

        public static T Instance { get { return _instance; } }

        public static bool IsAvailable { get { return _instance != null; } }

        protected bool _isValidNewInstance;

        protected virtual void Awake()
        {
            if (_instance != null && _instance != this)
            {
                _isValidNewInstance = false;
                Destroy(this);
                return;
            }

            _instance = (T)this;
            _isValidNewInstance = true;
        }

        protected virtual void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
