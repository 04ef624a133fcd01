using UnityEngine;

namespace UnityLibrary.Helper
{
	public class SleepingModeController : MonoBehaviour
	{
		void Awake()
		{
#if UNITY_IOS || UNITY_ANDROID
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
#endif
		}

		private void OnDestroy()
		{
#if UNITY_IOS || UNITY_ANDROID
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
#endif
		}
	}
}
