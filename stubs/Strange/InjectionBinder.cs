// Stand-in for StrangeIoC's injection binder (strange.extensions.injector.impl): bindings by type and name, values, singletons, cross-context lookup, [Inject] filling.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using strange.extensions.injector.api;

namespace strange.extensions.injector.impl
{
	public class InjectionException : Exception
	{
		public InjectionException(string message) : base(message)
		{
		}
	}

	public class InjectionBinding : IInjectionBinding
	{
		InjectionBinder binder;
		internal readonly Type key;
		internal object name;
		Type concrete;
		object value;
		bool hasValue, valueInjected, singleton;

		internal InjectionBinding(InjectionBinder binder, Type key)
		{
			this.binder = binder;
			this.key = key;
			concrete = key;
		}

		public IInjectionBinding To<T>()
		{
			return To(typeof(T));
		}

		public IInjectionBinding To(object typeOrValue)
		{
			if (typeOrValue is Type type)
			{
				concrete = type;
				return this;
			}
			return ToValue(typeOrValue);
		}

		public IInjectionBinding ToValue(object value)
		{
			this.value = value;
			hasValue = true;
			valueInjected = false;
			return this;
		}

		public IInjectionBinding ToSingleton()
		{
			singleton = true;
			return this;
		}

		public IInjectionBinding ToName(object name)
		{
			this.name = name;
			return this;
		}

		public IInjectionBinding CrossContext()
		{
			var cross = binder.CrossContextBinder as InjectionBinder;
			if (cross == null)
			{
				throw new InjectionException("CrossContext() on " + key + ": the binder has no cross-context binder");
			}
			binder.Remove(this);
			binder = cross;
			cross.Add(this);
			return this;
		}

		// The value, singleton or a new instance; dependencies resolve through the requesting binder.
		internal object Get(InjectionBinder requester, object target)
		{
			if (hasValue)
			{
				if (!valueInjected && value != null)
				{
					valueInjected = true;
					requester.Inject(value);
				}
				return value;
			}
			if (!singleton)
			{
				return requester.Create(concrete, null, target);
			}
			if (!valueInjected)
			{
				value = requester.Construct(concrete, null, target);
				valueInjected = true;
				requester.Inject(value);
			}
			return value;
		}
	}

	public class InjectionBinder : ICrossContextInjectionBinder, IInjector
	{
		readonly List<InjectionBinding> bindings = new List<InjectionBinding>();
		static readonly Dictionary<Type, List<(Type type, object name, Action<object, object> set, string member)>> memberCache = new Dictionary<Type, List<(Type, object, Action<object, object>, string)>>();

		public IInjectionBinder CrossContextBinder { get; set; }

		public IInjector injector { get { return this; } }

		internal void Add(InjectionBinding binding)
		{
			bindings.Add(binding);
		}

		internal void Remove(InjectionBinding binding)
		{
			bindings.Remove(binding);
		}

		public IInjectionBinding Bind<T>()
		{
			return Bind(typeof(T));
		}

		public IInjectionBinding Bind(Type key)
		{
			var binding = new InjectionBinding(this, key);
			bindings.Add(binding);
			return binding;
		}

		public void Unbind<T>()
		{
			Unbind(typeof(T));
		}

		public void Unbind<T>(object name)
		{
			Unbind(typeof(T), name);
		}

		public void Unbind(Type key, object name = null)
		{
			bindings.RemoveAll(b => b.key == key && Equals(b.name, name));
		}

		public IInjectionBinding GetBinding<T>()
		{
			return GetBinding(typeof(T));
		}

		public IInjectionBinding GetBinding<T>(object name)
		{
			return GetBinding(typeof(T), name);
		}

		// The latest local binding for the key, else the cross-context one.
		public IInjectionBinding GetBinding(Type key, object name = null)
		{
			for (int i = bindings.Count - 1; i >= 0; i--)
			{
				if (bindings[i].key == key && Equals(bindings[i].name, name))
				{
					return bindings[i];
				}
			}
			return CrossContextBinder != null ? CrossContextBinder.GetBinding(key, name) : null;
		}

		public T GetInstance<T>()
		{
			return (T)GetInstance(typeof(T), null);
		}

		public T GetInstance<T>(object name)
		{
			return (T)GetInstance(typeof(T), name);
		}

		public object GetInstance(Type key)
		{
			return GetInstance(key, null);
		}

		public object GetInstance(Type key, object name)
		{
			return Resolve(key, name, null, null);
		}

		public object Inject(object target)
		{
			Inject(target, null);
			return target;
		}

		// Fills the [Inject] members of target; overrides (unnamed keys only) win over bindings.
		public void Inject(object target, IDictionary<Type, object> overrides)
		{
			foreach (var m in Members(target.GetType()))
			{
				m.set(target, Resolve(m.type, m.name, overrides, target.GetType().Name + "." + m.member));
			}
		}

		internal object Resolve(Type key, object name, IDictionary<Type, object> overrides, object target)
		{
			object value;
			if (name == null && overrides != null && overrides.TryGetValue(key, out value))
			{
				return value;
			}
			var binding = GetBinding(key, name) as InjectionBinding;
			if (binding == null)
			{
				throw new InjectionException("No binding for " + key.FullName + (name != null ? " named " + name : "") + (target != null ? " (injecting into " + target + ")" : ""));
			}
			return binding.Get(this, target);
		}

		// Builds an instance of type (constructor injection) and fills its [Inject] members.
		public object Create(Type type, IDictionary<Type, object> overrides, object target = null)
		{
			object obj = Construct(type, overrides, target);
			Inject(obj, overrides);
			return obj;
		}

		internal object Construct(Type type, IDictionary<Type, object> overrides, object target)
		{
			if (type.IsAbstract || type.IsInterface)
			{
				throw new InjectionException("Cannot instantiate " + type.FullName + ": bind it To() a concrete type or ToValue()" + (target != null ? " (injecting into " + target + ")" : ""));
			}
			var ctors = type.GetConstructors();
			var ctor = ctors.FirstOrDefault(c => c.GetParameters().Length == 0) ?? ctors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
			if (ctor == null)
			{
				return Activator.CreateInstance(type);
			}
			var args = ctor.GetParameters().Select(p => Resolve(p.ParameterType, null, overrides, type.Name + " constructor")).ToArray();
			return ctor.Invoke(args);
		}

		static List<(Type type, object name, Action<object, object> set, string member)> Members(Type type)
		{
			lock (memberCache)
			{
				List<(Type, object, Action<object, object>, string)> list;
				if (memberCache.TryGetValue(type, out list))
				{
					return list;
				}
				list = new List<(Type, object, Action<object, object>, string)>();
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (var f in t.GetFields(flags))
					{
						var a = f.GetCustomAttribute<Inject>();
						if (a != null)
						{
							list.Add((f.FieldType, a.name, f.SetValue, f.Name));
						}
					}
					foreach (var p in t.GetProperties(flags))
					{
						var a = p.GetCustomAttribute<Inject>();
						if (a == null)
						{
							continue;
						}
						var setter = p.GetSetMethod(true);
						var backing = setter == null ? t.GetField("<" + p.Name + ">k__BackingField", flags) : null;
						if (setter == null && backing == null)
						{
							throw new InjectionException("[Inject] property " + t.Name + "." + p.Name + " has no setter");
						}
						list.Add((p.PropertyType, a.name, setter != null ? (o, v) => setter.Invoke(o, new[] { v }) : backing.SetValue, p.Name));
					}
				}
				memberCache[type] = list;
				return list;
			}
		}
	}
}
