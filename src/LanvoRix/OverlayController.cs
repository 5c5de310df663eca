using IXBERO.Core;
using UnityEngine;

namespace LanvoRix {
    /// <summary>
    /// An overlay shown over a tile, such as a collect icon. Taps reach it through
    /// UnusEtSemiClickManager.
    /// </summary>
    public class OverlayController : MonoBehaviour {
    }

    /// <summary>
    /// Hands taps on overlays to those that listen.
    /// </summary>
    public class UnusEtSemiClickManager : SingletonMonobehaviour<UnusEtSemiClickManager> {
        public delegate void OverlayClickedEventHandler(OverlayController overlay);

        public event OverlayClickedEventHandler OverlayClickedEvent;

        public void OnClick(OverlayController overlay) {
            FireOverlayClickedEvent(overlay);
        }

        private void FireOverlayClickedEvent(OverlayController overlay) {
            if (OverlayClickedEvent != null) OverlayClickedEvent(overlay);
        }
    }
}
