/*
 * Imitates the engine's UI event system for keyboard and pad use only: handlers are found by
 * interface on an object's components, EventSystem.Update calls Process on the first module that
 * asks to run, and StandaloneInputModule turns axis and submit input into move and submit events
 * on the selection.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public enum MoveDirection { Left, Up, Right, Down, None }

	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
		public bool IsDestroyed() { return m_Destroyed; }
	}

	public abstract class AbstractEventData
	{
		protected bool m_Used;
		public virtual void Reset() { m_Used = false; }
		public virtual void Use() { m_Used = true; }
		public virtual bool used { get { return m_Used; } }
	}

	public class BaseEventData : AbstractEventData
	{
		readonly EventSystem m_EventSystem;
		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
		public BaseInputModule currentInputModule { get { return m_EventSystem != null ? m_EventSystem.currentInputModule : null; } }
		public GameObject selectedObject
		{
			get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
			set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
		}
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 moveVector { get; set; }
		public MoveDirection moveDir { get; set; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public GameObject pointerDrag { get; set; }
		public GameObject pointerPress { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public float clickTime { get; set; }
		public int clickCount { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, e) => h.OnPointerDown((PointerEventData)e); } }
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return (h, e) => h.OnPointerUp((PointerEventData)e); } }
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, e) => h.OnPointerClick((PointerEventData)e); } }
		public static EventFunction<IBeginDragHandler> beginDragHandler { get { return (h, e) => h.OnBeginDrag((PointerEventData)e); } }
		public static EventFunction<IDragHandler> dragHandler { get { return (h, e) => h.OnDrag((PointerEventData)e); } }
		public static EventFunction<IEndDragHandler> endDragHandler { get { return (h, e) => h.OnEndDrag((PointerEventData)e); } }
		public static EventFunction<ISelectHandler> selectHandler { get { return (h, e) => h.OnSelect(e); } }
		public static EventFunction<IDeselectHandler> deselectHandler { get { return (h, e) => h.OnDeselect(e); } }
		public static EventFunction<IMoveHandler> moveHandler { get { return (h, e) => h.OnMove((AxisEventData)e); } }
		public static EventFunction<ISubmitHandler> submitHandler { get { return (h, e) => h.OnSubmit(e); } }

		// Calls the handler on every active and enabled component of the object that implements T;
		// an exception is logged and the others still run.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null) return false;
			var handlers = new List<T>();
			foreach (Component c in target.components.ToArray())
				if (c is T && !c.m_Destroyed && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled)) handlers.Add((T)(object)c);
			foreach (T h in handlers)
				try { functor(h, eventData); }
				catch (Exception e) { Debug.LogException(e); }
			return handlers.Count > 0;
		}
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
			return null;
		}
		/// <summary>
		/// A null object throws here because go.components is read at once, unlike Unity, where
		/// CanHandleEvent gives false for a null object.
		/// </summary>
		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
		{
			foreach (Component c in go.components)
				if (c is T && !c.m_Destroyed && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled)) return true;
			return false;
		}
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
			return null;
		}
	}

	// The UI's event system: the selection, and each frame the first active input module's Process.
	public class EventSystem : UIBehaviour
	{
		static List<EventSystem> systems = new List<EventSystem>();
		[NonSerialized] GameObject m_Selected;
		[NonSerialized] BaseInputModule m_Module;
		[SerializeField] GameObject m_FirstSelected;
		[SerializeField] bool m_sendNavigationEvents = true;

		public static EventSystem current
		{
			get { return systems.Count > 0 ? systems[0] : null; }
			set { systems.Remove(value); systems.Insert(0, value); }
		}
		public GameObject currentSelectedGameObject { get { return m_Selected; } }
		public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
		public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }
		public BaseInputModule currentInputModule { get { return m_Module; } }
		public bool alreadySelecting { get; private set; }

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
			alreadySelecting = true;
			if (selected != m_Selected)
			{
				ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
				m_Selected = selected;
				ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
			}
			alreadySelecting = false;
		}
		protected virtual void OnEnable() { systems.Add(this); }
		protected virtual void OnDisable()
		{
			if (m_Module != null) { m_Module.DeactivateModule(); m_Module = null; }
			systems.Remove(this);
		}
		protected virtual void Update()
		{
			if (current != this) return;
			BaseInputModule[] modules = GetComponents<BaseInputModule>();
			foreach (BaseInputModule m in modules) if (m.IsActive()) m.UpdateModule();
			BaseInputModule next = null;
			foreach (BaseInputModule m in modules)
				if (m.IsActive() && m.IsModuleSupported() && m.ShouldActivateModule()) { next = m; break; }
			// The chosen module gets Process in the same frame it is activated. Unity skips
			// Process in a frame where the module changed. When no module asks to activate, Unity
			// still falls back to the first supported one.
			if (next != m_Module)
			{
				if (m_Module != null) m_Module.DeactivateModule();
				m_Module = next;
				if (next != null) next.ActivateModule();
			}
			if (m_Module != null) m_Module.Process();
		}
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
		public abstract void Process();
		public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
		public virtual void DeactivateModule() { }
		public virtual void ActivateModule() { }
		public virtual void UpdateModule() { }
		public virtual bool IsModuleSupported() { return true; }
		protected virtual BaseEventData GetBaseEventData() { return new BaseEventData(eventSystem); }
		protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
		{
			return new AxisEventData(eventSystem) { moveVector = new Vector2(x, y), moveDir = DetermineMoveDirection(x, y, moveDeadZone) };
		}
		protected static MoveDirection DetermineMoveDirection(float x, float y) { return DetermineMoveDirection(x, y, 0.6f); }
		protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
		{
			if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
			if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
			return y > 0 ? MoveDirection.Up : MoveDirection.Down;
		}
	}

	public abstract class PointerInputModule : BaseInputModule
	{
	}

	// Keyboard and pad navigation of the selection: the move axes step along Selectable navigation,
	// the submit button goes to the selected object. (No pointer raycasts: taps come
	// through Engine.Tap.)
	public class StandaloneInputModule : PointerInputModule
	{
		float m_PrevActionTime;
		Vector2 m_LastMoveVector;
		int m_ConsecutiveMoveCount;
		[SerializeField] string m_HorizontalAxis = "Horizontal";
		[SerializeField] string m_VerticalAxis = "Vertical";
		[SerializeField] string m_SubmitButton = "Submit";
		[SerializeField] float m_InputActionsPerSecond = 10;
		[SerializeField] float m_RepeatDelay = 0.5f;

		public string horizontalAxis { get { return m_HorizontalAxis; } set { m_HorizontalAxis = value; } }
		public string verticalAxis { get { return m_VerticalAxis; } set { m_VerticalAxis = value; } }
		public string submitButton { get { return m_SubmitButton; } set { m_SubmitButton = value; } }

		public override void ActivateModule()
		{
			GameObject toSelect = eventSystem.currentSelectedGameObject ?? eventSystem.firstSelectedGameObject;
			eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
		}
		public override void Process()
		{
			if (eventSystem.sendNavigationEvents && !SendMoveEventToSelectedObject()) SendSubmitEventToSelectedObject();
		}
		// The stand-in makes no pointer raycasts, so the mouse is over nothing and sends no pointer events.
		protected void ProcessMouseEvent() { ProcessMouseEvent(0); }
		protected void ProcessMouseEvent(int id) { }
		/// <summary>
		/// Only the submit button is read here, unlike Unity's module, which also sends a cancel
		/// event to the selection when the cancel button goes down.
		/// </summary>
		protected bool SendSubmitEventToSelectedObject()
		{
			if (eventSystem.currentSelectedGameObject == null) return false;
			BaseEventData data = GetBaseEventData();
			if (Input.GetButtonDown(m_SubmitButton)) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
			return data.used;
		}
		// A new direction moves at once, a held one repeats after repeatDelay, then inputActionsPerSecond.
		protected bool SendMoveEventToSelectedObject()
		{
			float time = Time.unscaledTime;
			// The raw axes are used as they are, unlike Unity's module, which also snaps an axis
			// to -1 or 1 in the frame that axis's button goes down.
			Vector2 move = new Vector2(Input.GetAxisRaw(m_HorizontalAxis ?? ""), Input.GetAxisRaw(m_VerticalAxis ?? ""));
			if (Mathf.Approximately(move.x, 0f) && Mathf.Approximately(move.y, 0f)) { m_ConsecutiveMoveCount = 0; return false; }
			bool similarDir = Vector2.Dot(move, m_LastMoveVector) > 0;
			if (similarDir && m_ConsecutiveMoveCount == 1) { if (time <= m_PrevActionTime + m_RepeatDelay) return false; }
			else if (similarDir && time <= m_PrevActionTime + 1f / m_InputActionsPerSecond) return false;
			AxisEventData data = GetAxisEventData(move.x, move.y, 0.6f);
			if (data.moveDir == MoveDirection.None) { m_ConsecutiveMoveCount = 0; return false; }
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
			if (!similarDir) m_ConsecutiveMoveCount = 0;
			m_ConsecutiveMoveCount++;
			m_PrevActionTime = time;
			m_LastMoveVector = move;
			return data.used;
		}
	}
}
