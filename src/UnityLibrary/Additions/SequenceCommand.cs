/*
 * Runs one command from a list per Execute call, stepping forward and wrapping round. The index
 * starts at -1, so with three entries successive calls run 0, 1, 2, 0. The order resets on enable
 * only when resetOnEnable is set. Null entries still use up a step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Additions
{
	public class SequenceCommand : MonoCommand
	{
		[SerializeField]
		private bool resetOnEnable = false;

		[SerializeField]
		private List<MonoCommand> sequence = new List<MonoCommand>();

		private int i = -1;

		private void Awake()
		{
			this.Check("sequence", sequence != null &&
				sequence.Any());
		}

		private void OnEnable()
		{
			if (resetOnEnable)
			{
				i = -1;
			}
		}

		public override void Execute()
		{
			if (sequence == null || !sequence.Any())
				return;
			
			MonoCommand command = null;
			if (i >= 0 && i < sequence.Count - 1)
			{
				command = sequence.ElementAt(++i);
			}
			else
			{
				// Start from beginning
				i = 0;
				command = sequence.FirstOrDefault();
			}

			if (command != null)
			{
				command.Execute();
			}
		}
	}
}
