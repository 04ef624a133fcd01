// Stand-in for UnityEngine's AsyncOperation (engine API, headless): a yield instruction done when its work is.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed;

		internal void Finish()
		{
			isDone = true;
			progress = 1f;
			completed?.Invoke(this);
		}
	}
}
