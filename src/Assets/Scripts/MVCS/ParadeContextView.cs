/*
 * Parade scene root; on Awake it creates the ParadeContext, which then maps its bindings.
 */
using Assets.Scripts.MVCS;
using BelnoRix;
using strange.extensions.context.impl;
using UnityEngine;

namespace Assets.Scripts.MVCS
{
	public class ParadeContextView : ContextView
	{
		public ParadeContextView()
		{
		}

		private void Awake()
		{
			context = new ParadeContext( this );
		}
	}
}
