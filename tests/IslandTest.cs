using LanvoRix;
using UnityEngine;
using Xunit;

/// <summary>
/// Gives each test the example's island, loaded, and a device that touches its screen.
/// </summary>
public abstract class IslandTest : SceneTest
{
    protected const float Step = 1f / 30f;
    protected readonly IslandScene Scene;

    protected IslandTest()
    {
        Scene = new IslandScene();
        Host.Frame(Step);
    }

    protected Builder Builder { get { return Scene.builder; } }
    protected Camera Camera { get { return Scene.camera; } }

    protected Vector2 ScreenOf(GridIndex index)
    {
        Vector2 world = (Vector2)Scene.grid.transform.position + Scene.grid.GetPositionForGridPoint(new GridPoint(index.u + 0.5f, index.v + 0.5f));
        Vector2 camera = Camera.transform.position;
        float pixelsPerUnit = Camera.pixelRect.height / (2f * Camera.orthographicSize);
        return Camera.pixelRect.center + (world - camera) * pixelsPerUnit;
    }

    protected GridTile Build(GameObject prefab, int u, int v)
    {
        Assert.True(Builder.BuildAt(prefab, new GridIndex(u, v), false, false));
        return Scene.grid[u, v].Tile;
    }

    protected static void Touch(params Touch[] touches)
    {
        Input.SetTouches(touches);
        Host.Frame(Step);
    }

    protected static void Tap(Vector2 at)
    {
        Touch(new Touch(0, at, TouchPhase.Began));
        Touch(new Touch(0, at, TouchPhase.Ended));
    }

    /// <summary>
    /// One finger from one point to another in even steps, a frame each; then it is held still
    /// for the given frames and lifted.
    /// </summary>
    protected static void Drag(Vector2 from, Vector2 to, int steps, int heldFrames)
    {
        Touch(new Touch(0, from, TouchPhase.Began));
        for (int i = 1; i <= steps; i++)
            Touch(new Touch(0, from + (to - from) * ((float)i / steps), TouchPhase.Moved));
        for (int i = 0; i < heldFrames; i++)
            Touch(new Touch(0, to, TouchPhase.Stationary));
        Touch(new Touch(0, to, TouchPhase.Ended));
    }
}
