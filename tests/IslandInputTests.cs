/*
 * Checks how the island scene turns touches, the mouse and the scroll wheel into camera pans,
 * glides and zooms, preview moves and taps. Each test sets touches or the mouse through the base
 * class's helpers, steps frames of 1/30 s, then reads the camera's position and orthographic size
 * or whatever received the tap. The camera starts at (0, 4) at its widest size, 2.6. A pan in
 * pixels is checked as pixels times UnitsPerPixel, the height the view covers (twice the
 * orthographic size) over the 768-pixel screen height.
 */
using System.Collections.Generic;
using LanvoRix;
using UnityEngine;
using Xunit;

public class IslandInputTests : IslandTest
{
    /// <summary>
    /// Center of the screen, from which most gestures start; at the starting camera it maps to
    /// world point (0, 4).
    /// </summary>
    private static readonly Vector2 Middle = new Vector2(512f, 384f);

    // The island's view: 2.6 units tall (the widest zoom) over 768 pixels.
    private const float UnitsPerPixel = 5.2f / 768f;

    /// <summary>
    /// The world x of the camera, read fresh on each access.
    /// </summary>
    private float CameraX { get { return Camera.transform.position.x; } }

    [Fact]
    public void ADragPansTheViewAndStopsWithTheFinger()
    {
        Assert.Equal(2.6f, Camera.orthographicSize, 3);
        // The view moves opposite to the finger so the world stays under it: 100 px right and 40
        // up moves the camera by -100 * 5.2/768 ≈ -0.677 in x and ≈ -0.271 in y.
        Drag(Middle, Middle + new Vector2(100f, 40f), 4, 10);
        Assert.Equal(-100f * UnitsPerPixel, CameraX, 3);
        Assert.Equal(4f - 40f * UnitsPerPixel, Camera.transform.position.y, 3);
        // The finger was held still for 10 frames before it lifted, so its release speed is zero
        // and the view must not glide afterwards.
        Host.Run(0.5f, Step);
        Assert.Equal(-100f * UnitsPerPixel, CameraX, 3);
    }

    [Fact]
    public void AFlickGlidesOnSlowsAndStaysInTheIsland()
    {
        // No held frames, so the finger lifts moving at 50 px a frame (200 px over 4 steps) and
        // the view keeps going in +x.
        Drag(Middle, Middle + new Vector2(-200f, 0f), 4, 0);
        float released = CameraX;
        Host.Frame(Step);
        Assert.True(CameraX > released);
        Host.Run(3f, Step);
        float stopped = CameraX;
        Host.Run(0.5f, Step);
        Assert.Equal(stopped, CameraX);
        // The largest camera x whose right view edge (half-width = size * aspect) stays inside the
        // island's edge at x = 8, with a small tolerance.
        Assert.True(CameraX <= 8f - 2.6f * Camera.aspect + 0.001f);
    }

    /// <summary>
    /// The first 30 px move clears the tap threshold so the gesture counts as a drag. Then six
    /// equal steps end in the lift, so the finger's last speed is pixelsPerFrame per frame.
    /// </summary>
    private void ReleaseAtSpeed(float pixelsPerFrame)
    {
        Vector2 at = Middle;
        Touch(new Touch(0, at, TouchPhase.Began));
        at.x += 30f;
        Touch(new Touch(0, at, TouchPhase.Moved));
        for (int i = 0; i < 5; i++)
        {
            at.x += pixelsPerFrame;
            Touch(new Touch(0, at, TouchPhase.Moved));
        }
        at.x += pixelsPerFrame;
        Touch(new Touch(0, at, TouchPhase.Ended));
    }

    [Fact]
    public void OnlyAReleaseFasterThanAFifthOfAnInchASecondGlides()
    {
        // 160 dpi: a fifth of an inch a second is 32 pixels a second, at 30 frames a second.
        ReleaseAtSpeed(0.9f);
        float released = CameraX;
        Host.Frame(Step);
        Assert.Equal(released, CameraX);

        ReleaseAtSpeed(1.2f);
        released = CameraX;
        Host.Frame(Step);
        // The finger moved in +x, so the glide moves the camera toward -x.
        Assert.True(CameraX < released);
    }

