/*
 * Drives the static Builder on an island scene: previews that are placed, coloured by fit, then
 * built, refused or cancelled; moves and their undo; forced builds; hiding; and roads whose
 * sprites follow their neighbours. The constructor records each tile given to OnTileBuild and each
 * prior status given to OnTileDestroyed, and Host.Frame(Step) runs before any check that a
 * destroyed tile's object has gone.
 */
using System.Collections.Generic;
using LanvoRix;
using UnityEngine;
using Xunit;

public class BuilderTests : IslandTest
{
    private readonly List<GridTile> _built = new List<GridTile>();
    private readonly List<GridTile.Status> _destroyed = new List<GridTile.Status>();

    public BuilderTests()
    {
        Builder.OnTileBuild += tile => _built.Add(tile);
        Builder.OnTileDestroyed += (tile, priorStatus) => _destroyed.Add(priorStatus);
    }

    private static Color ColorOf(GridTile tile) { return tile.GetComponent<SpriteRenderer>().color; }

    [Fact]
    public void BuildsAPreviewIntoTheGridWhereItFits()
    {
        Builder.BeginBuild(Scene.house, new GridIndex(4, 4));
        GridTile preview = Builder.currentTile;
        Assert.Equal(new GridIndex(5, 5), preview.index);
        // Half-transparent white marks a preview that fits; half-transparent red, in the next
        // test, marks one that does not.
        Assert.Equal(new Color(1f, 1f, 1f, 0.5f), ColorOf(preview));
        Assert.Null(Scene.grid[5, 5].Tile);

        // A house covers the 2 by 2 block that ends at its index, so the preview moved to (7, 6)
        // fills (6, 5) through (7, 6) and leaves (5, 5) empty.
        Builder.UpdateBuild(new GridIndex(7, 6));
        Assert.Same(preview, Builder.FinishBuild());
        Assert.Same(preview, Scene.grid[6, 5].Tile);
        Assert.Same(preview, Scene.grid[7, 6].Tile);
        Assert.Null(Scene.grid[5, 5].Tile);
        Assert.Equal(GridTile.Status.Created, preview.status);
        Assert.Equal(Color.white, ColorOf(preview));
        Assert.Equal(new[] { preview }, _built);
        Assert.Same(preview, Scene.vehicles.GetTileAt(new GridIndex(7, 6)));
        Assert.False(Builder.isBuilding);
    }

    [Fact]
    public void APreviewThatCannotBeBuiltIsRedAndFinishingCancelsIt()
    {
        Build(Scene.house, 5, 5);
        Builder.BeginBuild(Scene.house);
        GridTile preview = Builder.currentTile;
        // At (6, 6) the house would need (5, 5) to (6, 6), which overlaps the house already
        // covering (4, 4) to (5, 5).
        Builder.UpdateBuild(new GridIndex(6, 6));
        Assert.Equal(new Color(1f, 0f, 0f, 0.5f), ColorOf(preview));

        // A refused finish returns null and destroys the preview, and OnTileDestroyed reports
        // Preview as its prior status.
        Assert.Null(Builder.FinishBuild());
        Host.Frame(Step);
        Assert.True(preview == null);
        Assert.Equal(new[] { GridTile.Status.Preview }, _destroyed);

        Builder.BeginBuild(Scene.house, new GridIndex(1, 1));
        preview = Builder.currentTile;
        Builder.CancelBuild();
        Host.Frame(Step);
        Assert.True(preview == null);
        // The single OnTileBuild came from Build at (5, 5); neither the refused nor the cancelled
        // preview adds one.
        Assert.Single(_built);
    }

    [Fact]
    public void TheNearestFitIsTakenFromTheFirstRingThatHasOne()
    {
        Build(Scene.house, 5, 5);
        Builder.BeginBuild(Scene.tree, new GridIndex(4, 4));
        // The tree cannot stand at (4, 4) inside the house, so it is placed on a free cell of the
        // ring around that cell.
        Assert.Equal(new GridIndex(4, 3), Builder.currentTile.index);
        Builder.CancelBuild();

        // Every cell of the first ring around (13, 13) is water.
        Builder.BeginBuild(Scene.tree, new GridIndex(13, 13));
        // The cell found lies two steps away, in the second ring.
        Assert.Equal(new GridIndex(13, 11), Builder.currentTile.index);
    }

