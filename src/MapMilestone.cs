using System;

/// <summary>
/// A reward on the map's road at unlockDistance: coins or power-ups (value is the amount), a
/// vehicle or a costume (value is its id).
/// </summary>
[Serializable]
public class MapMilestone
{
	/// <summary>Also the order of the map's milestone marker templates.</summary>
	public enum Type { Coins, Armor, Shields, LMG, Rockets, Vehicle, Costume }

	public string value;
	public Type type;
	public float unlockDistance;

	public MapMilestone()
	{
	}

	public MapMilestone(string value, Type type, float unlockDistance)
	{
		this.value = value;
		this.type = type;
		this.unlockDistance = unlockDistance;
	}
}
