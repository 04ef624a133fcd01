// Stand-in for StrangeIoC's contexts (strange.extensions.context.api/.impl): start-up order, first context, cross-context binder, context views.
using System;
using System.Collections.Generic;
using strange.extensions.command.api;
using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.injector.api;
using strange.extensions.injector.impl;
using strange.extensions.mediation.impl;
using UnityEngine;

namespace strange.extensions.context.api
{
	[Flags]
	public enum ContextStartupFlags
	{
		AUTOMATIC = 0,
		MANUAL_MAPPING = 1,
		MANUAL_LAUNCH = 2,
	}

	public enum ContextKeys
	{
		CONTEXT_VIEW,
	}
}

namespace strange.extensions.context.impl
{
	public class ContextView : MonoBehaviour
	{
		public Context context { get; set; }
		// Views that woke up before this view's context existed.
		internal readonly List<View> pending = new List<View>();

		protected virtual void OnDestroy()
		{
			context?.OnRemove();
		}
	}

	public class Context
	{
		public static Context firstContext;
		protected ContextStartupFlags autoStartup;
		object view;

		public Context(object view) : this(view, ContextStartupFlags.AUTOMATIC)
		{
		}

		public Context(object view, bool autoStartup) : this(view, autoStartup ? ContextStartupFlags.AUTOMATIC : ContextStartupFlags.MANUAL_MAPPING)
		{
		}

		public Context(object view, ContextStartupFlags flags)
		{
			autoStartup = flags;
			if (firstContext == null || firstContext.GetContextView() as UnityEngine.Object == null)
			{
				firstContext = this;
			}
			else
			{
				firstContext.AddContext(this);
			}
			SetContextView(view);
			if ((flags & ContextStartupFlags.MANUAL_MAPPING) == 0)
			{
				Start();
			}
		}

		// For the engine's reset between runs: forgets the first context (and with it the shared cross-context binder).
		public static void ResetAll()
		{
			firstContext = null;
		}

		public virtual Context SetContextView(object view)
		{
			var component = view as Component;
			this.view = component != null ? component.gameObject : view;
			var contextView = component as ContextView ?? (this.view as GameObject)?.GetComponent<ContextView>();
			if (contextView != null)
			{
				contextView.context = this;
				contextView.pending.ForEach(AddView);
				contextView.pending.Clear();
			}
			return this;
		}

		public virtual object GetContextView()
		{
			return view;
		}

		public virtual Context Start()
		{
			addCoreComponents();
			instantiateCoreComponents();
			mapBindings();
			postBindings();
			if ((autoStartup & ContextStartupFlags.MANUAL_LAUNCH) == 0)
			{
				Launch();
			}
			return this;
		}

		/// <summary>
		/// Empty here and not overridden by MVCSContext. StrangeIoC's MVCSContext launches by
		/// dispatching ContextEvent.START on the context's dispatcher, which this stub does not
		/// have.
		/// </summary>
		public virtual void Launch()
		{
		}

		protected virtual void addCoreComponents()
		{
		}

		protected virtual void instantiateCoreComponents()
		{
		}

		protected virtual void mapBindings()
		{
		}

		protected virtual void postBindings()
		{
		}

		public virtual Context AddContext(Context context)
		{
			return this;
		}

		public virtual Context RemoveContext(Context context)
		{
			return this;
		}

		public virtual void OnRemove()
		{
			if (firstContext == this)
			{
				firstContext = null;
			}
			else
			{
				firstContext?.RemoveContext(this);
			}
		}

		public virtual void AddView(View view)
		{
		}

		public virtual void RemoveView(View view)
		{
		}

		// A view joins the context of the nearest ContextView among its parents (not its own object's); at Start, else the first context.
		internal static void Register(View view, bool finalTry)
		{
			for (var t = view.transform.parent; t != null; t = t.parent)
			{
				var contextView = t.GetComponent<ContextView>();
				if (contextView == null)
				{
					continue;
				}
				if (contextView.context != null)
				{
					contextView.context.AddView(view);
					return;
				}
				if (!finalTry)
				{
					// Parks the view so that SetContextView adds it once a context takes this
					// view. StrangeIoC keeps no such list and only tries again from the view's
					// Start.
					contextView.pending.Add(view);
					return;
				}
				contextView.pending.Remove(view);
				break;
			}
			if (!finalTry)
			{
				return;
			}
			if (firstContext == null)
			{
				// StrangeIoC throws a MediationException here rather than an
				// InvalidOperationException.
				throw new InvalidOperationException("View " + view.GetType().Name + " on '" + view.name + "' found no context to register with");
			}
			firstContext.AddView(view);
		}
	}

