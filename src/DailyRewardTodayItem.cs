/*
 * Tile for today's reward whose amount is driven by a currency tweener. This lets the amount count
 * down to zero before collection and report when the count-down finishes.
 */
using System;

using UnityEngine;

using LanvoRix;

public class DailyRewardTodayItem : DailyRewardItem
{
	public event Action<DailyRewardTodayItem> FinishedCountDownEvent;

	[SerializeField]
	CurrencyTweenHelper _amountTweener;

	public void PlayCountDown()
	{
		// The handler removes itself when it runs, so each subscription raises
		// FinishedCountDownEvent only once.
		_amountTweener.FinishedEvent += OnTweenerFinishedBeforeCollect;
		_amountTweener.TweenTo(0f);
	}

	protected override void SetAmountLabel(string currency, decimal amount)
	{
		switch (currency)
		{
			case "Gold":
			case "XP":
			case "Cash":
				_amountTweener.TweenTo((float)amount, 0f);
				break;
			case "LevelUp":
				_amountTweener.SetText(Localization.Format("iap.title.levels$n", Formatter.Instance.Decimal(amount, 1)));
				break;
			default:
				Debug.LogErrorFormat("Could not find item style for the given currencies: {0}", currency);
				_amountTweener.SetText(string.Empty);
				break;
		}
	}

	private void OnTweenerFinishedBeforeCollect(TweenHelper tweener)
	{
		tweener.FinishedEvent -= OnTweenerFinishedBeforeCollect;

		if (FinishedCountDownEvent != null)
		{
			FinishedCountDownEvent(this);
		}
	}
}
