/*
 * Stores local position, rotation and scale, and derives world values each time by walking up the
 * parent chain. SetParentRaw moves an object between its parent's child list and the engine's root
 * list. SetParent also keeps the world pose and applies activation changes. RectTransform
 * overrides local position so that it comes from the anchors, the pivot and the parent's rect.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	// Position, rotation and scale relative to the parent, the children in sibling order.
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		// Swaps this transform for another (RectTransform replacing Transform), keeping the hierarchy.
		internal void ReplaceWith(Transform t)
		{
			t.m_LocalPosition = m_LocalPosition; t.m_LocalRotation = m_LocalRotation; t.m_LocalScale = m_LocalScale;
			t.m_Parent = m_Parent; t.m_Children = m_Children;
			if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = t;
			foreach (Transform c in m_Children) c.m_Parent = t;
			GameObject go = m_GameObject;
			go.components[go.components.IndexOf(this)] = t;
			t.m_GameObject = go;
			go.m_Transform = t;
			m_Destroyed = true;
		}

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
			return m_Children[index];
		}
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.m_Children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		internal IEnumerable<Transform> Walk()
		{
			yield return this;
			foreach (Transform c in m_Children.ToArray())
				foreach (Transform d in c.Walk()) yield return d;
		}
		internal IEnumerable<Transform> Ancestors() { for (Transform t = this; t != null; t = t.m_Parent) yield return t; }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_Parent) return;
			for (Transform a = p; a != null; a = a.m_Parent) if (a == this) return;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool was = m_GameObject.activeInHierarchy;
			SetParentRaw(p);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = m_Parent != null ? m_Parent.lossyScale : Vector3.one;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (m_GameObject.inScene && was != m_GameObject.activeInHierarchy)
			{
				if (was) Engine.Deactivate(m_GameObject); else Engine.Activate(m_GameObject);
			}
		}
		internal void SetParentRaw(Transform p)
		{
			GameObject go = m_GameObject;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			else if (go.inScene) Engine.roots.Remove(go);
			m_Parent = p;
			if (p != null)
			{
				p.m_Children.Add(this);
			}
			else if (go.inScene) Engine.roots.Add(go);
		}

		public int GetSiblingIndex() { return m_Parent != null ? m_Parent.m_Children.IndexOf(this) : Engine.roots.IndexOf(m_GameObject); }
		public void SetSiblingIndex(int index)
		{
			// Root objects keep their order here, while Unity also reorders root objects within
			// their scene.
			if (m_Parent == null) return;
			List<Transform> list = m_Parent.m_Children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		internal virtual Vector3 GetLocalPosition() { return m_LocalPosition; }
		internal virtual void SetLocalPosition(Vector3 v) { m_LocalPosition = v; }
		public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value.normalized; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Matrix4x4 localToWorldMatrix { get { Matrix4x4 m = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale); return m_Parent == null ? m : m_Parent.localToWorldMatrix * m; } }
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent == null ? v : m_Parent.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_LocalRotation) * (p - localPosition);
			return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		public void Translate(Vector3 t) { Translate(t, Space.Self); }
		public void Translate(Vector3 t, Space relativeTo) { position += relativeTo == Space.World ? t : TransformDirection(t); }
		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = rotation * (Quaternion.Inverse(rotation) * q * rotation);
		}
	}

	// A transform laid out in its parent's rectangle (anchors, pivot, size). The root of a canvas
	// covers the screen, so world positions of UI are screen points.
	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public enum Edge { Left, Right, Top, Bottom }

		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 anchoredPosition;

		bool IsScreen { get { return m_Parent == null && m_GameObject != null && m_GameObject.GetComponent<Canvas>() != null; } }
		Rect ParentRect { get { RectTransform p = m_Parent as RectTransform; return p != null ? p.rect : new Rect(0, 0, 0, 0); } }

		public Rect rect
		{
			get
			{
				Vector2 size = IsScreen ? new Vector2(Screen.width, Screen.height) : sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentRect.size);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
		Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
				return pr.min + Vector2.Scale(pr.size, a);
			}
		}
		internal override Vector3 GetLocalPosition()
		{
			if (IsScreen) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
			Vector2 p = AnchorReference + anchoredPosition;
			return new Vector3(p.x, p.y, m_LocalPosition.z);
		}
		internal override void SetLocalPosition(Vector3 v)
		{
			anchoredPosition = (Vector2)v - AnchorReference;
			m_LocalPosition.z = v.z;
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 s = sizeDelta;
			s[i] = size - ParentRect.size[i] * (anchorMax[i] - anchorMin[i]);
			sizeDelta = s;
		}
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			float a = end ? 1 : 0;
			Vector2 mn = anchorMin, mx = anchorMax, s = sizeDelta, p = anchoredPosition;
			mn[i] = a; mx[i] = a; s[i] = size;
			p[i] = end ? -inset - size * (1 - pivot[i]) : inset + size * pivot[i];
			anchorMin = mn; anchorMax = mx; sizeDelta = s; anchoredPosition = p;
		}
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}
}
