/*
 * An immutable bundle of a horse's transform, color, number and name. The constructor sets it
 * once, and the spawner and controller read it.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
	public class HorseTargetInfo
	{
		public HorseTargetInfo(Transform targetTransform, Color targetColor, int targetNumber, string targetHorseName)
		{
			TargetTransform = targetTransform;
			TargerColor = targetColor;
			TargetNumber = targetNumber;
			TargetHorseName = targetHorseName;
		}

		public Transform TargetTransform{ get; private set;	}

		public Color TargerColor{ get; private set;	}

		public int TargetNumber{ get; private set; }

		public string TargetHorseName { get; private set; }
	}
}
