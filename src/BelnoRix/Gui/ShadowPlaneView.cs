/*
 * Tags an object with an inspector-set kind: real shadow, horse or fence.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
	public class ShadowPlaneView : MonoBehaviour
	{
		[SerializeField]
		private ShadowObjType ObjType;

		public enum ShadowObjType
		{
			realShadow,
			horse,
			fence
		}
	}
}
