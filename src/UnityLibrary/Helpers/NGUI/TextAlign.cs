using UnityEngine;

namespace UnityLibrary.Helpers.NGUI
{
	/// <summary>
	/// Moves this object by the label's printed size from its starting local position, keeping the
	/// object beside the text.
	/// </summary>
	public class TextAlign : MonoBehaviour
	{
		enum Direction
		{
			X, Y, XY
		}
		
		[SerializeField]
		private UILabel label;
		
		[SerializeField]
		private Direction direction;
		
		private Transform myTransform;
		
		private Vector2 textSize = Vector2.zero;
		private Vector3 initialPosition = Vector3.zero;
		
		// Use this for initialization
		void Awake()
		{
			initialPosition = transform.localPosition;
			myTransform = transform;
		}
		
		// Update is called once per frame
		void Update()
		{
			var size = label.printedSize;
			
			if (direction == Direction.X || direction == Direction.XY)
			{
				if (!size.x.Equals(textSize.x))
				{
					textSize.x = size.x;
					// With XY, both offsets are applied together; an unused axis stays zero.
					myTransform.localPosition = initialPosition + Vector3.right * textSize.x + Vector3.up * textSize.y;
				}
			}

			if (direction == Direction.Y || direction == Direction.XY)
			{
				if (!size.y.Equals(textSize.y))
				{
					textSize.y = size.y;
					myTransform.localPosition = initialPosition + Vector3.right * textSize.x + Vector3.up * textSize.y;
				}
			}
		}
	}
}
