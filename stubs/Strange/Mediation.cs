// Stand-in for StrangeIoC's mediation (strange.extensions.mediation.impl): views that register with their context, mediators added to the view's GameObject.
using System;
using System.Collections.Generic;
using strange.extensions.context.impl;
using UnityEngine;

namespace strange.extensions.mediation.impl
{
	public class View : MonoBehaviour
	{
		// A view's registration is its own: an instantiated copy registers anew.
		[field: NonSerialized]
		public bool registeredWithContext { get; set; }
		[NonSerialized]
		internal Context context;
		[NonSerialized]
		internal List<Mediator> mediators;

		protected virtual void Awake()
		{
			if (!registeredWithContext)
			{
				Context.Register(this, false);
			}
		}

		protected virtual void Start()
		{
			if (!registeredWithContext)
			{
				Context.Register(this, true);
			}
		}

		protected virtual void OnDestroy()
		{
			context?.RemoveView(this);
		}
	}

	public class Mediator : MonoBehaviour
	{
		public virtual void OnRegister()
		{
		}

		public virtual void OnRemove()
		{
		}
	}

	public class MediationBinding
	{
		internal readonly List<Type> mediators = new List<Type>();

		public MediationBinding To<T>() where T : Mediator { return To(typeof(T)); }
		public MediationBinding To(Type mediatorType) { mediators.Add(mediatorType); return this; }
	}

	public class MediationBinder
	{
		readonly Dictionary<Type, MediationBinding> bindings = new Dictionary<Type, MediationBinding>();

		public MediationBinding Bind<T>() { return Bind(typeof(T)); }

		public MediationBinding Bind(Type viewType)
		{
			MediationBinding binding;
			if (!bindings.TryGetValue(viewType, out binding))
			{
				bindings[viewType] = binding = new MediationBinding();
			}
			return binding;
		}

		public void Unbind<T>() { bindings.Remove(typeof(T)); }

		// Mediator types for a view: its own type's binding, else the bindings of the base types and interfaces it has.
		internal List<KeyValuePair<Type, Type>> MediatorsFor(Type viewType)
		{
			var result = new List<KeyValuePair<Type, Type>>();
			bool exact = bindings.ContainsKey(viewType);
			foreach (var pair in bindings)
			{
				if (exact ? pair.Key == viewType : pair.Key.IsAssignableFrom(viewType))
				{
					pair.Value.mediators.ForEach(m => result.Add(new KeyValuePair<Type, Type>(pair.Key, m)));
				}
			}
			return result;
		}
	}
}
