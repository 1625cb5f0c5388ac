using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Master script. It is meant to awake the app but it also has generic utility methods.
/// </summary>
public class Global : MonoBehaviour
{
	#region static members

	/// <summary>
	/// The singleton instance. Set on Awake.
	/// </summary>
	public static Global instance;

	static string _ResourceRoot;
	
	/// <summary>
	/// Root path for all resources.
	/// </summary>
	/// <value>The resource root.</value>
	public static string ResourceRoot { get {
			if (_ResourceRoot == null)
			{
				// ResourceRoot.txt is in the Resources folder so that it gets copied to the Android assets folder
				var file = Resources.Load<TextAsset>("ResourceRoot");
				if (file != null)
				{
					_ResourceRoot = file.text;
				}
			}

			return _ResourceRoot;
		}
	}
	
	static int dimmerCounter;
	static int activityIndicatorCounter;
	static int bUsingAndroidTV = -1;

    public const string platform = "android";
	
	/// <summary>
	/// Creates a semaphore and starts a coroutine in which the callback will be called when the semaphore is released.
	/// </summary>
	/// <returns>The semaphore to be released.</returns>
	/// <param name="callback">Callback.</param>
	public static Semaphore CreateWaiter(Action callback, out Coroutine out_coroutine)
	{
		var semaphore = new Semaphore(0, 1);

		out_coroutine = instance.StartCoroutine(WaitOnHandle(semaphore, callback));

		return semaphore;
	}

	/// <summary>
	/// Creates the waiter.
	/// </summary>
	/// <returns>The waiter.</returns>
	/// <param name="callback">Callback.</param>
	public static Semaphore CreateWaiter(Action callback)
	{
		Coroutine c;
		return CreateWaiter(callback, out c);
	}
	
	/// <summary>
	/// Releases the waiter.
	/// </summary>
	/// <param name="sem">Semaphore.</param>
	public static void ReleaseWaiter(Semaphore sem)
	{
		sem.Release();
	}

	/// <summary>
	/// Wait on handle. Used by threads waiting for other threads. Callback executed on unity thread.
	/// </summary>
	/// <returns>The on handle.</returns>
	/// <param name="handle">Handle.</param>
	/// <param name="callback">Callback.</param>
	static IEnumerator WaitOnHandle(WaitHandle handle, Action callback)
	{
		while(!handle.WaitOne(0))
		{
			yield return null;
		}

		callback();
	}
	
	/// <summary>
	/// Call the specified callback when the waitFor yield returns
	/// </summary>
	public static Coroutine After(YieldInstruction waitFor, Action callback)
	{
		return instance.StartCoroutine(WaitForYieldInstruction(waitFor, callback));
	}

	/// <summary>
	/// Waits for yield instruction.
	/// </summary>
	/// <returns>The for yield instruction.</returns>
	/// <param name="waitFor">Wait for.</param>
	/// <param name="callback">Callback.</param>
	static IEnumerator WaitForYieldInstruction(YieldInstruction waitFor, Action callback)
	{
		yield return waitFor;
		callback();
	}
	
	/// <summary>
	/// Call the specified callback when the waitFor yield returns
	/// </summary>
	public static Coroutine After(CustomYieldInstruction waitFor, Action callback)
	{
		return instance.StartCoroutine(WaitForYieldInstruction(waitFor, callback));
	}
	
	/// <summary>
	/// Waits for yield instruction.
	/// </summary>
	/// <returns>The for yield instruction.</returns>
	/// <param name="waitFor">Wait for.</param>
	/// <param name="callback">Callback.</param>
	static IEnumerator WaitForYieldInstruction(CustomYieldInstruction waitFor, Action callback)
	{
		yield return waitFor;
		callback();
	}
	#endregion
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected virtual void Awake()
	{
		instance = this;
		DontDestroyOnLoad(transform.gameObject);
		#if !UNITY_TVOS
		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
		#endif
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		// Send analytics and DeepLink status changed
		if (pauseStatus)
		{
			Analytics.Flush();
		}
		else
		{
			DeepLinks.ResumeApplication();
		}
	}
	
	void OnApplicationQuit()
	{
		Analytics.Flush();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		CloudSettings.Refresh();
		AdConfiguration.Refresh();
	}
	
	protected virtual void MuteGame(string str) { }
	protected virtual void UnmuteGame(string str) { }

