/*
 * Command that shows a short toast with the injected message once NotificationManagerBase is
 * initialised. Success and failure are logged.
 */
using UnityEngine;
using strange.extensions.command.impl;

namespace BelnoRix
{
	public class ShowToastCommand : Command
	{
		public ShowToastCommand()
		{
		}

		[Inject]
		public string Message { get; set; }

		public override void Execute()
		{
			if (NotificationManagerBase.IsNotificationsInitialized)
			{
				if (NotificationManagerBase.ShowToast(Message))
				{
					Debug.LogFormat("ShowToastCommand: message='{0}'", Message);
				}
				else
				{
					Debug.LogWarningFormat("NotifyNativeCommand: failed to show '{0}' toast due to NotificationManager error", Message);
				}
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				Debug.LogWarningFormat("NotifyNativeCommand: failed to show '{0}' toast due to NotificationManager is not initialised", Message);
			}
		}
	}
}
