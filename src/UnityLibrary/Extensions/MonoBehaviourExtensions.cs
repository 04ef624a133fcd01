using System;
using System.Linq.Expressions;
using UnityEngine;

namespace UnityLibrary.Extensions
{
	/// <summary>
	/// Checks of a component's setup: Check returns ok and, when it is false, logs with the given
	/// log type which member of which component on which object failed.
	/// </summary>
	public static class MonoBehaviourExtensions
	{
		public static bool Check(this MonoBehaviour behaviour, string name, bool ok, LogType logType = LogType.Error)
		{
			if (!ok)
			{
				var message = behaviour != null ?
					string.Format("{0} on '{1}' failed check of '{2}'", behaviour.GetType().Name, behaviour.name, name) :
					string.Format("Destroyed component failed check of '{0}'", name);
				Log(logType, message);
			}
			return ok;
		}

		/// <summary>
		/// The expression is a bool condition or a member whose value must be set (a destroyed
		/// engine object counts as unset); the member it reads names the check.
		/// </summary>
		public static bool Check<T>(this MonoBehaviour behaviour, Expression<Func<T>> expression, LogType logType = LogType.Error)
		{
			var value = expression.Compile()();
			var ok = value is bool ? (bool)(object)value : value is UnityEngine.Object ? (UnityEngine.Object)(object)value != null : value != null;
			var body = expression.Body is BinaryExpression ? ((BinaryExpression)expression.Body).Left : expression.Body;
			return behaviour.Check(body is MemberExpression ? ((MemberExpression)body).Member.Name : expression.Body.ToString(), ok, logType);
		}

		public static void LogWarning(this MonoBehaviour behaviour, string message)
		{
			Debug.LogWarning(message, behaviour);
		}

		private static void Log(LogType logType, string message)
		{
			switch (logType)
			{
				case LogType.Error:
				case LogType.Exception:
					Debug.LogError(message);
					break;
				case LogType.Assert:
					Debug.Assert(false, message);
					break;
				case LogType.Warning:
					Debug.LogWarning(message);
					break;
				default:
					Debug.Log(message);
					break;
			}
		}
	}
}
