/*
 * Runs a list of inspector-assigned commands one after another in list order, skipping null
 * entries; Awake only warns when the list is empty or holds nulls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Additions
{
	public class CompositeCommand : MonoCommand
	{
		[SerializeField]
		private List<MonoCommand> commands = new List<MonoCommand>();

		private void Awake()
		{
			this.Check("commands", commands != null &&
				commands.Any() &&
				commands.All(o => o != null));
		}

		public override void Execute()
		{
			if (commands == null)
				return;

			foreach (var command in commands)
			{
				if (command != null)
				{
					command.Execute();
				}
			}
		}
	}
}
