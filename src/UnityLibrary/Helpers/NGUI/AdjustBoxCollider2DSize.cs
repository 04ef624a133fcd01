/*
 * Keeps a 2D box collider the same size as its widget, writing the size only when width or height
 * differs.
 */
namespace UnityLibrary.Helpers.NGUI
{
	public class AdjustBoxCollider2DSize : AdjustComponentSize<UnityEngine.BoxCollider2D>
	{
		protected override void Adjust(UnityEngine.BoxCollider2D colliderToAdjust, UIWidget widget)
		{
			// adjust collider to widget size
			if (!widget.localSize.x.Equals(colliderToAdjust.size.x) || !widget.localSize.y.Equals(colliderToAdjust.size.y))
			{
				colliderToAdjust.size = widget.localSize;
			}
		}
	}
}
