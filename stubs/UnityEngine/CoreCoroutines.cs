// Stand-in for UnityEngine's coroutine scheduler (engine internals, headless): runs yielded IEnumerators on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal enum Phase
	{
		Fixed,
		Update,
		EndOfFrame
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> all = new List<Coroutine>();
		internal static Phase current = Phase.Update;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			var co = new Coroutine { owner = owner, root = routine, method = method };
			co.stack.Push(routine);
			all.Add(co);
			Advance(co);
			return co;
		}

		internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (var co in all.ToArray())
				if (co.owner == (object)owner && !co.done && match(co))
					co.done = true;
			all.RemoveAll(c => c.done);
		}

		internal static void Clear()
		{
			foreach (var co in all)
				co.done = true;
			all.Clear();
		}

		// Runs the coroutine until it yields a wait or finishes.
		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					co.done = true;
					Debug.LogException(e);
					break;
				}
				if (co.done)
					break;
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0)
						co.done = true;
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.wait = y;
				co.waitFrame = EngineLoop.Frame;
				if (y is WaitForSeconds s)
					co.until = Time.time + s.seconds;
				else if (y is WaitForEndOfFrame && current != Phase.EndOfFrame)
					co.waitFrame = EngineLoop.Frame - 1;
				return;
			}
			all.Remove(co);
			foreach (var waiter in all.ToArray())
				if (waiter.wait == co && !waiter.done && Coroutines.current == Phase.Update)
					Advance(waiter);
		}

		static bool Ready(Coroutine co, Phase phase)
		{
			int frame = EngineLoop.Frame;
			switch (co.wait)
			{
				case WaitForEndOfFrame _:
					return phase == Phase.EndOfFrame && frame > co.waitFrame;
				case WaitForFixedUpdate _:
					return phase == Phase.Fixed && frame > co.waitFrame;
				case WaitForSeconds _:
					return phase == Phase.Update && frame > co.waitFrame && Time.time >= co.until - 1e-4f;
				case Coroutine other:
					return phase == Phase.Update && other.done;
				case AsyncOperation op:
					return phase == Phase.Update && op.isDone;
				default:
					return phase == Phase.Update && frame > co.waitFrame;
			}
		}

		internal static void Run(Phase phase)
		{
			current = phase;
			foreach (var co in all.ToArray())
			{
				if (co.done)
					continue;
				if (co.owner == null || !co.owner.gameObject.activeInHierarchy)
				{
					co.done = true;
					all.Remove(co);
					continue;
				}
				if (Ready(co, phase))
					Advance(co);
			}
			current = Phase.Update;
		}
	}
}
