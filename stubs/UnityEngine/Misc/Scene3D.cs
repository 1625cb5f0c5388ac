using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	// Camera, physics queries, rigid bodies and lights of the engine stand-in. Nothing is drawn and no
	// physics step runs: cameras do the real projection maths, rays test the colliders' real shapes,
	// rigid bodies keep what they are given.
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;
		public Rect rect = new Rect(0, 0, 1, 1);

		public static Camera main
		{
			get
			{
				Camera[] all = allCameras;
				return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
			}
		}
		public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); } }

		public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
		public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
		public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }
		public void Render() { }

		// Half extents of the view at distance 1 (perspective) or of the box (orthographic).
		Vector2 Half { get { float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); return new Vector2(h * aspect, h); } }

		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector2 h = Half;
			float nx = 2f * v.x - 1f, ny = 2f * v.y - 1f;
			Quaternion rot = transform.rotation;
			if (orthographic)
				return new Ray(transform.position + rot * new Vector3(nx * h.x, ny * h.y, nearClipPlane), rot * Vector3.forward);
			Vector3 d = new Vector3(nx * h.x, ny * h.y, 1f);
			return new Ray(transform.position + rot * (d * nearClipPlane), rot * d);
		}
		public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }

		// z of the result is the distance along the camera's forward axis.
		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			Vector2 h = Half;
			float s = orthographic ? 1f : l.z;
			return new Vector3((l.x / (s * h.x) + 1f) * 0.5f, (l.y / (s * h.y) + 1f) * 0.5f, l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector2 h = Half;
			float s = orthographic ? 1f : v.z;
			return transform.position + transform.rotation * new Vector3((2f * v.x - 1f) * h.x * s, (2f * v.y - 1f) * h.y * s, v.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
		public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
		public Vector3 WorldToScreenPoint(Vector3 w) { return ViewportToScreenPoint(WorldToViewportPoint(w)); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = -1;
		public const int IgnoreRaycastLayer = 1 << 2;
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		// Every hit of the ray on an enabled collider of an active object on a layer of the mask,
		// within the distance, nearest first.
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				RaycastHit h;
				if (c.Intersect(ray, out h) && h.distance <= maxDistance) hits.Add(h);
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = all.Length > 0 ? all[0] : new RaycastHit();
			return all.Length > 0;
		}
		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit h;
			return Raycast(ray, out h, maxDistance, layerMask);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(origin, direction), maxDistance, layerMask);
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		internal virtual bool Intersect(Ray ray, out RaycastHit hit) { hit = new RaycastHit(); return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Matrix4x4 m = transform.localToWorldMatrix;
				Bounds b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(m.MultiplyPoint3x4(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				return b;
			}
		}

		// The ray in the box's own space; the hit's parameter is the same in both spaces.
		internal override bool Intersect(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Matrix4x4 w2l = transform.worldToLocalMatrix;
			Vector3 lo = w2l.MultiplyPoint3x4(ray.origin), ld = w2l.MultiplyVector(ray.direction);
			float t;
			if (!Bounds.Slab(lo, ld, center - size * 0.5f, center + size * 0.5f, out t)) return false;
			Vector3 lp = lo + ld * t, rel = lp - center, n = Vector3.zero;
			int axis = 0;
			for (int i = 1; i < 3; i++) if (Mathf.Abs(rel[i] / size[i]) > Mathf.Abs(rel[axis] / size[axis])) axis = i;
			n[axis] = Mathf.Sign(rel[axis]);
			hit.point = ray.GetPoint(t);
			hit.distance = t;
			hit.normal = transform.TransformDirection(n).normalized;
			hit.collider = this;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius)); } }

		internal override bool Intersect(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Vector3 c = transform.TransformPoint(center), oc = ray.origin - c;
			float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r;
			if (q > 0f && b > 0f) return false;
			float disc = b * b - q;
			if (disc < 0f) return false;
			float t = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
			hit.point = ray.GetPoint(t);
			hit.distance = t;
			hit.normal = (hit.point - c).normalized;
			hit.collider = this;
			return true;
		}
	}

	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	// No physics step runs: a body keeps the velocity it is given; forces change it at once.
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public bool useGravity = true;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public void MovePosition(Vector3 p) { position = p; }
		public void MoveRotation(Quaternion r) { rotation = r; }

		static Vector3 Change(Vector3 f, ForceMode mode, float mass)
		{
			switch (mode)
			{
				case ForceMode.Force: return f * (Time.fixedDeltaTime / mass);
				case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
				case ForceMode.Impulse: return f / mass;
				default: return f;
			}
		}
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode, mass); }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += Change(torque, mode, mass); }
	}

	public enum LightType { Spot, Directional, Point, Area }
	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour
	{
		public LightType type = LightType.Directional;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public LightShadows shadows;
		public float shadowStrength = 1f;
		public int cullingMask = -1;
	}

	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

	public static class RenderSettings
	{
		public static Material skybox;
		public static Light sun;
		public static UnityEngine.Rendering.AmbientMode ambientMode = UnityEngine.Rendering.AmbientMode.Skybox;
		public static Color ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
		public static Color ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
		public static Color ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
		public static float ambientIntensity = 1f;
		public static Color ambientLight { get { return ambientSkyColor; } set { ambientSkyColor = value; } }
		public static bool fog;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity = 0.01f;
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
	}
}
