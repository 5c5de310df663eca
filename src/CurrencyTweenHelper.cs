using UnityEngine;

/// <summary>
/// Shows the tweened amount of a currency on a label.
/// </summary>
public class CurrencyTweenHelper : TweenHelper
{
	[SerializeField]
	private UILabel _label;

	public void SetText(string text)
	{
		_label.text = text;
	}

	protected override void UpdateValue(decimal value)
	{
		_label.text = Formatter.Instance.GameCurrency(value);
	}
}
