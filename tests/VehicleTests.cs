/*
 * Spawns a balloon on a three-point grid path and runs it in 0.1 s ticks. Its grid location is
 * checked against distances worked from an even speed of one unit per second. The tests also check
 * the sprite it shows for each facing, its sorting order and its ground shadow. They count arrival
 * events as it travels, stops, starts again and reverses.
 */
using LanvoRix;
using TELLETOR;
using UnityEngine;
using Xunit;

public class VehicleTests : IslandTest
{
    private const float Tick = 0.1f;
    /// <summary>
    /// A 4-unit step along u, then a 2-unit step along v.
    /// </summary>
    private static readonly GridPoint[] Path = { new GridPoint(0f, 0f), new GridPoint(4f, 0f), new GridPoint(4f, 2f) };
    private int _arrivals;

    /// <summary>
    /// Heights are given per path point, and each arrival adds to _arrivals.
    /// </summary>
    private UnlockBuildingVehicle Spawn(params float[] heights)
    {
        UnlockBuildingVehicle vehicle = Scene.SpawnBalloon(Path, heights, Direction.SouthWest);
        vehicle.OnTargetReachedEvent += v => _arrivals++;
        return vehicle;
    }

    private static string SpriteOf(Component component) { return component.GetComponent<SpriteRenderer>().sprite.name; }

    private static void AssertNear(float u, float v, GridPoint location)
    {
        Assert.Equal(u, location.u, 3);
        Assert.Equal(v, location.v, 3);
    }

    [Fact]
    public void TravelsThePathAtAnEvenSpeedAcrossSegmentsAndArrivesOnce()
    {
        // Heights for the first two points alone: the last segment has no height to fly at.
        UnlockBuildingVehicle vehicle = Spawn(0f, 0f);
        Assert.Same(Scene.grid.transform, vehicle.transform.parent);
        Assert.True(vehicle.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(Vector3.zero, vehicle.transform.localPosition);

        // The first segment is sqrt(5) units long, the second half of that.
        Host.Run(1f, Tick);
        // One second covers 1 of the first segment's sqrt(5), so u = 4/sqrt(5), about 1.789.
        AssertNear(4f / Mathf.Sqrt(5f), 0f, vehicle.Location);
        Assert.Equal("balloon_3", SpriteOf(vehicle));
        Host.Run(2f, Tick);
        // At 3 s the balloon is 3 - sqrt(5), about 0.764, into the second segment of length
        // sqrt(5)/2, about 1.118, so v = 2 · 0.764/1.118, about 1.367.
        AssertNear(4f, (3f - Mathf.Sqrt(5f)) * 2f / Mathf.Sqrt(5f) * 2f, vehicle.Location);
        Assert.Equal("balloon_1", SpriteOf(vehicle));
        Assert.Equal(GridTile.GetSortingOrder(new GridIndex(vehicle.Location), new GridSize(1, 1)), vehicle.GetComponent<SpriteRenderer>().sortingOrder);
        Assert.Equal(0, _arrivals);

        // The whole path is 1.5 · sqrt(5), about 3.354 long, so by 4 s the balloon has arrived and
        // exactly one event has fired.
        Host.Run(1f, Tick);
        AssertNear(4f, 2f, vehicle.Location);
        Assert.Equal(1, _arrivals);
        Assert.DoesNotContain(Logs, l => l.Key == LogType.Exception);
    }

    [Fact]
    public void RisesWithItsPathAndItsShadowStaysOnTheGround()
    {
        UnlockBuildingVehicle vehicle = Spawn(0f, 1f, 0f);
        UnlockVehicleShadowController shadow = vehicle.GetComponentInChildren<UnlockVehicleShadowController>();
        Host.Run(1f, Tick);
        // Height counts in the distance: one unit from the start, half of it up.
        Assert.Equal(1f, vehicle.transform.localPosition.magnitude, 3);
        Assert.Equal(vehicle.transform.localPosition.x, vehicle.transform.localPosition.y, 3);
        // The shadow sits at the ground position of the balloon's grid location, not under its
        // raised local position.
        Vector2 ground = Scene.grid.GetPositionForGridPoint(vehicle.Location);
        Assert.Equal(ground.y, shadow.transform.position.y, 3);
        Assert.Equal(ground.x, shadow.transform.position.x, 3);
        Assert.Equal("shadow_1", SpriteOf(shadow));
        Assert.Equal(vehicle.GetComponent<SpriteRenderer>().sortingOrder, shadow.GetComponent<SpriteRenderer>().sortingOrder);
    }

    [Fact]
    public void StopsInItsIdleFacingAndGoesOn()
    {
        UnlockBuildingVehicle vehicle = Spawn(0f, 0f, 0f);
        Host.Run(0.5f, Tick);
        // Stopped after 0.5 s, the balloon keeps its location for a further second and shows its
        // idle sprite.
        vehicle.StopTravelling();
        GridPoint stopped = vehicle.Location;
        Host.Run(1f, Tick);
        Assert.Equal(stopped, vehicle.Location);
        Assert.Equal("balloon_6", SpriteOf(vehicle));
        vehicle.StartTravelling();
        // 0.5 s before the stop plus 0.5 s after it make the same one second of travel as in the
        // first test.
        Host.Run(0.5f, Tick);
        AssertNear(4f / Mathf.Sqrt(5f), 0f, vehicle.Location);
    }

    [Fact]
    public void ReversesFromEitherEndOfThePath()
    {
        UnlockBuildingVehicle vehicle = Spawn(0f, 0f, 0f);
        Host.Run(4f, Tick);
        Assert.Equal(1, _arrivals);
        vehicle.ReverseTravelDirection();
        Host.Run(0.5f, Tick);
        // Half a unit back along the sqrt(5)/2 segment from v = 2 gives 2 - 0.5 · 2/1.118, about
        // 1.106.
        AssertNear(4f, 2f - 0.5f * 2f / (Mathf.Sqrt(5f) / 2f), vehicle.Location);
        Assert.Equal("balloon_5", SpriteOf(vehicle));

        Host.Run(3f, Tick);
        AssertNear(0f, 0f, vehicle.Location);
        // Reaching the start raises another arrival, hence at least two.
        Assert.True(_arrivals >= 2);
        vehicle.ReverseTravelDirection();
        Host.Run(1f, Tick);
        AssertNear(4f / Mathf.Sqrt(5f), 0f, vehicle.Location);
    }
}
