// Stand-in for the Unity engine (not Unity itself): a scene of objects, the player loop, input, physics and output lines.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
		public static bool operator ==(Object a, Object b) => a ? (object)a == b : !b;
		public static bool operator !=(Object a, Object b) => !(a == b);

		// copies the hierarchy; fields that pointed into the original point into the copy
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
		{
			Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
			GameObject copy = Copy(original, copies);
			foreach (Object o in copies.Values)
			{
				if (o is GameObject g)
					GameObject.scene.Add(g);
				else
					foreach (FieldInfo field in o.GetType().GetFields())
						if (field.GetValue(o) is Object target && copies.TryGetValue(target, out Object moved))
							field.SetValue(o, moved);
			}
			copy.transform.parent = null;
			copy.transform.localPosition = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
		{
			GameObject copy = (GameObject)original.MemberwiseClone();
			copies[original] = copy;
			copy.components = new List<Component>();
			foreach (Component c in original.components)
			{
				Component component = (Component)c.MemberwiseClone();
				component.gameObject = copy;
				if (component is MonoBehaviour m)
					m.awake = m.started = false;
				copies[c] = component;
				copy.components.Add(component);
			}
			copy.transform.children = new List<Transform>();
			foreach (Transform child in original.transform.children)
			{
				Transform moved = Copy(child.gameObject, copies).transform;
				moved.parent = copy.transform;
				copy.transform.children.Add(moved);
			}
			return copy;
		}

		// takes the object and its children out of the scene at once
		public static void Destroy(GameObject o)
		{
			if (!o)
				return;
			o.transform.parent?.children.Remove(o.transform);
			foreach (Transform child in o.transform.children.ToArray())
				Destroy(child.gameObject);
			// Unity delays destruction until after the current frame's Update loop, while this
			// stub marks and removes the object at once.
			o.destroyed = true;
			GameObject.scene.Remove(o);
			foreach (Component c in o.components)
			{
				c.destroyed = true;
				if (c is MonoBehaviour m && m.awake)
					m.Call("OnDestroy");
			}
		}

		public static T FindObjectOfType<T>() where T : Component
		{
			foreach (GameObject o in GameObject.scene)
				if (o.activeInHierarchy && o.GetComponent<T>() is T found)
					return found;
			return null;
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> scene = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		public bool activeSelf = true;

		public GameObject(string name, params System.Type[] types)
		{
			this.name = name;
			scene.Add(this);
			if (!System.Array.Exists(types, t => typeof(Transform).IsAssignableFrom(t)))
				AddComponent(typeof(Transform));
			foreach (System.Type t in types)
				AddComponent(t);
		}

		public GameObject gameObject => this;
		public Transform transform => (Transform)components[0];
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Only the flag changes in this stub; Unity also sends OnEnable or OnDisable to the
		/// object's scripts.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;

		// out of the scene: never updated or found, only copied
		public void MakePrefab()
		{
			scene.Remove(this);
			foreach (Transform child in transform.children)
				child.gameObject.MakePrefab();
		}

		public Component AddComponent(System.Type type)
		{
			Component c = (Component)System.Activator.CreateInstance(type);
			c.gameObject = this;
			c.name = name;
			components.Add(c);
			return c;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component
	{
		internal bool awake, started;

		internal void Call(string method) =>
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

		// one frame of the player: Awake, then Start, then Update, over the active objects of the scene
		public static void RunFrame(float delta_time)
		{
			Time.deltaTime = delta_time;
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject o in GameObject.scene.ToArray())
				if (o.activeInHierarchy)
					foreach (Component c in o.components)
						if (c is MonoBehaviour m)
							behaviours.Add(m);
			foreach (MonoBehaviour m in behaviours)
				if (m && !m.awake && m.gameObject.activeInHierarchy)
				{
					m.awake = true;
					// Awake waits for the next RunFrame in this stub, whereas Unity calls it on an
					// active object as soon as it is instantiated.
					m.Call("Awake");
				}
			foreach (MonoBehaviour m in behaviours)
				if (m && m.awake && !m.started && m.gameObject.activeInHierarchy)
				{
					m.started = true;
					m.Call("Start");
				}
			foreach (MonoBehaviour m in behaviours)
				if (m && m.started && m.gameObject.activeInHierarchy)
					m.Call("Update");
			Input.pressed.Clear();
			Input.mouseScrollDelta = new Vector2(0, 0);
		}
	}

	public class Transform : Component
	{
		/// <summary>
		/// Assigning this field only changes the link: the old and new parents' children lists and
		/// the world position are left as they were, unlike Unity, whose parent setter updates
		/// both.
		/// </summary>
		public Transform parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion rotation = Quaternion.identity;

		public Vector3 position
		{
			// The world position is the parent's position plus the local offset, ignoring the
			// parent's rotation and scale, which Unity applies.
			get => parent ? parent.position + localPosition : localPosition;
			set => localPosition = parent ? value - parent.position : value;
		}
		public Vector3 forward => rotation * Vector3.forward;

		// keeps the world position
		public void SetParent(Transform new_parent)
		{
			Vector3 world = position;
			parent?.children.Remove(this);
			parent = new_parent;
			new_parent?.children.Add(this);
			position = world;
		}
		public void SetAsLastSibling()
		{
			parent?.children.Remove(this);
			parent?.children.Add(this);
		}
		public Transform FindChild(string child_name) => children.Find(c => c.gameObject.name == child_name);
		public Transform GetChild(int index) => children[index];
	}

	public class RectTransform : Transform { }

	public class Camera : Component
	{
		public float orthographicSize = 5;
		/// <summary>
		/// Gives the first camera found on an active object in the scene, unlike Unity, which picks
		/// an enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main => FindObjectOfType<Camera>();

		float UnitsPerPixel => orthographicSize * 2 / Screen.currentResolution.height;
		Vector3 Right => transform.rotation * new Vector3(1, 0, 0);
		Vector3 Up => transform.rotation * Vector3.up;

		// orthographic: x and y in pixels from the lower left, z the depth along the view
		public Vector3 WorldToScreenPoint(Vector3 point)
		{
			Vector3 diff = point - transform.position;
			return new Vector3(Screen.currentResolution.width / 2f + Vector3.Dot(diff, Right) / UnitsPerPixel,
				Screen.currentResolution.height / 2f + Vector3.Dot(diff, Up) / UnitsPerPixel,
				Vector3.Dot(diff, transform.forward));
		}
		public Ray ScreenPointToRay(Vector3 screen)
		{
			Vector3 origin = transform.position + Right * ((screen.x - Screen.currentResolution.width / 2f) * UnitsPerPixel)
				+ Up * ((screen.y - Screen.currentResolution.height / 2f) * UnitsPerPixel);
			return new Ray(origin, transform.forward);
		}
	}

	// a box of the given size around its transform
	public class Collider : Component
	{
		public Vector3 size = Vector3.one;
	}

	public class AudioSource : Component
	{
		public float volume = 1;
		public bool isPlaying;
		public void Play()
		{
			// isPlaying stays true once set in this stub, while in Unity it turns false when the
			// clip finishes.
			isPlaying = true;
			System.Console.WriteLine("sound: " + name);
		}
	}

	public class ParticleSystem : Component
	{
		public void Play() => System.Console.WriteLine("particles: " + name);
	}

	public static class Time
	{
		public static float deltaTime;
	}

	public static class Screen
	{
		public static Resolution currentResolution = new Resolution { width = 800, height = 600 };
	}

	// the host sets it for the next frame; the pressed buttons and the wheel clear after the frame
	public static class Input
	{
		public static Vector3 mousePosition;
		public static Vector2 mouseScrollDelta;
		public static List<int> pressed = new List<int>();
		public static bool GetMouseButtonDown(int button) => pressed.Contains(button);
	}

	public static class Physics
	{
		// the nearest active box that the ray hits
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			float nearest = float.MaxValue;
			foreach (GameObject o in GameObject.scene)
			{
				Collider box = o.GetComponent<Collider>();
				if (!box || !o.activeInHierarchy)
					continue;
				float near = 0, far = float.MaxValue;
				Vector3 center = o.transform.position;
				for (int i = 0; i < 3; i++)
				{
					float low = center[i] - box.size[i] / 2 - ray.origin[i], high = low + box.size[i];
					if (System.MathF.Abs(ray.direction[i]) < 1e-6f)
					{
						if (low > 0 || high < 0)
							far = -1;
						continue;
					}
					float a = low / ray.direction[i], b = high / ray.direction[i];
					near = System.MathF.Max(near, System.MathF.Min(a, b));
					far = System.MathF.Min(far, System.MathF.Max(a, b));
				}
				if (near <= far && near < nearest)
				{
					nearest = near;
					// Only the collider is filled in; Unity's hit also carries the point, normal
					// and distance.
					hit.collider = box;
				}
			}
			return hit.collider;
		}
	}

	public static class Application
	{
		public static string loadedLevelName = "";
		public static bool quit;

		public static void Quit()
		{
			quit = true;
			System.Console.WriteLine("quit");
		}

		// clears the scene; the host builds the level's objects
		public static void LoadLevel(string level)
		{
			System.Console.WriteLine("level loaded: " + level);
			foreach (GameObject o in GameObject.scene.ToArray())
				Object.Destroy(o);
			loadedLevelName = level;
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text = "";
	}

	public class Toggle : Component
	{
		public bool isOn;
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Component
	{
		public GameObject currentSelectedGameObject;
		public static EventSystem current => Object.FindObjectOfType<EventSystem>();
	}
}
