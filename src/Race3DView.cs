/*
 * Builds the race scene's UI at start. A UI root is instantiated once from its prefab and raised
 * 10000 units, and the regular UI prefabs and a course view are parented under it. In in-play
 * races a betting controller is loaded from resources, and the started views appear only after it
 * reports that its slot machine is hidden. Otherwise the started views appear at once. Errors and
 * back requests from the betting controller both lead to the course view's Back.
 */
using BelnoRix;
using BelnoRix.Gui;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

public class Race3DView : strange.extensions.mediation.impl.View
{
	[SerializeField]
	private  UIRoot uiRootPrefab;

	[SerializeField]
	private string inplayBettingControllerPath;
	[SerializeField]
	private RaceCourse3DView raceCourse3DView;

	private UIRoot uiRoot;
	private RaceCourse3DView raceCourse3DViewInstance;
	private InplayBettingController inplayBettingControllerInstance;


	[SerializeField]
	private System.Collections.Generic.List<GameObject> uiPrefabs = new System.Collections.Generic.List<GameObject>();

	[SerializeField]
	private System.Collections.Generic.List<GameObject> startedUiPrefabs = new System.Collections.Generic.List<GameObject>();


	[Inject]
	public RaceController RaceController { get; set; }

	[Inject]
	public IHPTablesManager Tables {get; set;}

	protected override void Start()
	{
		base.Start();
		
		this.Check("inplayBettingControllerPath", !string.IsNullOrEmpty(inplayBettingControllerPath));
		
		// InstalObjects creates uiRoot, so the course view and betting controller below need this
		// branch to have run.
		if (this.Check("uiRootPrefab", uiRootPrefab != null))
		{
			InstalObjects(uiPrefabs);
		}
		if (this.Check("raceCourse3DView", raceCourse3DView != null))
		{
			raceCourse3DViewInstance = Instantiate(raceCourse3DView);
			raceCourse3DViewInstance.transform.parent = uiRoot.transform;
			raceCourse3DViewInstance.transform.ResetLocal();
		}
		if (RaceController.IsInplay)
		{
			InplayBettingController loadedResource;
			// Handlers are attached only when an instance comes back from the loader.
			inplayBettingControllerInstance = ResourceLoader<InplayBettingController>.LoadResource(inplayBettingControllerPath, out loadedResource);
			if (inplayBettingControllerInstance != null)
			{
				inplayBettingControllerInstance.transform.parent = uiRoot.transform;
				inplayBettingControllerInstance.transform.ResetLocal();
				inplayBettingControllerInstance.SlotMachineHidden += OnSlotMachineHidden;
				inplayBettingControllerInstance.Error += OnError;
				inplayBettingControllerInstance.BackToLobbyRequest += BackToLobby;
			}
		}
		else
		{
			InstatiateStartedViews();
		}
	}

	private void InstatiateStartedViews()
	{
		InstalObjects(startedUiPrefabs);
	}

	void OnError()
	{
		Debug.LogWarning("Reiciving error, back to lobby...");
		BackToLobby();
	}

	void BackToLobby()
	{
		raceCourse3DViewInstance.Back();
	}

	protected override void OnDestroy()
	{
		// Detaches and destroys the betting controller if it is still present.
		RemoveInplayBettingController();
		base.OnDestroy();
	}

	private void RemoveInplayBettingController()
	{
		if (inplayBettingControllerInstance != null)
		{
			// Handlers are removed before the destroy so the dying controller cannot call back
			// into this view.
			inplayBettingControllerInstance.Error -= OnError;
			inplayBettingControllerInstance.BackToLobbyRequest -= BackToLobby;
			inplayBettingControllerInstance.SlotMachineHidden -= OnSlotMachineHidden;

			var temp = inplayBettingControllerInstance.gameObject;
			// The field is cleared before Destroy, so any later call to this method sees null and
			// does nothing. After that, ResourcesHelper is asked to unload assets that are no
			// longer used.
			inplayBettingControllerInstance = null;
			Destroy(temp);
			ResourcesHelper.UnloadUnusedAssets();
		}
	}

	private void OnSlotMachineHidden()
	{
		// Swaps the betting UI for the started views once the slot machine is hidden.
		RemoveInplayBettingController();
		InstatiateStartedViews();
	}

	/// <summary>
	/// The parameter shadows the uiPrefabs field. Both prefab lists pass through here and share the
	/// lazily created root.
	/// </summary>
	private void InstalObjects(System.Collections.Generic.IEnumerable<GameObject> uiPrefabs)
	{
		if (uiRoot == null)
		{
			uiRoot = (UIRoot) Instantiate(uiRootPrefab);
			uiRoot.transform.parent = transform;
			uiRoot.transform.ResetLocal();
			// The root is offset 10000 units up in local space from this view.
			uiRoot.transform.localPosition += Vector3.up * 10000;
		}

		foreach (var prefab in uiPrefabs)
		{
			// Null prefab entries fail the check and are skipped.
			if (this.Check("uiPrefabs", prefab != null))
			{
				var goInstance = Instantiate(prefab);
				goInstance.transform.parent = uiRoot.transform;
				goInstance.transform.ResetLocal();
			}
		}
	}
}
