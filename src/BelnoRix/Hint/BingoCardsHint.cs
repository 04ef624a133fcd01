/*
 * Hint at a fixed target that finishes when the injected card-selected signal fires or the scroll
 * bar passes 0.09.
 */
namespace BelnoRix.Hint
{
	using UnityEngine;
	using strange.extensions.mediation.impl;

	public class BingoCardsHint : HintBase
	{
		[SerializeField]
		private UIScrollBar scrollBar;
		[SerializeField]
		private Transform hintTarget;

		private const float MinValueToFinishTooltip = 0.09f;

		#region Signals

		[Inject]
		public BingoCardSelectedSignal BingoCardSelectedSignal { get; private set; }

		#endregion

		#region HintBase implementation

		protected override void Start()
		{
			base.Start();
			BingoCardSelectedSignal.AddListener(OnCardSelected);
			target = hintTarget;
		}

		public void OnScrollBarChanged()
		{
			// For example a value of 0.1 finishes the hint, while 0.09 or below leaves it running.
			if (scrollBar.value > MinValueToFinishTooltip)
				Finish();
		}

		void OnCardSelected(IBingoCard obj)
		{
			Finish();
		}

		#endregion
	}
}
