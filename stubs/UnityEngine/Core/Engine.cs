using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
	// The stand-in's runner: the life cycle, the frame loop, and what the host and tests use to
	// drive the game (scenes, frames, input for the next frame, taps, drags, pause, quit, dump).
	public static class Engine
	{
		internal static List<GameObject> roots = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		internal static List<Invocation> invokes = new List<Invocation>();
		internal static List<AsyncOperation> operations = new List<AsyncOperation>();
		internal static List<AnimatorEvent> animatorEvents = new List<AnimatorEvent>();
		static Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>Every line logged through Debug (and the device stand-in), in order.</summary>
		public static List<string> Log = new List<string>();

		internal class Invocation { public MonoBehaviour target; public string method; public float due, repeat; }
		internal class AnimatorEvent { public Animator animator; public string message; public int frame; public float at; }
		internal enum Phase { Normal, EndOfFrame }

		// A new process's state is already fresh, so there is nothing to prepare; Reset makes it
		// fresh again between tests.
		public static void Start() { }

		// Destroys everything (without messages) and puts every static field of the game's
		// assemblies and of the stand-in back to its first value, as a fresh process has them.
		public static void Reset()
		{
			foreach (GameObject root in roots.ToArray())
				foreach (Transform t in root.transform.Walk())
				{
					t.gameObject.m_Destroyed = true;
					foreach (Component c in t.gameObject.components) c.m_Destroyed = true;
				}
			Assembly self = typeof(Engine).Assembly;
			var asms = new List<Assembly> { self };
			asms.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a != self
				&& a.GetReferencedAssemblies().Any(n => n.Name == self.GetName().Name)));
			var types = new List<Type>();
			foreach (Assembly a in asms)
			{
				Type[] ts;
				try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
				types.AddRange(ts.Where(t => !t.ContainsGenericParameters));
			}
			// Each type's first initialisation runs now, while the state is intact, so that setting a
			// field below can't start one halfway through the reset.
			foreach (Type t in types)
				try { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle); } catch (Exception) { }
			foreach (Type t in types)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly)
						try { f.SetValue(null, Serial.Default(f.FieldType)); } catch (Exception) { }
			// ConstructorInfo.Invoke does not run a type initializer twice, so its code is called directly.
			foreach (Type t in types)
				if (t.TypeInitializer != null)
					try { unsafe { ((delegate*<void>)t.TypeInitializer.MethodHandle.GetFunctionPointer())(); } }
					catch (Exception e) { Console.Error.WriteLine("Reset: static constructor of " + t + " failed: " + e.Message); }
		}

		public static void LoadScene(int buildIndex) { SceneManager.LoadNow(buildIndex, LoadSceneMode.Single); }

		public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

		// One frame: input, scene loads, FixedUpdate, Start and Update, Invoke and coroutines,
		// LateUpdate, end-of-frame coroutines, pending Destroys, animator events, then time.
		public static void Frame()
		{
			Time.frameCount++;
			Input.NextFrame();
			foreach (AsyncOperation op in operations.ToArray())
				if (op.allowSceneActivation && op.frame < Time.frameCount)
				{
					operations.Remove(op);
					try { op.activate(); op.Complete(); }
					catch (Exception e) { Debug.LogException(e); }
				}
			RunStarts();
			while (Time.fixedTime <= Time.time)
			{
				Time.inFixedTimeStep = true;
				foreach (MonoBehaviour mb in behaviours.ToArray()) if (Runs(mb)) Call(mb, "FixedUpdate");
				Time.inFixedTimeStep = false;
				Time.fixedTime += Time.fixedDeltaTime;
			}
			RunStarts();
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (Runs(mb)) Call(mb, "Update");
			foreach (Invocation inv in invokes.ToArray())
			{
				if (!invokes.Contains(inv) || Time.time < inv.due) continue;
				if (inv.repeat > 0) inv.due += inv.repeat; else invokes.Remove(inv);
				if (inv.target) Send(inv.target, inv.method, null);
			}
			RunCoroutines(Phase.Normal);
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (Runs(mb)) Call(mb, "LateUpdate");
			RunCoroutines(Phase.EndOfFrame);
			for (int i = 0; i < destroyQueue.Count; i++)
				if (destroyQueue[i].Value <= Time.time) { Object o = destroyQueue[i].Key; destroyQueue.RemoveAt(i--); DestroyNow(o); }
			foreach (AnimatorEvent e in animatorEvents.ToArray())
				if (e.frame < Time.frameCount && Time.time >= e.at && animatorEvents.Remove(e) && e.animator.isActiveAndEnabled)
					e.animator.gameObject.SendMessage(e.message, SendMessageOptions.RequireReceiver);
			behaviours.RemoveAll(b => b.m_Destroyed);
			invokes.RemoveAll(i => !i.target);
			Time.Advance();
		}

		static bool Runs(MonoBehaviour mb) { return !mb.m_Destroyed && mb.started && mb.onEnabled; }

		static void RunStarts()
		{
			for (bool any = true; any;)
			{
				any = false;
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (!mb.started && mb.onEnabled && !mb.m_Destroyed && !Doomed(mb)) { any = true; mb.started = true; Call(mb, "Start"); }
			}
		}
		// Destroyed before its first frame (Destroy in Awake): it never starts.
		static bool Doomed(Component c)
		{
			foreach (var e in destroyQueue)
				if (e.Key == (Object)c || e.Key is GameObject && c.transform.IsChildOf(((GameObject)e.Key).transform)) return true;
			return false;
		}

		// ---- life cycle ----
		internal static void ComponentLive(Component c)
		{
			if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			if (c.m_GameObject.activeInHierarchy) Wake(c);
		}
		// Puts a built tree (a clone or a layout) into the scene and runs Awake/OnEnable.
		internal static void GoLive(GameObject root, bool activate = true)
		{
			foreach (Transform t in root.transform.Walk())
			{
				t.gameObject.inScene = true;
				foreach (Component c in t.gameObject.components) if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			}
			if (root.transform.parent == null && !roots.Contains(root)) roots.Add(root);
			if (activate && root.activeInHierarchy) Activate(root);
		}
		static void Wake(Component c)
		{
			if (c.m_Destroyed) return;
			if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
			if (!c.m_Destroyed && c.IsOn && !c.onEnabled && c.m_GameObject.activeInHierarchy) EnableComponent(c);
		}
		internal static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) { if (!go.activeInHierarchy) return; Wake(c); }
			foreach (Transform ch in go.transform.m_Children.ToArray())
				if (ch.gameObject.activeSelf && go.activeInHierarchy) Activate(ch.gameObject);
		}
		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) { StopCoroutines(c); DisableComponent(c); }
			foreach (Transform ch in go.transform.m_Children.ToArray())
				if (ch.gameObject.activeSelf) Deactivate(ch.gameObject);
		}
		internal static void EnableComponent(Component c) { if (!c.onEnabled) { c.onEnabled = true; Call(c, "OnEnable"); } }
		internal static void DisableComponent(Component c) { if (c.onEnabled) { c.onEnabled = false; Call(c, "OnDisable"); } }
		static void StopCoroutines(Component c) { foreach (Coroutine co in coroutines) if (co.owner == (object)c) co.done = true; }

		internal static void DestroyNow(Object o)
		{
			if (o.m_Destroyed) return;
			if (o is GameObject)
			{
				var go = (GameObject)o;
				List<Transform> all = go.transform.Walk().ToList();
				foreach (Transform t in all) foreach (Component c in t.gameObject.components.ToArray()) { StopCoroutines(c); DisableComponent(c); }
				foreach (Transform t in all) foreach (Component c in t.gameObject.components.ToArray()) if (c.awoken) Call(c, "OnDestroy");
				if (go.m_Destroyed) return;
				Transform p = go.transform.parent;
				if (p != null) p.m_Children.Remove(go.transform); else roots.Remove(go);
				foreach (Transform t in all)
				{
					t.gameObject.m_Destroyed = true;
					foreach (Component c in t.gameObject.components) c.m_Destroyed = true;
				}
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (o is Component)
			{
				var c = (Component)o;
				StopCoroutines(c);
				DisableComponent(c);
				if (c.awoken) Call(c, "OnDestroy");
				c.m_GameObject.components.Remove(c);
				c.m_Destroyed = true;
			}
			else
			{
				if (o is ScriptableObject) { Call(o, "OnDisable"); Call(o, "OnDestroy"); ScriptableObject.all.Remove((ScriptableObject)o); }
				o.m_Destroyed = true;
			}
		}

		// ---- messages (found by name, private and inherited too) ----
		static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { found = m; break; }
			return methods[key] = found;
		}
		static object Run(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			return null;
		}
		// A life-cycle message: a method of exactly these arguments; a coroutine result is started.
		internal static void Call(Object target, string name, params object[] args)
		{
			MethodInfo m = FindMethod(target.GetType(), name, args.Length);
			if (m == null) return;
			object r = Run(target, m, args);
			if (r is IEnumerator && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine((IEnumerator)r);
		}
		// SendMessage: a method with one parameter gets the value (or its type's default), one with none ignores it.
		internal static bool Send(Component c, string name, object value)
		{
			object r;
			if (!TryInvoke(c, name, value, out r)) return false;
			if (r is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
			return true;
		}
		internal static object Invoke(Component c, string name, object value)
		{
			object r;
			if (!TryInvoke(c, name, value, out r)) Debug.LogError("Trying to call " + name + " on " + c.GetType().Name + ", which has no such method.");
			return r;
		}
		static bool TryInvoke(Component c, string name, object value, out object r)
		{
			r = null;
			MethodInfo m1 = FindMethod(c.GetType(), name, 1), m0 = FindMethod(c.GetType(), name, 0);
			MethodInfo m = value != null ? m1 ?? m0 : m0 ?? m1;
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 0 ? new object[0] : new[] { value ?? Serial.Default(m.GetParameters()[0].ParameterType) };
			r = Run(c, m, args);
			return true;
		}

		// ---- coroutines ----
		internal static void Step(Coroutine c)
		{
			while (!c.done)
			{
				if (!c.owner) { c.done = true; return; }
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { c.done = true; Debug.LogException(e); return; }
				if (c.done) return;
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) c.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
				c.wait = y;
				c.frame = Time.frameCount;
				if (y is WaitForSeconds) c.until = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
		}
		static bool Ready(Coroutine c, Phase p)
		{
			object w = c.wait;
			if (w is WaitForEndOfFrame) return p == Phase.EndOfFrame;
			if (p != Phase.Normal) return false;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (c.frame >= Time.frameCount) return false;
			if (w is WaitForSeconds) return Time.time >= c.until;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}
		// Each coroutine steps at most once a phase; passes repeat so that one waiting on a coroutine
		// that finished in this phase goes on in it too.
		static void RunCoroutines(Phase p)
		{
			Coroutine[] all = coroutines.ToArray();
			var stepped = new HashSet<Coroutine>();
			for (bool again = true; again;)
			{
				again = false;
				foreach (Coroutine c in all)
					if (!c.done && !stepped.Contains(c) && Ready(c, p)) { stepped.Add(c); Step(c); again = true; }
			}
			coroutines.RemoveAll(c => c.done);
		}

		// ---- host and test helpers ----

		/// <summary>The object at a path from a scene root ("HUD/StartScreen/Main"), inactive ones too.</summary>
		public static GameObject Find(string path)
		{
			string[] parts = path.Trim('/').Split(new[] { '/' }, 2);
			foreach (GameObject root in roots)
			{
				if (root.name != parts[0]) continue;
				Transform t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
				if (t != null) return t.gameObject;
			}
			return null;
		}

		/// <summary>A finger's tap on the object at path: it reaches the object only when it is active,
		/// every CanvasGroup above it is interactable and its Selectable (a Button) is interactable.
		/// Sends pointer down, up and click at once; returns whether the click reached a handler.</summary>
		public static bool Tap(string path)
		{
			GameObject go = Find(path);
			if (go == null || !go.activeInHierarchy || !CanvasGroup.Interactable(go.transform)) return false;
			GameObject target = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
			if (target == null) return false;
			Selectable s = target.GetComponent<Selectable>();
			if (s != null && (!s.isActiveAndEnabled || !s.IsInteractable())) return false;
			var data = Pointer(go);
			data.pointerPress = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler) ?? target;
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			return data.pointerPress == target && ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
		}

		/// <summary>Drags on the object at path by (dx, dy) pixels in four steps: pointer down,
		/// begin drag, drag, pointer up and end drag go to the handlers above it, as a finger's would.</summary>
		public static void Drag(string path, float dx, float dy)
		{
			GameObject go = Find(path);
			if (go == null || !go.activeInHierarchy) return;
			var data = Pointer(go);
			data.pointerPress = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
			GameObject target = ExecuteEvents.GetEventHandler<IDragHandler>(go);
			data.pointerDrag = target;
			data.dragging = true;
			ExecuteEvents.Execute(target, data, ExecuteEvents.beginDragHandler);
			for (int i = 0; i < 4; i++)
			{
				data.delta = new Vector2(dx / 4, dy / 4);
				data.position += data.delta;
				ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
			}
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.Execute(target, data, ExecuteEvents.endDragHandler);
			data.dragging = false;
		}
		static PointerEventData Pointer(GameObject go)
		{
			Vector2 p = go.transform.position;
			return new PointerEventData(EventSystem.current) { position = p, pressPosition = p, clickCount = 1, clickTime = Time.unscaledTime };
		}

		/// <summary>Mouse button 0 pressed at (x, y) for the next frame, released the frame after.</summary>
		public static void Click(float x, float y) { Input.Stage(KeyCode.Mouse0, new Vector3(x, y, 0)); }
		/// <summary>A key pressed for the next frame (GetKeyDown), released the frame after (GetKeyUp).</summary>
		public static void Key(KeyCode key) { Input.Stage(key, null); }
		public static void SetKey(KeyCode key, bool held) { if (held) Input.held.Add(key); else Input.held.Remove(key); }
		public static void SetAxis(string axis, float value) { Input.axes[axis] = value; }
		public static void SetJoystickNames(params string[] names) { Input.joysticks = names; }
		/// <summary>A touch at (x, y) in the given phase, for the next frame only.</summary>
		public static void Touch(float x, float y, TouchPhase phase) { Input.stagedTouches.Add(new UnityEngine.Touch { position = new Vector2(x, y), phase = phase, tapCount = 1 }); }

		public static void Show(string path) { GameObject go = Find(path); if (go != null) go.SetActive(true); }
		public static void Hide(string path) { GameObject go = Find(path); if (go != null) go.SetActive(false); }

		/// <summary>The device sends the app to the background (true) or back (false).</summary>
		public static void Pause(bool paused)
		{
			if (paused) SendAll("OnApplicationFocus", false);
			SendAll("OnApplicationPause", paused);
			if (!paused) SendAll("OnApplicationFocus", true);
		}
		public static void Quit() { SendAll("OnApplicationQuit"); }
		static void SendAll(string message, params object[] args)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.m_Destroyed && mb.awoken && mb.gameObject.activeInHierarchy) Call(mb, message, args);
		}

		/// <summary>The active objects as an indented tree, with texts, button states and where objects
		/// outside the UI stand (those off their parent's place).</summary>
		public static string Dump()
		{
			var sb = new StringBuilder();
			foreach (GameObject root in roots.ToArray()) if (root.activeSelf) Dump(root.transform, 0, sb);
			return sb.ToString();
		}
		static void Dump(Transform t, int depth, StringBuilder sb)
		{
			sb.Append(' ', depth * 2).Append(t.name);
			Text text = t.GetComponent<Text>();
			if (text != null && text.enabled) sb.Append(" \"").Append((text.text ?? "").Replace("\n", "\\n")).Append('"');
			Button b = t.GetComponent<Button>();
			if (b != null) sb.Append(b.IsInteractable() && b.enabled ? " [button]" : " [button, not interactable]");
			if (!(t is RectTransform) && t.localPosition != Vector3.zero) sb.Append(" at ").Append(t.position);
			sb.Append('\n');
			foreach (Transform c in t.m_Children.ToArray()) if (c.gameObject.activeSelf) Dump(c, depth + 1, sb);
		}
	}
}