    [Fact]
    public void AFootprintMustFitTheGridTheTerrainAndFreeCells()
    {
        // A house at (0, 0) would reach cells at -1.
        Assert.False(Builder.BuildAt(Scene.house, new GridIndex(0, 0), false, false));
        Assert.False(Builder.BuildAt(Scene.house, new GridIndex(16, 3), false, false));
        // The house at (12, 13) would cover (12, 12), one of the water cells around (13, 13).
        Assert.False(Builder.BuildAt(Scene.house, new GridIndex(12, 13), false, false));
        Assert.True(Builder.BuildAt(Scene.house, new GridIndex(1, 1), false, false));
        // (0, 1) lies inside the house just built at (1, 1), which covers (0, 0) to (1, 1).
        Assert.False(Builder.BuildAt(Scene.tree, new GridIndex(0, 1), false, false));

        // The shop is 2 by 1; mirrored it is 1 by 2.
        Assert.False(Builder.BuildAt(Scene.shop, new GridIndex(0, 3), false, false));
        Assert.True(Builder.BuildAt(Scene.shop, new GridIndex(0, 3), true, false));
        GridTile shop = Scene.grid[0, 2].Tile;
        Assert.Same(shop, Scene.grid[0, 3].Tile);
        Assert.Equal(new GridSize(1, 2), shop.currentSize);
        Assert.False(Builder.BuildAt(Scene.house, new GridIndex(5, 5), true, false));
    }

    [Fact]
    public void AMovedTileLeavesItsCellsAndCancellingPutsItBack()
    {
        GridTile house = Build(Scene.house, 5, 5);
        Builder.BeginMove(house.gameObject);
        Assert.Equal(GridTile.Status.Moving, house.status);
        Assert.Null(Scene.grid[5, 5].Tile);
        Builder.UpdateBuild(new GridIndex(9, 9));
        Assert.Same(house, Builder.FinishBuild());
        // Moved to (9, 9), the house covers (8, 8) to (9, 9) and its old cells, such as (4, 4),
        // are free.
        Assert.Same(house, Scene.grid[8, 8].Tile);
        Assert.Null(Scene.grid[4, 4].Tile);

        Builder.BeginMove(house.gameObject);
        Builder.UpdateBuild(new GridIndex(2, 2));
        // Cancelling returns the house to the cells it held when this move began, not to where the
        // test first built it.
        Builder.CancelBuild();
        Assert.Same(house, Scene.grid[9, 9].Tile);
        Assert.Null(Scene.grid[2, 2].Tile);
        Assert.Equal(GridTile.Status.Created, house.status);
    }

    [Fact]
    public void ACancelledOrRefusedMovePutsAMirroredTileBackOnBothItsCells()
    {
        // The house covers (4, 10) to (5, 11); the mirrored shop at (9, 3) takes (9, 2) and (9,
        // 3).
        GridTile house = Build(Scene.house, 5, 11);
        Assert.True(Builder.BuildAt(Scene.shop, new GridIndex(9, 3), true, false));
        GridTile shop = Scene.grid[9, 3].Tile;
        Builder.BeginMove(shop.gameObject);
        Assert.Null(Scene.grid[9, 2].Tile);
        Builder.CancelBuild();
        Assert.Same(shop, Scene.grid[9, 2].Tile);
        Assert.Same(shop, Scene.grid[9, 3].Tile);
        Assert.Equal(GridTile.Status.Created, shop.status);

        Builder.BeginMove(shop.gameObject);
        // Mirrored at (5, 11) the shop would need (5, 10) and (5, 11), both the house's, so the
        // finish is refused and the shop goes back to both its cells.
        Builder.UpdateBuild(new GridIndex(5, 11));
        Assert.Null(Builder.FinishBuild());
        Assert.Same(shop, Scene.grid[9, 2].Tile);
        Assert.Same(house, Scene.grid[5, 10].Tile);
        Assert.Same(house, Scene.grid[5, 11].Tile);
    }

    [Fact]
    public void DestroyingATileFreesItsCellsAndTellsItsPriorStatus()
    {
        GridTile house = Build(Scene.house, 5, 5);
        Builder.DestroyTile(house);
        Assert.Null(Scene.grid[4, 4].Tile);
        // Destroying also clears the tile from the vehicles' lookup, while the object itself is
        // gone only after a frame.
        Assert.Null(Scene.vehicles.GetTileAt(new GridIndex(5, 5)));
        Assert.Equal(new[] { GridTile.Status.Created }, _destroyed);
        Host.Frame(Step);
        Assert.True(house == null);
    }

    [Fact]
    public void AForcedBuildRemovesWhatStandsInTheWayButNeverScenery()
    {
        GridTile oldHouse = Build(Scene.house, 5, 5);
        GridTile tree = Build(Scene.tree, 9, 9);
        // The forced house covers (5, 5) to (6, 6) and overlaps the old one; the whole old house
        // is removed, so (4, 4) is freed as well.
        Assert.True(Builder.BuildAt(Scene.house, new GridIndex(6, 6), false, true));
        Assert.Equal(GridTile.Status.Destroyed, oldHouse.status);
        Assert.Null(Scene.grid[4, 4].Tile);

        // A forced house at (9, 9) would cover the tree, so it is refused and the tree stays.
        Assert.False(Builder.BuildAt(Scene.house, new GridIndex(9, 9), false, true));
        Assert.Same(tree, Scene.grid[9, 9].Tile);
        // Forced builds skip the terrain check.
        Assert.True(Builder.BuildAt(Scene.tree, new GridIndex(14, 14), false, true));
    }

