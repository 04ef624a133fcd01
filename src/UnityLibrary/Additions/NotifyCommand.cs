/*
 * Passes its public list of EventDelegate entries to EventDelegate.Execute when executed; Awake
 * warns if the list is empty or holds nulls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Additions
{
	public class NotifyCommand : MonoCommand
	{
		public List<EventDelegate> onExecute = new List<EventDelegate>();

		private void Awake()
		{
			this.Check("onExecute", onExecute != null &&
				onExecute.Any() &&
				onExecute.All(o => o != null));
		}

		public override void Execute()
		{
			if (onExecute == null)
				return;

			EventDelegate.Execute(onExecute);
		}
	}
}