    [Fact]
    public void TwoFingersZoomWithinTheIslandsLimits()
    {
        // The pinch scales the size by the old over the new finger spread: 100 px → 160 px gives
        // 2.6 * 100/160 = 1.625.
        Touch(new Touch(0, Middle - new Vector2(50f, 0f), TouchPhase.Began), new Touch(1, Middle + new Vector2(50f, 0f), TouchPhase.Began));
        Touch(new Touch(0, Middle - new Vector2(80f, 0f), TouchPhase.Moved), new Touch(1, Middle + new Vector2(80f, 0f), TouchPhase.Moved));
        Assert.Equal(2.6f * 100f / 160f, Camera.orthographicSize, 3);
        // 1.625 * 160/300 ≈ 0.87 is below the floor, so the size stops at 1.3, half the widest.
        Touch(new Touch(0, Middle - new Vector2(150f, 0f), TouchPhase.Moved), new Touch(1, Middle + new Vector2(150f, 0f), TouchPhase.Moved));
        Assert.Equal(1.3f, Camera.orthographicSize, 3);
        // 1.3 * 300/20 = 19.5 is above the ceiling, so the size stops at 2.6.
        Touch(new Touch(0, Middle - new Vector2(10f, 0f), TouchPhase.Moved), new Touch(1, Middle + new Vector2(10f, 0f), TouchPhase.Moved));
        Assert.Equal(2.6f, Camera.orthographicSize, 3);
    }

    [Fact]
    public void TheMouseDragsAndItsWheelZooms()
    {
        // Press, move 100 px and release in three frames. The mouse pans by the same amount as a
        // touch drag does.
        Input.SetMouse(Middle, true);
        Host.Frame(Step);
        Input.SetMouse(Middle + new Vector2(100f, 0f), true);
        Host.Frame(Step);
        Input.SetMouse(Middle + new Vector2(100f, 0f), false);
        Host.Frame(Step);
        Assert.Equal(-100f * UnitsPerPixel, CameraX, 3);

        // A notch takes 1.5 x the frame time off the size, in halves of the island's height.
        Input.SetScroll(1f);
        Host.Frame(Step);
        // One notch: 2.6 - 1.5 * (1/30) * 4 = 2.4.
        Assert.Equal(2.6f - 1.5f * Step * 4f, Camera.orthographicSize, 3);
        // 100 notches would take 20 off, so the size stops at its 1.3 floor.
        Input.SetScroll(100f);
        Host.Frame(Step);
        Assert.Equal(1.3f, Camera.orthographicSize, 3);
    }

    [Fact]
    public void CenterViewOnGlidesToACellWithinTheBounds()
    {
        // With glide on, after 0.2 s the camera is partway toward the cell. By 0.6 s it reaches
        // (2, 4.25), keeping z at -10.
        Scene.input.CenterViewOn(new GridIndex(10, 6), true);
        Host.Run(0.2f, Step);
        Assert.InRange(CameraX, 0.1f, 1.9f);
        Host.Run(0.4f, Step);
        Assert.Equal(new Vector3(2f, 4.25f, -10f), Camera.transform.position);

        // Without glide the move happens at once, with no frame run. The far-right point is
        // clamped to the right bound.
        Scene.input.CenterViewOn(new GridPoint(15.5f, 0.5f), false);
        Assert.Equal(8f - 2.6f * Camera.aspect, CameraX, 3);
    }

    [Fact]
    public void DraggingThePreviewMovesItAlongTheGrid()
    {
        Builder.BeginBuild(Scene.house, new GridIndex(5, 5));
        Host.Run(0.6f, Step);
        // After 0.6 s the preview is at (6, 6), not at the (5, 5) it was begun at.
        Assert.Equal(new GridIndex(6, 6), Builder.currentTile.index);
        Vector3 camera = Camera.transform.position;
        // A drag of one world unit right and half a unit up moves the preview two cells in u and
        // none in v. The camera stays put because the drag goes to the preview.
        Drag(Middle, Middle + new Vector2(1f, 0.5f) / UnitsPerPixel, 3, 0);
        Assert.Equal(new GridIndex(8, 6), Builder.currentTile.index);
        Assert.Equal(camera, Camera.transform.position);
    }

