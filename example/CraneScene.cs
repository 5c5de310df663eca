// The cranes: the islands on the world map with the city island open, the scheduler that runs the
// transfers (owned by the game state), and the crane manager.
using IXBERO.Scheduling;
using UnityEngine;

public class CraneScene
{
    public readonly CraneManager cranes;

    public CraneScene()
    {
        if (!Scheduler.IsAvailable)
            new GameObject("Scheduler").AddComponent<Scheduler>();
        if (!CIGGameState.IsAvailable)
            new GameObject("Game State").AddComponent<CIGGameState>();
        new GameObject("Islands").AddComponent<CIGIslandsManager>();
        new GameObject("City").AddComponent<CityIsland>().island = Island.City;
        cranes = new GameObject("Cranes").AddComponent<CraneManager>();
    }
}
