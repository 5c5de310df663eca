/*
 * Storable timer that raises CraneExpired once its UTC end date has passed. StartExpirationProcess
 * runs a coroutine on the builder manager singleton, at most one at a time and only while the
 * crane has not expired. The routine clears its handle before it fires the event. ToStorage and
 * FromStorage save and load the end date as ticks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using IXBERO.Core;
using IXBERO.Storage;

public class ExpirableCrane : IStorable
{
	public delegate void ExpirableCraneHandler(ExpirableCrane crane);
	public event ExpirableCraneHandler CraneExpired;

	DateTime _endDate;

	IEnumerator _expirationRoutine;

	string EndDateKey = "EndDate";

	public bool HasExpired
	{
		get { return _endDate <= DateTime.UtcNow; }
	}

	public ExpirableCrane()
	{
	}

	public ExpirableCrane(DateTime endDate)
	{
		_endDate = endDate;
	}

	private void FireCraneExpired()
	{
		if (CraneExpired != null)
		{
			CraneExpired(this);
		}
	}

	public void StartExpirationProcess()
	{
		if (!HasExpired && _expirationRoutine == null)
		{
			SingletonMonobehaviour<CIGBuilderManager>.Instance.StartCoroutine(_expirationRoutine = ExpireRoutine());
		}
	}

	public void StopExpirationProcess()
	{
		if (_expirationRoutine != null && SingletonMonobehaviour<CIGBuilderManager>.IsAvailable)
		{
			SingletonMonobehaviour<CIGBuilderManager>.Instance.StopCoroutine(_expirationRoutine);
			_expirationRoutine = null;
		}
	}

	public void FromStorage(IDictionary<string, object> dict)
	{
		// A missing key falls back to the current UTC time, so a loaded crane with no stored date
		// counts as expired almost at once.
		_endDate = new DateTime(dict.GetLong(EndDateKey, DateTime.UtcNow.Ticks));
	}

	public IDictionary<string, object> ToStorage()
	{
		return new Dictionary<string, object> { { EndDateKey, _endDate.Ticks } };
	}

	IEnumerator ExpireRoutine()
	{
		yield return new WaitUntilUTCDateTime(_endDate);

		// The handle is cleared before the event fires, so a handler that calls
		// StartExpirationProcess again is not blocked by a stale handle.
		_expirationRoutine = null;

		FireCraneExpired();
	}
}
