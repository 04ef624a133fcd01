// Stand-in for UnityEngine's serialization side of Instantiate and of scene/prefab-filled fields (engine internals, headless).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialization
	{
		const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engine = typeof(Object).Assembly;

		// Instance fields from the given type up to (not including) the engine's own base classes.
		static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
				&& t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Inst))
					yield return f;
		}

		// Fields Unity would serialize: public or [SerializeField], not [NonSerialized], not readonly.
		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsNotSerialized || f.IsLiteral)
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		// Engine stand-ins (this assembly) copy all their plain fields; the game's types follow Unity's rule.
		static bool Copied(FieldInfo f)
		{
			if (typeof(Delegate).IsAssignableFrom(f.FieldType))
				return false;
			return f.DeclaringType.Assembly == engine ? !f.IsLiteral && !f.IsNotSerialized : IsSerialized(f);
		}

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
		{
			if (ReferenceEquals(original, null) || original.destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var asset = original.CloneAsset();
				asset.name = original.name + "(Clone)";
				var amap = new Dictionary<object, object> { { original, asset } };
				CopyFields(original, asset, amap);
				return asset;
			}
			var map = new Dictionary<object, object>();
			var root = CloneObject(srcGo, map);
			root.name = srcGo.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component sc && !(sc is Transform))
					CopyFields(sc, (Component)pair.Value, map);
			var t = root.transform;
			var sp = pos ?? srcGo.transform.position;
			var sr = rot ?? srcGo.transform.rotation;
			t.SetParent(parent, false);
			if (pos.HasValue || parent == null || worldSpace)
			{
				t.position = sp;
				t.rotation = sr;
			}
			root.template = false;
			Lifecycle.Propagate(root);
			return (Object)map[original];
		}

		static GameObject CloneObject(GameObject src, Dictionary<object, object> map)
		{
			var dst = new GameObject(src.name, true);
			map[src] = dst;
			map[src.transform] = dst.transform;
			dst.selfActive = src.selfActive;
			dst.layer = src.layer;
			dst.tag = src.tag;
			var st = src.transform;
			dst.transform.localPosition = st.localPosition;
			dst.transform.localRotation = st.localRotation;
			dst.transform.localScale = st.localScale;
			foreach (var c in src.components)
				if (!(c is Transform) && !c.destroyed)
				{
					var nc = (Component)Activator.CreateInstance(c.GetType(), true);
					Lifecycle.Attach(dst, nc);
					map[c] = nc;
					if (c is Behaviour b)
						((Behaviour)nc).enabled = b.enabled;
				}
			foreach (var child in st.children)
			{
				var cc = CloneObject(child.go, map);
				cc.template = false;
				cc.transform.SetParent(dst.transform, false);
			}
			return dst;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
		{
			foreach (var f in Fields(src.GetType()))
				if (Copied(f))
				{
					var v = CloneValue(f.GetValue(src), map, depth, true);
					if (v != Skip)
						f.SetValue(dst, v);
				}
		}

		// Marks a value Unity would not serialize: the copy keeps what its constructor made.
		static readonly object Skip = new object();

		static object CloneValue(object v, Dictionary<object, object> map, int depth, bool field = false)
		{
			if (v == null || v is string || v.GetType().IsValueType)
				return v;
			if (v is Object o)
				return map.TryGetValue(o, out var m) ? m : o;
			if (depth > 7)
				return v;
			var type = v.GetType();
			if (v is Array arr)
			{
				var na = Array.CreateInstance(type.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++)
					na.SetValue(CloneValue(arr.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)v)
					nl.Add(CloneValue(item, map, depth + 1));
				return nl;
			}
			if (type.IsSerializable && !(v is Delegate) && (type.Assembly != engine || v is EventDelegate) && type.Assembly != typeof(object).Assembly)
			{
				var n = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return field ? Skip : v;
		}

		// As a scene or prefab would have left them: a still-null serialized string, array, list or [Serializable] class
		// field gets "" or an empty/new value, and a still-null UnityEngine.Object field a blank stand-in (bounded depth).
		internal static void FillPlaceholders(Object owner, int depth)
		{
			var ownerType = owner.GetType();
			if (ownerType.Assembly == engine)
				return;
			filling.Add(ownerType);
			try
			{
				foreach (var f in Fields(ownerType))
					if (IsSerialized(f) && f.GetValue(owner) == null)
						Fill(owner, f, depth);
			}
			finally
			{
				filling.RemoveAt(filling.Count - 1);
			}
		}

		// The types whose placeholders are being made, outermost first: a field of a related type is left alone.
		[ThreadStatic]
		static List<Type> chain;
		static List<Type> filling { get { return chain ?? (chain = new List<Type>()); } }

		// A field named after one of the game's component types refers to the scene's own object of that type,
		// where the scene made one (not a placeholder), as the scene file would: a root object or a child of the owner's
		// object or of one above it, never a part inside another window. A prefab (an asset) refers to no scene object.
		static Component SceneObject(Object owner, Type ft)
		{
			var comp = owner as Component;
			if (ft.Assembly == engine || !typeof(Component).IsAssignableFrom(ft) || comp == null || comp.go.IsTemplate)
				return null;
			return Lifecycle.comps.FirstOrDefault(c => !c.destroyed && ft.IsInstanceOfType(c) && !c.go.placeholder && !c.go.IsTemplate
				&& OnLine(comp.transform, c.transform.parent));
		}

		// Whether the object is the owner's or one above it (null: the scene's root).
		static bool OnLine(Transform owner, Transform parent)
		{
			for (var t = owner; parent != null && t != null; t = t.parent)
				if (t == parent)
					return true;
			return parent == null;
		}

		static bool HasDefaultCtor(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		static IEnumerable<FieldInfo> ValueFields(Type type)
		{
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Inst))
					if (IsSerialized(f))
						yield return f;
		}

		static void Fill(Object owner, FieldInfo f, int depth)
		{
			Fill(owner, f, owner, depth);
		}

		static void Fill(Object owner, FieldInfo f, object target, int depth)
		{
			var ft = f.FieldType;
			object value = null;
			if (ft == typeof(string))
				value = "";
			else if (ft.IsArray && ft.GetArrayRank() == 1)
				value = Array.CreateInstance(ft.GetElementType(), 0);
			else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
				value = Activator.CreateInstance(ft);
			else if (!typeof(Object).IsAssignableFrom(ft))
			{
				if (ft.IsClass && ft.IsSerializable && !ft.IsAbstract && !typeof(Delegate).IsAssignableFrom(ft) && ft.Assembly != engine
					&& ft.Assembly != typeof(object).Assembly && HasDefaultCtor(ft))
				{
					value = Activator.CreateInstance(ft, true);
					// Its own strings, arrays, lists and nested classes as the scene would have left them.
					foreach (var vf in ValueFields(ft))
						if (vf.GetValue(value) == null && !typeof(Object).IsAssignableFrom(vf.FieldType))
							Fill(owner, vf, value, depth);
				}
			}
			else if (string.Equals(f.Name, ft.Name, StringComparison.OrdinalIgnoreCase) && (value = SceneObject(owner, ft)) != null)
			{
			}
			else if (ft.IsAbstract || depth >= 6 || filling.Any(t => ft.IsAssignableFrom(t) || t.IsAssignableFrom(ft)))
				return;
			else if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
			{
				var comp = owner as Component;
				if (comp == null)
					return;
				// A prefab field refers to an asset of its own: a blank template outside the scene, filled from its root.
				var prefab = f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
				var child = new GameObject(f.Name, prefab || comp.go.IsTemplate) { placeholder = true };
				if (!prefab)
				{
					child.transform.SetParent(comp.transform, false);
					child.template = false;
					Lifecycle.Propagate(child);
				}
				value = ft == typeof(GameObject) ? child : ft == typeof(Transform) ? child.transform
					: (object)Lifecycle.AddComponent(child, ft, prefab ? 0 : depth + 1);
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(ft))
			{
				var so = (ScriptableObject)Activator.CreateInstance(ft, true);
				so.name = f.Name;
				FillPlaceholders(so, depth + 1);
				so.Loaded();
				value = so;
			}
			else if (HasDefaultCtor(ft))
			{
				var asset = (Object)Activator.CreateInstance(ft, true);
				asset.name = f.Name;
				value = asset;
			}
			if (value != null)
				f.SetValue(target, value);
		}
	}
}
