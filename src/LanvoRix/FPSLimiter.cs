using System.Collections.Generic;
using UnityEngine;

namespace LanvoRix {
    /// <summary>
    /// Lifts the frame rate cap while anything asks for smooth motion, such as a camera in
    /// motion, and puts the cap back when the last request is gone.
    /// </summary>
    public class FPSLimiter : Singleton<FPSLimiter> {
        private const int Unlimited = -1;

        private readonly HashSet<object> _requests = new HashSet<object>();
        private int _limitedFrameRate;

        public void PushUnlimitedFPSRequest(object requester) {
            if (_requests.Count == 0) {
                _limitedFrameRate = Application.targetFrameRate;
                Application.targetFrameRate = Unlimited;
            }
            _requests.Add(requester);
        }

        public void PopUnlimitedFPSRequest(object requester) {
            if (_requests.Remove(requester) && _requests.Count == 0) {
                Application.targetFrameRate = _limitedFrameRate;
            }
        }
    }
}
