// Stand-in for UnityEngine's UnityException (engine API, headless): what the engine throws, e.g. off the main thread.
using System;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
