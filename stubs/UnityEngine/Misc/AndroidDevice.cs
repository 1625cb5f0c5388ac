using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	// The Android device stand-in behind AndroidJavaObject/AndroidJavaClass/AndroidJavaProxy: there is
	// no Java VM. Every call is written to the log as "[device] class.method(args)" (a constructor as
	// "[device] new class(args)"); a call returning a Java object gives a new stand-in object whose
	// class name is the method (or field) name, any other call gives the type's default, unless the
	// device has an answer for that method or field name.
	public static class AndroidDevice
	{
		// Answers keyed by method name (or field name for Get/GetStatic); values convert to the asked type.
		// E.g. answers["getDataString"] = url makes url the data of the activity's intent.
		public static Dictionary<string, object> answers = new Dictionary<string, object>();

		static AndroidDevice() { Reset(); }

		// Back to a plain phone: only the platform's own constants and its normal UI mode.
		public static void Reset()
		{
			answers.Clear();
			answers["UI_MODE_TYPE_TELEVISION"] = 4;
			answers["getCurrentModeType"] = 1; // UI_MODE_TYPE_NORMAL
			answers["SDK_INT"] = 29;
		}

		internal static string Format(object a)
		{
			if (a == null) return "null";
			if (a is string) return (string)a;
			if (a is bool) return (bool)a ? "true" : "false";
			if (a is AndroidJavaObject) return ((AndroidJavaObject)a).className;
			if (a is AndroidJavaProxy) return ((AndroidJavaProxy)a).interfaceName;
			if (a is Delegate) return "Runnable";
			if (a is Array) return "[" + string.Join(", ", ((Array)a).Cast<object>().Select(Format)) + "]";
			return System.Convert.ToString(a, CultureInfo.InvariantCulture);
		}

		internal static void Log(string target, string member, object[] args)
		{
			Debug.Log("[device] " + target + "." + member + "(" + string.Join(", ", (args ?? new object[] { null }).Select(Format)) + ")");
		}

		// A bean setter changes what its getters answer from then on: setData(null) clears getData
		// and getDataString.
		internal static void Setter(string method, object[] args)
		{
			if (!method.StartsWith("set") || method.Length < 4 || args == null || args.Length != 1) return;
			string get = "get" + method.Substring(3);
			foreach (string k in answers.Keys.Where(k => k.StartsWith(get)).ToArray()) answers[k] = args[0];
			answers[get] = args[0];
		}

		internal static T Answer<T>(string name, Dictionary<string, object> held)
		{
			object v;
			if ((held != null && held.TryGetValue(name, out v)) || answers.TryGetValue(name, out v))
				return To<T>(v);
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
				return (T)(object)(typeof(T) == typeof(AndroidJavaClass) ? new AndroidJavaClass(name) : new AndroidJavaObject(true, name));
			return default(T);
		}

		// An Exception as the answer is thrown, as a failing Java call throws.
		static T To<T>(object v)
		{
			if (v is Exception) throw (Exception)v;
			if (v == null || v is T) return (T)v;
			try { return (T)System.Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture); }
			catch (Exception) { return default(T); }
		}
	}

	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		static int lastHandle;
		internal string className;
		readonly IntPtr handle;
		readonly Dictionary<string, object> fields = new Dictionary<string, object>();
		static readonly Dictionary<string, Dictionary<string, object>> statics = new Dictionary<string, Dictionary<string, object>>();

		internal AndroidJavaObject(bool quiet, string className)
		{
			this.className = className;
			handle = new IntPtr(++lastHandle);
		}

		public AndroidJavaObject(string className, params object[] args) : this(true, className)
		{
			Debug.Log("[device] new " + className + "(" + string.Join(", ", (args ?? new object[] { null }).Select(AndroidDevice.Format)) + ")");
		}

		Dictionary<string, object> Statics
		{
			get
			{
				Dictionary<string, object> d;
				if (!statics.TryGetValue(className, out d)) statics[className] = d = new Dictionary<string, object>();
				return d;
			}
		}

		// The UI thread runs what is posted to it.
		void Run(string methodName, object[] args)
		{
			if (methodName == "runOnUiThread" && args != null)
				foreach (object a in args)
					if (a is AndroidJavaRunnable) ((AndroidJavaRunnable)a)();
		}

		public void Call(string methodName, params object[] args) { Call<object>(methodName, args); }

		public T Call<T>(string methodName, params object[] args)
		{
			AndroidDevice.Log(className, methodName, args);
			Run(methodName, args);
			AndroidDevice.Setter(methodName, args);
			return AndroidDevice.Answer<T>(methodName, null);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			AndroidDevice.Log(className, methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			AndroidDevice.Log(className, methodName, args);
			return AndroidDevice.Answer<T>(methodName, null);
		}

		// Field reads and writes are logged as "[device] class.field" and "[device] class.field = value".
		public T Get<T>(string fieldName) { Debug.Log("[device] " + className + "." + fieldName); return AndroidDevice.Answer<T>(fieldName, fields); }
		public void Set<T>(string fieldName, T val) { Debug.Log("[device] " + className + "." + fieldName + " = " + AndroidDevice.Format(val)); fields[fieldName] = val; }
		public T GetStatic<T>(string fieldName) { Debug.Log("[device] " + className + "." + fieldName); return AndroidDevice.Answer<T>(fieldName, Statics); }
		public void SetStatic<T>(string fieldName, T val) { Debug.Log("[device] " + className + "." + fieldName + " = " + AndroidDevice.Format(val)); Statics[fieldName] = val; }

		public IntPtr GetRawObject() { return handle; }
		public IntPtr GetRawClass() { return handle; }
		public virtual void Dispose() { }
		public override string ToString() { return className; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(true, className) { }
	}

	// A C# object standing for a Java interface; the device would call its methods by name.
	public class AndroidJavaProxy
	{
		public readonly AndroidJavaClass javaInterface;
		internal string interfaceName;

		public AndroidJavaProxy(string javaInterface) { interfaceName = javaInterface; this.javaInterface = new AndroidJavaClass(javaInterface); }
		public AndroidJavaProxy(AndroidJavaClass javaInterface) { interfaceName = javaInterface.className; this.javaInterface = javaInterface; }

		// What the device does when Java calls the interface: the method of that name, private too.
		public virtual AndroidJavaObject Invoke(string methodName, object[] args)
		{
			MethodInfo m = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
			if (m == null) throw new MissingMethodException(GetType().Name, methodName);
			return m.Invoke(this, args) as AndroidJavaObject;
		}
	}
}
