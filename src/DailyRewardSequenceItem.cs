/*
 * Tile for one day in the reward sequence. It adds a panel sprite, tints the panel with the
 * collected color once the reward is collected, and writes the amount as plain text.
 */
using UnityEngine;

using LanvoRix;

public class DailyRewardSequenceItem : DailyRewardItem
{
	[SerializeField]
	UISprite _panel;
	[SerializeField]
	Color _collectedColor;
	[SerializeField]
	UILabel _amountLabel;

	public void Show(DailyReward dailyReward, string panelSprite, ItemState state, string dayLabel)
	{
		Show(dailyReward, state, dayLabel);
		_panel.spriteName = panelSprite;
		_panel.color = state == ItemState.Collected ? _collectedColor : Color.white;
	}

	protected override void SetAmountLabel(string currency, decimal amount)
	{
		switch (currency)
		{
			case "Gold":
			case "XP":
			case "Cash":
				_amountLabel.text = Formatter.Instance.GameCurrency(amount);
				break;
			case "LevelUp":
				// LevelUp amounts are shown as a level count with one decimal place, inserted into
				// a localized format.
				_amountLabel.text = Localization.Format("iap.title.levels$n", Formatter.Instance.Decimal(amount, 1));
				break;
			default:
				Debug.LogErrorFormat("Could not find item style for the given currencies: {0}", currency);
				_amountLabel.text = string.Empty;
				break;
		}
	}
}
