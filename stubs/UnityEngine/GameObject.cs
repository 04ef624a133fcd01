// Stand-in for UnityEngine's GameObject (engine API, headless).
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// The tag setter stores any string, unlike Unity, which throws for a tag not defined in the
	/// tag manager, and layer takes any int, where Unity logs an error for a layer outside 0 to 31.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool selfActive = true, liveActive, dontDestroy, template, placeholder;
		Transform tr;
		string objTag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (var t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool template)
		{
			// As in Unity, objects are made on the main thread only.
			if (Thread.CurrentThread.ManagedThreadId != EngineLoop.mainThread)
				throw new UnityException("Internal_CreateGameObject can only be called from the main thread.");
			this.name = name;
			this.template = template;
			Lifecycle.Register(this);
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			liveActive = activeInHierarchy;
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public string tag { get { return objTag; } set { objTag = value; } }
		public bool activeSelf { get { return selfActive; } }

		public bool activeInHierarchy
		{
			get
			{
				for (var t = tr; t != null; t = t.parent)
				{
					if (!t.go.selfActive)
						return false;
					if (t.parent == null)
						return !t.go.template;
				}
				return true;
			}
		}

		internal bool IsTemplate { get { return tr.root.go.template; } }

		public bool CompareTag(string tag)
		{
			return objTag == tag;
		}

		public void SetActive(bool value)
		{
			if (selfActive == value)
				return;
			selfActive = value;
			Lifecycle.Propagate(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return Lifecycle.AddComponent(this, componentType, 0);
		}

		public Component AddComponent(string className)
		{
			var t = Lifecycle.FindType(className);
			if (t == null)
			{
				Debug.LogError("AddComponent: no type named " + className);
				return null;
			}
			return AddComponent(t);
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components)
				if (c is T t && !c.destroyed)
					return t;
			return default(T);
		}


		public T[] GetComponents<T>()
		{
			return components.Where(c => !c.destroyed).OfType<T>().ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		// Depth-first walk of this object and its descendants.
		internal IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				yield break;
			yield return this;
			foreach (var child in tr.children.ToArray())
				foreach (var g in child.go.Tree(includeInactive))
					yield return g;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			result.Clear();
			result.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return Tree(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
		}

		IEnumerable<GameObject> Upwards()
		{
			for (var t = tr; t != null; t = t.parent)
				yield return t.go;
		}

		public T GetComponentInParent<T>()
		{
			return GetComponentsInParent<T>().FirstOrDefault();
		}

		public Component GetComponentInParent(Type type)
		{
			return Upwards().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).FirstOrDefault();
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			return Upwards().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Lifecycle.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}



		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (var r in Lifecycle.SceneObjects().Where(g => g.transform.parent == null && g.name == parts[0]))
				{
					var t = r.transform.Find(parts[1]);
					if (t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
				return null;
			}
			return Lifecycle.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}



	}
}