	/// <summary>
	/// Android entry point for new URLs passed.
	/// </summary>
	public void OnNewIntent(string action)
	{
		DeepLinks.ResumeApplication();
	}
	
	/// <summary>
	/// Quit the current Android activity.
	/// </summary>
	public static void AndroidQuit()
	{
		android.app.Activity.current.exitToHome();
	}

    public virtual string[] GetAdditionalCommonTranslationFiles()
    {
        return null;
    }

    public virtual string[] GetAdditionalTranslationFiles()
    {
        return null;
    }
	
	#region System services

	public static void DisableScreenDimmer()
	{
		dimmerCounter++;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	
	public static void EnableScreenDimmer()
	{
		dimmerCounter = Mathf.Max (0, dimmerCounter-1);
		
		if(dimmerCounter == 0) {
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}
	
	public static void DisableActivityIndicator()
	{
		#if !UNITY_TVOS
		activityIndicatorCounter = Mathf.Max (0, activityIndicatorCounter-1);
		
		if(activityIndicatorCounter == 0) {
			Handheld.StopActivityIndicator();
		}
		#endif
	}
	
	public static void EnableActivityIndicator()
	{
		#if !UNITY_TVOS
		if(activityIndicatorCounter == 0) {
			Handheld.StartActivityIndicator ();
		}
		
		activityIndicatorCounter++;
		#endif
	}
	
	public static bool UsingAndroidTV()
	{
		if(bUsingAndroidTV == -1)
		{
			AndroidJavaClass contextClass = new AndroidJavaClass("android.content.Context");
			AndroidJavaObject UI_MODE_SERVICE = contextClass.GetStatic<AndroidJavaObject>("UI_MODE_SERVICE");
			AndroidJavaObject uiModeManager = android.app.Activity.current.jo.Call<AndroidJavaObject>("getSystemService", UI_MODE_SERVICE);
			int mode = uiModeManager.Call<int>("getCurrentModeType");
			
			AndroidJavaClass configurationClass = new AndroidJavaClass("android.content.res.Configuration");
			int UI_MODE_TYPE_TELEVISION = configurationClass.GetStatic<int>("UI_MODE_TYPE_TELEVISION");
			
			bUsingAndroidTV = ((UI_MODE_TYPE_TELEVISION == mode) ? 1 : 0);
		}
		
		return bUsingAndroidTV == 1;
	}

	/// <summary>
	/// Sends an android share intent. The origin parameter only has to be set in iOS.
	/// </summary>
	public static void Share(Transform origin, string subject, string text, string imageFilePath = "")
	{
		using(AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.SEND"))
		{
			intent.Call<AndroidJavaObject>("addFlags", 0x00080000).Dispose(); //FLAG_ACTIVITY_NEW_DOCUMENT

			if(!string.IsNullOrEmpty(imageFilePath))
			{
				AndroidJavaObject imageURI;
				AndroidJavaObject imageFile = new AndroidJavaObject("java.io.File", imageFilePath);
				AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

				using(AndroidJavaClass fileProvider = new AndroidJavaClass("android.support.v4.content.FileProvider"))
				{
					imageURI = fileProvider.CallStatic<AndroidJavaObject>("getUriForFile", currentActivity, Application.identifier + ".provider", imageFile);
				}

				intent.Call<AndroidJavaObject>("addFlags", 0x00080001).Dispose(); //FLAG_ACTIVITY_NEW_DOCUMENT | FLAG_GRANT_READ_URI_PERMISSION
				intent.Call<AndroidJavaObject>("setType", "image/jpeg").Dispose();
				intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.STREAM", imageURI).Dispose();
				imageURI.Dispose();
				imageFile.Dispose();
				currentActivity.Dispose();
				unityPlayer.Dispose();
			}
			else
			{
				intent.Call<AndroidJavaObject>("setType", "text/plain").Dispose();
			}

			intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", text).Dispose();
			intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.SUBJECT", subject).Dispose();
			
			var jChooser = intent.CallStatic<AndroidJavaObject>("createChooser", intent, null);
			android.app.Activity.current.startActivity(jChooser);
			jChooser.Dispose();
		}
	}

	public static void GoToStore(string extra = null)
	{
		string url = instance.GetStoreURL();
		if(!string.IsNullOrEmpty(url))
		{
			if(!string.IsNullOrEmpty(extra))
			{
				url += extra;
			}

			Application.OpenURL(url);
		}
	}

	protected virtual string GetStoreURL()
	{
		return string.Empty;
	}
	
	#endregion
}
