// Stand-in for the engine's assets and the components that show and play them (Unity): sprites
// and their renderer, audio, and animation curves. Nothing is drawn or heard: the state is kept.
using System;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public WrapMode preWrapMode = WrapMode.ClampForever;
        public WrapMode postWrapMode = WrapMode.ClampForever;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // As in the engine, a curve of no length is one key at the start value.
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
                return 0f;
            Keyframe first = keys[0], last = keys[keys.Length - 1];
            float length = last.time - first.time;
            if (length > 0f && (time < first.time && preWrapMode != WrapMode.ClampForever || time > last.time && postWrapMode != WrapMode.ClampForever))
            {
                WrapMode mode = time < first.time ? preWrapMode : postWrapMode;
                if (mode == WrapMode.Loop)
                    time = first.time + Mathf.Repeat(time - first.time, length);
                else if (mode == WrapMode.PingPong)
                    time = first.time + Mathf.PingPong(time - first.time, length);
            }
            if (time >= last.time)
                return last.value;
            if (time <= first.time)
                return first.value;
            int i = 1;
            while (keys[i].time < time)
                i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time;
            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name) : this(name, Vector2.one) { }

        /// <param name="size">The sprite's size in world units.</param>
        public Sprite(string name, Vector2 size)
        {
            this.name = name;
            this.size = size;
        }

        internal Vector2 size { get; private set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        public override Bounds bounds
        {
            get
            {
                Vector2 size = sprite == null ? Vector2.zero : sprite.size;
                Vector3 scale = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), 0f));
            }
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; private set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        /// <summary>
        /// The clips that PlayOneShot was given, as the device heard them.
        /// </summary>
        public readonly System.Collections.Generic.List<AudioClip> oneShots = new System.Collections.Generic.List<AudioClip>();

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { oneShots.Add(clip); }
    }
}
