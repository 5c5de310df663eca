/*
 * Holds the states and views of two popups: a plain text message and a reward received. Each state
 * is empty; the popup manager pairs it with its view by name and fills the view after switching to
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoPopupState : PopupBaseState
{
}

public class InfoPopupView : PopupView
{
	[SerializeField]
	private UILabel _text;

	public void SetText(string text)
	{
		_text.text = text;
	}
}

public class ReceiveRewardPopupState : PopupBaseState
{
}

/// <summary>
/// Shows each currency of a reward on a line, such as "500 Gold".
/// </summary>
public class ReceiveRewardPopupView : PopupView
{
	[SerializeField]
	private UILabel _rewards;

	public void SetReward(Currencies reward)
	{
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, decimal> amount in reward)
		{
			lines.Add(Formatter.Instance.GameCurrency(amount.Value) + " " + amount.Key);
		}
		// An empty reward joins no lines, so the label is left blank.
		_rewards.text = string.Join("\n", lines);
	}
}
