/*
 * Bridges Unity to an Android Java ads controller through Unity's JNI helpers, and keeps one
 * instance across scenes. At Start it fetches the current activity and application context,
 * creates the controller and initializes rewarded video and interstitial ads. Public methods
 * forward show and hide requests to the controller. The OnVideo* and HandleInters* methods update
 * the loaded flags and fire the matching Action fields. showToastOnUiThread displays a short
 * Android toast on the UI thread.
 */
using UnityEngine;
using System;
namespace ZALDATO
{
    public class GalriTraUtils : MonoBehaviour
    {
        private AndroidJavaObject currentActivity;
        private AndroidJavaClass UnityPlayer;
        private AndroidJavaObject context;
        private AndroidJavaObject adsController;
        public string toastMess = "";
        /// <summary>
        /// Points to the first instance that ran Awake.
        /// </summary>
        public static GalriTraUtils THIS;
        public Action acVideoRewarded;
        public Action acVideoLoaded;
        public Action acVideoLoadFailed;
        public Action acVideoClosed;
        public Action acIntersLoaded;
        public Action acIntersFailedToLoad;
        public Action acIntersClosed;
        public bool isVideoLoaded;
        public string toastString;
        public bool isInterstitialLoaded;
        private string rewardedName;
        private int rewardedAmount;
        public int _videoType;
        public Action<string, int> acRewarded;
        public Action acSkipped;
        public bool isWatchFull = false;

        void Awake()
        {
            if (THIS == null)
            {
                THIS =  this;
                // Keeps this object across scene loads.
                DontDestroyOnLoad(this);
            }
            else
            {
                if (THIS != this)
                {
                    // A later duplicate removes its whole GameObject, including any other
                    // components on it.
                    Destroy(this.gameObject);
                }
            }
        }

        void Start()
        {
          InitGalriTraPlugin();
        }

        /// <summary>
        /// Every later controller call relies on adsController and currentActivity, so this has to
        /// run first; Start does so.
        /// </summary>
        public void InitGalriTraPlugin()
        {
            UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            context = currentActivity.Call<AndroidJavaObject> ("getApplicationContext");
            // The empty argument array selects the controller's no-argument constructor.
            adsController = new AndroidJavaObject("com.example.trand.myapplication.MyAdsController", new object[0]);

            CallInitVideoReward();
            CallInitInterstitial();
        }

        private void CallInitVideoReward()
        {
            adsController.Call("initVideoReward","YOUR_REWARDED_AD_UNIT_ID", currentActivity);
        }

        private void CallInitInterstitial()
        {
            adsController.Call("initAds","YOUR_INTERSTITIAL_AD_UNIT_ID", currentActivity);
        }

        /// <summary>
        /// isTop is passed on to the Java side as given.
        /// </summary>
        private void CallInitBanner(bool isTop)
        {
            adsController.Call("initBanner", "YOUR_BANNER_AD_UNIT_ID", currentActivity, isTop);
        }

        public void ShowBanner()
        {
            adsController.Call("showBanner", currentActivity);
        }

        public void HideBanner()
        {
            adsController.Call("hideBanner", currentActivity);
        }

        public void ShowAdsInterstitial()
        {
            adsController.Call("showInterstitial", currentActivity);
        }

        public void CallShowVideoReward(int videoType)
        {
         // Stored before showing, so handlers that run later can read which type was requested.
         _videoType = videoType;
         adsController.Call("showVideoReward", currentActivity, videoType);
        }

        /// <summary>
        /// Saves the name and amount that OnVideoRewarded hands to acRewarded, then shows the video
        /// with type 19.
        /// </summary>
        public void CallShowVideoRewarded(string name , int amount)
        {
         rewardedName = name;
         rewardedAmount = amount;
         CallShowVideoReward(19);
        }

        /// <summary>
        /// acSkipped fires when the close arrives without an OnVideoRewarded since the last load. A
        /// reward event that comes after the close therefore still counts as a skip.
        /// </summary>
        public void OnVideoClosed()
        {
            if(!isWatchFull && acSkipped != null)
            {
                acSkipped();
            }

            if (acVideoClosed != null)
            {
             acVideoClosed();
            }
        }

        public void OnVideoLoaded()
        {
            isVideoLoaded = true;
            // Reset on every load, so each video starts as not fully watched.
            isWatchFull = false;

            if (acVideoLoaded != null)
            {
             acVideoLoaded();
            }
        }

        public void OnFailedToLoad()
        {
            isVideoLoaded = false;
            isWatchFull = false;

            if (acVideoLoadFailed != null)
            {
             acVideoLoadFailed();
            }
        }

        public void OnVideoRewarded()
        {
            // Set before the callbacks run, so a later OnVideoClosed does not treat the video as
            // skipped.
            isWatchFull = true;
            if (acRewarded != null)
            {
                // The values from the last CallShowVideoRewarded are used. If only
                // CallShowVideoReward was called, they are null and 0 or older values.
                acRewarded(rewardedName, rewardedAmount);
            }
            if (acVideoRewarded != null)
            {
             acVideoRewarded();
            }
        }

        public void HandleInterstitialLoaded()
        {
            isInterstitialLoaded = true;
            if (acIntersLoaded != null)
            {
             acIntersLoaded();
            }
        }

        public void HandleIntersFailedToLoad()
        {
            isInterstitialLoaded = false;
            if (acIntersFailedToLoad != null)
            {
             acIntersFailedToLoad();
            }
        }

        public void HandleIntersClosed()
        {
            // The flag stays false until a new load event arrives.
            isInterstitialLoaded = false;
            if (acIntersClosed != null)
            {
             acIntersClosed();
            }
        }

        public void showToastOnUiThread(string toastString)
        {
            // The runnable takes no arguments, so it reads this field when it runs and shows the
            // latest value stored.
            this.toastString = toastString;
            // The toast is created inside the runnable, which runOnUiThread posts to Android's UI
            // thread.
            currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(showToast));
        }

        void showToast()
        {
            AndroidJavaClass toast = new AndroidJavaClass("android.widget.Toast");
            AndroidJavaObject javaString = new AndroidJavaObject("java.lang.String", toastString);
            // Calls makeText with the application context, the text and LENGTH_SHORT, then show on
            // the result.
            toast.CallStatic<AndroidJavaObject>("makeText", context, javaString, toast.GetStatic<int>("LENGTH_SHORT")).Call("show");
        }
    }
}
