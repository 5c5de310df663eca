/*
 * Gives a sparkle a scale tween that starts from zero, then steps frames to check three things.
 * The particle takes a position inside a fixed box and a tween duration in a fixed range. It keeps
 * both while the tween runs. Once the tween ends it moves and restarts from a small scale.
 */
using UnityEngine;
using Xunit;

public class SparkleTests : SceneTest
{
    [Fact]
    public void JumpsAndReplaysItsTweenEachTimeTheTweenEnds()
    {
        GameObject sparkle = new GameObject("Sparkle");
        TweenScale tween = sparkle.AddComponent<TweenScale>();
        tween.from = Vector3.zero;
        SparkleScalingParticle particle = sparkle.AddComponent<SparkleScalingParticle>();
        Host.Set(particle, "scaleAnimation", tween);

        Host.Frame(0.05f);
        Vector3 first = sparkle.transform.localPosition;
        float duration = tween.duration;
        Assert.InRange(first.x, -176f, 176f);
        Assert.InRange(first.y, -115f, 97f);
        Assert.InRange(duration, 0.357f, 0.714f);

        // Stops 0.1 s short of the tween's end, so no replay has happened yet.
        Host.Run(duration - 0.1f, 0.05f);
        Assert.Equal(first, sparkle.transform.localPosition);
        Assert.InRange(sparkle.transform.localScale.x, 0.3f, 1f);
        // A frame more than the time left, which the frames before may have just missed.
        Host.Run(0.15f, 0.05f);
        Assert.NotEqual(first, sparkle.transform.localPosition);
        Assert.True(sparkle.transform.localScale.x < 0.5f);
    }
}
