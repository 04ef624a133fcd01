/*
 * Hint at a fixed target that finishes on the first bingo race selection; Finish removes the
 * listener, so later selections do nothing here.
 */
namespace BelnoRix.Hint
{
	using BelnoRix.Gui;
	using UnityEngine;
	using strange.extensions.mediation.impl;

	public class BingoRaceHints : HintBase
	{
		[SerializeField]
		private Transform hintTarget;

		#region Signals

		[Inject]
		public BingoRaceSelectedSignal BingoRaceSelectedSignal { get; private set; }

		#endregion

		#region HintBase implementation

		protected override void Start()
		{
			// Set before base.Start, which can already request activation.
			target = hintTarget;
			BingoRaceSelectedSignal.AddListener(OnRaceSelected);
			base.Start();
		}

		private void OnRaceSelected(IRaceInfo obj)
		{
			Finish();
		}

		protected override void Finish()
		{
			BingoRaceSelectedSignal.RemoveListener(OnRaceSelected);
			base.Finish();
		}

		#endregion
	}
}
