/*
 * Steps a sprite animator one frame at a time and compares the sprite names it shows for each wrap
 * mode and for pause, play, stop and clip switches. It also counts stop events and checks how a
 * clip's flips set the sign of the scale.
 */
using System.Collections.Generic;
using TELLETOR.Components;
using UnityEngine;
using Xunit;

public class SpriteAnimatorTests : SceneTest
{
    private readonly Sprite[] _frames = { new Sprite("0"), new Sprite("1"), new Sprite("2") };
    private int _stops;

    /// <summary>
    /// Fills the clip's serialized fields through Host.Set, which returns its target, so the last
    /// call yields the clip itself.
    /// </summary>
    private SpriteAnimation Clip(WrapMode mode, float fps, bool flipHorizontal = false, bool flipVertical = false)
    {
        SpriteAnimation clip = new SpriteAnimation();
        Host.Set(clip, "frames", _frames);
        Host.Set(clip, "fps", fps);
        Host.Set(clip, "playMode", mode);
        Host.Set(clip, "flipHorizontal", flipHorizontal);
        return Host.Set(clip, "flipVertical", flipVertical);
    }

    private SpriteAnimator Animator(SpriteAnimation clip, bool playOnStart = true)
    {
        SpriteAnimator animator = new GameObject("animated").AddComponent<SpriteAnimator>();
        Host.Set(animator, "clip", clip);
        Host.Set(animator, "playOnStart", playOnStart);
        // Each stop event adds to _stops, which the whole test shares.
        animator.SpriteAnimatorStoppedEvent += sender => _stops++;
        return animator;
    }

    /// <summary>
    /// Each step advances a frame before reading, so the first name is the sprite shown after one
    /// step of deltaTime.
    /// </summary>
    private static string Shown(SpriteAnimator animator, int frames, float deltaTime)
    {
        List<string> shown = new List<string>();
        for (int i = 0; i < frames; i++)
        {
            Host.Frame(deltaTime);
            shown.Add(animator.SpriteRenderer.sprite.name);
        }
        return string.Join(",", shown);
    }

    [Fact]
    public void PlaysOnStartByFpsAndResumesAfterPause()
    {
        SpriteAnimator animator = Animator(Clip(WrapMode.Loop, 4));
        // At 4 fps one 0.25 s step is one frame: frame 0 shows after the first step, frame 1 after
        // the second.
        Assert.Equal("0,1", Shown(animator, 2, 0.25f));
        animator.Pause();
        Assert.Equal("1,1", Shown(animator, 2, 0.25f));
        animator.Play();
        // Play resumes from frame 2 rather than restarting, and Loop wraps back to 0.
        Assert.Equal("2,0,1,2", Shown(animator, 4, 0.25f));

        // A shorter clip starts from its own first frame.
        SpriteAnimation shorter = Clip(WrapMode.Loop, 4);
        Host.Set(shorter, "frames", new[] { _frames[0], _frames[1] });
        animator.Play(shorter);
        Assert.Equal("0,1,0", Shown(animator, 3, 0.25f));
        animator.Stop();
        Assert.Equal(1, _stops);
    }

    [Fact]
    public void WaitsForPlayWhenNotPlayingOnStart()
    {
        SpriteAnimator animator = Animator(Clip(WrapMode.Loop, 4), false);
        Assert.Equal("0,0", Shown(animator, 2, 0.25f));
        animator.Play();
        Assert.Equal("0,1", Shown(animator, 2, 0.25f));
    }

    [Fact]
    public void OnceStopsAtTheEndWithOneStopEvent()
    {
        SpriteAnimator animator = Animator(Clip(WrapMode.Once, 4));
        // Three frames, then the last one holds; the two extra steps raise no further stop event.
        Assert.Equal("0,1,2,2,2", Shown(animator, 5, 0.25f));
        Assert.Equal(1, _stops);
    }

    [Fact]
    public void ClampForeverHoldsTheLastFrame()
    {
        SpriteAnimator animator = Animator(Clip(WrapMode.ClampForever, 4));
        Assert.Equal("0,1,2,2,2,2", Shown(animator, 6, 0.25f));
        Assert.Equal(0, _stops);
    }

    [Fact]
    public void PingPongBouncesBetweenTheEnds()
    {
        // The steps land on the turns: the last frame shows there.
        SpriteAnimator animator = Animator(Clip(WrapMode.PingPong, 4));
        // Frames 0,1,2 go up, frame 2 holds for two more steps at the top turn, then 1,0 go down
        // and 1,2 go up again, with 0 shown only once at the bottom.
        Assert.Equal("0,1,2,2,2,1,0,1,2,2", Shown(animator, 10, 0.25f));
        Assert.Equal(0, _stops);
    }

    [Fact]
    public void FlipsSetTheSignOfTheScaleAndKeepItsSize()
    {
        SpriteAnimator animator = Animator(Clip(WrapMode.Loop, 4));
        animator.transform.localScale = new Vector3(2f, 3f, 1f);
        SpriteAnimation flipped = Clip(WrapMode.Loop, 4, true);
        animator.Play(flipped);
        // Playing the same flipped clip twice still leaves x at -2, so the flip sets the sign
        // rather than toggling it.
        animator.Play(flipped);
        Assert.Equal(new Vector3(-2f, 3f, 1f), animator.transform.localScale);
        // A clip with only a vertical flip makes x positive again and y negative, and keeps both
        // sizes.
        animator.Play(Clip(WrapMode.Loop, 4, false, true));
        Assert.Equal(new Vector3(2f, -3f, 1f), animator.transform.localScale);
    }
}
