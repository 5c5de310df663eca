using System;
using System.Collections.Generic;
using System.IO;
using IXBERO.Core;

/// <summary>
/// The player's balances and level. The level follows from the XP balance through the level table
/// (Data/Levels.txt: the XP that each level starts at, from level 1).
/// </summary>
public sealed class CIGGameState : SingletonMonobehaviour<CIGGameState>
{
	private static readonly decimal[] LevelXp = LoadLevels();

	private readonly Currencies _balance = new Currencies();

	public decimal GetValue(string currency)
	{
		return _balance.GetValue(currency);
	}

	public void EarnCurrencies(Currencies currencies)
	{
		foreach (KeyValuePair<string, decimal> amount in currencies)
		{
			_balance.SetValue(amount.Key, _balance.GetValue(amount.Key) + amount.Value);
		}
	}

	/// <summary>
	/// The XP that raises the level by the given number of levels, fractions included. Past the
	/// last level of the table, the XP stops at that level's.
	/// </summary>
	public decimal GetXpForLevelsUp(decimal levels)
	{
		decimal target = LevelForXp(GetValue("XP")) + levels;
		int whole = (int)Math.Floor(target);
		decimal xp;
		if (whole >= LevelXp.Length)
		{
			xp = LevelXp[LevelXp.Length - 1];
		}
		else
		{
			xp = LevelXp[whole - 1] + (target - whole) * (LevelXp[whole] - LevelXp[whole - 1]);
		}
		return Math.Max(0m, xp - GetValue("XP"));
	}

	/// <summary>
	/// The level reached with the XP, with the share of the next level as its fraction.
	/// </summary>
	private static decimal LevelForXp(decimal xp)
	{
		int level = 1;
		while (level < LevelXp.Length && xp >= LevelXp[level])
		{
			level++;
		}
		if (level == LevelXp.Length)
		{
			return level;
		}
		return level + (xp - LevelXp[level - 1]) / (LevelXp[level] - LevelXp[level - 1]);
	}

	private static decimal[] LoadLevels()
	{
		List<decimal> levels = new List<decimal>();
		using (StreamReader reader = new StreamReader(typeof(CIGGameState).Assembly.GetManifestResourceStream("Levels.txt")))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (line.Trim().Length > 0)
				{
					levels.Add(decimal.Parse(line, System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}
		return levels.ToArray();
	}
}
