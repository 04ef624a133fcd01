// Stand-in for StrangeIoC's injector and framework interfaces (strange.extensions.injector.api, strange.framework.api).
using System;

namespace strange.framework.api
{
	public interface IInstanceProvider
	{
		T GetInstance<T>();
		object GetInstance(Type key);
	}
}

namespace strange.extensions.injector.api
{
	using strange.framework.api;

	public interface IInjector
	{
		object Inject(object target);
	}

	public interface IInjectionBinding
	{
		IInjectionBinding To<T>();
		IInjectionBinding To(object typeOrValue);
		IInjectionBinding ToValue(object value);
		IInjectionBinding ToSingleton();
		IInjectionBinding ToName(object name);
		IInjectionBinding CrossContext();
	}

	public interface IInjectionBinder : IInstanceProvider
	{
		IInjector injector { get; }
		IInjectionBinding Bind<T>();
		IInjectionBinding Bind(Type key);
		void Unbind<T>();
		void Unbind<T>(object name);
		void Unbind(Type key, object name = null);
		IInjectionBinding GetBinding<T>();
		IInjectionBinding GetBinding<T>(object name);
		IInjectionBinding GetBinding(Type key, object name = null);
		T GetInstance<T>(object name);
		object GetInstance(Type key, object name);
	}

	public interface ICrossContextInjectionBinder : IInjectionBinder
	{
		IInjectionBinder CrossContextBinder { get; set; }
	}
}
