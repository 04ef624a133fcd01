/*
 * Abstract component base that lets commands be referenced and chained as inspector fields.
 */
using UnityEngine;

namespace UnityLibrary.Additions
{
	public abstract class MonoCommand : MonoBehaviour, ICommand
	{
		public abstract void Execute();
	}
}
