/*
 * Tracks how many cranes each island holds and moves them between islands as timed transfers.
 * MoveCrane checks the origin's count and, if at least one crane is there, creates a
 * CraneTransfer, starts it and adds it to TransfersInProgress. The transfer adjusts the counts
 * itself through GetCraneCount and SetCraneCount, then raises its finish event, which removes it
 * from the list and unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;
using IXBERO.Core;
using Engine.Models;

public sealed class CraneManager : SingletonMonobehaviour<CraneManager> {

	public ObservableList<CraneTransfer> TransfersInProgress { get; private set; }

	/// <summary>
	/// Islands that were never set read as zero, and values are stored as given, with no lower
	/// bound.
	/// </summary>
	readonly Dictionary<Island, int> _craneCounts = new Dictionary<Island, int> ();

	protected override void Awake() {

		base.Awake ();

		// Only the instance the base singleton accepts creates the list, so on a duplicate
		// TransfersInProgress stays null.
		if (!_isValidNewInstance) {
			return;
		}

		TransfersInProgress = new ObservableList<CraneTransfer> ();
    
	}

	public bool MoveCrane(Island fromIsland, Island toIsland) {
		
		if (fromIsland != CityIsland.Current.island) {
			Debug.LogException (new System.Exception ("You can only transfer from the currently opened island"));
		}

		int fromCraneCount = GetCraneCount (fromIsland);

		if (fromCraneCount > 0) {
			StartTransfer (fromIsland, toIsland);
			return true;
		}
		return false;
	}

	void StartTransfer(Island fromIsland, Island toIsland) {
		CraneTransfer transfer = new CraneTransfer (fromIsland, toIsland);
		transfer.Start ();
		TransfersInProgress.Add (transfer);
		transfer.TransferFinishedEvent += new CraneTransfer.TransferFinishedEventHandler (HandleCraneTransferFinished);
	}

	public int GetCraneCount(Island island) {
		int count;
		return _craneCounts.TryGetValue (island, out count) ? count : 0;
	}

	public void SetCraneCount(Island island, int count) {
		_craneCounts [island] = count;
	}

	void HandleCraneTransferFinished (CraneTransfer finishedTransfer)
	{
		if (TransfersInProgress.Contains (finishedTransfer)) {
			TransfersInProgress.Remove (finishedTransfer);
			finishedTransfer.TransferFinishedEvent -= new CraneTransfer.TransferFinishedEventHandler (HandleCraneTransferFinished);
		} else {
			Debug.LogWarning ("A crane transfer is finished but wasnt in the current transfers list");
		}
	}

}
