/*
 * Wraps Android Java classes for Unity through AndroidJavaClass and AndroidJavaObject. Each
 * wrapper holds its Java object in a public jo field and forwards calls by Java method name. Class
 * handles, the SDK level, the package manager and the current activity are fetched on first use
 * and cached. Binder and ServiceConnection work the other way: as AndroidJavaProxy subclasses,
 * they let Java call back into C# through methods named after the Java interface's methods.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;

namespace android.os
{
	public static class Environment
	{
		/// <summary>
		/// Null until getClass first runs; later calls reuse that one handle.
		/// </summary>
		private static AndroidJavaClass clazz = null;
		
		public static AndroidJavaClass getClass()
		{
			if (clazz == null) {
				clazz = new AndroidJavaClass ("android.os.Environment");
			}
			return clazz;
		}
		
		public static string getExternalStorageState()
		{
			return getClass().CallStatic<string> ("getExternalStorageState");
		}
		
		public static AndroidJavaObject getExternalStorageDirectory()
		{
			return getClass().CallStatic<AndroidJavaObject> ("getExternalStorageDirectory");
		}
	}
	
    public static class Build
    {
        public static int GetSdkVersion()
        {
            // -1 marks the value as not yet read; SDK_INT is read once through Build$VERSION and
            // reused afterwards.
            if (sdkVersion < 0)
            {
                using (AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION"))
                {
                    sdkVersion = version.GetStatic<int>("SDK_INT");
                }
            }
            return sdkVersion;
        }
 
        private static int sdkVersion = -1;   
    }

  public class IBinder {
    public const int FIRST_CALL_TRANSACTION = 0x00000001;
    public const int LAST_CALL_TRANSACTION  = 0x00ffffff;
    /// <summary>
    /// Packs the four characters into one int, with the first character in the highest byte.
    /// </summary>
    public const int INTERFACE_TRANSACTION = ('_'<<24)|('N'<<16)|('T'<<8)|'F';
    public const int FLAG_ONEWAY = 0x00000001;

    public AndroidJavaObject jo;
    public IBinder(AndroidJavaObject obj)
    {
	jo = obj;
    }

    /// <summary>
    /// Passes the Java objects held by both parcels and returns the Java result as is.
    /// </summary>
    public bool transact(int code, Parcel data, Parcel reply, int flags)
    {
	return 	jo.Call<bool> ("transact", 
	         code,
	         data.jo,
	         reply.jo,
	         flags);
    }
}


/// <summary>
/// Lets Java treat this object as an android.os.IBinder; token is a real android.os.Binder that
/// handles the calls this class does not.
/// </summary>
public class Binder : AndroidJavaProxy
{
	public AndroidJavaObject token;
	public Binder() : base ("android.os.IBinder")
	{
		token = new AndroidJavaObject("android.os.Binder");
	}

	/// <summary>
	/// Java calls this by name through the proxy. Codes from FIRST_CALL_TRANSACTION to
	/// LAST_CALL_TRANSACTION, such as 1 or 0x00ffffff, go to onTransact with the Java parcels
	/// wrapped; any other code, such as INTERFACE_TRANSACTION, goes straight to token.
	/// </summary>
	private bool transact(int code, AndroidJavaObject data, AndroidJavaObject reply,int flags)
	{
		if (code >= IBinder.FIRST_CALL_TRANSACTION && code <= IBinder.LAST_CALL_TRANSACTION)
		{
			return onTransact(code, new Parcel(data), new Parcel(reply), flags);
		}
		else
		{
			return this.token.Call<bool>("transact", code, data, reply, flags);
		}
	}
	
	/// <summary>
	/// Subclasses override this to serve their own codes; the base version also hands the call to
	/// token.
	/// </summary>
	protected virtual bool onTransact(int code, Parcel data, Parcel reply, int flags)
	{
		return 	this.token.Call<bool> ("transact", 
		                               code,
		                               data.jo,
		                               reply.jo,
		                               flags);
	}
}

	public class Parcel
	{
		public static AndroidJavaClass clazz = null;
		public AndroidJavaObject jo;

		public Parcel (AndroidJavaObject obj)
		{
			jo = obj;
		}

		public static Parcel obtain ()
		{
			// Caches the Java class on first use; each obtain returns a new wrapper around a
			// pooled Java parcel, which recycle gives back, and jo must not be used after that.
			if (clazz == null) {
				clazz = new AndroidJavaClass ("android.os.Parcel");
			}
			return new Parcel (clazz.CallStatic<AndroidJavaObject> ("obtain"));
		}

		public void recycle ()
		{
			jo.Call ("recycle");
		}
		
		public void writeInterfaceToken (string interfaceName)
		{
			jo.Call ("writeInterfaceToken", interfaceName);
		}

		public void writeInt (int val)
		{
			jo.Call ("writeInt", val);
		}

		public void writeLong (long val)
		{
			jo.Call ("writeLong", val);
		}

		public void writeString (string val)
		{
			jo.Call ("writeString", val);
		}

	  public void writeStrongBinder(AndroidJavaObject val)
	  {
	    jo.Call("writeStrongBinder", val);
	  }

	  public void writeStrongBinder(Binder val)
	  {
	    // Passes the proxy itself, so Java receives this Binder as the IBinder to write.
	    jo.Call("writeStrongBinder", val);
	  }

		public void readException ()
		{
			jo.Call ("readException");
		}

		public int readInt ()
		{
			return jo.Call<int> ("readInt");
		}

		public string readString ()
		{
			return jo.Call<string> ("readString");
		}

	  public void enforceInterface(string interfaceName)
	  {
	    jo.Call("enforceInterface", interfaceName);
	  }
	}

	public class Bundle
	{
		public AndroidJavaObject jo;

		public Bundle ()
		{
			jo = new AndroidJavaObject ("android.os.Bundle");
		}

		public Bundle (AndroidJavaObject obj)
		{
			jo = obj;
		}

		public bool containsKey (string key)
		{
			return jo.Call<bool> ("containsKey", key);
		}

		public void putStringArrayList (string key, string[] value)
		{
			// The Java list is created with capacity value.Length and each string is added in
			// order; a null array throws before any Java call.
			AndroidJavaObject list = new AndroidJavaObject ("java.util.ArrayList", value.Length);
			foreach (string v in value) {
				list.Call<bool> ("add", v);
			}
			jo.Call ("putStringArrayList", key, list);
		}
		
		public AndroidJavaObject get (string key)
		{
			return jo.Call<AndroidJavaObject> ("get", key);
		}

		public AndroidJavaObject getParcelable (string key)
		{
			return jo.Call<AndroidJavaObject> ("getParcelable", key);
		}

		public int getInt (string key)
		{
			return jo.Call<int> ("getInt", key);
		}

		public float getFloat (string key)
		{
			return jo.Call<float> ("getFloat", key);
		}

		public string getString (string key)
		{
			return jo.Call<string> ("getString", key);
		}

		public string[] getStringArrayList (string key)
		{
			// Copies the Java list into a new C# array element by element, keeping its order.
			AndroidJavaObject list = jo.Call<AndroidJavaObject> ("getStringArrayList", key);
			int length = list.Call<int> ("size");
			string[] ret = new string[length];
			for (int i = 0; i < length; i++) {
				ret [i] = list.Call<string> ("get", i);
			}
			return ret;
		}

		public void writeToParcel (Parcel parcel, int flags)
		{
			jo.Call ("writeToParcel", parcel.jo, flags);
		}

		public static Bundle createFromParcel (Parcel source)
		{
			AndroidJavaClass clazz = new AndroidJavaClass ("android.os.Bundle");
			// Reads through Bundle's static CREATOR, starting at the parcel's current position.
			AndroidJavaObject CREATOR = clazz.GetStatic<AndroidJavaObject> ("CREATOR");
			return new Bundle (CREATOR.Call<AndroidJavaObject> ("createFromParcel", source.jo));
		}

		/// <summary>
		/// Returns 0 when the lookup throws or the value is missing or null; otherwise returns the
		/// Integer's intValue.
		/// </summary>
		public int getResponseCode ()
		{
			AndroidJavaObject value;
			try {
				value = get ("RESPONSE_CODE");
			} catch {
				return 0;
			}
			// GetRawObject is IntPtr.Zero when the wrapper holds a Java null.
			if (value == null || value.GetRawObject () == IntPtr.Zero) {
				return 0;
			}
			return value.Call<int> ("intValue");
		}
	}
}

namespace android.content
{
    public class Context
    {
        public AndroidJavaObject jo;
        /// <summary>
        /// Fetched on the first getPackageManager call and reused by later calls.
        /// </summary>
        private android.content.pm.PackageManager packageManager = null;

        public Context(AndroidJavaObject obj)
        {
            jo = obj;
        }
        public string getPackageName()
        {
            return jo.Call<string>("getPackageName");
        }
        public android.content.pm.PackageManager getPackageManager()
        {
            if (packageManager == null)
            {
                packageManager = new android.content.pm.PackageManager(jo.Call<AndroidJavaObject>("getPackageManager"));
            }
            return packageManager;
        }
        public string getFilesDir()
        {
            // The File object is disposed once its path is read, so only the string leaves the
            // method.
            using (AndroidJavaObject file = jo.Call<AndroidJavaObject>("getFilesDir"))
            {
                return file.Call<string>("getAbsolutePath");
            }
        }
        public string getCacheDir()
        {
            using (AndroidJavaObject file = jo.Call<AndroidJavaObject>("getCacheDir"))
            {
                return file.Call<string>("getAbsolutePath");
            }
        }
        public string getExternalCacheDir()
        {
            using (AndroidJavaObject file = jo.Call<AndroidJavaObject>("getExternalCacheDir"))
            {
                return file.Call<string>("getAbsolutePath");
            }
        }
        public void startActivity(AndroidJavaObject intent)
        {
            jo.Call("startActivity", intent);
        }

    }

	public class ServiceConnection : AndroidJavaProxy
	{
		/// <summary>
		/// Set by a successful Bind and cleared by Unbind, so Unbind does nothing on a connection
		/// that never bound.
		/// </summary>
		private bool bound = false;
		public event Action onDisconnected;
		
		public event Action<android.os.IBinder> onConnected;

		private const int BIND_AUTO_CREATE = 1;
		
	  public ServiceConnection():base("android.content.ServiceConnection")
	  { }

	  /// <summary>
	  /// Called from Java through the proxy; raises onDisconnected only if something subscribed.
	  /// </summary>
	  private void onServiceDisconnected(AndroidJavaObject name)
	  {
	  	if (onDisconnected != null){
	      onDisconnected();
		}
	  }

	  private void onServiceConnected(AndroidJavaObject name, AndroidJavaObject binder)
	  {
	  	if (onConnected != null){
	  		// Wraps the Java binder so subscribers can call transact on it.
	  		onConnected(new android.os.IBinder(binder));
		}
	  }

	  public bool Bind(AndroidJavaObject activity, string intentName, string intentPackageName)
	  {
		AndroidJavaObject serviceIntent = new AndroidJavaObject("android.content.Intent", intentName);
		// Limits the intent to the given package before the query below.
		serviceIntent.Call<AndroidJavaObject>("setPackage", intentPackageName);
		
		AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
		
		// An empty list means nothing can serve the intent.
		AndroidJavaObject matchingServices = packageManager.Call<AndroidJavaObject> ("queryIntentServices", serviceIntent, 0);
		
		if (matchingServices.Call<bool> ("isEmpty"))
		{
			serviceIntent.Dispose();
			return false;
		}
		
		// BIND_AUTO_CREATE asks Android to create the service if it is not running; the intent is
		// disposed whether or not binding succeeded.
		bound = activity.Call<bool>("bindService", serviceIntent, this, BIND_AUTO_CREATE);
		serviceIntent.Dispose();

		return bound;
	  }

	  public bool Bind(AndroidJavaObject activity, AndroidJavaObject serviceIntent, int flags)
	  {
		// The caller keeps ownership of serviceIntent; this overload does not dispose it and
		// applies flags as given.
		bound = activity.Call<bool>("bindService", serviceIntent, this, flags);
		return bound;
	  }

	  public void Unbind(AndroidJavaObject activity)
	  {
	    if (!bound)
	      return;
	    activity.Call("unbindService", this);
	    bound = false;
	  }
	}
}

namespace android.content.pm
{
    public class PackageManager
    {
        AndroidJavaObject jo;

        internal PackageManager(AndroidJavaObject obj)
        {
            jo = obj;
        }
        public bool hasSystemFeature(string name)
        {
            return jo.Call<bool>("hasSystemFeature", name);
        }
    }
}

namespace android.app
{
    using android.content;
    using android.content.pm;

    public class Activity : Context
    {
        private static Activity _current = null;

        public Activity(AndroidJavaObject obj):base(obj)
        {

        }
        public static Activity current
	{
            get
	    {
                // Reads UnityPlayer.currentActivity once; later calls return the cached wrapper
                // even if Unity's activity changes.
                if (_current == null)
		{
                    using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		    {
                        AndroidJavaObject jo_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                        _current = new Activity(jo_Activity);
                    }
                }
                return _current;
            }
        }
        public void runOnUiThread(Action runnable)
        {
            // The Action is wrapped in an AndroidJavaRunnable and runs later on the Android UI
            // thread, not on the calling thread.
            jo.Call("runOnUiThread", new AndroidJavaRunnable(runnable.Invoke));
        }
        public AndroidJavaObject getIntent()
        {
            return jo.Call<AndroidJavaObject>("getIntent");
        }

	public void exitToHome()
	{
	// A MAIN intent with the HOME category opens the launcher; the intent is disposed after
	// startActivity returns.
	using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN")) {
				intent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME");
				startActivity(intent);
			}
	}
    }
}


namespace android.widget
{
    using android.app;

    public class Toast
    {
        /// <summary>
        /// Same values as Android's Toast.LENGTH_SHORT and LENGTH_LONG, passed through as the
        /// duration.
        /// </summary>
        public const int LENGTH_SHORT = 0;
        public const int LENGTH_LONG = 1;

        private const string CLASS_NAME = "android.widget.Toast";
        private static AndroidJavaClass clazz = null;

        public Toast()
        {

        }

        public static AndroidJavaClass getClass()
        {
            if (clazz == null)
            {
                clazz = new AndroidJavaClass(CLASS_NAME);
            }
            return clazz;
        }
        public static void showText(string text, int duration = LENGTH_SHORT)
        {
            // The toast is created inside the posted runnable so it is built on the UI thread, and
            // it looks up currentActivity again there instead of using Activity.current.
            Activity.current.runOnUiThread(() =>
            {
                using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    AndroidJavaObject jo_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaObject ob_Toast = getClass().CallStatic<AndroidJavaObject>("makeText", jo_Activity, text, duration);
                    ob_Toast.Call("show");
                }
            });
        }
    }
}
