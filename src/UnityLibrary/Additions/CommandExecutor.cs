using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Additions
{
	/// <summary>
	/// Use this script to execute a command upon OnEnable.
	/// </summary>
	public class CommandExecutor : MonoBehaviour
	{
		[SerializeField]
		private MonoCommand command;

		[SerializeField]
		private bool executeOnEnable = true;

		private void Awake()
		{
			this.Check("command", command != null);
		}

		/// <summary>
		/// Executes each time the object is enabled, not only once.
		/// </summary>
		private void OnEnable()
		{
			if (executeOnEnable)
			{
				Execute();
			}
		}

		private void Execute()
		{
			if (command == null)
				return;

			command.Execute();
		}
	}
}
