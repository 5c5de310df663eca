/*
 * Serialized daily reward made of a currency name and an amount. Collecting it credits the game
 * state, and the name LevelUp is converted into the XP needed for that many levels.
 */
using System;

using UnityEngine;

using IXBERO.Core;

using LanvoRix;

[Serializable]
public class DailyReward
{
	[SerializeField]
	string _currency;
	[SerializeField]
	float _value;

	public string Currency { get { return _currency; } }
	public decimal Value { get { return (decimal)_value; } }

	public void CollectReward()
	{
		Currencies reward;
		if (Currency == "LevelUp")
		{
			reward = new Currencies("XP", SingletonMonobehaviour<CIGGameState>.Instance.GetXpForLevelsUp(Value));
		}
		else
		{
			reward = new Currencies(Currency, Value);
		}

		SingletonMonobehaviour<CIGGameState>.Instance.EarnCurrencies(reward);
	}
}
