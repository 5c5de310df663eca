// The island's part of the scene: a 16 x 16 grid with a lake of water cells in its far corner,
// the island's builder, input, destroyer, vehicle manager and camera, and the prefabs that the
// builder places, and a balloon that flies to unlock buildings with its shadow.
using IXBERO.Scheduling;
using LanvoRix;
using UnityEngine;

/// <summary>
/// Builds a small isometric island for the game's scripts. The 16 x 16 grid is land everywhere
/// except a 4 x 4 block of water at indices 12 to 15 on both axes. One root object holds the
/// island, builder, input, destroyer and vehicle manager, and these are wired to each other, to the
/// grid and to the camera. The scene also makes prefabs for a house, shop, tree, street, rail and
/// bridge, where the street can bridge rail with the bridge prefab, plus a balloon prefab with a
/// shadow child. SpawnBalloon clones that balloon and starts it on a given path.
/// </summary>
public class IslandScene
{
    public const int Land = 0;
    public const int Water = 1;
    public const int StreetType = 1;
    public const int RailType = 2;

    public readonly IsometricIsland island;
    public readonly IslandInput input;
    public readonly Builder builder;
    public readonly Destroyer destroyer;
    public readonly IsometricGrid grid;
    public readonly VehicleManager vehicles;
    public readonly Camera camera;
    public readonly GameObject house;
    public readonly GameObject shop;
    public readonly GameObject tree;
    public readonly GameObject street;
    public readonly GameObject rail;
    public readonly GameObject bridge;
    public readonly GameObject balloon;

    public IslandScene()
    {
        // The scheduler and the click manager are created only when none exists, so building this
        // scene after another does not add a second of either.
        if (!Scheduler.IsAvailable)
            new GameObject("Scheduler").AddComponent<Scheduler>();
        if (!UnusEtSemiClickManager.IsAvailable)
            new GameObject("Click Manager").AddComponent<UnusEtSemiClickManager>();

        camera = new GameObject("Island Camera").AddComponent<Camera>();
        // Placed 4 units up, the same height as the centre of the island bounds, and 10 units back
        // along z.
        camera.transform.position = new Vector3(0f, 4f, -10f);

        GameObject root = new GameObject("Island");
        island = root.AddComponent<IsometricIsland>();
        builder = root.AddComponent<Builder>();
        input = root.AddComponent<IslandInput>();
        destroyer = root.AddComponent<Destroyer>();
        vehicles = root.AddComponent<VehicleManager>();

        grid = new GameObject("Grid").AddComponent<IsometricGrid>();
        grid.transform.parent = root.transform;
        // Cell types are stored row by row: the cell at (u, v) is at index v * 16 + u. So (12, 12)
        // is index 204 and (15, 15) is 255, the last entry. Untouched entries stay 0, which is
        // Land.
        int[] types = new int[16 * 16];
        for (int v = 12; v < 16; v++)
            for (int u = 12; u < 16; u++)
                types[v * 16 + u] = Water;
        Host.Set(grid, "_size", new GridSize(16, 16));
        Host.Set(grid, "_types", types);

        island.islandCamera = camera;
        island.input = input;
        island.builder = builder;
        island.destroyer = destroyer;
        island.grid = grid;
        island.vehicleManager = vehicles;
        // Centred at (0, 4) and 16 by 8 units in size, so the bounds span x from -8 to 8 and y
        // from 0 to 8, with no depth.
        island.islandWorldBounds = new Bounds(new Vector3(0f, 4f, 0f), new Vector3(16f, 8f, 0f));
        island.islandBounds = island.islandWorldBounds;
        builder.island = island;
        builder.grid = grid;
        destroyer.island = island;

        house = Tile("House", new GridSize(2, 2));
        // Houses and shops get a Building that checks for a road; the tree gets Scenery instead.
        house.AddComponent<Building>().checkForRoad = true;
        shop = Tile("Shop", new GridSize(2, 1));
        shop.AddComponent<Building>().checkForRoad = true;
        shop.GetComponent<GridTile>().canMirror = true;
        tree = Tile("Tree", new GridSize(1, 1));
        tree.AddComponent<Scenery>();
        street = RoadTile("Street", StreetType);
        rail = RoadTile("Rail", RailType);
        // The bridge's type is StreetType | RailType, which is 1 | 2 = 3, so it carries both bits.
        bridge = RoadTile("Bridge", StreetType | RailType);
        Road streetRoad = street.GetComponent<Road>();
        // The street lists rail as a type it can bridge and the bridge as the prefab used for
        // that.
        streetRoad.bridgeableTypes = new[] { RailType };
        streetRoad.bridgePrefabs = new[] { bridge };

        balloon = Host.Prefab("Balloon");
        balloon.AddComponent<SpriteRenderer>();
        UnlockBuildingVehicle vehicle = balloon.AddComponent<UnlockBuildingVehicle>();
        vehicle.speed = 1f;
        // The balloon gets eight sprites on a sheet size of 2; its shadow gets four.
        vehicle.spriteSheetSize = 2;
        vehicle.sprites = Sprites("balloon", 8);
        GameObject shadow = Host.Prefab("Shadow");
        shadow.transform.parent = balloon.transform;
        shadow.AddComponent<SpriteRenderer>();
        UnlockVehicleShadowController shadowController = shadow.AddComponent<UnlockVehicleShadowController>();
        Host.Set(shadowController, "sprites", Sprites("shadow", 4));
        Host.Set(shadowController, "_sizeInTilesU", 1);
        Host.Set(shadowController, "_sizeInTilesV", 1);
        Host.Set(shadowController, "_vehicle", vehicle);
    }

