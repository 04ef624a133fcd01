/*
 * Sizes this widget to fit a label's printed text, never below minSize. It can also mirror the
 * label's text onto a second label and the label's world position onto this transform. Checks run
 * on enable and every frame, in edit mode too.
 */
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Helpers.NGUI
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(UIWidget))]
	public class AdjustSizeToLabel : Additions.OptimizedMonoBehaviour
	{
		[SerializeField]
		private UILabel label;

		[SerializeField]
		private bool syncPosition;

		[SerializeField]
		private UILabel syncTextLabel;

		[SerializeField]
		private Vector2 minSize = Vector2.zero;

		private UIWidget widget;

		/// <summary>
		/// Last printed size seen; the widget is resized only when this changes.
		/// </summary>
		private Vector2 textSize = Vector2.zero;

		private void Awake()
		{
			widget = GetComponent<UIWidget>();
			this.Check("UIWidget component", widget != null, LogType.Warning);
			this.Check("label", label != null, LogType.Warning);
		}

		private void Update()
		{
			UpdateView();
		}

		private void OnEnable()
		{
			UpdateView();
		}

		private void OnDisable()
		{
			if (label == null || widget == null)
			{
				return;
			}

			if (syncTextLabel != null)
			{
				syncTextLabel.text = string.Empty;
			}

			// Resetting textSize lets the next UpdateView resize the widget whenever the printed
			// size is non-zero.
			textSize = Vector2.zero;
			widget.width = Mathf.RoundToInt(minSize.x);
			widget.height = Mathf.RoundToInt(minSize.y);
		}

		private void UpdateView()
		{
			if (label == null || widget == null)
			{
				return;
			}

			if (syncTextLabel != null && !syncTextLabel.text.Equals(label.text))
			{
				syncTextLabel.text = label.text; // sync static texts
			}

			var newSize = label.printedSize;

			if (!newSize.x.Equals(textSize.x) || !newSize.y.Equals(textSize.y))
			{
				textSize = newSize;
				// Empty text uses minSize alone. Example: a printed width of 37.6 with minSize.x
				// 20 gives a width of 38.
				widget.width = Mathf.RoundToInt(!string.IsNullOrEmpty(label.text) ? Mathf.Max(minSize.x, textSize.x) : minSize.x);
				widget.height = Mathf.RoundToInt(!string.IsNullOrEmpty(label.text) ? Mathf.Max(minSize.y, textSize.y) : minSize.y);
			}

			if (syncPosition)
			{
				if (!label.transform.position.Equals(transform.position))
				{
					transform.position = label.transform.position; // sync position with label
				}
			}
		}
	}
}