    [Fact]
    public void TapsReachClickablesOverlaysTheDestroyerAndTheRoadBeingBuilt()
    {
        GridTile house = Build(Scene.house, 5, 5);
        List<GameObject> clicked = new List<GameObject>();
        Clickable.Instance(house).OnClickEvent += target => clicked.Add(target);
        // The second tap comes while clickables are turned off, so only the first tap is recorded.
        Tap(ScreenOf(new GridIndex(4, 4)));
        Clickable.SetClickable(false);
        Tap(ScreenOf(new GridIndex(4, 4)));
        Clickable.SetClickable(true);
        Assert.Equal(new[] { house.gameObject }, clicked);

        GameObject overlay = new GameObject("Overlay");
        overlay.AddComponent<BoxCollider2D>();
        overlay.AddComponent<OverlayController>();
        overlay.transform.position = new Vector3(-2f, 5f, 0f);
        OverlayController reached = null;
        UnusEtSemiClickManager.Instance.OverlayClickedEvent += o => reached = o;
        // With the camera at (0, 4), this taps world point (-2, 5), where the overlay's collider
        // sits.
        Tap(Middle + new Vector2(-2f, 1f) / UnitsPerPixel);
        Assert.Same(overlay.GetComponent<OverlayController>(), reached);

        // While a road is being built, a tap adds the tapped cell to it. FinishRoad places the
        // road there.
        Builder.BeginRoad(Scene.street);
        Tap(ScreenOf(new GridIndex(8, 8)));
        Builder.FinishRoad();
        GridTile road = Scene.grid[8, 8].Tile;
        Assert.NotNull(road.GetComponent<Road>());

        // In selecting mode a tap destroys the tapped tile, whether a building or a road.
        Scene.destroyer.isSelecting = true;
        Tap(ScreenOf(new GridIndex(4, 4)));
        Tap(ScreenOf(new GridIndex(8, 8)));
        Assert.Equal(GridTile.Status.Destroyed, house.status);
        Assert.Equal(GridTile.Status.Destroyed, road.status);
    }

    [Fact]
    public void ATapOnNothingIsAnnouncedAndScaresTheBirdsNearIt()
    {
        int nothing = 0;
        Scene.input.ClickedNothingEvent += () => nothing++;
        Boid near = new GameObject("Bird").AddComponent<Boid>();
        near.grid = Scene.grid;
        // The near bird is half a unit from the tapped world point (0, 4). The far bird is about
        // 4.5 units away and must not move.
        near.transform.position = new Vector3(0.5f, 4.5f, 0f);
        Boid far = new GameObject("Far Bird").AddComponent<Boid>();
        far.grid = Scene.grid;
        far.transform.position = new Vector3(-4f, 6f, 0f);

        Tap(Middle);
        Host.Run(1f, Step);
        Assert.Equal(1, nothing);
        // The near bird is pushed away from the tap, toward larger x and y.
        Assert.True(near.transform.position.x > 0.5f && near.transform.position.y > 4.5f);
        Assert.Equal(new Vector3(-4f, 6f, 0f), far.transform.position);
    }

    [Fact]
    public void AFingerThatMovesLessThanItsThresholdStillTaps()
    {
        GridTile house = Build(Scene.house, 5, 5);
        int clicks = 0;
        Clickable.Instance(house).OnClickEvent += target => clicks++;
        Vector2 at = ScreenOf(new GridIndex(4, 4));
        // 0.15 inch at 160 dpi: 24 pixels.
        Drag(at, at + new Vector2(20f, 0f), 2, 0);
        Assert.Equal(1, clicks);
        Drag(at, at + new Vector2(30f, 0f), 2, 0);
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void ClickableOfNoObjectLogsAndGivesOneThatIsGoneAFrameLater()
    {
        // A null object is logged as an error and still yields a component. It is destroyed by the
        // next frame, and the engine's equality then reports it as null.
        Clickable clickable = Clickable.Instance((GameObject)null);
        Assert.True(Logged(LogType.Error, "Clickable.Instance called on null GameObject"));
        Assert.True(clickable != null);
        Host.Frame(Step);
        Assert.True(clickable == null);
    }
}
