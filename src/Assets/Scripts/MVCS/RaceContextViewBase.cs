/*
 * Base for the race context views. Start switches the serialized lists of GameObjects and
 * components on or off. InitRace3DView loads a Race3DView prefab from Resources and instantiates
 * it under this view; subclasses call it from Awake before creating their context.
 */
using System.Collections.Generic;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using UnityEngine;
using UnityLibrary.Helpers;
using UnityLibrary.AssetBundles;
using UnityLibrary.Extensions;

namespace Assets.Scripts.MVCS
{
	public abstract class RaceContextViewBase : ContextView
	{
		/// <summary>
		/// Paths are relative to a Resources folder and carry no file extension, as Resources.Load
		/// expects.
		/// </summary>
		protected const string race3DViewPrefabPath = "Prefabs/Race3DView";
		protected const string tutorialRace3DViewPrefabPath = "Prefabs/TutorialRace3DView";

		[SerializeField]
		List<GameObject>		objectsToEnable 		= new List<GameObject>();

		[SerializeField]
		List<GameObject>		objectsToDisable 		= new List<GameObject>();

		[SerializeField]
		List<MonoBehaviour>		componentsToEnable 		= new List<MonoBehaviour>();

		[SerializeField]
		List<MonoBehaviour>		componentsToDisable 	= new List<MonoBehaviour>();

		protected RaceContextViewBase()
		{
		}

		/// <summary>
		/// The enable lists are applied before the disable lists, so an object or component named
		/// in both ends up off.
		/// </summary>
		protected virtual void Start()
		{
			if (objectsToEnable != null)
			{
				foreach (var obj in objectsToEnable)
				{
					GameObjectHelper.SetActive(obj, true);
				}
			}

			if (objectsToDisable != null)
			{
				foreach (var obj in objectsToDisable)
				{
					GameObjectHelper.SetActive(obj, false);
				}
			}

			if (componentsToEnable != null)
			{
				foreach (var behaviour in componentsToEnable)
				{
					if (behaviour != null)
					{
						behaviour.enabled = true;
					}
				}
			}

			if (componentsToDisable != null)
			{
				foreach (var behaviour in componentsToDisable)
				{
					if (behaviour != null)
					{
						behaviour.enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Inside this method race3DViewPrefabPath is the parameter, which hides the constant of
		/// the same name. It returns false when no Race3DView is found at the path, and true after
		/// the instance is made.
		/// </summary>
		protected bool InitRace3DView(string race3DViewPrefabPath)
		{
			Race3DView prefab = Resources.Load(race3DViewPrefabPath, typeof(Race3DView)) as Race3DView;
			if (this.Check("race3DViewPrefabPath", prefab != null))
			{
				Transform raceSceneHolder = null;

				Race3DView race3DView = GameObject.Instantiate(prefab);
				// raceSceneHolder is null at this point, so the new view is parented under this
				// context view's transform.
				race3DView.transform.parent = (raceSceneHolder != null ? raceSceneHolder : transform);
				race3DView.transform.ResetLocal();

				return true;
			}

			return false;
		}
	}
}
