/*
 * Calls InverseActiveSelf on each GameObject in an inspector list, in order; Awake warns when the
 * list is empty or contains null entries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace UnityLibrary.Additions
{
	public class InverseActiveCommand : MonoCommand
	{
		[SerializeField]
		private List<GameObject> objects = new List<GameObject>();

		private void Awake()
		{
			this.Check("objects", objects != null &&
				objects.Any() &&
				objects.All(o => o != null));
		}

		public override void Execute()
		{
			if (objects == null)
				return;

			foreach (var o in objects)
			{
				o.InverseActiveSelf();
			}
        }
    }
}
