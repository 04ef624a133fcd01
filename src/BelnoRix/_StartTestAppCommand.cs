/*
 * Command that creates a GameObject named "MainView", adds a _MainView component to it and parents
 * it under the context view object.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using strange.extensions.command.impl;
using strange.extensions.context.api;

namespace BelnoRix
{
	public class _StartTestAppCommand : Command
	{
		public _StartTestAppCommand()
		{
		}

		/// <summary>
		/// The CONTEXT_VIEW key injects the GameObject that the context is attached to.
		/// </summary>
		[Inject(ContextKeys.CONTEXT_VIEW)]
		public GameObject ContextView { get; set; }

		public override void Execute()
		{
			GameObject mainView = new GameObject();
			mainView.name = "MainView";
			mainView.AddComponent<_MainView>();
			mainView.transform.parent = ContextView.transform;
		}
	}
}
