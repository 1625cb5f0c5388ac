/*
 * Shows rewarded videos through GalriTraUtils.THIS and turns each outcome into at most one call to
 * each of the caller's onReward and onClosed callbacks. ShowRewardedVideo stores both callbacks
 * and starts an 8-second realtime timeout. Reward, skip and close events from GalriTraUtils, or
 * from IronSourceEvents once CallbacksSetup has run, consume the callbacks. An open event, a start
 * event or an app pause cancels the timeout. Every path that gives no reward reports ("NoReward",
 * 0).
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ZALDATO;

// 		Helpers to mediate ads between multiple networks

public class AdMediation : MonoBehaviour
{
	public static int unityAdsAppId = 0;
	public static string supersonicAppKey = string.Empty;
	public static string chartboostAppID = string.Empty;
	public static string chartboostAppSignature = string.Empty;
	/// <summary>
	/// Pending callbacks for the current video; a new ShowRewardedVideo replaces any pair still
	/// pending.
	/// </summary>
	private static Action<string, int> rewardVideoResultCallback = null;
	private static Action rewardVideoClosedCallback = null;
	/// <summary>
	/// True from ShowRewardedVideo until the ad opens, starts, or the app pauses; while it stays
	/// true, the timeout treats the ad as never shown.
	/// </summary>
	private static bool bShouldTimeOut = false;
	public static bool bSupersonicStarted = false;
	
	void Start()
	{
		SupersonicInit ();
		GalriTraUtils.THIS.acRewarded += HandleVideoRewarded;
		GalriTraUtils.THIS.acSkipped += HandleSkippedVideo;
		// HandleVideoClose hears the close event.
		GalriTraUtils.THIS.acVideoClosed += HandleVideoClose;
	}
	
	private static void RewardVideoResult(string rewardName, int rewardAmount)
	{
		// The field is cleared before the invoke, so the callback fires at most once per video and
		// may itself start another video that stores a new one.
		Action<string, int>	callback = rewardVideoResultCallback;
		rewardVideoResultCallback = null;
		if (callback != null)
			callback (rewardName, rewardAmount);
	}
	
	private static void RewardVideoClosed()
	{
		Action callback = rewardVideoClosedCallback;
		rewardVideoClosedCallback = null;
		if (callback != null)
			callback ();
	}
	
	public static bool IsRewardedVideoAvailable()
	{
		return GalriTraUtils.THIS.isVideoLoaded;
	}
	
	public static int GetRewardAmount(string placementName, int expectedReward = 0)
	{
		// Asks IronSource for the placement's configured amount; a name with no placement info
		// gives 0.
		IronSourcePlacement placement = IronSource.Agent.getPlacementInfo (placementName);
		if (placement != null)
			return placement.getRewardAmount ();
		return 0;
	}
	
	public static void SetFakeAdProxy(GameObject proxy)
	{
	}
	
	public static void SetDefaultFakeAdDelay(float delay)
	{
	}

	private static IEnumerator ShowRewardAdTimeout()
	{
		// The realtime wait ignores Time.timeScale, so a paused game still times out after 8
		// seconds.
		yield return new WaitForSecondsRealtime (8f);
		yield return new WaitForEndOfFrame ();
		if (bShouldTimeOut)
		{
			bShouldTimeOut = false;
			RewardVideoClosed ();
			if (rewardVideoResultCallback != null)
			{
				// Runs only if no reward arrived during the wait; onClosed has already run just
				// above.
				RewardVideoResult("NoReward", 0);
				Analytics.AdvertisingEvent("rewardVideo", "supersonicNoReward");
			}
		}
	}	

	public static void ShowRewardedVideo(System.Action<string, int> onReward, System.Action onClosed, string placementName, string rewardName, int rewardAmount = 1)
	{
		Debug.LogError ("Ads---ShowRewardedVideo");
		rewardVideoResultCallback = onReward;
		rewardVideoClosedCallback = onClosed;
		bShouldTimeOut = true;
		Global.instance.StartCoroutine (ShowRewardAdTimeout ());
		GalriTraUtils.THIS.CallShowVideoRewarded(rewardName, rewardAmount);
	}
	
	public static void SupersonicInit()
	{
		bSupersonicStarted = true;
	}
	private static Action onBaseInit;

	/// <summary>
	/// Subscribes the IronSource handlers; calling this twice subscribes them twice, so each event
	/// would run its handler twice.
	/// </summary>
	public static void CallbacksSetup()
	{
		IronSourceEvents.onRewardedVideoAdOpenedEvent += OnRewardedVideoAdOpened;
		IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoAdRewarded;
		IronSourceEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoAdClosed;
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnVideoAvailabilityChanged;
		IronSourceEvents.onRewardedVideoAdStartedEvent += OnVideoStart;
		
	}
	
	public static Action<bool> onVideoAvailabilityChanged;
	private static void OnVideoAvailabilityChanged(bool available)
	{
		if (onVideoAvailabilityChanged != null) {
			onVideoAvailabilityChanged (available);
		}
	}

	
	private static string identifierForVendor()
	{
		return "anon";
	}	
	
	private void OnApplicationPause(bool isPaused)
	{
		// An ad that opens pauses the game, as its open event would.
		if (isPaused)
			bShouldTimeOut = false;
	}
	
	public static Action HandleOnRewardedVideoInitSuccess;
	
	private static void OnRewardedVideoAdOpened()
	{
		bShouldTimeOut = false;
	}
	
	private static void OnVideoStart()
	{
		bShouldTimeOut = false;
	}
	
	// supersonic rewarded video ad callbacks
	private static void OnRewardedVideoAdRewarded(IronSourcePlacement placement) 
	{
		RewardVideoResult (placement.getRewardName (), placement.getRewardAmount ());
		Analytics.AdvertisingEvent ("rewardVideo", "supersonicReward" + placement.getRewardName () + placement.getRewardAmount ());
		Analytics.RewardAdSuccess ();
	}
	
	private static IEnumerator WaitForVideoAdReward()
	{
		yield return new WaitForSecondsRealtime (1f);
		if (rewardVideoResultCallback != null)
		{
			RewardVideoResult("NoReward", 0);	
			Analytics.AdvertisingEvent("rewardVideo", "supersonicNoReward");
		}
	}
	
	private static void OnRewardedVideoAdClosed() 
	{
		RewardVideoClosed ();
		if (rewardVideoResultCallback != null)
		{
			// The reward event can arrive after the close event, so this waits one second before
			// reporting no reward.
			Global.instance.StartCoroutine (WaitForVideoAdReward ());
		}
	}
	
	void Awake()
	{
		GameObject go = new GameObject ("Singletons");
		go.AddComponent<GalriTraUtils> ();
		Instantiate (go).name = "Singletons";
	}

	void HandleVideoRewarded(string rewardName, int rewardAmount)
	{
		Debug.LogError ("Ads---HandleVideoRewarded: " + rewardName);
		RewardVideoResult (rewardName, rewardAmount);
	}
	
	void HandleVideoClose()
	{
		Debug.LogError ("Ads--HandleVideoCloseeeeeeeeeeeeeee");
		// The close reaches the caller's onClosed, which unmutes the game.
		RewardVideoClosed ();
	}
	
	void OnEnable()
	{
	}
	
	void OnDisable()
	{
		GalriTraUtils.THIS.acRewarded -= HandleVideoRewarded;
		GalriTraUtils.THIS.acSkipped -= HandleSkippedVideo;
		GalriTraUtils.THIS.acVideoClosed -= HandleVideoClose;
	}
	
	void HandleSkippedVideo()
	{
		Debug.LogError ("Ads---HandleSkippedVideo");
		// A skip reports no reward at once, while onClosed still waits for the close event.
		RewardVideoResult ("NoReward", 0);
	}
	
}
