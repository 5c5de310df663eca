/*
 * Models one crane moving between two islands, with its duration, remaining distance and speed-up
 * prices all derived from the distance between the islands. Start hands TransferBehaviour to the
 * scheduler, which takes a crane from the origin, waits, adds one to the destination and raises
 * TransferFinishedEvent. SpeedUp asks the scheduler to complete the routine early.
 */
using UnityEngine;
using System.Collections;
using IXBERO.Core;
using IXBERO.Scheduling;

public class CraneTransfer {

	const double _timeCostMultiplierCash = 1000;
	const double _timeCostMultiplierGold = 2;
	const double _distanceTimeMultiplier = 1;

	IEnumerator _transferBehaviour;

	public CraneTransfer(Island fromIsland, Island toIsland) {
		OriginIsland = fromIsland;
		DestinationIsland = toIsland;
	}

	public Island OriginIsland { get; private set; }
	public Island DestinationIsland { get; private set; }

	public double InitialDistance { get {
			return SingletonMonobehaviour<CIGIslandsManager>.Instance.GetDistance(OriginIsland, DestinationIsland);
		} }

	public double InitialTime { get { return _distanceTimeMultiplier*InitialDistance; } }

	/// <summary>
	/// Before Start there is no routine, so the full InitialTime is reported.
	/// </summary>
	public double TimeLeft { get { 
			if (_transferBehaviour != null) { 
				return Scheduler.TimeLeft(_transferBehaviour); 
			} else { 
				return InitialTime;
			}
	} }

	/// <summary>
	/// Scales the distance by the fraction of time left: a distance of 30 with 15 of 30 time left
	/// gives 15. A zero distance gives 0/0, which is NaN.
	/// </summary>
	public double DistanceLeft { get { return InitialDistance*(TimeLeft/InitialTime); } }

	public int InitialSpeedUpCostGold { get {
			return (int)(InitialTime * _timeCostMultiplierGold);
		} }

	public int InitialSpeedUpCostCash { get {
			return (int)(InitialTime * _timeCostMultiplierCash);
		} }

	/// <summary>
	/// Casting truncates, so 12.7 time left costs 25 gold and 12700 cash.
	/// </summary>
	public int SpeedUpCostGold { get {
			return (int)(TimeLeft * _timeCostMultiplierGold);
		} }

	public int SpeedUpCostCash { get {
			return (int)(TimeLeft * _timeCostMultiplierCash);
		} }

	public delegate void TransferFinishedEventHandler(CraneTransfer sender);
	public event TransferFinishedEventHandler TransferFinishedEvent;

	protected virtual void FireTransferFinishedEvent(CraneTransfer sender) {
		if (TransferFinishedEvent != null) {
			TransferFinishedEvent (sender);
		}
	}

	public void Start() {
		_transferBehaviour = TransferBehaviour ();
		Scheduler.Instance.StartRoutine (_transferBehaviour, SingletonMonobehaviour<CIGGameState>.Instance.gameObject);
	}

	public void SpeedUp() {
		// The rest of the transfer runs now: the crane arrives and the finish is raised.
		if (_transferBehaviour != null) {
			Scheduler.Instance.CompleteRoutine (_transferBehaviour);
		}
	}

	IEnumerator WaitForTransfer () {
		yield return Timing.time + InitialTime;
	}

	IEnumerator TransferBehaviour() {
		// The origin loses its crane when the routine first runs, but the destination gains it
		// only after the wait, so while travelling the crane is counted on neither island.
		CraneManager.Instance.SetCraneCount (OriginIsland, CraneManager.Instance.GetCraneCount (OriginIsland) - 1);
		yield return WaitForTransfer ();
		CraneManager.Instance.SetCraneCount (DestinationIsland, CraneManager.Instance.GetCraneCount (DestinationIsland) + 1);

		FireTransferFinishedEvent (this);
	}

}
