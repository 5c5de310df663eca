using System;
using System.Collections;
using IXBERO.Core;
using PopupUlt;
using UnityEngine;

/// <summary>
/// A popup: a state of the PopupManager's machine with a view that is open while it is in it.
/// </summary>
public class PopupBaseState : State
{
	public PopupView View
	{
		get { return SingletonMonobehaviour<PopupManager>.Instance.GetView(this); }
	}

	public override void Enter(State oldState)
	{
		Enter(oldState, true);
	}

	public virtual void Enter(State oldState, bool openView)
	{
		base.Enter(oldState);
		if (openView)
		{
			View.Open();
		}
	}

	public override void Leave(State newState)
	{
		base.Leave(newState);
		View.Close();
	}

	/// <summary>
	/// Closes the popup, then runs the callback.
	/// </summary>
	protected void ClosePopup(Action callback)
	{
		_fsm.SwitchState<NoPopupState>();
		if (callback != null)
		{
			callback();
		}
	}

	protected Coroutine StartCoroutine(IEnumerator routine)
	{
		return SingletonMonobehaviour<PopupManager>.Instance.StartCoroutine(routine);
	}
}

/// <summary>
/// The machine's state while no popup is open.
/// </summary>
public class NoPopupState : State
{
}
