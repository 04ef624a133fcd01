using UnityEngine;
using UnityLibrary.Helpers;

public class LateStart : MonoBehaviour {

    [SerializeField]
    private GameObject lateEnableObj;

	/// <summary>
	/// Runs in Start, so lateEnableObj is activated after the scene's objects have woken.
	/// </summary>
	void Start ()
	{
        GameObjectHelper.SetActive(lateEnableObj, true);
	}
}
