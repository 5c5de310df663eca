using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Amounts of the game's currencies (Gold, Cash, XP), by name.
/// </summary>
public class Currencies : IEnumerable<KeyValuePair<string, decimal>>
{
	private readonly Dictionary<string, decimal> _amounts = new Dictionary<string, decimal>();

	public Currencies()
	{
	}

	public Currencies(string name, decimal amount)
	{
		_amounts[name] = amount;
	}

	public decimal GetValue(string name)
	{
		decimal amount;
		return _amounts.TryGetValue(name, out amount) ? amount : 0m;
	}

	public void SetValue(string name, decimal amount)
	{
		_amounts[name] = amount;
	}

	/// <summary>
	/// True when no currency has an amount other than zero.
	/// </summary>
	public bool IsEmpty()
	{
		foreach (decimal amount in _amounts.Values)
		{
			if (amount != 0m)
			{
				return false;
			}
		}
		return true;
	}

	public IEnumerator<KeyValuePair<string, decimal>> GetEnumerator()
	{
		return _amounts.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
