// Stand-in for StrangeIoC's signals (strange.extensions.signal.impl): typed listeners, one-shot listeners, Dispatch with 0-4 arguments.
using System;
using System.Collections.Generic;

namespace strange.extensions.signal.impl
{
	public class BaseSignal
	{
		// Called after the typed listeners with the dispatched arguments (the command binder listens here).
		internal event Action<object[]> BaseListener;

		protected static void Add<TDelegate>(ref TDelegate listeners, TDelegate callback) where TDelegate : Delegate
		{
			if (listeners == null || Array.IndexOf(listeners.GetInvocationList(), callback) < 0)
			{
				listeners = (TDelegate)Delegate.Combine(listeners, callback);
			}
		}

		protected void DispatchBase(object[] args)
		{
			BaseListener?.Invoke(args);
		}

		// The signal's argument types, from its Signal<...> base.
		public List<Type> GetTypes()
		{
			var t = GetType();
			while (t != null && !(t.IsGenericType && t.Namespace == typeof(BaseSignal).Namespace))
			{
				t = t.BaseType;
			}
			return t != null ? new List<Type>(t.GetGenericArguments()) : new List<Type>();
		}
	}

	public class Signal : BaseSignal
	{
		Action listener, once;

		public void AddListener(Action callback) { Add(ref listener, callback); }
		public void AddOnce(Action callback) { Add(ref once, callback); }
		public void RemoveListener(Action callback) { listener -= callback; once -= callback; }
		public void RemoveAllListeners() { listener = null; once = null; }

		public void Dispatch()
		{
			var o = once;
			once = null;
			listener?.Invoke();
			o?.Invoke();
			DispatchBase(new object[0]);
		}
	}

	public class Signal<T> : BaseSignal
	{
		Action<T> listener, once;

		public void AddListener(Action<T> callback) { Add(ref listener, callback); }
		public void AddOnce(Action<T> callback) { Add(ref once, callback); }
		public void RemoveListener(Action<T> callback) { listener -= callback; once -= callback; }
		public void RemoveAllListeners() { listener = null; once = null; }

		public void Dispatch(T type1)
		{
			var o = once;
			once = null;
			listener?.Invoke(type1);
			o?.Invoke(type1);
			DispatchBase(new object[] { type1 });
		}
	}

	public class Signal<T, U> : BaseSignal
	{
		Action<T, U> listener, once;

		public void AddListener(Action<T, U> callback) { Add(ref listener, callback); }
		public void AddOnce(Action<T, U> callback) { Add(ref once, callback); }
		public void RemoveListener(Action<T, U> callback) { listener -= callback; once -= callback; }
		public void RemoveAllListeners() { listener = null; once = null; }

		public void Dispatch(T type1, U type2)
		{
			var o = once;
			once = null;
			listener?.Invoke(type1, type2);
			o?.Invoke(type1, type2);
			DispatchBase(new object[] { type1, type2 });
		}
	}

	public class Signal<T, U, V> : BaseSignal
	{
		Action<T, U, V> listener, once;

		public void AddListener(Action<T, U, V> callback) { Add(ref listener, callback); }
		public void AddOnce(Action<T, U, V> callback) { Add(ref once, callback); }
		public void RemoveListener(Action<T, U, V> callback) { listener -= callback; once -= callback; }
		public void RemoveAllListeners() { listener = null; once = null; }

		public void Dispatch(T type1, U type2, V type3)
		{
			var o = once;
			once = null;
			listener?.Invoke(type1, type2, type3);
			o?.Invoke(type1, type2, type3);
			DispatchBase(new object[] { type1, type2, type3 });
		}
	}

	public class Signal<T, U, V, W> : BaseSignal
	{
		Action<T, U, V, W> listener, once;

		public void AddListener(Action<T, U, V, W> callback) { Add(ref listener, callback); }
		public void AddOnce(Action<T, U, V, W> callback) { Add(ref once, callback); }
		public void RemoveListener(Action<T, U, V, W> callback) { listener -= callback; once -= callback; }
		public void RemoveAllListeners() { listener = null; once = null; }

		public void Dispatch(T type1, U type2, V type3, W type4)
		{
			var o = once;
			once = null;
			listener?.Invoke(type1, type2, type3, type4);
			o?.Invoke(type1, type2, type3, type4);
			DispatchBase(new object[] { type1, type2, type3, type4 });
		}
	}
}
