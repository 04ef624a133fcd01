/*
 * Plays a list of CameraPathAnimator paths one after another. OnEnable stops and hides all of
 * them, sets each to play once, then starts the first with a finish handler. On each finish the
 * handler detaches, moves the index on, rewinds and hides the finished animator, and starts the
 * next one. Past the end it wraps to the start when looping; otherwise it leaves the last
 * animation object active or hidden according to turnOnLastCamera and invokes the static
 * AnimationFinished.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CameraPathController : MonoBehaviour 
{
	#region Variables

	[SerializeField] private bool loopAnimation;
	[SerializeField] private bool turnOnLastCamera;
    [SerializeField] private List<CameraPathAnimator> cameraList;
	/// <summary>
	/// Starts as an empty delegate, so Invoke works even when nothing has subscribed.
	/// </summary>
	public static Action AnimationFinished = () => {};

    private Camera[] cameras;
    private CameraPathAnimator currentCamera;
    private int index;

	/// <summary>
	/// Caches every child Camera, inactive ones included, on first access. It returns the first
	/// camera whose own GameObject is active, or null if there is none.
	/// </summary>
	public Camera CurrentCamera
	{
		get
		{
			if (cameras == null)
			{
				cameras = gameObject.GetComponentsInChildren<Camera>(true);
			}

			foreach (var item in cameras)
			{
				if (item != null && item.gameObject.activeSelf)
				{
					return item;
				}
			}

			return null;
		}
	}
		
    #endregion

    #region Lifecycle method

    private void OnEnable()
	{
		if (cameraList.Count == 0 || !cameraList.Any())
		{
			Debug.LogError("CameraList is empty");
			return;
		}

        AllCameraSetActive(false);

        // Each animator plays once and raises its finish event; looping is done by this controller
        // through the index.
        AllCameraSetAnimationMode(CameraPathAnimator.animationModes.once);

        cameraList.ForEach(ani => ani.playOnStart = false);

        index = 0;
		currentCamera = cameraList[index];
		currentCamera.animationObject.gameObject.SetActive(true);
        currentCamera.Play();
		currentCamera.AnimationFinishedEvent += CurrentCameraOnAnimationFinishedEvent;
	}

	private void OnDisable()
	{
		if (currentCamera != null)
		{
			currentCamera.AnimationFinishedEvent -= CurrentCameraOnAnimationFinishedEvent;
		}
	}

    #endregion

    #region Animation finish event method

    private void CurrentCameraOnAnimationFinishedEvent()
	{
	    // The handler is detached before switching, so the finished animator no longer reports to
	    // this controller.
	    currentCamera.AnimationFinishedEvent -= CurrentCameraOnAnimationFinishedEvent;

	    index++;

        #region Check index

        // For example, with three animators the index becomes 3 after the third finishes. When
        // looping, it goes back to 0, and the third animator is rewound and hidden before the
        // first starts again.
        if (index >= cameraList.Count)
	    {
	        if (loopAnimation)
	        {
	            index = 0;
	        }
	        else
	        {
	            currentCamera.animationObject.gameObject.SetActive(turnOnLastCamera);
		        AnimationFinished.Invoke();
		        return;
            }
        }

        #endregion

        // Rewinding before hiding makes the animator start from its beginning the next time it
        // plays.
        currentCamera.Seek(0);

        currentCamera.animationObject.gameObject.SetActive(false);

		currentCamera = cameraList[index];

        currentCamera.AnimationFinishedEvent += CurrentCameraOnAnimationFinishedEvent;
		currentCamera.animationObject.gameObject.SetActive(true);
		currentCamera.Play();
	}

    #endregion

    #region Extension method

    void AllCameraSetActive(bool Active)
	{
        cameraList.ForEach(i =>
        {
            i.Stop();
            i.playOnStart = false;
            i.animationObject.gameObject.SetActive(Active);
        });
    }

    void AllCameraSetAnimationMode(CameraPathAnimator.animationModes mode)
    {
        cameraList.ForEach(i => i.animationMode = mode);
    }

    #endregion
}
