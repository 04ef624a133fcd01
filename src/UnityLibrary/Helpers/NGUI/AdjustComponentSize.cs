/*
 * Base for components that resize a chosen component to match the widget on the same object. It
 * runs in edit mode too, re-adjusting on enable and every frame, and skips work while either
 * reference is missing.
 */
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Helpers.NGUI
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(UIWidget))]
	public abstract class AdjustComponentSize<T> : Additions.OptimizedMonoBehaviour
		where T : Component
	{
		[SerializeField]
		private T colliderToAdjust;

		private UIWidget widget;

		private void Awake()
		{
			this.Check("colliderToAdjust", colliderToAdjust != null, LogType.Warning);

			widget = GetComponent<UIWidget>();
		}

		protected abstract void Adjust(T colliderToAdjust, UIWidget widget);

		private void Update()
		{
			Adjust();
		}

		private void OnEnable()
		{
			Adjust();
		}

		private void Adjust()
		{
			if (colliderToAdjust == null || widget == null)
			{
				return;
			}

			Adjust(colliderToAdjust, widget);
		}
	}
}
