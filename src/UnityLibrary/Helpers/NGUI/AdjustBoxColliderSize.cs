/*
 * Keeps a 3D box collider's size matched to its widget; only x and y are compared before the size
 * is rewritten.
 */
namespace UnityLibrary.Helpers.NGUI
{
	public class AdjustBoxColliderSize : AdjustComponentSize<UnityEngine.BoxCollider>
	{
		protected override void Adjust(UnityEngine.BoxCollider colliderToAdjust, UIWidget widget)
		{
			// adjust collider to widget size
			if (!widget.localSize.x.Equals(colliderToAdjust.size.x) || !widget.localSize.y.Equals(colliderToAdjust.size.y))
			{
				colliderToAdjust.size = widget.localSize;
			}
		}
	}
}
