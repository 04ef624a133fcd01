/*
 * While enabled, blocks hint requests; disabling re-enables them and triggers re-requests.
 */
using UnityEngine;

namespace BelnoRix.Hint
{
	public class HiderForHints : MonoBehaviour
	{
		void OnEnable()
		{
			HintController.DisableHints();
		}

		void OnDisable()
		{
			HintController.EnableHints();
		}
	}
}
