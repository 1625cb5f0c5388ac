/*
 * Static interstitial-ad facade: IsLoaded and ShowAd go through ZALDATO.GalriTraUtils.THIS, while
 * the IronSource callbacks here update shared static flags. IsClosed can be polled; it reports
 * closed when no ad is showing and otherwise checks adClosed without blocking.
 */
using System.Threading;
using UnityEngine;

/// <summary>
/// ZALDATO interstitial ad implementation based InterstitialAd.cs
/// </summary>
public class InterstitialAd {
		
		/// <summary>
		/// Admob interstitial ad unit id
		/// </summary>
    public static string admobAdUnitId = "unexpected_platform";
		
		/// <summary>
		/// Yandex interstitial ad unit id
		/// </summary>
    public static string yandexAdUnitId = string.Empty;
    private static bool adShowing;
    private static EventWaitHandle adClosed;
    private static bool failedToLoad;
    private static int failedToLoadError = -1;
    private static bool autoLoadNextAd;

    public InterstitialAd() {
    }

		public static void CallbacksSetup() {
		}
    
    private static void InterstitialLoadFailedEvent(IronSourceError error) {
			InterstitialFailure(error.getCode());
			// After a load failure, LoadAd is called again 30 seconds later through Global.After.
			Global.After(new WaitForSeconds(30f), delegate { LoadAd(); });
    }
    
    private static void InterstitialShowSuccessEvent() {
      // Within this class only this callback sets adShowing, which makes IsClosed start checking
      // adClosed.
      adShowing = true;
    }
    
    private static void InterstitialShowFailEvent(IronSourceError error) {
    }
    
    private static void InterstitialAdClickedEvent() {
    }
    
    private static void InterstitialAdClosedEvent() {
    }
    
    private static void InterstitialReadyEvent() {
    }

    private static void InterstitialFailure(int error = -1) {
    }

    public static void LoadAd() {
    }

    public static bool IsLoaded() {
			return ZALDATO.GalriTraUtils.THIS.isInterstitialLoaded;
    }

    public static void CleanUp() {
    }

    public static bool IsClosed() {
      if (!adShowing)
        return true;
      // WaitOne(0) tests the handle without waiting. Once it is set, the showing and load-failure
      // flags are cleared, and if autoLoadNextAd was set it is cleared and one new load starts.
      if (adClosed.WaitOne(0))
      {
        InterstitialAd.CleanUp();
        InterstitialAd.adShowing = false;
        InterstitialAd.failedToLoad = false;
        if (InterstitialAd.autoLoadNextAd)
        {
          InterstitialAd.autoLoadNextAd = false;
          InterstitialAd.LoadAd();
        }
        return true;
      }
      return false;
    }

    public static bool ShowAd() {
			ZALDATO.GalriTraUtils.THIS.ShowAdsInterstitial();
			return true;
    }
}