	public class CrossContext : Context
	{
		public ICrossContextInjectionBinder injectionBinder { get; set; } = new InjectionBinder();

		public CrossContext(object view) : base(view)
		{
		}

		public CrossContext(object view, bool autoStartup) : base(view, autoStartup)
		{
		}

		public CrossContext(object view, ContextStartupFlags flags) : base(view, flags)
		{
		}

		// The first context owns the cross-context binder.
		IInjectionBinder CrossBinder()
		{
			return injectionBinder.CrossContextBinder ?? (injectionBinder.CrossContextBinder = new InjectionBinder());
		}

		/// <summary>
		/// Sets up only the cross-context binder. StrangeIoC's CrossContext also binds a
		/// cross-context event dispatcher, which this stub leaves out.
		/// </summary>
		protected override void addCoreComponents()
		{
			base.addCoreComponents();
			CrossBinder();
		}

		// A later context shares the first context's cross-context binder.
		public override Context AddContext(Context context)
		{
			var cross = context as CrossContext;
			if (cross != null)
			{
				cross.injectionBinder.CrossContextBinder = CrossBinder();
			}
			return base.AddContext(context);
		}
	}

	public class MVCSContext : CrossContext
	{
		readonly List<View> viewCache = new List<View>();
		bool started;

		public MVCSContext(object view) : base(view)
		{
		}

		public MVCSContext(object view, bool autoStartup) : base(view, autoStartup)
		{
		}

		public MVCSContext(object view, ContextStartupFlags flags) : base(view, flags)
		{
		}

		public ICommandBinder commandBinder { get; set; }

		public MediationBinder mediationBinder { get; set; } = new MediationBinder();

		public GameObject contextView
		{
			get { return GetContextView() as GameObject; }
		}

		protected override void addCoreComponents()
		{
			base.addCoreComponents();
			injectionBinder.Bind<IInjectionBinder>().ToValue(injectionBinder);
			injectionBinder.Bind<GameObject>().ToValue(contextView).ToName(ContextKeys.CONTEXT_VIEW);
			// Binds the plain CommandBinder. StrangeIoC's MVCSContext binds an EventCommandBinder
			// that runs commands from context events, along with bindings for dispatchers,
			// mediation and sequencing that this stub does not make.
			injectionBinder.Bind<ICommandBinder>().To<CommandBinder>().ToSingleton();
		}

		protected override void instantiateCoreComponents()
		{
			base.instantiateCoreComponents();
			commandBinder = injectionBinder.GetInstance<ICommandBinder>();
		}

		// Views that registered before the bindings were mapped are mediated now.
		protected override void postBindings()
		{
			base.postBindings();
			started = true;
			var cached = viewCache.ToArray();
			viewCache.Clear();
			foreach (var view in cached)
			{
				if (view != null)
				{
					Mediate(view);
				}
			}
		}

		public override void AddView(View view)
		{
			if (view.registeredWithContext)
			{
				return;
			}
			view.registeredWithContext = true;
			view.context = this;
			if (started)
			{
				Mediate(view);
			}
			else
			{
				viewCache.Add(view);
			}
		}

		// Injects the view, registers the views in it not yet registered (as StrangeIoC does with a view's children and the views
		// beside it, the last first), then adds, injects and registers each mediator bound to its type.
		void Mediate(View view)
		{
			var binder = (InjectionBinder)injectionBinder;
			binder.Inject(view);
			var children = view.GetComponentsInChildren<View>(true);
			for (int i = children.Length - 1; i >= 0; i--)
			{
				if (!children[i].registeredWithContext)
				{
					children[i].registeredWithContext = true;
					children[i].context = this;
					Mediate(children[i]);
				}
			}
			foreach (var pair in mediationBinder.MediatorsFor(view.GetType()))
			{
				var asView = new Dictionary<Type, object> { [pair.Key] = view };
				for (var t = view.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				{
					asView[t] = view;
				}
				foreach (var i in view.GetType().GetInterfaces())
				{
					asView[i] = view;
				}
				var mediator = (Mediator)view.gameObject.AddComponent(pair.Value);
				binder.Inject(mediator, asView);
				(view.mediators ?? (view.mediators = new List<Mediator>())).Add(mediator);
				mediator.OnRegister();
			}
		}

		public override void RemoveView(View view)
		{
			viewCache.Remove(view);
			var mediators = view.mediators;
			view.mediators = null;
			view.context = null;
			if (mediators == null)
			{
				return;
			}
			foreach (var mediator in mediators)
			{
				mediator.OnRemove();
				UnityEngine.Object.Destroy(mediator);
			}
		}
	}
}
