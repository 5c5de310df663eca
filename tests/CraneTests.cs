/*
 * Starts a CraneManager with two cranes on the city and checks transfers: a crane leaves its
 * origin at once, arrives after a time equal to the distance, can be sped up, and
 * TransferFinishedEvent fires once.
 */
using IXBERO.Scheduling;
using UnityEngine;
using Xunit;

public class CraneTests : SceneTest
{
    private readonly CraneManager _cranes;
    private int _finished;

    public CraneTests()
    {
        _cranes = new CraneScene().cranes;
        _cranes.SetCraneCount(Island.City, 2);
        Host.Frame(1f);
    }

    private CraneTransfer Move(Island from, Island to)
    {
        Assert.True(_cranes.MoveCrane(from, to));
        // Hooks the counter onto the first transfer in progress and returns it; each test has only
        // one running at a time.
        foreach (CraneTransfer transfer in _cranes.TransfersInProgress)
        {
            transfer.TransferFinishedEvent += t => _finished++;
            return transfer;
        }
        return null;
    }

    [Fact]
    public void ACraneLeavesNowAndArrivesAfterTheDistance()
    {
        CraneTransfer transfer = Move(Island.City, Island.Desert);
        Assert.Equal(1, _cranes.GetCraneCount(Island.City));
        Assert.Equal(0, _cranes.GetCraneCount(Island.Desert));
        // Costs follow the time left: 30 s costs 60 gold and 30000 cash, and at 20 s left 40 and
        // 20000, so 2 gold and 1000 cash a second.
        Assert.Equal(30.0, transfer.TimeLeft, 3);
        Assert.Equal(60, transfer.InitialSpeedUpCostGold);
        Assert.Equal(30000, transfer.InitialSpeedUpCostCash);

        Host.Run(10f, 1f);
        Assert.Equal(20.0, transfer.TimeLeft, 3);
        // DistanceLeft equals TimeLeft, so the crane covers one unit a second.
        Assert.Equal(20.0, transfer.DistanceLeft, 3);
        Assert.Equal(40, transfer.SpeedUpCostGold);
        Assert.Equal(20000, transfer.SpeedUpCostCash);
        Assert.Equal(0, _finished);

        // 31 s in all passes the 30 s trip.
        Host.Run(21f, 1f);
        Assert.Equal(1, _cranes.GetCraneCount(Island.Desert));
        Assert.Equal(1, _finished);
        Assert.False(_cranes.TransfersInProgress.Contains(transfer));
        Assert.Equal(0.0, transfer.TimeLeft);
    }

    [Fact]
    public void SpeedingUpArrivesAtOnce()
    {
        CraneTransfer transfer = Move(Island.City, Island.Snow);
        Host.Run(5f, 1f);
        transfer.SpeedUp();
        Assert.Equal(1, _cranes.GetCraneCount(Island.Snow));
        Assert.Equal(1, _finished);
        Assert.False(_cranes.TransfersInProgress.Contains(transfer));
        // Running on after the speed-up neither adds a crane nor fires the event again.
        Host.Run(50f, 1f);
        Assert.Equal(1, _cranes.GetCraneCount(Island.Snow));
        Assert.Equal(1, _finished);
    }

    [Fact]
    public void AnEmptyOriginStartsNothingAndAnotherIslandIsLoggedButMoves()
    {
        Assert.False(_cranes.MoveCrane(Island.Desert, Island.City));
        Assert.Equal(0, _cranes.TransfersInProgress.Count);

        _cranes.SetCraneCount(Island.Desert, 1);
        Move(Island.Desert, Island.City);
        // The logged exception does not stop the move: the desert's crane leaves, and after 31 s
        // the city holds its two plus this one.
        Assert.True(Logged(LogType.Exception, "You can only transfer from the currently opened island"));
        Assert.Equal(0, _cranes.GetCraneCount(Island.Desert));
        Host.Run(31f, 1f);
        Assert.Equal(3, _cranes.GetCraneCount(Island.City));
    }
}
