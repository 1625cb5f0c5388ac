/*
 * Imitates Unity's component classes. Component members forward to the owning GameObject,
 * MonoBehaviour coroutines and Invoke calls go through Engine's shared lists, and enabling or
 * disabling a component runs OnEnable or OnDisable through Engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;
		[NonSerialized] internal bool awoken, onEnabled, started;

		internal void Attach(GameObject go) { m_GameObject = go; go.components.Add(this); }
		internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }
		internal override void SetName(string v) { if (m_GameObject != null) m_GameObject.name = v; else base.SetName(v); }
		internal virtual bool IsOn { get { return true; } }

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		public bool CompareTag(string t) { return m_GameObject.tag == t; }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive) { return m_GameObject.GetComponentInParent<T>(includeInactive); }

		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		internal override bool IsOn { get { return m_Enabled; } }

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (value == m_Enabled) return;
				m_Enabled = value;
				if (m_GameObject == null || !m_GameObject.inScene || !awoken || !m_GameObject.activeInHierarchy) return;
				if (value) Engine.EnableComponent(this); else Engine.DisableComponent(this);
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && onEnabled; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_GameObject == null || !m_GameObject.inScene || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine, null);
			Engine.coroutines.Add(c);
			Engine.Step(c);
			return c;
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			object r = Engine.Invoke(this, methodName, value);
			if (!(r is IEnumerator)) return null;
			Coroutine c = StartCoroutine((IEnumerator)r);
			if (c != null) c.method = methodName;
			return c;
		}
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in Engine.coroutines) if (c.owner == this && c.routine == routine) c.done = true; }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in Engine.coroutines) if (c.owner == this && c.method == methodName) c.done = true; }
		public void StopAllCoroutines() { foreach (Coroutine c in Engine.coroutines) if (c.owner == this) c.done = true; }

		public void Invoke(string methodName, float time) { Engine.invokes.Add(new Engine.Invocation { target = this, method = methodName, due = Time.time + time, repeat = -1 }); }
		/// <summary>
		/// A repeatRate of zero or less is kept, and Engine.Frame then runs the call only once;
		/// Unity instead rejects such a rate with an exception.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.invokes.Add(new Engine.Invocation { target = this, method = methodName, due = Time.time + time, repeat = repeatRate }); }
		public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.target == this); }
		public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName); }
		public bool IsInvoking() { return Engine.invokes.Exists(i => i.target == this); }
		public bool IsInvoking(string methodName) { return Engine.invokes.Exists(i => i.target == this && i.method == methodName); }
	}

	public class ScriptableObject : Object
	{
		internal static List<ScriptableObject> all = new List<ScriptableObject>();

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		/// <summary>
		/// An unknown class name gives null here with no message, unlike Unity, which also logs an
		/// error.
		/// </summary>
		public static ScriptableObject CreateInstance(string className)
		{
			Type t = Serial.FindType(className);
			return t != null ? CreateInstance(t) : null;
		}
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			all.Add(so);
			Engine.Call(so, "Awake");
			Engine.Call(so, "OnEnable");
			return so;
		}
	}

	public class TextAsset : Object
	{
		[SerializeField] byte[] m_Bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes, string name) { m_Bytes = bytes; this.name = name; }
		public byte[] bytes { get { return m_Bytes; } }
		public string text
		{
			get
			{
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}
		public long dataSize { get { return m_Bytes.Length; } }
		public override string ToString() { return text; }
	}

	// The controller an Animator plays; the stand-in keeps only its name (no clips).
	public class RuntimeAnimatorController : Object
	{
	}
}
