// The game's own data context view (missing from the sources): the component DataContextFactory
// puts on its new GameObject.
using UnityEngine;

namespace BelnoRix
{
	public class DataContextView : MonoBehaviour
	{
	}
}
