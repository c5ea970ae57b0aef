// Stand-in for Unity's UnityEngine, which can't be had here: only the members that src/ and example/ call.
// Nothing is drawn; objects, the frame, coroutines, box physics, the top-down camera and input work as shared/engine.md says.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static List<GameObject> scene = new List<GameObject> ();
		public static double time;
		public static bool quit;
		public static Action load;
		internal static List<Routine> routines = new List<Routine> ();
		internal static List<Object> destroys = new List<Object> ();

		public static void Frame ()
		{
			// The clock moves exactly 1/targetFrameRate per Frame whatever real time has passed,
			// unlike Unity, whose frame time comes from the real clock.
			time += 1.0 / Application.targetFrameRate;
			List<MonoBehaviour> behaviours = scene.Where (g => g.activeSelf).SelectMany (g => g.components.OfType<MonoBehaviour> ()).Where (b => b.enabled).ToList ();
			foreach (MonoBehaviour b in behaviours) {
				if (!b.started) {
					b.started = true;
					b.call ("Start");
				}
			}
			foreach (MonoBehaviour b in behaviours)
				b.call ("Update");
			foreach (Routine r in routines.ToArray ()) {
				// Only a WaitForSeconds sets a delay. A routine is resumed by calling
				// StartCoroutine again, which advances it one step.
				if (r.due <= time + 1e-6 && routines.Remove (r))
					r.owner.StartCoroutine (r.routine);
			}
			foreach (Object o in destroys) {
				o.destroyed = true;
				scene.Remove (o as GameObject);
				routines.RemoveAll (r => ReferenceEquals (r.owner.gameObject, o));
			}
			destroys.Clear ();
			Input.mouseDown = Input.mouseUp = false;
		}
	}

	class Routine
	{
		public MonoBehaviour owner;
		public IEnumerator routine;
		public double due;
	}

	public class Object
	{
		public string name;
		internal bool destroyed;

		public static GameObject Instantiate (GameObject original)
		{
			// Unlike Unity, this runs no Awake on the clone, and each component is a shallow
			// member copy, so list fields are shared with the original.
			GameObject g = new GameObject (original.name + "(Clone)");
			g.components.Clear ();
			foreach (Component c in original.components)
				g.add (c.copy ());
			g.transform = g.GetComponent<Transform> ();
			g.SetActive (original.activeSelf);
			return g;
		}

		public static void Destroy (Object obj)
		{
			Engine.destroys.Add (obj);
		}

		static bool dead (Object o)
		{
			return (object)o == null || o.destroyed;
		}

		public static bool operator == (Object a, Object b)
		{
			return (object)a == null || (object)b == null ? dead (a) && dead (b) : ReferenceEquals (a, b);
		}

		public static bool operator != (Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals (object other)
		{
			return this == other as Object;
		}

		public override int GetHashCode ()
		{
			return base.GetHashCode ();
		}
	}

	public sealed class GameObject : Object
	{
		public Transform transform;
		internal List<Component> components = new List<Component> ();
		public bool activeSelf { get; private set; } = true;

		public GameObject (string name)
		{
			this.name = name;
			transform = add (new Transform ());
			Engine.scene.Add (this);
		}

		/// <summary>
		/// Only sets the flag. Unity would also run OnEnable or OnDisable and hide the children,
		/// whereas Frame here checks only each object's own flag.
		/// </summary>
		public void SetActive (bool value)
		{
			activeSelf = value;
		}

		internal T add<T> (T c) where T : Component
		{
			c.gameObject = this;
			components.Add (c);
			return c;
		}

		public T AddComponent<T> () where T : Component, new ()
		{
			T c = add (new T ());
			if (c is Transform t) {
				components.Remove (transform);
				transform = t;
			}
			(c as MonoBehaviour)?.call ("Awake");
			return c;
		}

		public T GetComponent<T> () where T : Component
		{
			return components.OfType<T> ().FirstOrDefault ();
		}

		public T GetComponentInChildren<T> () where T : Component
		{
			T c = GetComponent<T> ();
			// Searches inactive children too, unlike Unity's default, which skips them.
			foreach (Transform child in transform.children) {
				if (c == null)
					c = child.gameObject.GetComponentInChildren<T> ();
			}
			return c;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform => gameObject.transform;

		public T GetComponent<T> () where T : Component
		{
			return gameObject.GetComponent<T> ();
		}

		public T GetComponentInChildren<T> () where T : Component
		{
			return gameObject.GetComponentInChildren<T> ();
		}

		internal Component copy ()
		{
			return (Component)MemberwiseClone ();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		internal void call (string method)
		{
			GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke (this, null);
		}

		public void StartCoroutine (IEnumerator routine)
		{
			if (routine.MoveNext ())
				Engine.routines.Add (new Routine { owner = this, routine = routine, due = Engine.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0) });
		}

		public void StopCoroutine (IEnumerator routine)
		{
			Engine.routines.RemoveAll (r => r.routine == routine);
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds (float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 localScale = Vector3.one;
		internal List<Transform> children = new List<Transform> ();
		Transform parentTransform;

		public Transform parent {
			get { return parentTransform; }
			set {
				parentTransform?.children.Remove (this);
				parentTransform = value;
				value?.children.Add (this);
			}
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2 (float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3 (float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3 (0, 0, 0);
		public static Vector3 one => new Vector3 (1, 1, 1);
		public static Vector3 left => new Vector3 (-1, 0, 0);
		public static Vector3 right => new Vector3 (1, 0, 0);
		public static Vector3 back => new Vector3 (0, 0, -1);
		public static Vector3 forward => new Vector3 (0, 0, 1);
		public static Vector3 down => new Vector3 (0, -1, 0);
		public float magnitude => (float)Math.Sqrt (x * x + y * y + z * z);
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

		public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator * (Vector3 a, float d) => new Vector3 (a.x * d, a.y * d, a.z * d);
		public static Vector3 operator / (Vector3 a, float d) => new Vector3 (a.x / d, a.y / d, a.z / d);
		public static bool operator == (Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
		public static bool operator != (Vector3 a, Vector3 b) => !(a == b);

		public override bool Equals (object other)
		{
			return other is Vector3 v && x == v.x && y == v.y && z == v.z;
		}

		public override int GetHashCode ()
		{
			return (x, y, z).GetHashCode ();
		}

		public static Vector3 MoveTowards (Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 d = target - current;
			float m = d.magnitude;
			return m <= maxDistanceDelta ? target : current + d * (maxDistanceDelta / m);
		}
	}

	public struct Quaternion
	{
		public Vector3 eulerAngles;

		public static Quaternion Euler (Vector3 euler)
		{
			// Keeps the angles exactly as given and does no rotation maths.
			return new Quaternion { eulerAngles = euler };
		}
	}

	public struct Bounds
	{
		public Vector3 center, size;

		public Bounds (Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 min => center - size / 2;
		public Vector3 max => center + size / 2;
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray (Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct RaycastHit
	{
		public Transform transform;
		public float distance;
	}

	public class Collider : Component
	{
		/// <summary>
		/// Built only from the object's own position and scale, with no rotation, parent or
		/// collider size taken into account as Unity would.
		/// </summary>
		public Bounds bounds => new Bounds (transform.position, transform.localScale);
	}

	public class BoxCollider : Collider
	{
	}

	public static class Physics
	{
		static IEnumerable<Collider> colliders ()
		{
			return Engine.scene.Where (g => g.activeSelf).Select (g => g.GetComponent<Collider> ()).Where (c => c != null);
		}

		static bool slab (float o, float d, float min, float max, ref float near, ref float far)
		{
			if (d == 0)
				return o >= min && o <= max;
			float a = (min - o) / d, b = (max - o) / d;
			near = Math.Max (near, Math.Min (a, b));
			far = Math.Min (far, Math.Max (a, b));
			return true;
		}

		public static RaycastHit[] RaycastAll (Vector3 origin, Vector3 direction, float maxDistance)
		{
			List<RaycastHit> hits = new List<RaycastHit> ();
			Vector3 d = direction.normalized;
			foreach (Collider c in colliders ()) {
				Bounds b = c.bounds;
				float near = float.MinValue, far = float.MaxValue;
				if (slab (origin.x, d.x, b.min.x, b.max.x, ref near, ref far) && slab (origin.y, d.y, b.min.y, b.max.y, ref near, ref far)
				    && slab (origin.z, d.z, b.min.z, b.max.z, ref near, ref far) && near > 0 && near <= far && near <= maxDistance)
					hits.Add (new RaycastHit { transform = c.transform, distance = near });
			}
			return hits.OrderBy (h => h.distance).ToArray ();
		}

		public static bool Raycast (Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			RaycastHit[] hits = RaycastAll (ray.origin, ray.direction, maxDistance);
			hitInfo = hits.FirstOrDefault ();
			return hits.Length > 0;
		}

		public static bool Linecast (Vector3 start, Vector3 end, out RaycastHit hitInfo)
		{
			return Raycast (new Ray (start, end - start), out hitInfo, (end - start).magnitude);
		}

		public static Collider[] OverlapSphere (Vector3 position, float radius)
		{
			return colliders ().Where (c => {
				Bounds b = c.bounds;
				Vector3 p = new Vector3 (Math.Clamp (position.x, b.min.x, b.max.x), Math.Clamp (position.y, b.min.y, b.max.y), Math.Clamp (position.z, b.min.z, b.max.z));
				return (p - position).magnitude <= radius;
			}).ToArray ();
		}
	}

	public class Camera : Behaviour
	{
		public float orthographicSize;

		float scale => Screen.height / 2f / orthographicSize;

		public Vector3 WorldToScreenPoint (Vector3 position)
		{
			Vector3 c = transform.position;
			// The camera always looks straight down the y axis and its rotation is ignored: screen
			// y follows world z, and the depth is the drop in y.
			return new Vector3 (Screen.width / 2f + (position.x - c.x) * scale, Screen.height / 2f + (position.z - c.z) * scale, c.y - position.y);
		}

		public Ray ScreenPointToRay (Vector3 position)
		{
			Vector3 c = transform.position;
			return new Ray (new Vector3 (c.x + (position.x - Screen.width / 2f) / scale, c.y, c.z + (position.y - Screen.height / 2f) / scale), Vector3.down);
		}

		internal bool sees (Bounds b)
		{
			Vector3 c = transform.position;
			float w = orthographicSize * Screen.width / Screen.height;
			return b.max.x >= c.x - w && b.min.x <= c.x + w && b.max.z >= c.z - orthographicSize && b.min.z <= c.z + orthographicSize;
		}
	}

	public class Renderer : Component
	{
		public Material sharedMaterial;

		public Bounds bounds => new Bounds (transform.position, transform.localScale);

		/// <summary>
		/// Worked out on every read from the enabled cameras' rectangles, not from the last render
		/// as in Unity.
		/// </summary>
		public bool isVisible => gameObject.activeSelf && Engine.scene.Where (g => g.activeSelf).Select (g => g.GetComponent<Camera> ()).Any (c => c != null && c.enabled && c.sees (bounds));
	}

	public class Material : Object
	{
	}

	public class Sprite : Object
	{
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public void PlayOneShot (AudioClip clip)
		{
			// Prints the clip's name instead of playing sound.
			Console.WriteLine ("sound " + clip.name);
		}
	}

	public class Canvas : Behaviour
	{
	}

	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute (string header)
		{
		}
	}

	public static class Input
	{
		public static Vector3 mousePosition;
		public static bool mouseDown, mouseUp;

		public static bool GetMouseButtonDown (int button)
		{
			// The button index is ignored, so every mouse button reads the same flag.
			return mouseDown;
		}

		public static bool GetMouseButtonUp (int button)
		{
			return mouseUp;
		}
	}

	public static class Screen
	{
		public static int width, height;
	}

	public static class QualitySettings
	{
		public static int vSyncCount, maxQueuedFrames;
	}

	public static class Application
	{
		public static int targetFrameRate = 60;
		public static string persistentDataPath;

		public static void LoadLevel (int index)
		{
			// The index is ignored; whatever Engine.load builds becomes the level, at once.
			foreach (GameObject g in Engine.scene)
				g.destroyed = true;
			Engine.scene.Clear ();
			Engine.routines.Clear ();
			Engine.destroys.Clear ();
			Engine.load ();
		}

		public static void Quit ()
		{
			Engine.quit = true;
		}
	}

	public static class Random
	{
		static System.Random random = new System.Random ();

		public static void InitState (int seed)
		{
			// The same seed gives System.Random's sequence, not Unity's.
			random = new System.Random (seed);
		}

		public static int Range (int minInclusive, int maxExclusive)
		{
			return random.Next (minInclusive, maxExclusive);
		}
	}
}
