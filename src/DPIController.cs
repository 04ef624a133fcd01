// The game's own DPI controller (missing from the sources), written from RandomCompetitorBetView's use.
using UnityEngine;

/// <summary>
/// Sits on a UI root and gives the factor by which panels are scaled up on dense screens, so
/// they keep a usable physical size.
/// </summary>
public class DPIController : MonoBehaviour
{
	[SerializeField]
	private float referenceDpi = 160f;

	[SerializeField]
	private float minScale = 1f;

	[SerializeField]
	private float maxScale = 2f;

	/// <summary>
	/// Screen dpi over the reference dpi, clamped; 1 when the device reports no dpi.
	/// </summary>
	public float CurrentDpiScale
	{
		get
		{
			return Screen.dpi > 0f && referenceDpi > 0f ? Mathf.Clamp(Screen.dpi / referenceDpi, minScale, maxScale) : 1f;
		}
	}
}
