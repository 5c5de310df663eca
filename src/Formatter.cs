using System.Globalization;

/// <summary>
/// Formats the numbers that the interface shows.
/// </summary>
public class Formatter : LanvoRix.Singleton<Formatter>
{
	/// <summary>
	/// An amount of a currency: whole, with thousands separated, such as 12,500.
	/// </summary>
	public string GameCurrency(decimal amount)
	{
		return amount.ToString("N0", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A number with the given count of decimals, such as 1.5.
	/// </summary>
	public string Decimal(decimal amount, int decimals)
	{
		return amount.ToString("F" + decimals, CultureInfo.InvariantCulture);
	}
}
