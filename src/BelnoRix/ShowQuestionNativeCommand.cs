/*
 * Command that asks a native question: the injected pair gives the title (Key) and message
 * (Value), and up to three button labels come from ButtonNames. OnAnswer is passed through to
 * NotificationManagerBase.ShowQuestion; if that returns false, a warning is logged and OnFail is
 * invoked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using strange.extensions.command.impl;
using strange.extensions.signal.impl;
using UnityEngine;
using UnityLibrary.Additions;

namespace BelnoRix
{
	public class ShowQuestionNativeCommand : Command
	{
		public ShowQuestionNativeCommand()
		{
		}

		[Inject]
		public KeyValuePair<string, string> Content { get; set; }

		[Inject]
		public IEnumerable<string> ButtonNames { get; set; }

		[Inject]
		public Action<int> OnAnswer { get; set; }

		[Inject]
		public Action OnFail { get; set; }

		public override void Execute()
		{
			// Button labels by position: ["Yes","No"] gives "Yes", "No" and an empty third label;
			// a null or empty sequence gives "OK" and two empty labels; names past the third are
			// ignored. Count and ElementAt enumerate the sequence again on each call.
			if (NotificationManagerBase.ShowQuestion(Content.Key, Content.Value,
				OnAnswer,
				(ButtonNames != null && ButtonNames.Count() > 0 ? ButtonNames.ElementAt(0) : "OK"),
				(ButtonNames != null && ButtonNames.Count() > 1 ? ButtonNames.ElementAt(1) : string.Empty),
				(ButtonNames != null && ButtonNames.Count() > 2 ? ButtonNames.ElementAt(2) : string.Empty)))
			{
				Debug.LogFormat("ShowQuestionNativeCommand: title='{0}', message='{1}", Content.Key, Content.Value);
			}
			else
			{
				Debug.LogWarningFormat("ShowQuestionNativeCommand: failed to show native question with title='{0}', message='{1}' due to NotificationManager error", Content.Key, Content.Value);
				// OnFail is reached only on this failure path; on success, reporting the outcome
				// is left to OnAnswer.
				OnFail.SendEvent();
			}
		}
	}
}
