/*
 * Command that shows a native notification, taking the injected pair's Key as the title and Value
 * as the message. It logs success, or logs a warning when NotificationManagerBase.ShowNotify
 * returns false.
 */
using System.Collections.Generic;
using UnityEngine;
using strange.extensions.command.impl;

namespace BelnoRix
{
	public class NotifyNativeCommand : Command
	{
		public NotifyNativeCommand()
		{
		}

		[Inject]
		public KeyValuePair<string, string> Content { get; set; }

		public override void Execute()
		{
			if (NotificationManagerBase.ShowNotify(Content.Key, Content.Value))
			{
				Debug.LogFormat("NotifyNativeCommand: title='{0}', message='{1}", Content.Key, Content.Value);
			}
			else
			{
				Debug.LogWarningFormat("NotifyNativeCommand: failed to show native notify with title='{0}', message='{1}' due to NotificationManager error", Content.Key, Content.Value);
			}
		}
	}
}
