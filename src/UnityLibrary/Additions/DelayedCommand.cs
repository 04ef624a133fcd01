/*
 * Runs another command after a delay in seconds. Each Execute first stops this component's
 * coroutines, so calling it again restarts the wait and only the last call fires. With no positive
 * delay, the command runs before Execute returns, since the coroutine never yields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Additions
{
	public class DelayedCommand : MonoCommand
	{
		[SerializeField]
		private MonoCommand command;

		[SerializeField]
		private float delay;

		private void Awake()
		{
			this.Check("command", command != null);
		}

		public override void Execute()
		{
            StopAllCoroutines();

            if (command == null)
				return;

			StartCoroutine(DelayedExecute(delay));
		}

		private IEnumerator DelayedExecute(float delay)
		{
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}

			if (command != null)
			{
				command.Execute();
			}
		}
	}
}
