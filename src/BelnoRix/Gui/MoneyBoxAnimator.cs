/*
 * Switches a money box between two sprite animations. A glare replays every glareInterval seconds,
 * and PlayBetAnimation replaces it with a one-shot bet animation. When the bet animation finishes,
 * its Finished handler hides it and brings the glare back.
 */
using System.Collections;
using UnityEngine;
using UnityLibrary.Helpers;

namespace BelnoRix.Gui
{
	public class MoneyBoxAnimator : MonoBehaviour
	{
		[SerializeField] private UISpriteAnimationMod glareAnimation;
		[SerializeField] private int glareInterval;
		[SerializeField] private UISpriteAnimationMod betAnimation;

		private void Awake()
		{
		}

		private void Start()
		{
			betAnimation.loop = false;
			betAnimation.ResetToBeginning();
			betAnimation.Pause();
			betAnimation.Finished += OnBetAnimationFinished;
			glareAnimation.loop = false;
			glareAnimation.ResetToBeginning();
			glareAnimation.Pause();
			GameObjectHelper.SetActive(betAnimation, false);
			GameObjectHelper.SetActive(glareAnimation, true);
			StartCoroutine(RunGlareAnimation());
		}

		void OnBetAnimationFinished()
		{
			betAnimation.Pause();
			GameObjectHelper.SetActive(betAnimation, false);
			GameObjectHelper.SetActive(glareAnimation, true);
		}

		public IEnumerator RunGlareAnimation()
		{
			while (true)
			{
				// The wait comes before the check, so a glare skipped because the bet animation
				// was playing returns only after a full interval.
				yield return new WaitForSeconds(glareInterval);
				if (betAnimation.isPlaying)
				{
					continue;
				}
				glareAnimation.ResetToBeginning();
				glareAnimation.Play();
			}
		}

		public void PlayBetAnimation()
		{
			GameObjectHelper.SetActive(glareAnimation, false);
			glareAnimation.ResetToBeginning();
			glareAnimation.Pause();

			GameObjectHelper.SetActive(betAnimation, true);
			betAnimation.ResetToBeginning();
			betAnimation.Play();
		}
	}
}
