using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	// A node of the hierarchy: a Transform (or RectTransform) plus components.
	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool inScene;
		[NonSerialized] bool m_Active = true;
		[NonSerialized] internal Transform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool live)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.Attach(this);
			if (live) { inScene = true; Engine.roots.Add(this); }
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return m_Active; } }
		public bool activeInHierarchy { get { return m_Active && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); } }
		public bool CompareTag(string t) { return tag == t; }

		internal void SetActiveRaw(bool value) { m_Active = value; }
		public void SetActive(bool value)
		{
			if (value == m_Active) return;
			bool was = activeInHierarchy;
			m_Active = value;
			if (!inScene || was == activeInHierarchy) return;
			if (value) Engine.Activate(this); else Engine.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) { return Add(type, inScene); }
		// Adds without running the life cycle (layouts and clones run it after they are built).
		internal Component AddRaw(Type type) { return Add(type, false); }
		Component Add(Type type, bool live)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && GetComponent(req) == null) Add(req, live);
			if (type == typeof(Transform)) return m_Transform;
			if (type == typeof(RectTransform))
			{
				if (m_Transform is RectTransform) return m_Transform;
				var rt = new RectTransform();
				m_Transform.ReplaceWith(rt);
				return rt;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			if (live) Engine.ComponentLive(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (c.GetType().Name == type && !c.m_Destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>() { return Collect<T>(false, true, false).ToArray(); }
		public Component[] GetComponents(Type type) { return Collect(type, false, true, false).ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { var l = Collect<T>(true, includeInactive, false); return l.Count > 0 ? l[0] : default(T); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(true, includeInactive, false).ToArray(); }
		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive) { var l = Collect<T>(false, includeInactive, true); return l.Count > 0 ? l[0] : default(T); }

		List<T> Collect<T>(bool children, bool includeInactive, bool parents)
		{
			return Collect(typeof(T), children, includeInactive, parents).ConvertAll(c => (T)(object)c);
		}
		List<Component> Collect(Type type, bool children, bool includeInactive, bool parents)
		{
			var list = new List<Component>();
			IEnumerable<Transform> nodes = children ? m_Transform.Walk() : parents ? m_Transform.Ancestors() : new[] { m_Transform };
			foreach (Transform t in nodes)
			{
				if (!includeInactive && (children || parents) && !t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components)
					if (type.IsInstanceOfType(c) && !c.m_Destroyed) list.Add(c);
			}
			return list;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && !c.m_Destroyed) any |= Engine.Send(c, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		// Active objects only; a name with '/' is matched as a path ending at the object.
		public static GameObject Find(string name)
		{
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject root in Engine.roots.ToArray())
				foreach (Transform t in root.transform.Walk())
				{
					if (!t.gameObject.activeInHierarchy || t.name != parts[parts.Length - 1]) continue;
					Transform p = t;
					int i = parts.Length - 1;
					while (i > 0 && p.parent != null && p.parent.name == parts[i - 1]) { p = p.parent; i--; }
					if (i == 0 && (!rooted || p.parent == null)) return t.gameObject;
				}
			return null;
		}
	}
}
