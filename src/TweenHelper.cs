using UnityEngine;

public abstract class TweenHelper : MonoBehaviour
{
	public delegate void FinishedEventHandler(TweenHelper tweenHelper);
	public event FinishedEventHandler FinishedEvent;

	private void FireFinishedEvent()
	{
		FinishedEvent?.Invoke(this);
	}

	public bool Running => curve == null || curve.keys.Length == 0 ? false : CurrentTime < curve.keys[curve.keys.Length - 1].time;
	public float CurrentTime { get; private set; }
	public decimal CurrentValue => curve == null ? 0 : (decimal) curve.Evaluate(CurrentTime);

	[SerializeField]
	protected float tweenTime = 1;

	[SerializeField]
	private AnimationCurve curve;
	
	public void TweenTo(float goalValue)
	{
		TweenTo(goalValue, tweenTime);
	}
	
	public void TweenTo(float goalValue, float time)
	{
		TweenTo((float) CurrentValue, goalValue, time);
	}

	public void TweenTo(float startValue, float goalValue, float time)
	{
		if (time == 0)
		{
			UpdateValueWrapper((decimal) goalValue);
			// The curve of no length below then holds the goal, so the next tween starts there.
			startValue = goalValue;
		}
		
		// Each tween starts from the start value; the shorter forms pass the displayed value. For
		// example, 10 to 50 over 1 second reads 30 at 0.5 seconds.
		curve = AnimationCurve.EaseInOut(0, startValue, time, goalValue);
		CurrentTime = 0;
	}

	private void Awake()
	{
		if (curve != null && curve.keys.Length > 0)
		{
			// A serialized curve starts at its end, so nothing plays on spawn.
			CurrentTime = curve.keys[curve.keys.Length - 1].time;
		}
	}

	private void Update()
	{
		if (!Running)
		{
			return;
		}
		
		CurrentTime += Time.deltaTime;
		
		UpdateValueWrapper(CurrentValue);

		// This fires once, on the first frame past the last key, after that frame's value has been
		// applied.
		if (!Running)
		{
			FireFinishedEvent();
		}
	}

	private void UpdateValueWrapper(decimal value)
	{
		UpdateValue(value);
	}

	protected abstract void UpdateValue(decimal value);
}
