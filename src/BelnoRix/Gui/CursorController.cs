/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;
using UnityLibrary;


namespace BelnoRix.Gui
{
	public class CursorController: MonoBehaviour 
	{
	}
}
