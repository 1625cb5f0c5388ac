using System;
using UnityEngine;

// Stand-in for the IronSource ad mediation SDK (the real one needs the Android plugin): the agent logs
// each call and has no ads and no placements; IronSourceEvents holds the SDK's callbacks, which only
// tests raise (e.g. IronSourceEvents.onRewardedVideoAdRewardedEvent(new IronSourcePlacement(...))).
public class IronSource
{
	static readonly IronSource agent = new IronSource();
	public static IronSource Agent { get { return agent; } }

	// No placement is configured on the stand-in.
	public IronSourcePlacement getPlacementInfo(string placementName)
	{
		Debug.Log("[ironsource] getPlacementInfo(" + placementName + ")");
		return null;
	}
}

public static class IronSourceEvents
{
	public static Action onRewardedVideoAdOpenedEvent;
	public static Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static Action onRewardedVideoAdClosedEvent;
	public static Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static Action onRewardedVideoAdStartedEvent;
}

public class IronSourcePlacement
{
	readonly string placementName, rewardName;
	readonly int rewardAmount;

	public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
	{
		this.placementName = placementName;
		this.rewardName = rewardName;
		this.rewardAmount = rewardAmount;
	}

	public string getPlacementName() { return placementName; }
	public string getRewardName() { return rewardName; }
	public int getRewardAmount() { return rewardAmount; }
}

public class IronSourceError
{
	readonly int code;
	readonly string description;

	public IronSourceError(int errorCode, string errorDescription)
	{
		code = errorCode;
		description = errorDescription;
	}

	public int getCode() { return code; }
	public string getDescription() { return description; }
}
