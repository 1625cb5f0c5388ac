using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Base of every engine object of the stand-in: identity, name, the engine's null semantics
	// (a destroyed object compares equal to null), Destroy at the end of the frame and Instantiate.
	public class Object
	{
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] internal bool m_DontDestroy;
		[NonSerialized] string m_Name = "";
		[NonSerialized] int m_Id = ++s_NextId;
		static int s_NextId;

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string v) { m_Name = v ?? ""; }
		public int GetInstanceID() { return m_Id; }
		public override int GetHashCode() { return m_Id; }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && m_Destroyed; }
		public override string ToString() { return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		static bool Alive(Object o) { return (object)o != null && !o.m_Destroyed; }
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b)
		{
			if (!Alive(a) || !Alive(b)) return !Alive(a) && !Alive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (Alive(obj)) Engine.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}
		public static void DestroyImmediate(Object obj) { if (Alive(obj)) Engine.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			go.m_DontDestroy = true;
		}

		public static T FindObjectOfType<T>() where T : Object { Object[] all = FindObjectsOfType(typeof(T)); return all.Length > 0 ? (T)all[0] : null; }
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject root in Engine.roots.ToArray())
				foreach (Transform t in root.transform.Walk())
				{
					GameObject go = t.gameObject;
					if (!go.activeInHierarchy) continue;
					if (type.IsInstanceOfType(go)) list.Add(go);
					foreach (Component c in go.components)
						if (type.IsInstanceOfType(c) && !c.m_Destroyed) list.Add(c);
				}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				foreach (ScriptableObject so in ScriptableObject.all)
					if (type.IsInstanceOfType(so) && !so.m_Destroyed) list.Add(so);
			return list.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, false, new KeyValuePair<Vector3, Quaternion>(position, rotation)); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, false, new KeyValuePair<Vector3, Quaternion>(position, rotation)); }
		public static Object Instantiate(Object original) { return Clone(original, null, false, null); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, new KeyValuePair<Vector3, Quaternion>(position, rotation)); }

		static Object Clone(Object original, Transform parent, bool worldStays, KeyValuePair<Vector3, Quaternion>? pose)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				var plain = new Dictionary<Object, Object>();
				Serial.CopyFields(original, copy, plain);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject) ScriptableObject.all.Add((ScriptableObject)copy);
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject clone = Serial.CloneTree(src, map);
			clone.name = src.name + "(Clone)";
			Transform ct = clone.transform, st = src.transform;
			if (pose != null)
			{
				ct.SetParentRaw(parent);
				ct.position = pose.Value.Key;
				ct.rotation = pose.Value.Value;
			}
			else if (parent != null && worldStays)
			{
				ct.SetParentRaw(parent);
				ct.position = st.position;
				ct.rotation = st.rotation;
			}
			else ct.SetParentRaw(parent);
			Engine.GoLive(clone);
			return map[original];
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type t) { m_Type0 = t; }
		public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
		public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
	}
}