    [Fact]
    public void BuildingsAndRoadsHideApart()
    {
        SpriteRenderer house = Build(Scene.house, 5, 5).GetComponent<SpriteRenderer>();
        SpriteRenderer street = Build(Scene.street, 8, 8).GetComponent<SpriteRenderer>();
        // Hiding tiles disables building renderers but not the street's, and a house built while
        // hidden starts disabled; roads hide by their own flag.
        Builder.tilesHidden = true;
        Assert.False(house.enabled);
        Assert.True(street.enabled);
        Assert.False(Build(Scene.house, 2, 2).GetComponent<SpriteRenderer>().enabled);
        Builder.roadsHidden = true;
        Assert.False(street.enabled);
        Builder.tilesHidden = false;
        Assert.True(house.enabled);
    }

    private string SpriteAt(int u, int v)
    {
        return Scene.grid[u, v].Tile.GetComponent<SpriteRenderer>().sprite.name;
    }

    [Fact]
    public void RoadsJoinTheirNeighboursAndTellBuildingsAndVehicles()
    {
        Building house = Build(Scene.house, 3, 7).GetComponent<Building>();
        Builder.BeginRoad(Scene.street);
        Assert.True(Scene.vehicles.isBuildingRoads);
        // The house covers (2, 6) to (3, 7), so this street along v = 5 runs just below it, and
        // the extra cell at (4, 4) turns the line into an L.
        for (int u = 1; u <= 4; u++)
            Builder.UpdateRoad(new GridIndex(u, 5));
        Builder.UpdateRoad(new GridIndex(4, 4));
        Builder.FinishRoad();

        // Each expected sprite depends on which neighbouring cells hold road: (1, 5) and (4, 4)
        // are ends, (2, 5) lies inside the run and (4, 5) is the corner.
        Assert.Equal("Street_2", SpriteAt(1, 5));
        Assert.Equal("Street_10", SpriteAt(2, 5));
        Assert.Equal("Street_9", SpriteAt(4, 5));
        Assert.Equal("Street_4", SpriteAt(4, 4));
        Assert.True(house.hasRoad);
        Assert.False(Scene.vehicles.isBuildingRoads);
        Assert.NotNull(Scene.vehicles.GetRoadAt(new GridIndex(3, 5)));

        // A house built beside the street sees it; moved away, it no longer does.
        Building later = Build(Scene.house, 3, 4).GetComponent<Building>();
        // The second house covers (2, 3) to (3, 4), right beside the street cells at v = 5.
        Assert.True(later.hasRoad);
        Builder.BeginMove(later.gameObject);
        Builder.UpdateBuild(new GridIndex(9, 9));
        Builder.FinishBuild();
        Assert.False(later.hasRoad);

        Builder.DestroyTile(Scene.grid[3, 5].Tile);
        Builder.DestroyTile(Scene.grid[2, 5].Tile);
        // With (2, 5) and (3, 5) gone, the first house has no road beside it and (1, 5) has no
        // road neighbour left.
        Assert.False(house.hasRoad);
        Assert.Equal("Street_0", SpriteAt(1, 5));
        Assert.Null(Scene.vehicles.GetRoadAt(new GridIndex(3, 5)));
    }

    [Fact]
    public void CrossingARailBuildsABridgeThatCancellingTakesBack()
    {
        Builder.BeginRoad(Scene.rail);
        // The rail runs along u = 6 from v = 4 to 6, so the street along v = 5 crosses it at (6,
        // 5).
        for (int v = 4; v <= 6; v++)
            Builder.UpdateRoad(new GridIndex(6, v));
        Builder.FinishRoad();
        GridTile crossedRail = Scene.grid[6, 5].Tile;

        Builder.BeginRoad(Scene.street);
        for (int u = 5; u <= 7; u++)
            Builder.UpdateRoad(new GridIndex(u, 5));
        // While the street is being drawn the crossing shows a bridge and the rail tile is only
        // deactivated, which lets cancelling restore it.
        Assert.Equal("Bridge_15", SpriteAt(6, 5));
        Assert.False(crossedRail.gameObject.activeSelf);

        Builder.CancelRoad();
        Host.Frame(Step);
        Assert.Same(crossedRail, Scene.grid[6, 5].Tile);
        Assert.True(crossedRail.gameObject.activeSelf);
        Assert.Equal("Rail_5", SpriteAt(6, 5));
        Assert.Null(Scene.grid[5, 5].Tile);

        Builder.BeginRoad(Scene.street);
        Builder.UpdateRoad(new GridIndex(6, 5));
        // A single street cell on the rail still makes a bridge; once finished, the old rail
        // object is destroyed.
        Builder.FinishRoad();
        Host.Frame(Step);
        Assert.True(crossedRail == null);
        Assert.Equal("Bridge_5", SpriteAt(6, 5));
    }
}
