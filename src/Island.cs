using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using IXBERO.Core;
using UnityEngine;

/// <summary>
/// The islands of the game.
/// </summary>
public enum Island
{
	City,
	Desert,
	Snow,
	Jungle
}

/// <summary>
/// The island that is open, on the object that shows it.
/// </summary>
public class CityIsland : MonoBehaviour
{
	public static CityIsland Current { get; private set; }

	public Island island;

	private void Awake()
	{
		Current = this;
	}

	private void OnDestroy()
	{
		if (Current == this)
		{
			Current = null;
		}
	}
}

/// <summary>
/// Where the islands lie on the world map (Data/Islands.txt: "name x y" a line).
/// </summary>
public sealed class CIGIslandsManager : SingletonMonobehaviour<CIGIslandsManager>
{
	private static readonly Dictionary<Island, Vector2> Positions = LoadPositions();

	public double GetDistance(Island from, Island to)
	{
		return Vector2.Distance(Positions[from], Positions[to]);
	}

	private static Dictionary<Island, Vector2> LoadPositions()
	{
		Dictionary<Island, Vector2> positions = new Dictionary<Island, Vector2>();
		using (StreamReader reader = new StreamReader(typeof(CIGIslandsManager).Assembly.GetManifestResourceStream("Islands.txt")))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 3)
				{
					positions[(Island)Enum.Parse(typeof(Island), parts[0])] = new Vector2(
						float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
				}
			}
		}
		return positions;
	}
}
