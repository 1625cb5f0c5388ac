/*
 * Component versions of the engine's UI pieces. Selectables register themselves while enabled, so
 * FindSelectable can pick a directional neighbour from that shared list. Button raises onClick on
 * a left click or a submit. ScrollRect moves its content's anchoredPosition while it is dragged
 * and every LateUpdate. Layout groups re-place their active children on enable and in every
 * LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	// A UI root; a root canvas's RectTransform covers the screen.
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
	}

	// Alpha and interaction for a UI subtree; a non-interactable group makes the Selectables under it
	// non-interactable (up to a group that ignores its parents).
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
		public bool ignoreParentGroups;

		internal static bool Interactable(Transform t)
		{
			for (; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) return true;
				}
			return true;
		}
	}

	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public bool raycastTarget = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize = 14;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		[SerializeField] float m_FillAmount = 1f;
		public Sprite sprite;
		public Type type;
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public struct Navigation
	{
		[Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
		public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
	}

	// Something that can be selected and interacted with; finds its neighbours for navigation.
	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
	{
		static List<Selectable> s_Selectables = new List<Selectable>();
		[SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] bool m_Interactable = true;
		[NonSerialized] bool m_Selected;

		public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				m_Interactable = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
			}
		}
		public virtual bool IsInteractable() { return m_Interactable && CanvasGroup.Interactable(transform); }
		protected bool IsHighlighted() { return m_Selected; }

		protected virtual void OnEnable() { s_Selectables.Add(this); }
		protected virtual void OnDisable() { s_Selectables.Remove(this); m_Selected = false; }

		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		// The best-scoring active, interactable Selectable in that direction from this one's edge.
		public Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
			Vector3 pos = transform.TransformPoint(EdgePoint(transform as RectTransform, localDir));
			float best = float.NegativeInfinity;
			Selectable found = null;
			foreach (Selectable sel in s_Selectables)
			{
				if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
				var rt = sel.transform as RectTransform;
				Vector3 v = sel.transform.TransformPoint(rt != null ? (Vector3)rt.rect.center : Vector3.zero) - pos;
				float dot = Vector3.Dot(dir, v);
				if (dot <= 0) continue;
				float score = dot / v.sqrMagnitude;
				if (score > best) { best = score; found = sel; }
			}
			return found;
		}
		static Vector3 EdgePoint(RectTransform rect, Vector2 dir)
		{
			if (rect == null) return Vector3.zero;
			if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
			Rect r = rect.rect;
			return r.center + Vector2.Scale(r.size, dir * 0.5f);
		}
		Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
			return (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * dir) : null;
		}
		public virtual Selectable FindSelectableOnLeft() { return Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left); }
		public virtual Selectable FindSelectableOnRight() { return Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right); }
		public virtual Selectable FindSelectableOnUp() { return Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up); }
		public virtual Selectable FindSelectableOnDown() { return Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down); }

		public virtual void OnMove(AxisEventData eventData)
		{
			Selectable next = null;
			switch (eventData.moveDir)
			{
				case MoveDirection.Right: next = FindSelectableOnRight(); break;
				case MoveDirection.Up: next = FindSelectableOnUp(); break;
				case MoveDirection.Left: next = FindSelectableOnLeft(); break;
				case MoveDirection.Down: next = FindSelectableOnDown(); break;
			}
			if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
		}
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}
		public virtual void OnSelect(BaseEventData eventData) { m_Selected = true; }
		public virtual void OnDeselect(BaseEventData eventData) { m_Selected = false; }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) Press();
		}
		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	// Scrolls its content inside the viewport: normalized positions, drag, inertia and clamping.
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public RectTransform content;
		public RectTransform viewport;
		public bool horizontal = true, vertical = true;
		public MovementType movementType = MovementType.Elastic;
		public bool inertia = true;
		public float decelerationRate = 0.135f;
		[NonSerialized] Vector2 m_Velocity;
		[NonSerialized] bool m_Dragging;

		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public void StopMovement() { m_Velocity = Vector2.zero; }
		RectTransform viewRect { get { return viewport != null ? viewport : (RectTransform)transform; } }

		// Content and view rectangles in the view's space.
		void Bounds(out Vector2 cMin, out Vector2 cMax, out Vector2 vMin, out Vector2 vMax)
		{
			Rect vr = viewRect.rect, cr = content.rect;
			vMin = vr.min; vMax = vr.max;
			Vector2 a = viewRect.InverseTransformPoint(content.TransformPoint(cr.min));
			Vector2 b = viewRect.InverseTransformPoint(content.TransformPoint(cr.max));
			cMin = Vector2.Min(a, b); cMax = Vector2.Max(a, b);
		}
		float GetNormalized(int axis)
		{
			if (content == null) return 0;
			Vector2 cMin, cMax, vMin, vMax;
			Bounds(out cMin, out cMax, out vMin, out vMax);
			float hidden = (cMax[axis] - cMin[axis]) - (vMax[axis] - vMin[axis]);
			if (hidden <= 0) return vMin[axis] > cMin[axis] ? 1 : 0;
			return (vMin[axis] - cMin[axis]) / hidden;
		}
		void SetNormalized(float value, int axis)
		{
			if (content == null) return;
			Vector2 cMin, cMax, vMin, vMax;
			Bounds(out cMin, out cMax, out vMin, out vMax);
			float hidden = (cMax[axis] - cMin[axis]) - (vMax[axis] - vMin[axis]);
			float offset = vMin[axis] - value * hidden - cMin[axis];
			Vector2 p = content.anchoredPosition;
			p[axis] += offset;
			content.anchoredPosition = p;
			m_Velocity[axis] = 0;
		}
		public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }
		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
		}

		// How far the content must move to stay inside the view (Elastic and Clamped).
		Vector2 Overshoot()
		{
			Vector2 cMin, cMax, vMin, vMax, d = Vector2.zero;
			Bounds(out cMin, out cMax, out vMin, out vMax);
			for (int i = 0; i < 2; i++)
			{
				if (i == 0 ? !horizontal : !vertical) continue;
				if (cMax[i] - cMin[i] < vMax[i] - vMin[i]) d[i] = vMax[i] - cMax[i];
				else if (cMin[i] > vMin[i]) d[i] = vMin[i] - cMin[i];
				else if (cMax[i] < vMax[i]) d[i] = vMax[i] - cMax[i];
			}
			return d;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			m_Velocity = Vector2.zero;
			m_Dragging = true;
		}
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || !IsActive() || content == null) return;
			Vector2 d = eventData.delta;
			if (!horizontal) d.x = 0;
			if (!vertical) d.y = 0;
			content.anchoredPosition += d;
			if (movementType == MovementType.Clamped) content.anchoredPosition += Overshoot();
			// Velocity is set straight from the latest drag step, without the smoothing across
			// frames that Unity's ScrollRect applies.
			m_Velocity = d / Time.unscaledDeltaTime;
		}
		public virtual void OnEndDrag(PointerEventData eventData) { m_Dragging = false; }
		protected virtual void LateUpdate()
		{
			if (content == null || m_Dragging) return;
			float dt = Time.unscaledDeltaTime;
			if (inertia && m_Velocity != Vector2.zero)
			{
				m_Velocity *= Mathf.Pow(decelerationRate, dt);
				if (m_Velocity.magnitude < 1) m_Velocity = Vector2.zero;
				content.anchoredPosition += m_Velocity * dt;
			}
			else m_Velocity = Vector2.zero;
			// Elastic content snaps back by its whole overshoot in one frame here, the same as
			// Clamped, and drags past its bounds without resistance; Unity springs it back over
			// the elasticity time and damps the drag.
			if (movementType != MovementType.Unrestricted)
			{
				Vector2 o = Overshoot();
				if (o != Vector2.zero) { content.anchoredPosition += o; m_Velocity = Vector2.zero; }
			}
		}
	}

	// Places its active children (from the top left) each LateUpdate, as the engine's layout pass does
	// before drawing.
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding = new RectOffset();
		protected RectTransform rectTransform { get { return transform as RectTransform; } }
		protected List<RectTransform> rectChildren
		{
			get
			{
				var list = new List<RectTransform>();
				foreach (Transform t in transform)
				{
					var rt = t as RectTransform;
					if (rt != null && t.gameObject.activeInHierarchy) list.Add(rt);
				}
				return list;
			}
		}
		protected abstract void Arrange(List<RectTransform> children);

		protected virtual void OnEnable() { Arrange(rectChildren); }
		protected virtual void LateUpdate() { Arrange(rectChildren); }
		protected static void Place(RectTransform child, float x, float y, Vector2 size)
		{
			child.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, x, size.x);
			child.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, y, size.y);
		}
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
		public enum Axis { Horizontal, Vertical }
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		public Corner startCorner;
		public Axis startAxis;
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
		public Constraint constraint;
		public int constraintCount = 2;

		protected override void Arrange(List<RectTransform> children)
		{
			int n = children.Count, cols, rows;
			if (constraint == Constraint.FixedColumnCount) { cols = constraintCount; rows = Mathf.CeilToInt(n / (float)cols); }
			else if (constraint == Constraint.FixedRowCount) { rows = constraintCount; cols = Mathf.CeilToInt(n / (float)rows); }
			else
			{
				// With a Flexible constraint this stub always takes the column count from the
				// width, even for a vertical startAxis; Unity takes the row count from the height
				// in that case.
				float width = rectTransform.rect.width - padding.horizontal;
				cols = Mathf.Max(1, Mathf.FloorToInt((width + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
				rows = Mathf.CeilToInt(n / (float)cols);
			}
			cols = Mathf.Max(cols, 1); rows = Mathf.Max(rows, 1);
			for (int i = 0; i < n; i++)
			{
				int x = startAxis == Axis.Horizontal ? i % cols : i / rows;
				int y = startAxis == Axis.Horizontal ? i / cols : i % rows;
				if (startCorner == Corner.UpperRight || startCorner == Corner.LowerRight) x = cols - 1 - x;
				if (startCorner == Corner.LowerLeft || startCorner == Corner.LowerRight) y = rows - 1 - y;
				Place(children[i], padding.left + x * (cellSize.x + spacing.x), padding.top + y * (cellSize.y + spacing.y), cellSize);
			}
		}
	}
}

namespace UnityEngine.UI.Extensions
{
	// The game imports this UI extensions namespace but uses none of its types; this one keeps the
	// import resolving.
	public static class ExtensionsInfo { }
}
