using System;
using System.Collections.Generic;

/// <summary>
/// A state of a StateMachine: it is entered when the machine switches to it, and left when the
/// machine switches away.
/// </summary>
public class State
{
	protected StateMachine _fsm;
	protected bool _isInState;

	internal StateMachine Machine { set { _fsm = value; } }

	public virtual void Enter(State oldState)
	{
		_isInState = true;
	}

	public virtual void Leave(State newState)
	{
		_isInState = false;
	}
}

/// <summary>
/// Holds one state at a time. Each state type is made once, on its first switch, and kept.
/// </summary>
public class StateMachine
{
	private readonly Dictionary<Type, State> _states = new Dictionary<Type, State>();

	public State CurrentState { get; private set; }

	public T SwitchState<T>() where T : State, new()
	{
		State state;
		if (!_states.TryGetValue(typeof(T), out state))
		{
			state = new T();
			state.Machine = this;
			_states[typeof(T)] = state;
		}

		State oldState = CurrentState;
		if (oldState != null)
		{
			oldState.Leave(state);
		}
		CurrentState = state;
		state.Enter(oldState);
		return (T)state;
	}
}
