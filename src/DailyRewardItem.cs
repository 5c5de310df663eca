/*
 * Base UI tile for one daily reward. Show sets the widget depth, turns on the matching currency
 * icon, gets the amount text from the subclass, and sets the checkmark and day label from the item
 * state. PlayCollectAnimation raises the widgets to the animation depth and restarts every
 * tweener.
 */
using UnityEngine;


public abstract class DailyRewardItem : MonoBehaviour
{
	public enum ItemState
	{
		Collected,
		Active,
		Inactive
	}

    [SerializeField]
    GameObject _goldIcon;
    [SerializeField]
    GameObject _xpIcon;
    [SerializeField]
    GameObject _cashIcon;

    [SerializeField]
    UISprite _checkmark;
	[SerializeField]
	UILabel _dayLabel;
    [SerializeField]
    UITweener[] _tweeners;

    [SerializeField]
    int _baseDepth;
    [SerializeField]
    int _animationDepth;
	[SerializeField]
	UIWidget[] _widgets;

	/// <summary>
	/// Longest tweener duration, so a caller can wait for the whole collect animation to finish; it
	/// is zero when there are no tweeners.
	/// </summary>
	public float AnimationDuration
	{
		get
		{
			float animationDuration = 0;
			for (int i = 0, max = _tweeners.Length; i < max; i++)
			{
				animationDuration = Mathf.Max(animationDuration, _tweeners[i].duration);
			}

			return animationDuration;
		}
	}

	public void Show(DailyReward dailyReward, ItemState state, string dayLabel)
	{
		SetDepth(_baseDepth);
		SetIconSprite(dailyReward.Currency);
		SetAmountLabel(dailyReward.Currency, dailyReward.Value);

        _checkmark.fillAmount = state == ItemState.Collected ? 1f : 0f;
		_dayLabel.gameObject.SetActive(state != ItemState.Collected);
		_dayLabel.text = dayLabel;
	}

    public virtual void PlayCollectAnimation()
    {
		SetDepth(_animationDepth);

        for (int i = 0, max = _tweeners.Length; i < max; i++)
        {
            var tweener = _tweeners[i];
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }
    }

	/// <summary>
	/// Widgets get consecutive depths in array order; for example, base 10 with three widgets gives
	/// 10, 11 and 12.
	/// </summary>
	private void SetDepth(int baseDepth)
	{
		for (int i = 0, max = _widgets.Length; i < max; i++)
		{
			_widgets[i].depth = baseDepth + i;
		}
	}

    private void SetIconSprite(string currency)
    {
        _goldIcon.SetActive(currency == "Gold");
        // LevelUp shares the XP icon, and a currency name that matches none of the three leaves
        // every icon hidden.
        _xpIcon.SetActive(currency == "XP" || currency == "LevelUp");
        _cashIcon.SetActive(currency == "Cash");
    }

	protected abstract void SetAmountLabel(string currency, decimal amount);
}