    /// <summary>
    /// Clones the balloon prefab on each call, so several balloons can exist at once. Path, heights
    /// and idle direction are passed on unchanged; Main gives one flying height per path point.
    /// </summary>
    public UnlockBuildingVehicle SpawnBalloon(GridPoint[] path, float[] flyingHeight, TELLETOR.Direction idleDirection)
    {
        UnlockBuildingVehicle vehicle = Object.Instantiate(balloon).GetComponent<UnlockBuildingVehicle>();
        vehicle.SpawnAt(grid, new CIGUnlockBuilding.SVehicleSpawnInfo { path = path, flyingHeight = flyingHeight, idleDirection = idleDirection });
        return vehicle;
    }

    /// <summary>
    /// The sprite names run from name_0 to name_(count - 1); a road tile's count of 16 gives
    /// Street_0 to Street_15.
    /// </summary>
    private static Sprite[] Sprites(string name, int count)
    {
        Sprite[] sprites = new Sprite[count];
        for (int i = 0; i < count; i++)
            sprites[i] = new Sprite(name + "_" + i);
        return sprites;
    }

    /// <summary>
    /// The sprite width is the mean of the tile's two sides, (u + v) / 2. A 2 x 2 house gives width
    /// 2, sprite height 1.5 and a 2 by 1 collider; a 2 x 1 shop gives 1.5, 1.125 and 1.5 by 0.75.
    /// </summary>
    private static GameObject Tile(string name, GridSize size)
    {
        GameObject prefab = Host.Prefab(name);
        float width = (size.u + size.v) * 0.5f;
        prefab.AddComponent<SpriteRenderer>().sprite = new Sprite(name, new Vector2(width, width * 0.75f));
        prefab.AddComponent<BoxCollider2D>().size = new Vector2(width, width * 0.5f);
        prefab.AddComponent<GridTile>().size = size;
        return prefab;
    }

    /// <summary>
    /// Every road piece is a 1 x 1 tile with sixteen sprites; only its type bits differ.
    /// </summary>
    private static GameObject RoadTile(string name, int type)
    {
        GameObject prefab = Tile(name, new GridSize(1, 1));
        Road road = prefab.AddComponent<Road>();
        road.type = type;
        road.sprites = Sprites(name, 16);
        return prefab;
    }
}
