// Stand-in for StrangeIoC's commands (strange.extensions.command.api/.impl): command bindings, Retain/Release/Fail, and the signal-driven command binder.
using System;
using System.Collections.Generic;
using strange.extensions.injector.api;
using strange.extensions.injector.impl;
using strange.extensions.signal.impl;

namespace strange.extensions.command.api
{
	public interface ICommandBinding
	{
		ICommandBinding To<T>();
		ICommandBinding To(object commandType);
		ICommandBinding Once();
		ICommandBinding InSequence();
	}

	public interface ICommandBinder
	{
		ICommandBinding Bind<T>();
		ICommandBinding Bind(object key);
		void Unbind<T>();
		void Unbind(object key);
		void ReactTo(object trigger, object data = null);
	}
}

namespace strange.extensions.command.impl
{
	using strange.extensions.command.api;

	public class Command
	{
		internal CommandBinder.Run run;
		internal bool retained, waiting;

		/// <summary>
		/// With no override this does nothing. StrangeIoC's Command throws a CommandException from
		/// its base Execute, so there a command class must override it.
		/// </summary>
		public virtual void Execute()
		{
		}

		// Keeps the command (and a sequence) alive until Release() or Fail().
		public void Retain()
		{
			retained = true;
		}

		public void Release()
		{
			retained = false;
			run?.binder.Released(this, false);
		}

		public void Fail()
		{
			retained = false;
			run?.binder.Released(this, true);
		}
	}

	public class CommandBinding : ICommandBinding
	{
		internal readonly List<Type> commands = new List<Type>();
		internal bool once, sequence;

		public ICommandBinding To<T>() { return To(typeof(T)); }
		public ICommandBinding To(object commandType) { commands.Add((Type)commandType); return this; }
		public ICommandBinding Once() { once = true; return this; }
		public ICommandBinding InSequence() { sequence = true; return this; }
	}

	public class CommandBinder : ICommandBinder
	{
		internal class Run
		{
			public CommandBinder binder;
			public List<Type> commands;
			public IDictionary<Type, object> args;
			public bool sequence, failed;
			public int next;
		}

		readonly Dictionary<object, CommandBinding> bindings = new Dictionary<object, CommandBinding>();
		readonly HashSet<Command> retainedCommands = new HashSet<Command>();

		[Inject]
		public IInjectionBinder injectionBinder { get; set; }

		public virtual ICommandBinding Bind<T>()
		{
			return Bind(typeof(T));
		}

		public virtual ICommandBinding Bind(object key)
		{
			CommandBinding binding;
			if (!bindings.TryGetValue(key, out binding))
			{
				bindings[key] = binding = new CommandBinding();
			}
			return binding;
		}

		public virtual void Unbind<T>()
		{
			Unbind(typeof(T));
		}

		public virtual void Unbind(object key)
		{
			bindings.Remove(key);
		}

		public virtual void ReactTo(object trigger, object data = null)
		{
			var args = new Dictionary<Type, object>();
			if (data != null)
			{
				args[data.GetType()] = data;
			}
			Trigger(trigger, args);
		}

		// Runs the commands bound to key, each injected with args (by type) and the binder's bindings.
		protected void Trigger(object key, IDictionary<Type, object> args)
		{
			CommandBinding binding;
			if (!bindings.TryGetValue(key, out binding))
			{
				return;
			}
			if (binding.once)
			{
				bindings.Remove(key);
			}
			Next(new Run { binder = this, commands = new List<Type>(binding.commands), args = args, sequence = binding.sequence });
		}

		void Next(Run run)
		{
			while (!run.failed && run.next < run.commands.Count)
			{
				var command = (Command)((InjectionBinder)injectionBinder).Create(run.commands[run.next++], run.args);
				command.run = run;
				command.Execute();
				if (command.retained)
				{
					retainedCommands.Add(command);
					if (run.sequence)
					{
						command.waiting = true;
						return;
					}
				}
			}
		}

		internal void Released(Command command, bool failed)
		{
			retainedCommands.Remove(command);
			var run = command.run;
			run.failed |= failed;
			if (command.waiting)
			{
				command.waiting = false;
				Next(run);
			}
		}
	}

	public class SignalCommandBinder : CommandBinder
	{
		readonly HashSet<BaseSignal> listened = new HashSet<BaseSignal>();

		// A signal type key: the signal becomes a cross-context singleton (unless bound already) and its Dispatch runs the commands.
		public override ICommandBinding Bind(object key)
		{
			var type = key as Type;
			if (type == null || !typeof(BaseSignal).IsAssignableFrom(type))
			{
				return base.Bind(key);
			}
			if (injectionBinder.GetBinding(type) == null)
			{
				// Adds CrossContext, so every context sharing the first context's cross-context
				// binder resolves the same signal. StrangeIoC's SignalCommandBinder binds an
				// unbound signal only as a singleton of its own context.
				injectionBinder.Bind(type).ToSingleton().CrossContext();
			}
			var signal = (BaseSignal)injectionBinder.GetInstance(type);
			if (listened.Add(signal))
			{
				signal.BaseListener += data => OnDispatch(signal, data);
			}
			return base.Bind(signal);
		}

		public override void Unbind(object key)
		{
			var type = key as Type;
			base.Unbind(type != null && typeof(BaseSignal).IsAssignableFrom(type) ? injectionBinder.GetInstance(type) : key);
		}

		void OnDispatch(BaseSignal signal, object[] data)
		{
			var types = signal.GetTypes();
			var args = new Dictionary<Type, object>();
			for (int i = 0; i < types.Count; i++)
			{
				if (args.ContainsKey(types[i]))
				{
					throw new InjectionException(signal.GetType().Name + " has more than one argument of type " + types[i].Name + "; a command cannot tell them apart");
				}
				args[types[i]] = data[i];
			}
			Trigger(signal, args);
		}
	}
}
