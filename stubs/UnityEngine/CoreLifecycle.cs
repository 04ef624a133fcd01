// Stand-in for UnityEngine's object registry and script lifecycle (engine internals, headless).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> comps = new List<Component>();
		static readonly List<Component> startQueue = new List<Component>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();
		static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
		const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			return objects.ToArray().Where(g => !g.destroyed && !g.IsTemplate);
		}

		internal static IEnumerable<Component> LiveComponents()
		{
			return comps.ToArray().Where(c => !c.destroyed && !c.go.IsTemplate);
		}

		internal static Type FindType(string name)
		{
			lock (typesByName)
			{
				if (!typesByName.TryGetValue(name, out var t))
				{
					t = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
						.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
						.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Object).IsAssignableFrom(x));
					if (t != null)
						typesByName[name] = t;
				}
				return t;
			}
		}

		// A required interface stands for the one component class that implements it, which the prefab carried.
		static Type Required(Type type)
		{
			if (type == null || !type.IsInterface)
				return type;
			var found = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
				.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
				.Where(x => !x.IsAbstract && typeof(Component).IsAssignableFrom(x) && type.IsAssignableFrom(x)).Take(2).ToList();
			return found.Count == 1 ? found[0] : null;
		}

		// The most derived method of that name taking no argument, or one argument that fits the value.
		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			var key = (type, name, value?.GetType());
			lock (methods)
			{
				if (methods.TryGetValue(key, out var m))
					return m;
				for (var t = type; t != null && m == null; t = t.BaseType)
				{
					var cands = t.GetMethods(Inst).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToArray();
					m = cands.FirstOrDefault(x => value != null && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(value))
						?? cands.FirstOrDefault(x => x.GetParameters().Length == 0)
						?? cands.FirstOrDefault(x => value == null && x.GetParameters().Length == 1 && !x.GetParameters()[0].ParameterType.IsValueType);
				}
				methods[key] = m;
				return m;
			}
		}

		internal static object Call(Object target, string name, object value = null)
		{
			var m = FindMethod(target.GetType(), name, value);
			if (m == null)
				return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		internal static bool Send(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy)
				return false;
			bool any = false;
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed && FindMethod(c.GetType(), name, value) != null)
				{
					any = true;
					Call(c, name, value);
				}
			return any;
		}

		internal static Component AddComponent(GameObject go, Type type, int depth)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
			{
				Debug.LogError("AddComponent: cannot add " + type);
				return null;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 }.Select(Required))
					if (t != null && !t.IsAbstract && go.GetComponent(t) == null)
						AddComponent(go, t, depth);
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(go, c);
			// A scene's fields are all set before its first Awake: an inactive object's are filled on activation.
			if (go.liveActive || go.IsTemplate)
				Serialization.FillPlaceholders(c, depth);
			else
				c.fillDepth = depth;
			if (go.liveActive)
				Activate(c);
			return c;
		}

		internal static void Attach(GameObject go, Component c)
		{
			c.go = go;
			go.components.Add(c);
			comps.Add(c);
		}

		// Brings the activation callbacks of a subtree up to date after SetActive, SetParent or a clone.
		internal static void Propagate(GameObject go)
		{
			if (go == null || go.destroyed)
				return;
			bool now = go.activeInHierarchy;
			// An object the scene left inactive still has its serialized fields, though it gets no Awake.
			if (!now)
				foreach (var c in go.components.ToArray())
					FillPending(c);
			if (now != go.liveActive)
			{
				go.liveActive = now;
				foreach (var c in go.components.ToArray())
				{
					if (now)
						Activate(c);
					else
						Deactivate(c, true);
				}
			}
			foreach (var child in go.transform.children.ToArray())
				Propagate(child.go);
		}

		static void FillPending(Component c)
		{
			if (c.fillDepth >= 0)
			{
				var depth = c.fillDepth;
				c.fillDepth = -1;
				Serialization.FillPlaceholders(c, depth);
			}
		}

		static void Activate(Component c)
		{
			if (c.destroyed)
				return;
			if (!c.awoken)
			{
				FillPending(c);
				c.awoken = true;
				Call(c, "Awake");
			}
			if (c.destroyed || !c.go.liveActive || (c is Behaviour b && !b.enabled) || c.enableCalled)
				return;
			c.enableCalled = true;
			if (!c.started)
				startQueue.Add(c);
			Call(c, "OnEnable");
		}

		static void Deactivate(Component c, bool stopCoroutines)
		{
			if (stopCoroutines && c is MonoBehaviour mb)
				Coroutines.Stop(mb, x => true);
			if (!c.enableCalled)
				return;
			c.enableCalled = false;
			Call(c, "OnDisable");
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.go == null || !b.go.liveActive || !b.awoken || b.destroyed)
				return;
			if (b.enabled)
				Activate(b);
			else
				Deactivate(b, false);
		}

		internal static void RunStarts()
		{
			while (startQueue.Count > 0)
			{
				var batch = startQueue.ToArray();
				startQueue.Clear();
				foreach (var c in batch)
				{
					if (c.started || !c.enableCalled || c.destroyed)
						continue;
					c.started = true;
					if (Call(c, "Start") is IEnumerator routine && c is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
						Coroutines.Start(mb, routine, "Start");
				}
			}
		}

		internal static void RunUpdates(string name)
		{
			foreach (var c in comps.ToArray())
				if (c.started && c.enableCalled && !c.destroyed && FindMethod(c.GetType(), name, null) != null)
					Call(c, name);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void RunDestroys()
		{
			var due = pendingDestroy.Where(p => p.Value <= Time.time).ToArray();
			pendingDestroy.RemoveAll(p => p.Value <= Time.time);
			foreach (var p in due)
				DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed)
				return;
			if (obj is GameObject go)
			{
				var tree = go.Tree(true).ToArray();
				foreach (var g in tree)
				{
					g.liveActive = false;
					foreach (var c in g.components.ToArray())
						Deactivate(c, true);
				}
				foreach (var g in tree)
					foreach (var c in g.components.ToArray())
						if (c.awoken && !c.destroyed)
							Call(c, "OnDestroy");
				// Removed from the registries at once: a large scene's tree would take each one's time over again.
				var dead = new HashSet<Object>(ReferenceEqualityComparer.Instance);
				foreach (var g in tree)
				{
					foreach (var c in g.components)
					{
						c.destroyed = true;
						dead.Add(c);
					}
					g.destroyed = true;
					dead.Add(g);
				}
				comps.RemoveAll(dead.Contains);
				objects.RemoveAll(dead.Contains);
				go.transform.parent?.children.Remove(go.transform);
			}
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not allowed.");
			else if (obj is Component comp)
			{
				Deactivate(comp, true);
				if (comp.awoken)
					Call(comp, "OnDestroy");
				comp.destroyed = true;
				comp.go?.components.Remove(comp);
				comps.Remove(comp);
			}
			else
				obj.destroyed = true;
		}

		// Scene change: every root object not kept by DontDestroyOnLoad and not a prefab template.
		internal static void DestroyScene()
		{
			foreach (var g in objects.ToArray())
				if (!g.destroyed && g.transform.parent == null && !g.dontDestroy && !g.template)
					DestroyNow(g);
		}

		internal static void DestroyAll()
		{
			// Objects made while others go (an OnDestroy asking for a runner or a singleton) go too.
			GameObject[] roots;
			while ((roots = objects.Where(g => !g.destroyed && g.transform.parent == null).ToArray()).Length > 0)
				foreach (var g in roots)
					DestroyNow(g);
			// What an OnDestroy made meanwhile goes with the rest.
			objects.ForEach(g => g.destroyed = true);
			comps.ForEach(c => c.destroyed = true);
			objects.Clear();
			comps.Clear();
			startQueue.Clear();
			pendingDestroy.Clear();
			Coroutines.Clear();
		}
	}
}
