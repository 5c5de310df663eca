using UnityEngine;


namespace TELLETOR.Components
{
    /// <summary>
    /// Animates sprites mathematically, based on fps and animation time
    /// </summary>

    [RequireComponent(typeof(SpriteRenderer))]
    public class SpriteAnimator : MonoBehaviour
    {
        public delegate void SpriteAnimatorEvent(SpriteAnimator sender);


        /// <summary>
        /// Gets triggered when SpriteAnimator stopped playing
        /// </summary>
        public event SpriteAnimatorEvent SpriteAnimatorStoppedEvent;

        [SerializeField]
        private SpriteAnimation clip;
        [SerializeField]
        private bool playOnStart = true;

        private float currentTime;
        private float timeFromStart;
        private int currentFrame;
        private bool isPlaying;
        private SpriteRenderer spriteRenderer;


        public bool IsVisible { get { return spriteRenderer.enabled; } set { spriteRenderer.enabled = value; } }
        public SpriteAnimation Clip { get { return clip; } set { clip = value; } }
        public SpriteRenderer SpriteRenderer { get { return spriteRenderer; } }



        void Awake()
        {
            if (spriteRenderer == null)
                spriteRenderer = GetComponent<SpriteRenderer>();
        }

        void Start()
        {
            if (clip != null)
            {
                // Shows the current frame even when playOnStart is off.
                if (clip.Frames.Length > 0)
                    Render(clip.Frames[currentFrame]);

                if (playOnStart)
                    Play();
            }
        }

        void Update()
        {
            // With no usable frames, an animator that is still playing stops, so the stopped event
            // still fires.
            if (clip == null || clip.Frames == null || clip.Frames.Length == 0)
            {
                if (isPlaying)
                    Stop();

                return;
            }

            if (isPlaying)
            {
                float spf = 1f / clip.FPS;
                // The frame index is time divided by seconds per frame. For example, 12 fps at
                // 0.25 s gives frame 3. The clamp keeps it inside the frame array, so the turn of a
                // ping-pong, at the full clip length, shows the last frame.
                int frameIndex = Mathf.FloorToInt(currentTime / spf);
                frameIndex = Mathf.Clamp(frameIndex, 0, clip.Frames.Length - 1);

                if (frameIndex != currentFrame)
                {
                    currentFrame = frameIndex;
                    Render(clip.Frames[currentFrame]);
                }

                // Time advances after the frame is chosen, so the new time shows on the next
                // Update.
                currentTime += Time.deltaTime;
                timeFromStart += Time.deltaTime;


                // Ping-pong takes its time from the total since start, bouncing between zero and
                // the full clip length, so this branch never stops playback.
                if (clip.PlayMode == WrapMode.PingPong)
                    currentTime = Mathf.PingPong(timeFromStart, spf * clip.Frames.Length);
                else if (currentTime >= spf * clip.Frames.Length)
                {
                    // Once and Default stop here. Stop resets the time and raises the stopped
                    // event.
                    if (clip.PlayMode == WrapMode.Once || clip.PlayMode == WrapMode.Default)
                        Stop();
                    else if (clip.PlayMode == WrapMode.Loop)
                        currentTime %= spf;
                    else if (clip.PlayMode == WrapMode.Once || clip.PlayMode == WrapMode.ClampForever)
                        currentTime = (spf * (clip.Frames.Length - 1));
                }
            }
        }

        void OnValidate()
        {
            if (clip != null && clip.Frames.Length > 0)
            {
                if (spriteRenderer == null)
                    spriteRenderer = GetComponent<SpriteRenderer>();
                // Shows the first frame in the editor whenever serialized values change.
                spriteRenderer.sprite = clip.Frames[0];
            }
        }


        public void Play()
        {
            Play(clip);
        }

        /// <summary>
        /// Play specified sprite animation
        /// </summary>
        public void Play(SpriteAnimation clip)
        {
            // Another clip starts from its first frame; the same clip resumes where it was.
            if (clip != this.clip)
            {
                currentTime = 0;
                timeFromStart = 0;
                currentFrame = 0;
            }

            //start playback
            this.clip = clip;

            Vector3 scale = spriteRenderer.transform.localScale;
            // Flipping sets the sign of the transform scale and keeps its size, so repeated Play
            // calls don't toggle it back.
            if (this.clip.FlipHorizontal)
                scale.x = -Mathf.Abs(scale.x);
            else
                scale.x = +Mathf.Abs(scale.x);

            if (this.clip.FlipVertical)
                scale.y = -Mathf.Abs(scale.y);
            else
                scale.y = +Mathf.Abs(scale.y);

            spriteRenderer.transform.localScale = scale;


            // An empty clip does not start playback. Rendering starts from currentFrame rather
            // than frame zero, which lets Play resume after Pause.
            if (this.clip.Frames.Length > 0)
            {
                isPlaying = true;
                Render(this.clip.Frames[currentFrame]);
            }
        }

        /// <summary>
        /// Pause current animation. You can resume it with Play()
        /// </summary>
        public void Pause()
        {
            isPlaying = false;
        }

        /// <summary>
        /// Stop current animation
        /// </summary>
        public void Stop()
        {
            isPlaying = false;
            // Only time is reset here. currentFrame changes on the next Update while playing.
            currentTime = 0;

            if (SpriteAnimatorStoppedEvent != null)
                SpriteAnimatorStoppedEvent(this);
        }

        /// <summary>
        /// Enables renderer for sprite
        /// </summary>
        public void Show()
        {
            IsVisible = true;
        }

        /// <summary>
        /// Disables renderer for sprite
        /// </summary>
        public void Hide()
        {
            IsVisible = false;
        }


        private void Render(Sprite sprite)
        {
            if (spriteRenderer.sprite != sprite)
                spriteRenderer.sprite = sprite;
        }
    }
}
