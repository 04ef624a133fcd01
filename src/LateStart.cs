using UnityEngine;
using UnityLibrary.Helpers;

public class LateStart : MonoBehaviour {

    [SerializeField]
    private GameObject lateEnableObj;

	/// <summary>
	/// Runs in Awake, so lateEnableObj is active before any Start method runs.
	/// </summary>
	void Awake ()
	{
        GameObjectHelper.SetActive(lateEnableObj, true);
	}
}
