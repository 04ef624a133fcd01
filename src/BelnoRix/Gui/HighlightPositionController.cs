/*
 * Shows one horse's number and name on a floating tag, and moves the tag smoothly to the slot its
 * parent spawner picks. While enabled it listens to the static
 * HighlightPositionSpawner.ToNewPositionAction and ignores events raised by any other spawner.
 * Each LateUpdate it eases toward the stored target and drags the optional arrow along with it.
 * Showing and hiding are done by a TweenAlpha found on a parent.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
	public class HighlightPositionController : MonoBehaviour
	{
		[SerializeField]
		private UILabel	NumberLabel;
		[SerializeField]
		private UILabel NameLabel;
		[SerializeField]
		private UISprite ColorSprite;
		[SerializeField]
		private HighlightArrowController arrow;

		private Transform myTransform;

		private HorseTargetInfo horseTarget;

		private Vector3 targetPosition;

		private HighlightPositionSpawner targetSpawner;

		private TweenAlpha alpha;

		/// <summary>
		/// Fills the labels and arrow from the horse info and keeps the color sprite hidden. The
		/// arrow is optional, so it is null-checked here and in LateUpdate.
		/// </summary>
		public void Init(HorseTargetInfo myHorseTarget)
		{
			horseTarget = myHorseTarget;
			NumberLabel.text = horseTarget.TargetNumber.ToString();
			NameLabel.text = horseTarget.TargetHorseName;
			ColorSprite.color = horseTarget.TargerColor;
			ColorSprite.gameObject.SetActive(false);
			if(arrow!=null)
			{
				arrow.SetColor(myHorseTarget.TargerColor);
			}
		}
		
		public void OnEnable()
		{
			// Subscribing here and unsubscribing in OnDisable means a disabled tag stops following
			// moves and is no longer referenced by the static delegate.
			HighlightPositionSpawner.ToNewPositionAction += ToNewPositionAction;
			if(myTransform == null)
			{
				myTransform = transform;
			}
			if(targetSpawner == null)
			{
				targetSpawner = GetComponentInParent<HighlightPositionSpawner>();
			}
			if (alpha == null)
			{
				alpha = GetComponentInParent<TweenAlpha>();
			}
		}

		public void OnDisable()
		{
			HighlightPositionSpawner.ToNewPositionAction -= ToNewPositionAction;
		}

		private void ToNewPositionAction(PositionContainer positionContainer, HighlightPositionSpawner highlightPositionSpawner)
		{
			// The event is shared by every spawner, so only moves from the spawner cached in
			// OnEnable are taken.
			if (targetSpawner.Equals(highlightPositionSpawner))
			{
				targetPosition = positionContainer.transform.position;
			}
		}

		private void LateUpdate()
		{
			// With t = deltaTime * 2, at 60 fps each frame covers about 3.3% of the remaining
			// distance, which gives an easing-out glide. Until the first event arrives,
			// targetPosition is the default Vector3.zero.
			myTransform.position = Vector3.Lerp(myTransform.position, targetPosition, Time.deltaTime * 2f);
			if (arrow != null)
			{
				arrow.transform.position = myTransform.position;
			}
		}

		/// <summary>
		/// Relies on alpha having been cached in OnEnable. Forward fades the tag in and reverse
		/// fades it out.
		/// </summary>
		public void SetActive(bool isAvtive)
		{
			if(isAvtive)
			{
				alpha.PlayForward();
			}
			else
			{
				alpha.PlayReverse();
			}
		}
	}
}
