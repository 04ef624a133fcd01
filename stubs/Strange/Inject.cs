// Stand-in for StrangeIoC's [Inject] attribute (global namespace): marks a field or property to fill from the injection binder.
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
public class Inject : Attribute
{
	public Inject()
	{
	}

	public Inject(object name)
	{
		this.name = name;
	}

	public object name { get; private set; }
}
