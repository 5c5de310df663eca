/*
 * Holds one serializable sprite clip with its frames, playback rate, wrap mode and flip flags,
 * which are set in the Inspector and read through getter-only properties.
 */
using UnityEngine;


namespace TELLETOR.Components
{

    /// <summary>
    /// A sprite animation
    /// </summary>
    [System.Serializable]
    public class SpriteAnimation
    {
        [SerializeField]
        private Sprite[] frames;
        [SerializeField]
        private bool flipHorizontal;
        [SerializeField]
        private bool flipVertical;
        /// <summary>
        /// Seconds per frame is one over this value, so 12 fps gives about 0.083 s per frame.
        /// </summary>
        [SerializeField]
        private float fps = 12;
        [SerializeField]
        private WrapMode playMode = WrapMode.Loop;


        public Sprite[] Frames { get { return this.frames; } }
        public float FPS { get { return this.fps; } }
        public WrapMode PlayMode { get { return this.playMode; } }
        public bool FlipHorizontal { get { return this.flipHorizontal; } }
        public bool FlipVertical { get { return this.flipVertical; } }
    }
}
