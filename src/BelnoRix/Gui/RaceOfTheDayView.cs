/*
 * Overlay for a race-of-the-day item. Show switches the animation and estimated-win objects on or
 * off by view state and passes the multiplier on. In the CanBet state it starts a coroutine that
 * copies another label's text, position and size every frame.
 */
namespace BelnoRix.Gui
{
	using System.Collections;

	using UnityEngine;

	using UnityLibrary.Additions;
	using UnityLibrary.Helpers;
	using UnityLibrary.Helpers.NGUI;

	public class RaceOfTheDayView : OptimizedMonoBehaviour
	{
		[SerializeField]
		private GameObject animations;

		[SerializeField]
		private UILabel canBetLabel;

		[SerializeField]
		private CanBetView canBetPersistеntView;

		[SerializeField]
		private GameObject estWinBackground;
        
		public void Show(RaceView2.ViewState viewState, UILabel canBetLabel, int multiplier)
		{
			gameObject.SetActive(true);

			GameObjectHelper.SetActive(animations, viewState == RaceView2.ViewState.CanBet);

			GameObjectHelper.SetActive(estWinBackground, viewState == RaceView2.ViewState.EstWin);

            if (canBetPersistеntView != null)
			{
				canBetPersistеntView.Show(multiplier);
			}

			// Stops any earlier follow loop so at most one label is tracked; Hide stops it as
			// well.
			StopAllCoroutines();

			if (viewState == RaceView2.ViewState.CanBet && canBetLabel != null && this.canBetLabel != null)
			{
				StartCoroutine(FollowLabel(canBetLabel));
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);
            StopAllCoroutines();
		}

		private IEnumerator FollowLabel(UILabel targetCanBetLabel)
		{
			var t = targetCanBetLabel.transform;

			// Loops until Show or Hide stops the coroutines; this label keeps its own z
			// coordinate.
			while (true)
			{
				canBetLabel.SetLabel(targetCanBetLabel.text);

				canBetLabel.transform.position = new Vector3(t.position.x, t.position.y, canBetLabel.transform.position.z);
                
                canBetLabel.width = targetCanBetLabel.width;
                
                canBetLabel.height = targetCanBetLabel.height;

				yield return null;
			}
		}
	}
}
