// Stand-in for NGUI's EventDelegate (callback lists of widgets and tweens, headless).
using System.Collections.Generic;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;
	public bool oneShot;
	// A scene's delegate: a method of a component by name, so a copy of the object calls its own component.
	[UnityEngine.SerializeField] UnityEngine.MonoBehaviour mTarget;
	[UnityEngine.SerializeField] string mMethodName;

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public EventDelegate(UnityEngine.MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public bool Execute()
	{
		if (mCallback == null && mTarget != null)
		{
			// Only a method taking no arguments is looked up, by reflection on each call; NGUI's
			// EventDelegate can also pass stored parameters to a method that takes them.
			mTarget.GetType().GetMethod(mMethodName, System.Type.EmptyTypes).Invoke(mTarget, null);
			return true;
		}
		if (mCallback == null)
		{
			return false;
		}
		mCallback();
		return true;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		foreach (EventDelegate del in list.ToArray())
		{
			if (del != null)
			{
				del.Execute();
				if (del.oneShot)
				{
					list.Remove(del);
				}
			}
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
	{
		EventDelegate del = list.Find(d => d != null && d.mCallback == callback);
		if (del == null)
		{
			del = new EventDelegate(callback) { oneShot = oneShot };
			list.Add(del);
		}
		return del;
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		return Add(list, callback);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		return list != null && list.RemoveAll(d => d != null && d.mCallback == callback) > 0;
	}
}
