/*
 * A candidate slot for a highlight tag that keeps marking itself free or busy. Its GameObject name
 * must parse as an integer, which becomes the priority the spawner sorts by. After a random delay,
 * it checks every 0.1 seconds whether any tooltip's panel or side circles sit too close. It stores
 * the result in available, which the spawner reads through IsAvailable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BelnoRix.Gui
{
	public class PositionContainer : MonoBehaviour
	{
		public List<HighlightPositionSpawner> tooltips;

		private int highlightPriority;

		public bool available = true;

		private HighlightPositionController[] otherHighlights;

		private float sqrDiametr;

		private const float ColisionCheckRate = 0.1f;

		public static Action<PositionContainer> IsBusyAction = i => { };

		void OnEnable()
		{
			// Int32.Parse throws FormatException for a non-numeric name.
			highlightPriority = Int32.Parse(this.name);
			// Squared to 0.04 so that squared distances can be compared without a square root; the
			// panel threshold distance is 0.2.
			sqrDiametr = 0.2f * 0.2f;
			StartCoroutine(SlowUpdate());
			// Moves the object to layer 15 at the end of the first frame unless it is already on
			// that layer.
			if (gameObject.layer != 15)
				StartCoroutine(LateEnable());
		}

		IEnumerator SlowUpdate()
		{
			// A random delay of 0 to 3 seconds spreads the checks of many containers across
			// frames.
			yield return new WaitForSeconds(UnityEngine.Random.Range(0, 3.0f));
			while (true)
			{
				available = ColisionDetection();
				
				yield return new WaitForSeconds(ColisionCheckRate);
			}
		}

		private const float Radius = 0.1f;

		/// <summary>
		/// Returns false at the first close tooltip part. Circles use 0.04 * 1.5 = 0.06, about
		/// 0.245 in distance. An empty tooltips list yields true.
		/// </summary>
		bool ColisionDetection()
		{
			for (var i = 0; i < tooltips.Count; i++)
			{
				if (Vector3.SqrMagnitude(tooltips[i].panelT.position - transform.position) < sqrDiametr)
				{
					return false;	
				}

				if (Vector3.SqrMagnitude(tooltips[i].RightCircle.position - transform.position) < sqrDiametr + (sqrDiametr * 0.5f))
				{
					return false;
				}
				if (Vector3.SqrMagnitude(tooltips[i].leftCircle.position - transform.position) < sqrDiametr + (sqrDiametr*0.5f))
				{
					return false;
				}
			}
			return true;
		}

		IEnumerator LateEnable()
		{
			yield return new WaitForEndOfFrame();
			gameObject.layer = 15;
		}

		public bool IsAvailable()
		{
			return available;
		}

		public int GetPriority()
		{
			return highlightPriority;
		}

		public void SetOtherHightlightlist(HighlightPositionController[] positionContainers)
		{
			otherHighlights = positionContainers;
		}

		private bool ColliderIsOtherHighlight(Collider other)
		{
			var otherController = other.GetComponent<HighlightPositionController>();
			
			return otherController != null && Array.Exists(otherHighlights, i => i.Equals(otherController));
		}
	}
}
