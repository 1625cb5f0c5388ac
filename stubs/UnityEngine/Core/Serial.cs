/*
 * Walks fields by reflection down to the engine base classes. Instantiate clones a hierarchy node
 * by node into a map from originals to clones, then copies component fields with references
 * remapped through that map. FromJson fills fields recursively from a JsonElement and loads object
 * references by Resources path. FindType caches each name lookup, including misses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	// The engine's serialization rules: which fields are data, copying them for Instantiate, and
	// reading them from json; also type lookup by name for layouts.
	internal static class Serial
	{
		static readonly Type[] bases = { typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };
		const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static Dictionary<string, Type> types = new Dictionary<string, Type>();

		static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }
		static bool Marked(FieldInfo f) { return f.IsDefined(typeof(SerializeField), false); }

		// Fields the engine serializes: public or [SerializeField], not [NonSerialized] or readonly.
		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && Array.IndexOf(bases, t) < 0; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Inst))
					if ((f.IsPublic || Marked(f)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
						yield return f;
		}

		internal static object Default(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }

		// A type by full name in any loaded assembly (the game's first), else by simple name among
		// the engine's public types, else among the game's.
		internal static Type FindType(string name)
		{
			Type found;
			if (types.TryGetValue(name, out found)) return found;
			if (types.Count == 0) try { Assembly.Load(new AssemblyName("Assembly-CSharp")); } catch (Exception) { }
			Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
			found = asms.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
				?? typeof(Object).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && t.IsPublic)
				?? asms.Where(a => a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine"))
					.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name && !t.IsNested);
			return types[name] = found;
		}

		// ---- Instantiate ----
		internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject root = CloneNode(src, null, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			return root;
		}
		static GameObject CloneNode(GameObject s, Transform parent, Dictionary<Object, Object> map)
		{
			var c = new GameObject(s.name, false) { tag = s.tag, layer = s.layer };
			c.SetActiveRaw(s.activeSelf);
			map[s] = c;
			foreach (Component comp in s.components)
			{
				if (comp.m_Destroyed) continue;
				map[comp] = comp is Transform ? c.AddRaw(comp.GetType()) : Attach((Component)Activator.CreateInstance(comp.GetType(), true), c);
			}
			if (parent != null) c.transform.SetParentRaw(parent);
			foreach (Transform child in s.transform.m_Children) CloneNode(child.gameObject, c.transform, map);
			return c;
		}
		static Component Attach(Component c, GameObject go) { c.Attach(go); return c; }

		// Engine types copy all their data fields, script types the serialized ones; references to
		// objects of the cloned hierarchy point to their clones; event listeners are not copied.
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
		{
			for (Type t = from.GetType(); t != null && Array.IndexOf(bases, t) < 0; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Inst))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!IsEngine(t) && (!(f.IsPublic || Marked(f)) || f.IsInitOnly || !Serializable(f.FieldType))) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
				}
		}
		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsDefined(typeof(SerializableAttribute), false) || typeof(Events.UnityEventBase).IsAssignableFrom(t);
		}
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string || depth > 10) return v;
			Type t = v.GetType();
			if (v is Object) { Object m; return map.TryGetValue((Object)v, out m) ? m : v; }
			// A fresh, empty event replaces the original, so persistent listeners are dropped too,
			// whereas Unity's Instantiate keeps persistent listeners.
			if (v is Events.UnityEventBase) return Activator.CreateInstance(t);
			if (t.IsPrimitive || t.IsEnum) return v;
			if (v is Array)
			{
				var a = (Array)v;
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var r = (IList)Activator.CreateInstance(t);
				foreach (object o in (IList)v) r.Add(CopyValue(o, map, depth + 1));
				return r;
			}
			bool system = t.Namespace == "System" || (t.Namespace ?? "").StartsWith("System.");
			if (t.IsValueType && !t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => f.FieldType.IsPrimitive)
				|| !t.IsValueType && t.IsDefined(typeof(SerializableAttribute), false) && !system)
			{
				object r = Activator.CreateInstance(t, true);
				CopyFields(v, r, map, depth + 1);
				return r;
			}
			return v;
		}

		// ---- json (ScriptableObject data, JsonUtility) ----
		internal static object FromJson(JsonElement e, Type t, object existing = null)
		{
			JsonValueKind k = e.ValueKind;
			if (k == JsonValueKind.Null) return Default(t);
			if (t == typeof(string)) return k == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t.IsEnum) return k == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
			if (t == typeof(bool)) return k == JsonValueKind.True || k == JsonValueKind.String && bool.Parse(e.GetString());
			if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(k == JsonValueKind.String ? e.GetString() : e.GetRawText(), t, CultureInfo.InvariantCulture);
			if (existing == null && typeof(Object).IsAssignableFrom(t)) return k == JsonValueKind.String ? Resources.Load(Layout.ResPath(e.GetString()), t) : null;
			if (t.IsArray)
			{
				Type et = t.GetElementType();
				Array a = Array.CreateInstance(et, e.GetArrayLength());
				int i = 0;
				foreach (JsonElement x in e.EnumerateArray()) a.SetValue(FromJson(x, et), i++);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)Activator.CreateInstance(t);
				foreach (JsonElement x in e.EnumerateArray()) l.Add(FromJson(x, t.GetGenericArguments()[0]));
				return l;
			}
			// Dictionaries are read here, though Unity's JsonUtility does not serialize dictionary
			// fields.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				var d = (IDictionary)Activator.CreateInstance(t);
				Type[] ga = t.GetGenericArguments();
				foreach (JsonProperty p in e.EnumerateObject())
					d[ga[0].IsEnum ? Enum.Parse(ga[0], p.Name, true) : Convert.ChangeType(p.Name, ga[0], CultureInfo.InvariantCulture)] = FromJson(p.Value, ga[1]);
				return d;
			}
			object o = existing ?? Activator.CreateInstance(t, true);
			foreach (FieldInfo f in Fields(t))
			{
				JsonElement v;
				// A field also matches a json key that differs from its name only in case, which
				// Unity's JsonUtility does not accept.
				if (e.TryGetProperty(f.Name, out v) || TryGetIgnoreCase(e, f.Name, out v)) f.SetValue(o, FromJson(v, f.FieldType));
			}
			return o;
		}
		static bool TryGetIgnoreCase(JsonElement e, string name, out JsonElement v)
		{
			foreach (JsonProperty p in e.EnumerateObject())
				if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) { v = p.Value; return true; }
			v = default(JsonElement);
			return false;
		}
	}
}
