// A plain stand-in for the Unity engine: objects, components and the host's part (prefabs, the frame
// loop and a scene reset). It renders, plays and simulates nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object o) {
			return o != null && !o.destroyed;
		}

		internal Object Duplicate() {
			// A shallow copy: a cloned component shares lists, arrays and object references with
			// the original. Unity's Instantiate instead copies serialized lists and points
			// references inside the cloned hierarchy at the clones.
			return (Object)MemberwiseClone();
		}

		public static T Instantiate<T>(T original, Transform parent = null) where T : Object {
			return Clone(original, parent, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object {
			return Clone(original, parent, position);
		}

		/// <summary>
		/// Clones the original's GameObject with its children into the scene and returns the clone, or
		/// the clone's counterpart of the original component.
		/// </summary>
		static T Clone<T>(T original, Transform parent, Vector3? position) where T : Object {
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			GameObject copy = source.Copy(parent);
			if(position.HasValue) {
				copy.transform.position = position.Value;
			}
			copy.Enter();
			if(original is GameObject) {
				return (T)(Object)copy;
			}
			return (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
		}

		/// <summary>
		/// Takes effect at the end of the frame.
		/// </summary>
		public static void Destroy(Object obj) {
			if(obj != null) {
				Scene.pending.Add(obj);
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		internal bool started;

		public Transform transform {
			get { return gameObject.transform; }
		}

		public string tag {
			get { return gameObject.tag; }
		}

		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>() where T : Component {
			return GetComponent<T>() ?? transform.children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
		}
	}

	public class Behaviour : Component {
	}

	public class MonoBehaviour : Behaviour {
	}

	public class Transform : Component {
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		internal List<Transform> children = new List<Transform>();

		private Transform _parent;
		public Transform parent {
			get { return _parent; }
			set {
				_parent?.children.Remove(this);
				_parent = value;
				value?.children.Add(this);
			}
		}

		public Vector3 position {
			// Adds offsets only, so the parent's scale and rotation do not apply, unlike Unity.
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public Transform transform;
		internal List<Component> components = new List<Component>();
		internal bool inScene;

		public GameObject gameObject {
			get { return this; }
		}

		/// <summary>
		/// A prefab stays out of the scene, so its components get no messages.
		/// </summary>
		public GameObject(string name = "GameObject", bool prefab = false) {
			this.name = name;
			transform = new Transform { gameObject = this };
			if(!prefab) {
				Enter();
			}
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T { gameObject = this };
			components.Add(component);
			if(inScene) {
				Scene.Enter(component);
			}
			return component;
		}

		public T GetComponent<T>() where T : Component {
			return components.OfType<T>().FirstOrDefault();
		}

		public static GameObject Find(string name) {
			return Scene.objects.FirstOrDefault(o => o.name == name);
		}

		public static GameObject FindWithTag(string tag) {
			return Scene.objects.FirstOrDefault(o => o.tag == tag);
		}

		internal IEnumerable<GameObject> Hierarchy() {
			return new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.Hierarchy()));
		}

		internal GameObject Copy(Transform parent) {
			// Every cloned object, children included, gets "(Clone)" appended, while Unity renames
			// only the root.
			GameObject copy = new GameObject(name + "(Clone)", true) { tag = tag };
			copy.transform.parent = parent;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			foreach(Component component in components) {
				Component clone = (Component)component.Duplicate();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}
			foreach(Transform child in transform.children) {
				child.gameObject.Copy(copy.transform);
			}
			return copy;
		}

		internal void Enter() {
			List<GameObject> all = Hierarchy().ToList();
			foreach(GameObject o in all) {
				o.inScene = true;
				Scene.objects.Add(o);
			}
			foreach(Component component in all.SelectMany(o => o.components).ToList()) {
				Scene.Enter(component);
			}
		}
	}

	/// <summary>
	/// The host's part: the objects in the scene and the frame loop that sends them their messages.
	/// </summary>
	public static class Scene {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> pending = new List<Object>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static void Frame(float deltaTime) {
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			GUI.draws.Clear();
			List<Component> live = objects.SelectMany(o => o.components).ToList();
			foreach(Component component in live.Where(c => !c.started)) {
				component.started = true;
				Send(component, "Start");
			}
			// OnGUI is sent once per frame here, whereas Unity may call it several times, once for
			// each GUI event.
			foreach(string message in new[] { "Update", "LateUpdate", "OnGUI" }) {
				foreach(Component component in live) {
					Send(component, message);
				}
			}
			EndFrame();
		}

		public static void Reset() {
			pending.AddRange(objects);
			EndFrame();
			Time.time = 0;
			Input.Set(0, 0);
			Screen.width = 1920;
			Screen.height = 1080;
			GUI.draws.Clear();
		}

		static void EndFrame() {
			while(pending.Count > 0) {
				Object obj = pending[0];
				pending.RemoveAt(0);
				if(obj.destroyed) {
					continue;
				}
				if(obj is GameObject gameObject) {
					gameObject.transform.parent = null;
					foreach(GameObject o in gameObject.Hierarchy().ToList()) {
						o.components.ToList().ForEach(Remove);
						o.destroyed = true;
						objects.Remove(o);
					}
				} else if(obj is Component component) {
					Remove(component);
				} else {
					obj.destroyed = true;
				}
			}
			Input.down.Clear();
		}

		static void Remove(Component component) {
			if(component.gameObject.inScene) {
				Send(component, "OnDisable");
				Send(component, "OnDestroy");
			}
			component.gameObject.components.Remove(component);
			component.destroyed = true;
		}

		internal static void Enter(Component component) {
			Send(component, "Awake");
			Send(component, "OnEnable");
		}

		/// <summary>
		/// Calls the message method declared nearest to the component's own class, private ones included.
		/// </summary>
		static void Send(Component component, string message) {
			(Type, string) key = (component.GetType(), message);
			if(!methods.TryGetValue(key, out MethodInfo method)) {
				for(Type t = key.Item1; t != null && method == null; t = t.BaseType) {
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				methods[key] = method;
			}
			method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}
}
